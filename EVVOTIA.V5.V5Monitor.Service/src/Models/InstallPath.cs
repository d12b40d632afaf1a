/*
 * Holds up to three paths read from the JSON keys path1, path2 and path3; an absent key leaves
 * null.
 */
using Newtonsoft.Json;

namespace EVVOTIA.V5.V5Monitor.Service.Models
{
    public class InstallPath
    {
        [JsonProperty("path1")]
        public string Path1 { get; set; }

        [JsonProperty("path2")]
        public string Path2 { get; set; }

        [JsonProperty("path3")]
        public string Path3 { get; set; }
    }
}
