/*
 * Adds and removes usage entries keyed by process ID and name, and reports whether a license is in
 * use.
 */
namespace FlexNetEmbeddedGateway.Interfaces
{
    public interface INodeLockedLicenseUsageHandler
    {
        void AddUsageDataToPrivateSource(long processId, string processName);
        void RemoveUsageDataFromPrivateSource(long processId, string processName);
        bool IsLicenseInUse();
    }
}
