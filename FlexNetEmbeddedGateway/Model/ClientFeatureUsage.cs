/*
 * Feature usage read from the "feature" key. HostId and HostName have no JsonProperty, so
 * Newtonsoft uses their own names for them.
 */
using Newtonsoft.Json;

namespace FlexNetEmbeddedGateway.Model
{
    public class ClientFeatureUsage
    {
        [JsonProperty("feature")]
        public FeatureUsage FeatureUsage { get; set; } = new();

        public string HostId { get; set; } = string.Empty;

        public string HostName { get; set; } = string.Empty;
    }
}
