namespace Briremex.Api.Infrastructure;

/// <summary>Sends one e-mail (SMTP or Brevo; <see cref="LoggingMailSender"/> records each attempt).</summary>
public interface IMailSender
{
    /// <summary>
    /// The default token never cancels, so callers that omit it cannot abort a send.
    /// </summary>
    Task SendAsync(MailMessageData message, CancellationToken ct = default);
}
