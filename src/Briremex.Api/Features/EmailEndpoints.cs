/*
 * Registers HTTP routes that let a client preview, send and list e-mails for a document (invoice)
 * and for a payment reminder. The draft and send handlers load their target with LoadDocument or
 * LoadReminder, which answer 404 when the id is unknown. They also load the current company and
 * build the subject, body and attachment name from EmailTemplates. The send handlers fall back to
 * those templates when the client leaves the subject or body blank, render the PDF, and pass
 * everything to EmailService, which logs each attempt. The list routes read that log back by
 * target id and kind.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Partners;

namespace Briremex.Api.Features;

public static class EmailEndpoints
{
    public static void MapEmail(this RouteGroupBuilder g)
    {
        // --- Doklad (faktúra) e-mailom ---

        g.MapGet("/documents/{id:guid}/email-draft",
            async (Guid id, AppDbContext db, ICompanyContext cc, EmailService svc) =>
            {
                var doc = await LoadDocument(db, id);
                var company = await db.Companies.FindAsync(cc.RequireCompany())
                    ?? throw ApiException.NotFound("Firma");
                // The recipient is prefilled from the partner's e-mail. It stays null when the
                // document has no partner, the partner row is not found, or the address is blank,
                // so the client gets null instead of an empty string.
                var to = doc.PartnerId is { } pid
                    ? (await db.Partners.FindAsync(pid))?.Email : null;
                // Configured tells the client whether sending can work before it tries.
                return Results.Ok(new EmailDraftDto(
                    string.IsNullOrWhiteSpace(to) ? null : to,
                    EmailTemplates.Subject(doc),
                    EmailTemplates.Body(doc, company),
                    EmailTemplates.AttachmentName(doc),
                    svc.Configured));
            });

        g.MapPost("/documents/{id:guid}/email",
            async (Guid id, EmailInput input, AppDbContext db, ICompanyContext cc, EmailService svc,
                System.Security.Claims.ClaimsPrincipal me, CancellationToken ct) =>
            {
                var doc = await LoadDocument(db, id);
                var company = await db.Companies.FindAsync(cc.RequireCompany())
                    ?? throw ApiException.NotFound("Firma");
                // Iba vystavený doklad – rozpracovaný nemá číslo ani stabilný PDF podklad.
                if (doc.Status == DocumentStatus.Draft)
                    throw ApiException.BadRequest("Rozpracovaný doklad nemožno odoslať – najprv ho vystavte.");

                // A blank or whitespace subject falls back to the template, and a given subject is
                // trimmed. A given body is kept exactly as typed.
                var subject = string.IsNullOrWhiteSpace(input.Subject)
                    ? EmailTemplates.Subject(doc) : input.Subject.Trim();
                var body = string.IsNullOrWhiteSpace(input.Body)
                    ? EmailTemplates.Body(doc, company) : input.Body;

                // Picks the bank account shown in the PDF. Accounts marked default sort first
                // (true above false), ties are broken by SequenceNo, and accounts with an empty
                // IBAN are skipped. The result is null when no account qualifies.
                var defaultBank = await db.BankAccounts
                    .OrderByDescending(b => b.IsDefault).ThenBy(b => b.SequenceNo)
                    .FirstOrDefaultAsync(b => b.Iban != "");
                var pdf = InvoicePdf.Render(doc, company, defaultBank);
                // The signed-in user's e-mail is passed so EmailService can use it as the From
                // address when the company has none.
                var log = await svc.SendAsync(doc.Id, EmailTargetKind.Document, input, subject, body, pdf,
                    EmailTemplates.AttachmentName(doc), ct, UserEmail(me));
                return Results.Ok(log);
            });

        g.MapGet("/documents/{id:guid}/emails", async (Guid id, AppDbContext db, EmailService svc) =>
        {
            // Called only for its 404 check, so an unknown id fails instead of returning an empty
            // list.
            await LoadDocument(db, id);
            return Results.Ok(await svc.LogAsync(id, EmailTargetKind.Document));
        });

        // --- Upomienka e-mailom ---

        g.MapGet("/reminders/{id:guid}/email-draft",
            async (Guid id, AppDbContext db, ICompanyContext cc, EmailService svc) =>
            {
                var r = await LoadReminder(db, id);
                var company = await db.Companies.FindAsync(cc.RequireCompany())
                    ?? throw ApiException.NotFound("Firma");
                var to = (await db.Partners.FindAsync(r.PartnerId))?.Email;
                return Results.Ok(new EmailDraftDto(
                    string.IsNullOrWhiteSpace(to) ? null : to,
                    EmailTemplates.Subject(r),
                    EmailTemplates.Body(r, company),
                    EmailTemplates.AttachmentName(r),
                    svc.Configured));
            });

        g.MapPost("/reminders/{id:guid}/email",
            async (Guid id, EmailInput input, AppDbContext db, ICompanyContext cc, EmailService svc,
                System.Security.Claims.ClaimsPrincipal me, CancellationToken ct) =>
            {
                var r = await LoadReminder(db, id);
                var company = await db.Companies.FindAsync(cc.RequireCompany())
                    ?? throw ApiException.NotFound("Firma");
                var partner = await db.Partners.FindAsync(r.PartnerId);

                var subject = string.IsNullOrWhiteSpace(input.Subject)
                    ? EmailTemplates.Subject(r) : input.Subject.Trim();
                var body = string.IsNullOrWhiteSpace(input.Body)
                    ? EmailTemplates.Body(r, company) : input.Body;
                // Unlike the invoice PDF, the reminder PDF also takes the partner (possibly null)
                // and the company's reminder settings.
                var pdf = ReminderEndpoints.RenderPdf(r, company, partner,
                    await ReminderSettings.GetAsync(db, company.Id));
                var log = await svc.SendAsync(r.Id, EmailTargetKind.Reminder, input, subject, body, pdf,
                    EmailTemplates.AttachmentName(r), ct, UserEmail(me));

                // Prvé odoslanie datuje výzvu.
                r.SentAt ??= DateTime.UtcNow;
                // This runs only after SendAsync has returned, because a failed send throws. So
                // SentAt is stamped by the first successful send, and later sends keep that date.
                await db.SaveChangesAsync(ct);
                return Results.Ok(log);
            });

        g.MapGet("/reminders/{id:guid}/emails", async (Guid id, AppDbContext db, EmailService svc) =>
        {
            await LoadReminder(db, id);
            return Results.Ok(await svc.LogAsync(id, EmailTargetKind.Reminder));
        });
    }

    /// <summary>
    /// Prefers the standard e-mail claim type and falls back to a plain "email" claim. Returns null
    /// when neither claim exists.
    /// </summary>
    private static string? UserEmail(System.Security.Claims.ClaimsPrincipal me)
        => me.FindFirst(System.Security.Claims.ClaimTypes.Email)?.Value
           ?? me.FindFirst("email")?.Value;

    /// <summary>
    /// Includes items and payments so the templates and PDF rendering see the whole document.
    /// Throws 404 when the id is unknown.
    /// </summary>
    private static async Task<Document> LoadDocument(AppDbContext db, Guid id)
        => await db.Documents.Include(x => x.Items).Include(x => x.Payments)
               .FirstOrDefaultAsync(x => x.Id == id)
           ?? throw ApiException.NotFound("Doklad");

    /// <summary>
    /// Includes the reminder's documents for the templates and PDF. Throws 404 when the reminder is
    /// absent.
    /// </summary>
    private static async Task<Reminder> LoadReminder(AppDbContext db, Guid id)
        => await db.Reminders.Include(x => x.Documents).FirstOrDefaultAsync(x => x.Id == id)
           ?? throw ApiException.NotFound("Upomienka");
}
