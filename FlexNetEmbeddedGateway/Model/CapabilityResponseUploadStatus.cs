/*
 * Upload result read from JSON, with an empty flag under "empty" and every status entry under
 * "all".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FlexNetEmbeddedGateway.Model
{
    public class CapabilityResponseUploadStatus
    {
        [JsonProperty("empty")]
        public bool IsResponseEmpty { get; set; }

        [JsonProperty("all")]
        public List<ResponseStatus> Status { get; set; } = new();
    }
}
