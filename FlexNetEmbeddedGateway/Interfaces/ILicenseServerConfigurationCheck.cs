/*
 * Asynchronously reports a true-or-false status for a given host name.
 */
using System.Threading.Tasks;

namespace FlexNetEmbeddedGateway.Interfaces
{
    public interface ILicenseServerConfigurationCheck
    {
        public Task<bool> CheckLicenseServerIsOnlineOrOffline(string hostName);
    }
}
