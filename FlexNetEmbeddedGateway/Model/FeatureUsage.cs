/*
 * Per-feature usage record read from JSON, holding counts, vendor and notice text, issuer and
 * dates, overdraft and used counts, and a borrow interval.
 */
using Newtonsoft.Json;

namespace FlexNetEmbeddedGateway.Model
{
    public class FeatureUsage
    {
        [JsonProperty("featureCount")]
        public int FeatureCount { get; set; }

        [JsonProperty("vendorString")]
        public string VendorString { get; set; } = string.Empty;

        [JsonProperty("featureName")]
        public string FeatureName { get; set; } = string.Empty;

        [JsonProperty("featureVersion")]
        public string FeatureVersion { get; set; } = string.Empty;

        [JsonProperty("notice")]
        public string Notice { get; set; } = string.Empty;

        [JsonProperty("issuer")]
        public string Issuer { get; set; } = string.Empty;

        /// <summary>
        /// Issued and expiry stay as raw strings. The JSON key "expiry" is bound to ExpiryDate, so
        /// renaming either side breaks the mapping.
        /// </summary>
        [JsonProperty("issued")]
        public string Issued { get; set; } = string.Empty;

        [JsonProperty("expiry")]
        public string ExpiryDate { get; set; } = string.Empty;

        [JsonProperty("overdraftCount")]
        public int OverdraftCount { get; set; }

        [JsonProperty("used")]
        public int Used { get; set; }

        [JsonProperty("borrowInterval")]
        public int BorrowInterval { get; set; }


    }
}
