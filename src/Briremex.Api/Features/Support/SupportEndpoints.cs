/*
 * Handles support tickets for signed-in users and for the admin role. Requesters create tickets,
 * list their own and add messages. Admins list every ticket, read threads with internal notes and
 * mail envelopes, keep a draft, schedule a reply, cancel it, change status and add notes. A
 * scheduled reply is only stored on the ticket by these endpoints. SendToRequesterAsync mails it,
 * records the message and clears the scheduled fields. Each write loads a tracked ticket, changes
 * it, saves through the same context and returns the thread rebuilt by ThreadAsync.
 */
using System.Linq.Expressions;
using System.Text;
using System.Security.Cryptography;
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Support;

/// <summary>
/// Support requests from signed-in users, the tickets and their conversation (email replies land in
/// the same thread), the requester notification mails, and the superadmin's inbox in the admin.
/// </summary>
public static class SupportEndpoints
{
    /// <summary>In-product support for every signed-in user; the demo account is pointed to the e-mail address
    ///     instead.</summary>
    public static void MapSupport(this RouteGroupBuilder secured)
    {
        // Every requester route sits under this group, so it inherits the authentication of the
        // secured group it is built from.
        var group = secured.MapGroup("/support");

        // Creates the ticket and its first message. The notification goes out only after both rows
        // are saved.
        group.MapPost("/tickets", async (TicketInput input, AppDbContext db, ClaimsPrincipal me, ICompanyContext cc,
            SupportOptions options, IServiceProvider sp, ILoggerFactory logs, CancellationToken ct) =>
        {
            // A principal that no longer maps to a user row is rejected with 403 before any input
            // is checked.
            var user = await UserEndpoints.CurrentAsync(me, db) ?? throw ApiException.Forbidden("Prihláste sa znova.", "user_unknown");
            if (user.Role == UserRole.Demo)
                throw ApiException.Forbidden("V ukážkovom režime nemožno písať podpore – napíšte na info@support.example.", "demo_no_support");
            var subject = (input.Subject ?? "").Trim();
            var body = (input.Body ?? "").Trim();
            // Lengths are counted after trimming, so a subject of two letters padded with spaces
            // still fails the 3 to 200 range.
            if (subject.Length is < 3 or > 200)
                throw ApiException.BadRequest("Zadajte predmet (3 až 200 znakov).");
            if (body.Length is < 5 or > 20000)
                throw ApiException.BadRequest("Napíšte správu (5 až 20 000 znakov).");
            // Any category not in SupportTicket.Categories is stored as "otazka" rather than
            // rejected.
            var category = SupportTicket.Categories.Contains(input.Category) ? input.Category! : "otazka";
            // An empty company id from the company context is stored as null, so tickets created
            // without a company stay unlinked.
            var ticket = new SupportTicket
            {
                UserId = user.Id,
                OrganizationId = user.OrganizationId,
                CompanyId = cc.CompanyId == Guid.Empty ? null : cc.CompanyId,
                Email = user.Email, FromName = user.Name,
                Subject = subject, Category = category,
                Ref = await NewRefAsync(db, ct)
            };
            // The ticket and its first message are staged together and written by the single
            // SaveChangesAsync below.
            db.Add(ticket);
            db.Add(new SupportMessage { TicketId = ticket.Id, Author = user.Email, AuthorEmail = user.Email, Body = body, Via = "app" });
            await db.SaveChangesAsync(ct);
            // Notification failures are logged inside NotifyTeamAsync and not thrown, so the
            // created ticket is returned even when no mail leaves.
            await NotifyTeamAsync(sp, options, logs, ticket, body, "Nový ticket", ct);
            var thread = await ThreadAsync(db, ticket, false);
            // The requester's view excludes internal notes and draft or scheduled data, because
            // internalToo is false.
            return Results.Created($"/api/support/tickets/{ticket.Id}", thread);
        }).Produces<TicketThreadDto>(StatusCodes.Status201Created).WithSummary("Založí ticket podpory prihláseného používateľa");

        group.MapGet("/tickets", async (AppDbContext db, ClaimsPrincipal me) =>
        {
            var user = await UserEndpoints.CurrentAsync(me, db) ?? throw ApiException.Forbidden("Prihláste sa znova.", "user_unknown");
            // Only the caller's tickets are returned, most recent activity first, capped at 200.
            var tickets = await db.Set<SupportTicket>().AsNoTracking().Where(t => t.UserId == user.Id)
                .OrderByDescending(t => t.LastMessageAt).Take(200).ToListAsync();
            return Results.Ok(await DtosAsync(db, tickets));
        }).Produces<List<TicketDto>>(StatusCodes.Status200OK).WithSummary("Moje tickety podpory");

        group.MapGet("/tickets/{id:guid}", async (Guid id, AppDbContext db, ClaimsPrincipal me) =>
        {
            // OwnAsync answers 404 for another user's ticket, so its existence is not revealed.
            var (t, _) = await OwnAsync(db, me, id);
            return Results.Ok(await ThreadAsync(db, t, false));
        }).Produces<TicketThreadDto>(StatusCodes.Status200OK).WithSummary("Vlákno môjho ticketu");

        // A requester's message reopens the ticket even if it was closed: status goes back to open
        // and ClosedAt is cleared.
        group.MapPost("/tickets/{id:guid}/messages", async (Guid id, TicketMessageInput input, AppDbContext db, ClaimsPrincipal me, SupportOptions options, IServiceProvider sp, ILoggerFactory logs, CancellationToken ct) =>
        {
            var (t, user) = await OwnAsync(db, me, id);
            var body = (input.Body ?? "").Trim();
            // One character is enough here, unlike the five required for a new ticket.
            if (body.Length is < 1 or > 20000)
                throw ApiException.BadRequest("Napíšte správu.");
            db.Add(new SupportMessage { TicketId = t.Id, Author = user.Email, AuthorEmail = user.Email, Body = body, Via = "app" });
            t.Status = "open"; t.LastMessageAt = t.UpdatedAt = DateTime.UtcNow; t.ClosedAt = null;
            await db.SaveChangesAsync(ct);
            await NotifyTeamAsync(sp, options, logs, t, body, "Nová správa v tickete", ct);
            return Results.Ok(await ThreadAsync(db, t, false));
        }).Produces<TicketThreadDto>(StatusCodes.Status200OK).WithSummary("Odpoveď žiadateľa vo vlákne jeho ticketu");
    }

