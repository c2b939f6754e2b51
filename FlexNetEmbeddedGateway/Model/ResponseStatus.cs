/*
 * One status entry with a numeric code and status, category and detail text, each mapped to a
 * same-named lowercase JSON key.
 */
using Newtonsoft.Json;

namespace FlexNetEmbeddedGateway.Model
{
    public class ResponseStatus
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;

        [JsonProperty("category")]
        public string Category { get; set; } = string.Empty;

        [JsonProperty("detail")]
        public string Detail { get; set; } = string.Empty;
    }
}
