/*
 * Asynchronous contract that, for a settable host name, returns the list of license server clients
 * and their per-feature usage.
 */
using FlexNetEmbeddedGateway.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FlexNetEmbeddedGateway.Interfaces
{
    public interface IConcurrentUsageHandler
    {
        public string HostName { get; set; }
        public Task<List<LicenseServerClient>> GetClientDetails();
        public Task<List<ClientFeatureUsage>> GetClientUsageDetails();
    }
}
