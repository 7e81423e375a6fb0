using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Infrastructure;

/// <summary>
///   Decorator that logs every outgoing e-mail after each attempt.
///
///   Logging failures are swallowed — a lost log row must never cost a customer their mail. The failure is logged as a warning instead.
/// </summary>
public sealed partial class LoggingMailSender(
    IMailSender inner, Microsoft.EntityFrameworkCore.DbContextOptions<AppDbContext> options,
    MailOptions opt, ILogger<LoggingMailSender> log) : IMailSender
{
    public async Task SendAsync(MailMessageData message, CancellationToken ct = default)
    {
        string? error = null;
        try { await inner.SendAsync(message, ct); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // For an ApiException the log keeps Detail, falling back to Title.
            error = ex is ApiException a ? a.Detail ?? a.Title : ex.Message;
            // Rethrown unchanged; logging only observes the failure.
            throw;
        }
        finally { await WriteAsync(message, error); }
    }

    async Task WriteAsync(MailMessageData m, string? error)
    {
        try
        {
            // A new context built from the options under PlatformScope, separate from any context
            // the caller holds.
            await using var db = new AppDbContext(options, new PlatformScope());
            db.MailLogs.Add(new MailLog
            {
                To = string.Join(", ", m.To),
                Subject = m.Subject,
                Category = string.IsNullOrEmpty(m.Category) ? "ine" : m.Category,
                Status = error == null ? "sent" : "failed",
                Error = error == null ? null : error[..Math.Min(error.Length, 500)],
                Provider = opt.IsBrevo ? "brevo" : "smtp",
                HasAttachment = m.Attachment != null,
            });
            // No token is passed, so the row is saved even when the caller's token has been
            // cancelled.
            await db.SaveChangesAsync();
        }
        catch (Exception ex) { log.LogWarning(ex, "Mail log: the row for an e-mail ({Category}) to {RecipientDomains} was not written", m.Category, LogMask.EmailDomains(m.To)); }
    }
}
