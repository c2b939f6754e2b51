/*
 * Asynchronous health check that returns true or false for a host name.
 */
using System;
using System.Threading.Tasks;

namespace FlexNetEmbeddedGateway.Interfaces
{
    public interface ILicenseServerHealthCheck
    {
        public Task<bool> HealthCheck(String hostName);
    }
}
