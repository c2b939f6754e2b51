/*
 * Holds the connectionCheck text from a database status in JSON.
 */
using Newtonsoft.Json;

namespace FlexNetEmbeddedGateway.Model
{
    public class DatabaseConnection
    {
        [JsonProperty("connectionCheck")]
        public string ConnectionCheck { get; set; } = string.Empty;
    }
}
