/*
 * Online counterpart of offline activation: it builds a request from activation details with no
 * file path and no separate response step.
 */
using FlexNetEmbeddedGateway.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FlexNetEmbeddedGateway.Interfaces
{
    public interface IOnlineLicenseActivation
    {
        public string HostName { get; set; }
        public Task GenerateCapabilityRequest(List<ActivationDetails> activationDetails, bool isCallFromReturn = false);
    }
}
