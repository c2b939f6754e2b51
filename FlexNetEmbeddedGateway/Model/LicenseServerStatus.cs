/*
 * License server status from JSON: a trust flag, version, server instance id and the nested
 * database check. The database check starts as an empty object, so it is never null by default.
 */
using Newtonsoft.Json;
using System;

namespace FlexNetEmbeddedGateway.Model
{
    public class LicenseServerStatus
    {
        [JsonProperty("trustStatus")]
        public bool TrustStatus { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; } = string.Empty;

        [JsonProperty("serverInstanceID")]
        public string ServerInstanceID { get; set; } = string.Empty;

        [JsonProperty("database")]
        public DatabaseConnection DatabaseConnection { get; set; } = new();

        
    }
}
