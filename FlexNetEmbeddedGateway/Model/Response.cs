/*
 * Wraps a list of status entries read from the "items" JSON key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace FlexNetEmbeddedGateway.Model
{
    public class Response
    {
        [JsonProperty("items")]
        public List<ResponseStatus> Status { get; set; } = new();
    }
}
