/*
 * Sends one e-mail with a single PDF attachment and records the attempt as a DocumentEmailLog row
 * keyed by target id and kind, so documents and reminders share one log table. SendAsync checks
 * the configuration and addresses, picks the From address, sends through IMailSender, and saves
 * the log whether delivery succeeded or failed. LogAsync and ToDto read the rows back for the
 * endpoints.
 */
using System.Net.Mail;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;
using Briremex.Api.Features.Documents;

namespace Briremex.Api.Features;

/// <summary>
/// Doručovanie dokladov a upomienok e-mailom s PDF prílohou, plus zápis každého
/// pokusu do denníka (<see cref="DocumentEmailLog"/>) – faktúra k dokladu, upomienka k úhrade na
/// partnerovi.
/// </summary>
public class EmailService(AppDbContext db, ICompanyContext cc, MailOptions options, IMailSender sender)
{
    public bool Configured => options.IsConfigured;

    public async Task<EmailLogDto> SendAsync(Guid targetId, EmailTargetKind kind, EmailInput input,
        string subject, string body, byte[] pdf, string attachmentName, CancellationToken ct = default,
        string? senderEmail = null)
    {
        var companyId = cc.RequireCompany();
        if (!options.IsConfigured)
            throw ApiException.BadRequest("E-mail nie je nastavený.");

        // To must contain at least one address, while Cc may be empty. Both lists are stored
        // joined with "; ".
        var to = MailAddresses.Parse(input.To, "to", required: true);
        var ccAddresses = MailAddresses.Parse(input.Cc, "cc", required: false);

        var log = new DocumentEmailLog
        {
            CompanyId = companyId,
            DocumentId = targetId,
            Kind = kind,
            SentAt = DateTime.UtcNow,
            To = string.Join("; ", to),
            Cc = ccAddresses.Count > 0 ? string.Join("; ", ccAddresses) : null,
            Subject = subject,
            AttachmentName = attachmentName,
        };

        var company = await db.Companies.FindAsync(new object[] { companyId }, ct);
        // From is the company's first valid e-mail, otherwise the calling user's. Both can be
        // missing, leaving it null.
        var from = MailAddresses.FirstValid(company?.Email) ?? MailAddresses.FirstValid(senderEmail);
        var fromName = MailAddresses.CompanySenderName(company?.Name, options.FromName);

        try
        {
            await sender.SendAsync(new MailMessageData(to, ccAddresses, subject, body,
                new MailAttachment(attachmentName, pdf, "application/pdf"), "doklad", from, SenderName: fromName), ct);
            log.Status = "Sent";
        }
        catch (Exception ex) when (ex is not ApiException)
        {
            // An ApiException passes through untouched and no log row is written. Any other error
            // becomes a Failed row: for example, message "Send failed" with inner message
            // "timeout" is stored as "Send failed (timeout)".
            log.Status = "Failed";
            log.Error = ex.InnerException?.Message is { Length: > 0 } inner
                ? $"{ex.Message} ({inner})"
                : ex.Message;
        }

        // The row is saved before the rethrow so that failures stay in the log. The caller then
        // gets a 502 carrying the stored error text.
        db.DocumentEmailLogs.Add(log);
        await db.SaveChangesAsync(ct);
        if (log.Status == "Failed")
            throw new ApiException(502, "Odoslanie e-mailu zlyhalo", log.Error);

        return ToDto(log);
    }

    /// <summary>Denník odoslaní k dokladu alebo k upomienke – novšie prvé.</summary>
    public async Task<List<EmailLogDto>> LogAsync(Guid targetId, EmailTargetKind kind)
    {
        // For reminder rows DocumentId holds the reminder id, so Kind is needed to keep the two
        // lists apart.
        var rows = await db.DocumentEmailLogs.Where(x => x.DocumentId == targetId && x.Kind == kind)
            .OrderByDescending(x => x.SentAt).ToListAsync();
        return rows.Select(ToDto).ToList();
    }

    public static EmailLogDto ToDto(DocumentEmailLog x)
        => new(x.Id, x.SentAt, x.To, x.Cc, x.Subject, x.AttachmentName, x.Status, x.Error);
}
