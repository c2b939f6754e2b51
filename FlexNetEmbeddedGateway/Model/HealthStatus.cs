/*
 * Health reply whose LLS JSON object fills LicenseServerStatus, which starts out non-null.
 */
using Newtonsoft.Json;

namespace FlexNetEmbeddedGateway.Model
{
    public class HealthStatus
    {
        [JsonProperty("LLS")]
        public LicenseServerStatus LicenseServerStatus { get; set; } = new LicenseServerStatus();      
        
    }
}
