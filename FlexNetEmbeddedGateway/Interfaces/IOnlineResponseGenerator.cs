/*
 * Sends capability request bytes to a server endpoint and returns the response as bytes.
 */
using System;
using System.Threading.Tasks;

namespace FlexNetEmbeddedGateway.Interfaces
{
    public interface IOnlineResponseGenerator
    {
        public Task<byte[]> GenerateResponse(String serverEndpoint, byte[] capabilityRequestData);
    }
}
