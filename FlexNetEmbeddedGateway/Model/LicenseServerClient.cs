/*
 * A license server client entry with a numeric id, the client's host id under "hostid" and the
 * server's host id under "serverHostid".
 */
using Newtonsoft.Json;

namespace FlexNetEmbeddedGateway.Model
{
    public class LicenseServerClient
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("hostid")]
        public Client Client { get; set; } = new();

        [JsonProperty("serverHostid")]
        public Client Server { get; set; } = new();        
    }
}
