/*
 * Holds one JSON manifest entry: a file name, its date kept as unparsed text, a register value,
 * and an InstallPath that stays null when install is absent.
 */
using Newtonsoft.Json;

namespace EVVOTIA.V5.V5Monitor.Service.Models
{
    public class Manifest
    {
        [JsonProperty("filename")]
        public string Filename { get; set; }
        [JsonProperty("filedate")]
        public string FileDate { get; set; }
        [JsonProperty("register")]
        public string Register { get; set; }
        [JsonProperty("install")]
        public InstallPath Install { get; set; }
    }
}
