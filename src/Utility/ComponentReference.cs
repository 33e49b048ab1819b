/*
 * Pairs an ID and name with a hierarchy response, and keeps a per-instance string map that TagSet
 * fills and TagGet reads by key.
 */
using System.Collections.Generic;

namespace DrateTra.Utility {
    internal class ComponentReference {

        private Dictionary<string, string> _tags = new Dictionary<string, string>();

        public string ID { get; set; }
        public string Name { get; set; }
        public Elrobex.API.Responses.Dimension.Hierarchy.Get Response { get; set; }

        public void TagSet(string key, string value) {
            // Dictionary.Add throws on a key already present, so each key can be set only once.
            _tags.Add(key, value);
        }

        public string TagGet(string key, string value) {
            // The indexer throws KeyNotFoundException for a key never set.
            return _tags[key];
        }


    }
}
