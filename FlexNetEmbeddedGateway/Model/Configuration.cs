/*
 * Configuration item with an id and an array of values, which is empty rather than null by
 * default.
 */
using Newtonsoft.Json;
using System;

namespace FlexNetEmbeddedGateway.Model
{
    public class Configuration
    {
        [JsonProperty("id")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("values")]
        public string[] Values { get; set; } = Array.Empty<string>();
    }
}