    /// <summary>The superadmin's inbox and tickets: the same requests, with replies mailed to the requester. A
    ///     reply is scheduled first and leaves only once its undo window has passed.</summary>
    public static void MapAdminSupport(this RouteGroupBuilder secured)
    {
        // Every admin route requires the Admin role on top of the secured group.
        var group = secured.MapGroup("/admin/support").RequireAuthorization(p => p.RequireRole("Admin"));

        // Blank status or "all" means no status filter; draft and scheduled filter only when
        // explicitly true.
        group.MapGet("/tickets", async (string? status, bool? draft, bool? scheduled, int? limit, AppDbContext db) =>
        {
            var query = db.Set<SupportTicket>().AsNoTracking().AsQueryable();
            if (!string.IsNullOrWhiteSpace(status) && status != "all")
                query = query.Where(t => t.Status == status);
            if (draft == true)
                query = query.Where(t => t.DraftBody != null);
            if (scheduled == true)
                query = query.Where(t => t.ScheduledSendAt != null);
            // Sorts open tickets first, then answered, then every other status, each by latest
            // activity. Limit defaults to 200 and is clamped, so limit=0 gives 1 and limit=1000
            // gives 500.
            var tickets = await query
                .OrderBy(t => t.Status == "open" ? 0 : t.Status == "answered" ? 1 : 2)
                .ThenByDescending(t => t.LastMessageAt)
                .Take(Math.Clamp(limit ?? 200, 1, 500))
                .ToListAsync();
            return Results.Ok(await DtosAsync(db, tickets));
        }).Produces<List<TicketDto>>(StatusCodes.Status200OK).WithSummary("Superadmin: tickety podpory všetkých používateľov (filter status, draft, scheduled)");

        group.MapGet("/tickets/{id:guid}", async (Guid id, AppDbContext db) =>
            Results.Ok(await ThreadAsync(db, await LoadAsync(db, id), true))).Produces<TicketThreadDto>(StatusCodes.Status200OK).WithSummary("Superadmin: vlákno ticketu vrátane interných poznámok, návrhu a naplánovanej odpovede");

        group.MapGet("/tickets/{id:guid}/attachments/{attachmentId:guid}", async (Guid id, Guid attachmentId, AppDbContext db, HttpResponse response, CancellationToken ct) =>
        {
            // Joining through the message ties the attachment to the ticket in the route; an
            // attachment id from another ticket yields 404.
            var file = await db.TicketAttachments.AsNoTracking()
                .Join(db.SupportMessages, attachment => attachment.MessageId, message => message.Id, (attachment, message) => new { attachment, message })
                .Where(h => h.message.TicketId == id && h.attachment.Id == attachmentId)
                .Select(h => new { h.attachment.FileName, h.attachment.Content }).SingleOrDefaultAsync(ct);
            if (file == null)
                return Results.NotFound();
            // The file is sent as an opaque download that is not cached, not content-sniffed and,
            // if rendered, sandboxed.
            response.Headers.CacheControl = "private, no-store";
            response.Headers.XContentTypeOptions = "nosniff";
            response.Headers.ContentSecurityPolicy = "sandbox";
            // Range requests are disabled, so the whole file is always returned.
            return Results.File(file.Content, "application/octet-stream", file.FileName, enableRangeProcessing: false);
        }).WithSummary("Stiahne prílohu e-mailu v zvolenom tickete");

        // Saves or replaces the single draft on the ticket. The author defaults through Actor to
        // the caller's email claim.
        group.MapPut("/tickets/{id:guid}/draft", async (Guid id, TicketDraftInput input, AppDbContext db, ClaimsPrincipal me) =>
        {
            var t = await LoadAsync(db, id);
            t.DraftBody = (input.Body ?? "").Trim();
            t.DraftAuthor = Actor(input.Author, me);
            t.DraftUpdatedAt = t.UpdatedAt = DateTime.UtcNow;
            // An empty body after trimming clears all three draft fields, but UpdatedAt is still
            // bumped.
            if (t.DraftBody.Length == 0) { t.DraftBody = null; t.DraftAuthor = null; t.DraftUpdatedAt = null; }
            await db.SaveChangesAsync();
            return Results.Ok(await ThreadAsync(db, t, true));
        }).Produces<TicketThreadDto>(StatusCodes.Status200OK).WithSummary("Superadmin: uloží návrh odpovede na schválenie (prázdne telo návrh zmaže)");

        // Schedules the reply instead of mailing it. The response is 202 because delivery happens
        // later.
        group.MapPost("/tickets/{id:guid}/reply", async (Guid id, TicketReplyInput input, AppDbContext db, ClaimsPrincipal me, SupportOptions options) =>
        {
            // LoadAsync returns a tracked entity, so the field changes below are persisted by
            // SaveChangesAsync.
            var t = await LoadAsync(db, id);
            // An e-mail ticket marked do-not-contact, or whose sender cannot be replied to, gets no reply by mail.
            if (t.Source == "email" && (t.DoNotContact || !await InboundSupportMail.CanReplyAsync(db, t.Id)))
                throw ApiException.Conflict("Odosielateľa tejto správy sa nepodarilo overiť alebo ide o automatickú správu. Odpoveď e-mailom je zablokovaná.", "support_unverified_sender");
            // A reply already being dispatched cannot be replaced; this answers 409.
            RequireEditableDelivery(t);
            // An explicit body wins; without one the saved draft is promoted into the scheduled
            // reply.
            var body = (input.Body ?? t.DraftBody ?? "").Trim();
            if (body.Length == 0) throw ApiException.BadRequest("Napíšte odpoveď alebo najprv uložte návrh.");
            // No sendAt schedules it after the undo window — the grace period before it mails.
            var now = DateTime.UtcNow;
            // A SendAt of unspecified kind is taken as UTC unchanged; a local one is converted.
            // Without SendAt the send time is now plus UndoSeconds, so UndoSeconds = 60 schedules
            // it one minute ahead.
            var when = input.SendAt is { } s ? DateTime.SpecifyKind(s.Kind == DateTimeKind.Unspecified ? s : s.ToUniversalTime(), DateTimeKind.Utc) : now.AddSeconds(options.UndoSeconds);
            t.ScheduledBody = body;
            t.ScheduledAuthor = Actor(input.Author, me);
            t.ScheduledSendAt = when;
            t.ScheduledCreatedAt = now;
            // Clearing the dispatch token makes the new schedule count as not yet sending for
            // IsSending.
            t.ScheduledDispatchToken = null;
            // The draft is consumed by scheduling, so a ticket never holds the same text as both
            // draft and scheduled reply.
            t.DraftBody = null; t.DraftAuthor = null; t.DraftUpdatedAt = null;
            t.UpdatedAt = now;
            await db.SaveChangesAsync();
            return Results.Accepted($"/api/admin/support/tickets/{id}", await ThreadAsync(db, t, true));
        }).Produces<TicketThreadDto>(StatusCodes.Status202Accepted).WithSummary("Superadmin: naplánuje odpoveď (bez sendAt = o minútu, dovtedy sa dá zrušiť); odošle ju SupportReplyJob");

        // Cancels the pending reply and moves its text back into the draft, overwriting any draft
        // saved since.
        group.MapDelete("/tickets/{id:guid}/scheduled", async (Guid id, AppDbContext db) =>
        {
            var t = await LoadAsync(db, id);
            // No scheduled reply answers 404; one being dispatched answers 409 via the next check.
            if (t.ScheduledSendAt is null)
                throw ApiException.NotFound("Naplánovaná odpoveď");
            RequireEditableDelivery(t);
            t.DraftBody = t.ScheduledBody;
            t.DraftAuthor = t.ScheduledAuthor;
            t.DraftUpdatedAt = DateTime.UtcNow;
            t.ScheduledBody = null; t.ScheduledAuthor = null; t.ScheduledSendAt = null; t.ScheduledCreatedAt = null;
            t.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(await ThreadAsync(db, t, true));
        }).Produces<TicketThreadDto>(StatusCodes.Status200OK).WithSummary("Superadmin: zruší naplánovanú odpoveď (text sa vráti do návrhu)");

        group.MapPost("/tickets/{id:guid}/status", async (Guid id, TicketStatusInput input, AppDbContext db, ClaimsPrincipal me, SupportOptions options, IServiceProvider sp, ILoggerFactory logs, CancellationToken ct) =>
        {
            // Status is validated against the same three values the admin list sorts on.
            var t = await LoadAsync(db, id);
            if (input.Status is not ("open" or "answered" or "closed"))
                throw ApiException.BadRequest("Stav je open, answered alebo closed.");
            t.Status = input.Status;
            t.UpdatedAt = DateTime.UtcNow;
            // ClosedAt is set only for closed and cleared for any other status, so reopening
            // removes it.
            t.ClosedAt = input.Status == "closed" ? DateTime.UtcNow : null;
            if (input.MarkDoNotContact)
            {
                // Marking it do-not-contact must not discard a pending reply: it goes back into the draft for review.
                RequireEditableDelivery(t);
                t.DoNotContact = true;
                // Only email tickets get their pending reply moved back to the draft. An app
                // ticket keeps it, and when it is sent, SendToRequesterAsync stores it without
                // mailing because DoNotContact is now set.
                if (t.Source == "email" && t.ScheduledBody is not null)
                {
                    t.DraftBody = t.ScheduledBody;
                    t.DraftAuthor = t.ScheduledAuthor;
                    t.DraftUpdatedAt = DateTime.UtcNow;
                    t.ScheduledBody = null;
                    t.ScheduledAuthor = null;
                    t.ScheduledSendAt = null;
                    t.ScheduledCreatedAt = null;
                }
            }
            // Every status change leaves an internal note in the thread, whatever the new status.
            db.Add(new SupportMessage { TicketId = t.Id, Author = Actor(input.Actor, me), Body = "Stav zmenený na " + input.Status, Via = "note", Internal = true });
            await db.SaveChangesAsync(ct);
            // The status and note are already saved before this mail. For an email ticket a
            // delivery failure then answers 503 while the new status stays.
            if (input.NotifyRequester && input.Status == "closed" && !t.DoNotContact)
                await SendToRequesterAsync(sp, options, logs, t,
                    t.Source == "email"
                        ? "Vaša požiadavka bola uzavretá. Ak potrebujete ešte niečo, odpovedzte na tento e-mail."
                        : "Vaša požiadavka bola uzavretá. Ak potrebujete ešte niečo, stačí odpovedať v aplikácii (Help → Podpora).",
                    "team", ct, markAnswered: false);
            return Results.Ok(await ThreadAsync(db, t, true));
        }).Produces<TicketThreadDto>(StatusCodes.Status200OK).WithSummary("Superadmin: zmení stav ticketu (open / answered / closed), voliteľne upovedomí žiadateľa");

        // Internal notes are visible only in the admin thread and are not counted as messages in
        // the DTOs.
        group.MapPost("/tickets/{id:guid}/note", async (Guid id, TicketNoteInput input, AppDbContext db, ClaimsPrincipal me) =>
        {
            var t = await LoadAsync(db, id);
            var body = (input.Body ?? "").Trim();
            if (body.Length == 0) throw ApiException.BadRequest("Napíšte poznámku.");
            db.Add(new SupportMessage { TicketId = t.Id, Author = Actor(input.Author, me), Body = body, Via = "note", Internal = true });
            t.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(await ThreadAsync(db, t, true));
        }).Produces<TicketThreadDto>(StatusCodes.Status200OK).WithSummary("Superadmin: interná poznámka (žiadateľ ju nevidí)");
    }

