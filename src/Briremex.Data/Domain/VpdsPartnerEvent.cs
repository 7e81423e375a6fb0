/*
 * Stores a received webhook delivery: event type, test flag, provider company, raw body bytes and
 * receipt time.
 */
namespace Briremex.Api.Domain;

public class VpdsPartnerEvent
{
    // webhook-id of the delivery
    public string Id { get; set; } = "";
    public string EventType { get; set; } = "";
    public bool IsTest { get; set; }
    public Guid? ProviderCompany { get; set; }
    public byte[] RawBody { get; set; } = [];
    public DateTime ReceivedAt { get; set; }
}
