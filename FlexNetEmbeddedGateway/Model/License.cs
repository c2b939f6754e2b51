/*
 * One feature license as displayed: name, version, count, expiry text, vendor, issuer and usage,
 * plus optional issue and start dates and metered or uncounted flags.
 */
using System;
using System.ComponentModel;

namespace FlexNetEmbeddedGateway.Model
{
    public class License
    {
        public int Id { get; set; }

        public string FeatureName { get; set; } = string.Empty;

        public string FeatureVersion { get; set; } = string.Empty;

        public long FeatureCount { get; set; } = 0;

        public string Expiry { get; set; } = string.Empty;

        public string Vendor { get; set; } = string.Empty;

        public string Issuer { get; set; } = string.Empty;

        public long Used { get; set; } = 0;        

        public DateTime? Issued { get; set; }

        public DateTime? Starts { get; set; }

        public bool Metered { get; set; }

        public bool Uncounted { get; set; }

        /// <summary>
        /// NodeLockedLicenseReader sets this equal to FeatureCount for each license it reads.
        /// </summary>
        public long AvailableLicense { get; set; } = 0;        
    }
}