    /// <summary>
    /// Builds an 8-character reference from random bytes. The alphabet has 32 symbols and 256 is
    /// divisible by 32, so each byte maps evenly. For example, byte 200 gives 200 % 32 = 8, which
    /// is 'i'.
    /// </summary>
    internal static async Task<string> NewRefAsync(AppDbContext db, CancellationToken ct)
    {
        // The alphabet omits l, o, 0 and 1.
        const string Alphabet = "abcdefghijkmnpqrstuvwxyz23456789";
        // Retries up to 10 times when a generated reference already exists, then throws.
        for (var attempt = 0; attempt < 10; attempt++)
        {
            var bytes = RandomNumberGenerator.GetBytes(8);
            var r = new string(bytes.Select(b => Alphabet[b % Alphabet.Length]).ToArray());
            if (!await db.Set<SupportTicket>().AnyAsync(x => x.Ref == r, ct)) return r;
        }
        throw new InvalidOperationException("support ticket ref collision");
    }

    /// <summary>
    /// Returns the trimmed author when given. Otherwise it uses the standard email claim, then a
    /// plain "email" claim, and falls back to "team".
    /// </summary>
    private static string Actor(string? author, ClaimsPrincipal me)
        => string.IsNullOrWhiteSpace(author)
            ? me.FindFirstValue(ClaimTypes.Email) ?? me.FindFirstValue("email") ?? "team"
            : author.Trim();

