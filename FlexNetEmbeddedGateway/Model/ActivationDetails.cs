/*
 * Pairs an activation id with the count to request for it.
 */
namespace FlexNetEmbeddedGateway.Model
{
    public class ActivationDetails
    {
        public string ActivationId { get; set; } = string.Empty;

        public long Count { get; set; }
    }
}
