/*
 * Represents one activation shown in a list: its id, type, host, licenses and expiry, along with
 * UI state such as IsChecked and IsExpanded and validation for the return count.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace FlexNetEmbeddedGateway.Model
{
    public class ActivatedLicense : IDataErrorInfo
    {
        public string ActivationId { get; set; } = string.Empty;

        public bool IsChecked { get; set; }

        public string LicenseType { get; set; } = string.Empty;

        public string HostName { get; set; } = string.Empty;

        public string DeviceId { get; set; } = string.Empty;

        public bool IsExpanded { get; set; } = false;

        public ObservableCollection<License> Licenses { get; set; } = new ObservableCollection<License>();

        public long AvailableLicense { get; set; } = 0;

        public int? ReturnLicenseCount { get; set; } = 0;

        public string Expiry { get; set; } = string.Empty;

        public string Error { get; set; } = string.Empty;

        /// <summary>
        /// IDataErrorInfo lookup that validates only ReturnLicenseCount, setting Error when the
        /// count is null or above AvailableLicense. For example, AvailableLicense 5 with a count of
        /// 7 gives "The maximum allowed return value is 5." Error is cleared on every lookup, so it
        /// holds the result for the last column checked.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                Error = string.Empty;
                if (columnName == "ReturnLicenseCount")
                {
                    if (ReturnLicenseCount == null || ReturnLicenseCount > AvailableLicense)
                    {
                        Error = $"The maximum allowed return value is {AvailableLicense}.";
                    }
                }
                return Error;
            }
        }
    }
}