    /// <summary>
    /// Tracked load for admin routes, with no ownership check; a missing id answers 404.
    /// </summary>
    private static async Task<SupportTicket> LoadAsync(AppDbContext db, Guid id)
        => await db.Set<SupportTicket>().FirstOrDefaultAsync(t => t.Id == id) ?? throw ApiException.NotFound("Ticket");

    private static async Task<(SupportTicket Ticket, User User)> OwnAsync(AppDbContext db, ClaimsPrincipal me, Guid id)
    {
        var user = await UserEndpoints.CurrentAsync(me, db) ?? throw ApiException.Forbidden("Prihláste sa znova.", "user_unknown");
        var t = await db.Set<SupportTicket>().FirstOrDefaultAsync(x => x.Id == id && x.UserId == user.Id) ?? throw ApiException.NotFound("Ticket");
        return (t, user);
    }

    /// <summary>
    /// Builds list DTOs with two batched queries, one for message counts and one for company names,
    /// instead of one query per ticket.
    /// </summary>
    private static async Task<List<TicketDto>> DtosAsync(AppDbContext db, List<SupportTicket> tickets)
    {
        var ids = tickets.Select(t => t.Id).ToList();
        // Counts only non-internal messages. A ticket with none is missing from the dictionary and
        // gets 0 from GetValueOrDefault.
        var counts = await db.Set<SupportMessage>().Where(m => ids.Contains(m.TicketId) && !m.Internal)
            .GroupBy(m => m.TicketId).Select(g => new { Key = g.Key, N = g.Count() })
            .ToDictionaryAsync(x => x.Key, x => x.N);
        var companyIds = tickets.Where(t => t.CompanyId != null).Select(t => t.CompanyId!.Value).Distinct().ToList();
        // Query filters are ignored so a company name resolves even when the current context would
        // filter that company out; an unknown id gives a null name.
        var companies = await db.Companies.IgnoreQueryFilters()
            .Where(c => companyIds.Contains(c.Id)).Select(c => new { c.Id, c.Name })
            .ToDictionaryAsync(c => c.Id, c => c.Name);
        return tickets.Select(t => Dto(t, counts.GetValueOrDefault(t.Id), t.CompanyId is { } cid ? companies.GetValueOrDefault(cid) : null)).ToList();
    }

