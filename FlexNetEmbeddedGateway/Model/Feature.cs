/*
 * A requested feature with a name, version and count. Name is nullable, while Version starts as an
 * empty string.
 */
using Newtonsoft.Json;
using System;

namespace FlexNetEmbeddedGateway.Model
{
    public class Feature
    {
        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; } = string.Empty;

        [JsonProperty("version")]
        public string Version { get; set; } = string.Empty;

    }
}
