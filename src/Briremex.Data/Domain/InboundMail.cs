/*
 * Record of one inbound mail with no CompanyId: DeliveryKey, optional MessageId, sender and
 * recipient, verified and automated flags, and the ticket and support message it belongs to.
 */
namespace Briremex.Api.Domain;

public class InboundMail
{
    public Guid Id { get; set; }
    public bool Automated { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string DeliveryKey { get; set; } = "";
    public string? MessageId { get; set; }
    public string Recipient { get; set; } = "";
    public string Sender { get; set; } = "";
    public bool SenderVerified { get; set; }
    public Guid SupportMessageId { get; set; }
    public Guid TicketId { get; set; }
}