    private static TicketDto Dto(SupportTicket t, int messages, string? companyName)
        => new(t.Id, t.Ref, t.Email, t.FromName, t.Subject, t.Category, t.Status, t.Source,
               t.CreatedAt, t.UpdatedAt, t.LastMessageAt, t.UserId, t.CompanyId, companyName,
               t.OrganizationId, t.DoNotContact, t.DraftBody != null, t.DraftAuthor, t.ScheduledSendAt, messages);

    /// <summary>
    /// Loads the thread in creation order; internalToo adds internal notes plus the admin-only
    /// envelope, draft and scheduled data.
    /// </summary>
    private static async Task<TicketThreadDto> ThreadAsync(AppDbContext db, SupportTicket t, bool internalToo)
    {
        var all = await db.SupportMessages.AsNoTracking().Where(m => m.TicketId == t.Id && (internalToo || !m.Internal))
            .OrderBy(m => m.CreatedAt)
            .Select(m => new TicketMessageDto(m.Id, m.Author, m.AuthorEmail, m.Body, m.Via, m.Internal, m.CreatedAt, m.EmailedAt))
            .ToListAsync();
        // Envelope and attachment queries run only for the admin view and only when at least one
        // message arrived by email.
        if (internalToo && all.Any(m => m.Via == "email"))
        {
            // Keyed by message id, so each inbound mail row must carry a distinct SupportMessageId
            // or ToDictionaryAsync throws.
            var envelopes = await db.InboundMails.AsNoTracking()
                .Where(x => x.TicketId == t.Id)
                .Select(x => new { x.SupportMessageId, x.Recipient, x.SenderVerified, x.Automated })
                .ToDictionaryAsync(x => x.SupportMessageId);
            var attachments = await db.TicketAttachments.AsNoTracking()
                .Join(db.SupportMessages, attachment => attachment.MessageId, message => message.Id, (attachment, message) => new { attachment, message })
                .Where(h => h.message.TicketId == t.Id)
                .OrderBy(h => h.attachment.Id)
                .Select(h => new { h.attachment.MessageId, File = new TicketFileDto(h.attachment.Id, h.attachment.FileName, h.attachment.ByteCount) })
                .ToListAsync();
            // Attachments are grouped per message in id order; a message without attachments gets
            // an empty list from the lookup.
            var byMessage = attachments.ToLookup(x => x.MessageId, x => x.File);
            // Only messages with a matching inbound envelope get Inbound filled; the others pass
            // through unchanged.
            all = all.Select(m => envelopes.TryGetValue(m.Id, out var e)
                ? m with { Inbound = new IncomingMessageDto(e.Recipient, e.SenderVerified, e.Automated, byMessage[m.Id].ToList()) }
                : m).ToList();
        }
        var companyName = t.CompanyId is { } cid ? await db.Companies
            .IgnoreQueryFilters().Where(c => c.Id == cid).Select(c => c.Name).FirstOrDefaultAsync() : null;
        var draft = internalToo && t.DraftBody != null ? new TicketDraftDto(t.DraftBody, t.DraftAuthor, t.DraftUpdatedAt) : null;
        // Including "who schedules it" and "in how long" lets the staff show the count of the elapsing undo window.
        var scheduled = internalToo && t.ScheduledSendAt is { } at
            ? new TicketScheduledDto(t.ScheduledBody ?? "", t.ScheduledAuthor, at, t.ScheduledCreatedAt ?? at,
                (int)Math.Max(0, (at - DateTime.UtcNow).TotalSeconds), IsSending(t))
            : null;
        // The count excludes internal notes even when they were loaded, matching the count
        // DtosAsync gives.
        return new TicketThreadDto(Dto(t, all.Count(m => !m.Internal), companyName), all, draft, scheduled);
    }

