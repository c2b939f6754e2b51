/*
 * Host id type and value pair, read from the hostidType and hostidValue JSON keys.
 */
using Newtonsoft.Json;
using System;

namespace FlexNetEmbeddedGateway.Model
{
    public class Client
    {
        [JsonProperty("hostidType")]
        public string Type { get; set; } = string.Empty;

        [JsonProperty("hostidValue")]
        public string Value { get; set; } = string.Empty;
    }
}
