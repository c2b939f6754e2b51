/*
 * Reads activated licenses asynchronously as a list, using a host name that the caller can set.
 */
using FlexNetEmbeddedGateway.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FlexNetEmbeddedGateway.Interfaces
{
    public interface ILicenseReader
    {
        public string HostName { get; set; }
        Task<List<ActivatedLicense>> ReadLicense();
    }
}
