/*
 * JSON body naming an activation id and the number of copies, with partial set to true unless
 * changed.
 */
using Newtonsoft.Json;

namespace FlexNetEmbeddedGateway.Model
{
    public class ActivationRequest
    {
        [JsonProperty("id")]
        public string ActivationId { get; set; } = string.Empty;

        [JsonProperty("copies")]
        public long Count { get; set; }

        [JsonProperty("partial")]
        public bool Partial { get; set; } = true;
    }
}
