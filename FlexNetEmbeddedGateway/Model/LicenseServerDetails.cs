/*
 * Server identity from JSON: publisher and identity names, plus the host id under
 * lastUpdateHostid, whose value is read from its hostidValue key.
 */
using Newtonsoft.Json;

namespace FlexNetEmbeddedGateway.Model
{
    public class LicenseServerDetails
    {
        [JsonProperty("publisherName")]
        public string PublisherName { get; set; } = string.Empty;

        [JsonProperty("lastUpdateHostid")]
        public LicenseServerHostDetails HostIdDetails { get; set; } = new LicenseServerHostDetails();

        [JsonProperty("identityName")]
        public string IdentityName { get; set; } = string.Empty;
    }
}