    /// <summary>New request → the team inbox, if that can be addressed and does not loop through our own inbound.</summary>
    private static async Task NotifyTeamAsync(IServiceProvider sp, SupportOptions options, ILoggerFactory logs, SupportTicket t, string body, string what, CancellationToken ct)
    {
        // Skips silently when no team address is set or when that address routes back into the
        // support inbox.
        if (string.IsNullOrWhiteSpace(options.NotifyEmail) || InboundSupportMail.RoutesToInbox(options, options.NotifyEmail)) return;
        var mail = sp.GetService<IMailSender>();
        var mailOptions = sp.GetService<MailOptions>();
        // A mail sender that is not registered or not configured means no notification and no
        // error.
        if (mail == null || mailOptions is not { IsConfigured: true }) return;
        try
        {
            await mail.SendAsync(new MailMessageData(
                [options.NotifyEmail], [],
                $"[briremex.si #{t.Ref}] {what}: {t.Subject}",
                $"{what} od {t.FromName ?? t.Email} <{t.Email}> (kategória {t.Category}):\n\n{body}\n\n"
                    + $"Superadmin: {options.AppUrl.TrimEnd('/')}/admin/support/{t.Id}",
                null, "podpora"), ct);
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, so the caller's saved ticket and response are
            // unaffected.
            logs.CreateLogger("Support").LogWarning(ex, "Support: notification mail for ticket {Ref} failed", t.Ref);
        }
    }

