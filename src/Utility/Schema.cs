/*
 * Scans a JSON model's "dimensions" array in order and returns the first element whose "id" equals
 * the given id, or null when none matches.
 */
using Newtonsoft.Json.Linq;
using System.Dynamic;
using System.Security.Cryptography;

namespace DrateTra.Utility
{
    internal class Schema
    {
        public static JObject DimensionForId(JObject model, string dimId)
        {
            JArray dims = (JArray)model["dimensions"];
            JObject dim = null;
            for (int d = 0; d < dims.Count; d++)
            {
                dim = (JObject)dims[d];
                // String equality is ordinal and case-sensitive. An element without "id" yields
                // null, which matches only a null dimId.
                string dimId2 = (string)dim["id"];
                if (dimId2 == dimId)
                {
                    return dim;
                }
            }
            return null;
        }
    }
}
