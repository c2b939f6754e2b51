/*
 * Result of sending a capability response to the license server: whether a confirmation request is
 * needed, plus the upload status.
 */
using Newtonsoft.Json;

namespace FlexNetEmbeddedGateway.Model
{
    public class LicenseServerCapabilityResponseStatus
    {
        [JsonProperty("confirmationRequestNeeded")]
        public bool ConfirmationRequestNeeded { get; set; }

        [JsonProperty("ResponseStatus")]
        public CapabilityResponseUploadStatus ResponseStatus { get; set; } = new();
    }
}
