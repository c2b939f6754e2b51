/*
 * Wraps the host id string read from the hostidValue JSON key.
 */
using Newtonsoft.Json;

namespace FlexNetEmbeddedGateway.Model
{
    public class LicenseServerHostDetails
    {
        [JsonProperty("hostidValue")]
        public string HostId { get; set; } = string.Empty;
    }
}
