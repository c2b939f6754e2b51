/*
 * Host identifier with a type and value, written under the "type" and "value" JSON keys.
 */
using Newtonsoft.Json;
using System;

namespace FlexNetEmbeddedGateway.Model
{
    public class Host
    {
        [JsonProperty("type")]
        public string Type { get; set; } = "string";

        [JsonProperty("value")]
        public string Value { get; set; } = string.Empty;        

    }
}
