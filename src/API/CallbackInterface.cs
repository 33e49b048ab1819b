/*
 * Implementers receive results as a Newtonsoft JSON object paired with a string tag.
 */
using Newtonsoft.Json.Linq;

namespace DrateTra
{
    interface CallbackInterface
    {
        void Response(string tag, JObject results);
    }
}
