/*
 * A file attached to a support message: name, content type, raw bytes and a separately stored byte
 * count.
 */
namespace Briremex.Api.Domain;

public class TicketAttachment
{
    public Guid Id { get; set; }
    public int ByteCount { get; set; }
    public byte[] Content { get; set; } = [];
    public string ContentType { get; set; } = "";
    public string FileName { get; set; } = "";
    public Guid MessageId { get; set; }
}