    /// <summary>Back to the requester, from the right address: the inbox it came from (so an answer by mail goes
    ///     into the ticket), or the app's own noreply for those who wrote in the app. scheduled = the
    ///     pending reply is the one being sent and is cleared.</summary>
    public static async Task<SupportMessage> SendToRequesterAsync(IServiceProvider sp, SupportOptions options, ILoggerFactory logs, SupportTicket t, string body, string author, CancellationToken ct, bool scheduled = false, bool markAnswered = true)
    {
        // The ticket's changes are saved through this context, so t must be tracked by it for
        // status and scheduled fields to persist.
        var db = sp.GetRequiredService<AppDbContext>();
        // AuthorEmail is kept only when the author looks like an address. The author "assistant"
        // is recorded with Via "assistant"; every other author with "admin".
        var message = new SupportMessage { TicketId = t.Id, Author = "team", AuthorEmail = author.Contains('@') ? author : null, Body = body, Via = author == "assistant" ? "assistant" : "admin" };
        var mail = sp.GetService<IMailSender>();
        var mailOptions = sp.GetService<MailOptions>();
        var emailTicket = t.Source == "email";
        // DoNotContact counts as unable to send, for app tickets as well.
        var canSend = mail != null && mailOptions?.IsConfigured == true && !t.DoNotContact;
        // An email ticket must be mailed: with no sender, no reply token or a reply that
        // CanReplyAsync refuses, nothing is stored and 503 is returned.
        if (emailTicket && (!canSend || t.EmailReplyToken == null || !await InboundSupportMail.CanReplyAsync(db, t.Id)))
            throw DeliveryUnavailable();
        // An app ticket that cannot be mailed still gets its message stored, just without
        // EmailedAt.
        if (canSend)
        {
            try
            {
                // Email tickets carry the inbox reply address so the requester's answer lands back
                // in the ticket; app tickets get a link back into the app instead.
                var from = emailTicket ? InboundSupportMail.ReplyAddress(t) : null;
                var footer = emailTicket ? "briremex.si – podpora" : $"Odpovedať môžete v aplikácii: {options.AppUrl.TrimEnd('/')}/support/t/{t.Id}\nbriremex.si – podpora";
                await mail!.SendAsync(new MailMessageData(
                    [t.Email], [],
                    $"Re: {t.Subject} [briremex.si #{t.Ref}]",
                    body + "\n\n—\n" + footer,
                    null, "podpora",
                    ReplyTo: from,
                    // A scheduled reply carries an id derived from its own content, so a repeated dispatch of the
                    // same reply is recognised as one message.
                    IdempotencyKey: scheduled && t.ScheduledCreatedAt is { } created ? SubmissionKey(t.Id, created, body) : null), ct);
                // EmailedAt is set only after the sender returns without error.
                message.EmailedAt = DateTime.UtcNow;
            }
            catch (Exception) when (!ct.IsCancellationRequested)
            {
                logs.CreateLogger("Support").LogWarning("Support: reply mail for ticket {Ref} failed", t.Ref);
                if (emailTicket)
                    throw DeliveryUnavailable();
            }
        }
        // One "will be sent at" → one message: only this one leaves, and the scheduled state is cleared.
        if (scheduled)
        {
            // Clears the pending reply only once it has been mailed or, for an app ticket, stored.
            t.ScheduledBody = null; t.ScheduledAuthor = null; t.ScheduledSendAt = null; t.ScheduledCreatedAt = null;
        }
        db.Add(message);
        // markAnswered is true by default; the closing notice passes false so the status stays
        // closed.
        if (markAnswered) t.Status = "answered";
        t.LastMessageAt = t.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync(ct);
        return message;
    }

