using System;

namespace DrateTra
{
    [Serializable]
    public class SSOResponse
    {
        /// <summary>
        /// Renaming these lowercase properties changes their serialized field names.
        /// </summary>
        public string action { get; set; }

        public string url { get; set; }

        //Server ID sent along with a response so we know who the response is for
        public long server_id { get; set; }
    }

}
