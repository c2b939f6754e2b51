/*
 * JSON checkout body listing features and a host id. Unless set otherwise, borrow-interval is sent
 * as the string "0" and incremental as true.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace FlexNetEmbeddedGateway.Model
{
    public class CheckoutRequest
    {

        [JsonProperty("features")]
        public List<Feature> Features { get; set; } = new();

        [JsonProperty("hostId")]
        public Host Host { get; set; } = new();

        [JsonProperty("borrow-interval")]
        public string BorrowInterval { get; set; } = "0";

        [JsonProperty("incremental")]
        public bool Incremental { get; set; } = true;
    }
}