    /// <summary>
    /// 503 with its own error code, used whenever an email ticket's reply could not be confirmed as
    /// sent.
    /// </summary>
    private static ApiException DeliveryUnavailable()
        => new(StatusCodes.Status503ServiceUnavailable, "Poštová služba zatiaľ nepotvrdila odoslanie správy.", null, null, "support_delivery_unavailable");

    /// <summary>
    /// A reply counts as sending only while a dispatch token is set and its send time is still in
    /// the future.
    /// </summary>
    private static bool IsSending(SupportTicket ticket) => ticket.ScheduledDispatchToken != null && ticket.ScheduledSendAt > DateTime.UtcNow;

    private static void RequireEditableDelivery(SupportTicket ticket)
    {
        if (IsSending(ticket)) throw ApiException.Conflict("Odpoveď sa práve odosiela.", "support_sending");
    }

    /// <summary>Deterministic id derived from the ticket, the time the reply was scheduled and its body, so the
    ///     same scheduled reply always gets the same message id.</summary>
    private static Guid SubmissionKey(Guid ticket, DateTime created, string body)
    {
        // The whole body hashes, so a reply that only differs at the start or the end still gets its own id.
        var fingerprint = SHA256.HashData(Encoding.UTF8.GetBytes(FormattableString.Invariant($"{ticket:N}/{created.Ticks}/{body}")));
        // Sets the version nibble to 8 and the variant bits to 10, as the UUID format defines for
        // custom layouts. The rest stays hash output.
        fingerprint[6] = (byte)((fingerprint[6] & 0x0F) | 0x80);
        fingerprint[8] = (byte)((fingerprint[8] & 0x3F) | 0x80);
        // Reads the first 16 hash bytes in big-endian order, so the textual GUID follows the byte
        // order of the hash.
        return new Guid(fingerprint.AsSpan(0, 16), bigEndian: true);
    }
}
