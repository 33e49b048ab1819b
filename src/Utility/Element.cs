using System;
using System.Linq;

namespace DrateTra.Utility
{
    public class Element
    {
        /// <summary>
        /// Returns just the element name (without any hierarchy). Set when this element is used in a grid or with a dropdown.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Returns the element hierarchy (without the element). Set when this element is used in a grid or with a dropdown.
        /// </summary>
        public string Hierarchy { get; private set; }
        /// <summary>
        /// Returns the fully qualified element in it's original format (ie. 'Hierarchy»Element').
        /// </summary>
        public string FullElement { get; private set; }

        /// <summary>
        /// Creates a new instance of the Element from another element object.
        /// </summary>
        public Element(string element)
        {
            // Null or empty input leaves all three properties null.
            if (!string.IsNullOrEmpty(element))
            {
                this.FullElement = element;
                // Without the delimiter only FullElement is set, and Name and Hierarchy stay null.
                // Only the first two segments are kept, so 'A»B»C' gives Hierarchy 'A' and Name
                // 'B'.
                if (element.Contains('»'))
                {
                    var parts = element.Split('»');
                    this.Name = parts[1];
                    this.Hierarchy = parts[0];
                }
            }
        }

    }
}
