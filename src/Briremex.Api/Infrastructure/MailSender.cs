/*
 * Turns a MailMessageData into a System.Net.Mail message and sends it over SMTP using MailOptions.
 * SendAsync checks the config first, then builds the sender, headers, recipients and optional
 * attachment, and finally sends through a new SmtpClient created for each call.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Net.Mime;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Briremex.Api.Infrastructure;

/// <summary>
/// A binary file attached to a mail — here the invoice PDF. <c>ContentType</c> defaults
/// to PDF.
/// </summary>
public record MailAttachment(string FileName, byte[] Content, string ContentType = MediaTypeNames.Application.Pdf);

public record MailMessageData(
    IReadOnlyList<string> To,
    IReadOnlyList<string> Cc,
    string Subject,
    string Body,
    MailAttachment? Attachment,
    string? Category = null,
    string? ReplyTo = null,
    Guid? IdempotencyKey = null,
    string? SenderName = null);

/// <summary>
/// The SMTP transport: <c>SmtpClient</c> against <see cref="MailOptions.Host"/>
/// (Mailpit in dev, a relay on-prem). Plain TLS negotiated on <see cref="MailOptions.Port"/>;
/// implicit-TLS 465 isn't wired (no <c>SmtpClient</c> support).
/// </summary>
public class SmtpMailSender(MailOptions opt) : IMailSender
{
    public async Task SendAsync(MailMessageData message, CancellationToken ct = default)
    {
        // Rejects the send as a bad-request API error before any message or connection is built.
        if (!opt.IsConfigured)
            throw ApiException.BadRequest("E-mail nie je nastavený.");

        // A per-message SenderName becomes a UTF-8 display name on the effective sender; otherwise
        // only the bare address is used.
        var from = string.IsNullOrWhiteSpace(message.SenderName)
            ? new MailAddress(opt.Sender)
            : new MailAddress(opt.Sender, message.SenderName, System.Text.Encoding.UTF8);

        using var msg = new MailMessage
        {
            From = from,
            Subject = message.Subject,
            Body = message.Body,
            IsBodyHtml = false,
            SubjectEncoding = System.Text.Encoding.UTF8,
            BodyEncoding = System.Text.Encoding.UTF8,
        };
        // The key is formatted as 32 hex digits without hyphens at the sender's host, so each send
        // with the same key carries the same Message-ID.
        if (message.IdempotencyKey is { } idempotency)
            msg.Headers["Message-ID"] = $"<{idempotency:N}@{msg.From.Host}>";
        foreach (var t in message.To) msg.To.Add(t);
        foreach (var c in message.Cc) msg.CC.Add(c);
        if (!string.IsNullOrWhiteSpace(message.ReplyTo)) msg.ReplyToList.Add(new MailAddress(message.ReplyTo));

        if (message.Attachment is { } attachment)
            msg.Attachments.Add(new Attachment(new MemoryStream(attachment.Content), attachment.FileName, attachment.ContentType));

        // Timeout is in milliseconds, so 20000 allows 20 seconds per send.
        using var client = new SmtpClient(opt.Host, opt.Port)
        {
            EnableSsl = opt.UseSsl,
            DeliveryMethod = SmtpDeliveryMethod.Network,
            Timeout = 20000,
        };
        // Credentials are set only when a login user is configured.
        if (!string.IsNullOrEmpty(opt.User))
            client.Credentials = new NetworkCredential(opt.User, opt.Password);
        else
            client.UseDefaultCredentials = false;

        await client.SendMailAsync(msg, ct);
    }
}
