/*
 * User name and password, serialized under the "user" and "password" JSON keys.
 */
using Newtonsoft.Json;

namespace FlexNetEmbeddedGateway.Model
{
    public class Credential
    {        
        [JsonProperty("user")]
        public string UserName { get; set; } = string.Empty;

        [JsonProperty("password")]
        public string Password { get; set; } = string.Empty;
    }
}
