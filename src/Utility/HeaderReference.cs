/*
 * Immutable pair of an id string and a type string, fixed by the constructor.
 */
namespace DrateTra.Utility
{
    public class HeaderReference
    {
        public HeaderReference(string id, string type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; }
        public string type { get; }
    }
}
