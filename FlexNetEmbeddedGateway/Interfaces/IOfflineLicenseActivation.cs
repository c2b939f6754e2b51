/*
 * Two-step offline activation with a settable host name: first write a capability request to a
 * file path from activation details, optionally as part of a return, then process the response
 * file.
 */
using FlexNetEmbeddedGateway.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FlexNetEmbeddedGateway.Interfaces
{
    public interface IOfflineLicenseActivation
    {
        public string HostName { get; set; }
        public Task GenerateCapabilityRequest(String filePath, List<ActivationDetails> activationDetails, bool isCallFromReturn = false);
        public Task ProcessResponse(String filePath);
    }
}
