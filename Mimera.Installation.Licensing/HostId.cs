/*
 * JSON host identifier with a value, empty by default, and a type defaulting to VM_UUID.
 */
using Newtonsoft.Json;

namespace Mimera.Installation.Licensing
{
    public class HostId
    {
        [JsonProperty("value")]
        public string Value { get; set; }  = string.Empty;

        [JsonProperty("type")]
        public string Type { get; set; } = "VM_UUID";
    }
}
