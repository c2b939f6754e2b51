/*
 * Holds a token and its expiry, authorizes against an endpoint, checks validity per host, and
 * clears the token.
 */
using System;
using System.Threading.Tasks;

namespace FlexNetEmbeddedGateway.Interfaces
{
    public interface ITokenHandler
    {
        public string Token { get; }
        public DateTime ExpiryDate { get; }
        public Task Authorize(String endpoint);
        public bool IsTokenValid(string hostName);
        public void ClearToken();
    }
}
