/*
 * Pairs a token string with the DateTime at which it expires.
 */
using System;

namespace FlexNetEmbeddedGateway.Model
{
    public class AccessToken
    {
        public DateTime Expires { get; set; }
        public string Token { get; set; } = string.Empty;
    }
}
