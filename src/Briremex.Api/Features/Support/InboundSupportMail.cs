/*
 * Accepts inbound email pushed over HTTP, authenticates it with an HMAC over relay headers, and
 * files it as a support ticket message. Receive checks the secret, the headers, the timestamp
 * window, the signature, the content type and the size, then takes one of two slots and calls
 * Store. Store buffers the body and checks it against the signed digest. It then drops
 * redeliveries by a delivery key, parses the MIME through Parse and, for verified senders, threads
 * the mail onto a ticket via FindThread. Ticket, message, delivery record and attachments are
 * saved in one SaveChangesAsync.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.EntityFrameworkCore;
using Sentry;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;
using MimeKit;
using MimeKit.Text;

namespace Briremex.Api.Features.Support;

public static class InboundSupportMail
{
    /// <summary>
    /// At most two Store calls run at once per process; WaitAsync(0) means a third request gets 503
    /// at once instead of queueing.
    /// </summary>
    private static readonly SemaphoreSlim Slots = new(2);
    private static readonly ParserOptions MimeOptions = new() { MaxMimeDepth = 24, MaxAddressGroupDepth = 4 };
    /// <summary>
    /// The limit is checked against Content-Length and again while reading, since the header may be
    /// absent.
    /// </summary>
    const int MaxBytes = 25 * 1024 * 1024;
    const int MaxBodyText = 20000;
    private const string Domain = "briremex.example";

    /// <summary>
    /// Only lowercase hex of the exact length passes, so an uppercase signature or digest is
    /// rejected.
    /// </summary>
    static bool Hex(string s, int length) => s.Length == length && s.All(c => c is >= 'a' and <= 'f' or >= '0' and <= '9');
    static string Hash(ReadOnlySpan<byte> b) => Convert.ToHexStringLower(SHA256.HashData(b));
    /// <summary>
    /// A missing or repeated header yields "", which later validation rejects for every field
    /// except the envelope sender.
    /// </summary>
    static string H(string key, HttpRequest request) => request.Headers.TryGetValue("X-Briremex-Mail-" + key, out var v) && v.Count == 1 ? v.ToString() : "";
    /// <summary>
    /// Echoes the content digest on both a fresh store (201) and a recognised redelivery (200).
    /// </summary>
    static IResult Done(int status, HttpRequest request, string digest)
    {
        request.HttpContext.Response.Headers["X-Briremex-Mail-Accepted"] = digest;
        return Results.StatusCode(status);
    }

    /// <summary>
    /// Local part is "t-" + Ref + "." + 32-hex token; with an 8-character Ref that is 2+8+1+32 = 43
    /// characters, the shape FindThread checks.
    /// </summary>
    internal static string ReplyAddress(SupportTicket ticket) => $"t-{ticket.Ref}.{ticket.EmailReplyToken}@{Domain}";
    public static async Task<IResult> Receive(HttpRequest request, AppDbContext db, SupportOptions options, TimeProvider clock, CancellationToken ct)
    {
        // A secret under 32 UTF-8 bytes disables the endpoint; RoutesToInbox uses the same
        // threshold.
        if (Encoding.UTF8.GetByteCount(options.InboundSecret) < 32) return Results.StatusCode(StatusCodes.Status503ServiceUnavailable);
        var ts = H("Timestamp", request);
        var from = H("From", request);
        var to = H("To", request);
        var auth = H("Auth", request);
        var digest = H("Content-SHA256", request);
        var signature = H("Signature", request);
        var now = clock.GetUtcNow();
        var valid = long.TryParse(ts, System.Globalization.NumberStyles.None,
            System.Globalization.CultureInfo.InvariantCulture, out var sentAt);
        // NumberStyles.None rejects signs and whitespace; with now = 1000, a timestamp of 600 or
        // 1400 falls outside ±300 seconds and gets 401.
        if (!valid || sentAt < now.ToUnixTimeSeconds() - 300 || sentAt > now.ToUnixTimeSeconds() + 300
            || !Hex(digest, 64) || !Hex(signature, 64) || auth is not ("pass" or "unverified")
            || !Envelope(from, allowEmpty: true) || !Envelope(to, allowEmpty: false)
            || !to.EndsWith("@" + Domain, StringComparison.OrdinalIgnoreCase)) return Results.Unauthorized();
        // The body is covered only through the digest, which Store recomputes; no signed field can
        // hold a newline, so fields cannot shift between lines.
        var payload = Encoding.UTF8.GetBytes($"{ts}\n{from}\n{to}\n{auth}\n{digest}");
        var expected = HMACSHA256.HashData(Encoding.UTF8.GetBytes(options.InboundSecret), payload);
        // The signature is already 64 hex characters, so FromHexString yields 32 bytes for the
        // fixed-time compare.
        if (!CryptographicOperations.FixedTimeEquals(expected, Convert.FromHexString(signature))) return Results.Unauthorized();
        if (!string.Equals(request.ContentType?.Split(';')[0].Trim(), "message/rfc822", StringComparison.OrdinalIgnoreCase)) return Results.StatusCode(StatusCodes.Status415UnsupportedMediaType);
        if (request.ContentLength > MaxBytes) return Results.StatusCode(StatusCodes.Status413PayloadTooLarge);
        if (!await Slots.WaitAsync(0, ct)) return Results.StatusCode(StatusCodes.Status503ServiceUnavailable);
        try { return await Store(request, db, now, from, to, auth, digest, ct); } finally { Slots.Release(); }
    }

    private static async Task<IResult> Store(HttpRequest request, AppDbContext db, DateTimeOffset now, string from,
        string to, string auth, string digest, CancellationToken ct)
    {
        await using var raw = new MemoryStream();
        var chunk = new byte[64 * 1024]; int n;
        while ((n = await request.Body.ReadAsync(chunk, ct)) > 0)
        {
            if (raw.Length + n > MaxBytes) return Results.StatusCode(StatusCodes.Status413PayloadTooLarge);
            raw.Write(chunk, 0, n);
        }
        // GetBuffer avoids a copy, but its array can be longer than the data, so the span is cut
        // to Length.
        if (!string.Equals(Hash(raw.GetBuffer().AsSpan(0, (int)raw.Length)), digest, StringComparison.Ordinal))
            return Results.Unauthorized();
        // The same message redelivered to the same recipient gives the same key and returns 200
        // without new rows; each recipient gets its own record.
        var key = Hash(Encoding.UTF8.GetBytes($"{auth}\n{from}\n{to.ToLowerInvariant()}\n{digest}"));
        if (await db.InboundMails.AnyAsync(x => x.DeliveryKey == key, ct)) return Done(StatusCodes.Status200OK, request, digest);
        // Rewind after hashing so MimeKit reads from the start.
        raw.Position = 0;
        var email = Parse(raw);
        // Verified needs both a relay "pass" and a single valid From mailbox taken from the
        // message headers, not the envelope.
        var address = email.Author?.Address; var verified = auth == "pass" && address != null;
        // An empty or "<>" envelope sender, as bounces use, counts as automated.
        var automated = email.Automated || from is "" or "<>";
        var ticket = verified && !automated ? await FindThread(db, to, address!, ct) : null;
        if (ticket == null)
        {
            // Unverified or automated mail opens a ticket marked DoNotContact; its Email falls
            // back to the envelope sender, or "" for "<>".
            ticket = new SupportTicket { Ref = await SupportEndpoints.NewRefAsync(db, ct),
                EmailReplyToken = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16)), Source = "email",
                Email = address ?? (from == "<>" ? "" : from),
                FromName = Clean(email.Author?.Name, 160), Subject = email.Subject, Category = "ine",
                DoNotContact = !verified || automated, CreatedAt = now.UtcDateTime };
            db.SupportTickets.Add(ticket);
        }
        // An existing ticket is reopened and its timestamps moved to now.
        ticket.Status = "open"; ticket.ClosedAt = null; ticket.UpdatedAt = ticket.LastMessageAt = now.UtcDateTime;
        var message = new SupportMessage { TicketId = ticket.Id, Author = address ?? from, AuthorEmail = address,
            Body = email.Body, Via = "email", CreatedAt = now.UtcDateTime };
        db.SupportMessages.Add(message);
        db.InboundMails.Add(new InboundMail { TicketId = ticket.Id, SupportMessageId = message.Id, DeliveryKey = key,
            Sender = from, Recipient = to, SenderVerified = verified, Automated = automated,
            MessageId = email.Id == null ? null : Clean(email.Id, 998), CreatedAt = now.UtcDateTime });
        foreach (var file in email.Files)
            db.TicketAttachments.Add(new TicketAttachment { MessageId = message.Id, FileName = file.FileName,
                ContentType = file.ContentType, Content = file.Content, ByteCount = file.Content.Length });
        // A unique-key clash from a concurrent delivery of the same mail is reported as a
        // duplicate; any other failure is rethrown after the tracker is cleared.
        try { await db.SaveChangesAsync(ct); } catch (DbUpdateException)
        {
            db.ChangeTracker.Clear();
            if (await db.InboundMails.AnyAsync(x => x.DeliveryKey == key, ct)) return Done(StatusCodes.Status200OK, request, digest);
            throw;
        }
        return Done(StatusCodes.Status201Created, request, digest);
    }

    private static async Task<SupportTicket?> FindThread(AppDbContext db, string to, string address, CancellationToken ct)
    {
        // Receive already required "@" + Domain at the end, so LastIndexOf finds an "@".
        var local = to[..to.LastIndexOf('@')].ToLowerInvariant();
        // Example: "t-ab12cd34." followed by 32 hex digits passes; a token with uppercase letters
        // fails because the whole local part was lowercased and Hex needs lowercase.
        if (local.Length != 43 || !local.StartsWith("t-", StringComparison.Ordinal) || local[10] != '.' || !Hex(local[11..], 32)) return null;
        var reference = local[2..10];
        // Only email-sourced tickets without a linked user can be threaded.
        var ticket = await db.SupportTickets.SingleOrDefaultAsync(
            x => x.Ref == reference && x.Source == "email" && x.UserId == null, ct);
        var expected = ticket?.EmailReplyToken;
        // Any mismatch (DoNotContact, a different sender address, a wrong token) returns null and
        // Store opens a new ticket.
        return expected != null && expected.Length == 32 && ticket is { DoNotContact: false }
               && string.Equals(address, ticket.Email, StringComparison.OrdinalIgnoreCase)
               && CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(local[11..]), Encoding.ASCII.GetBytes(expected))
            ? ticket : null;
    }

    /// <summary>
    /// A cheap line scan run before MimeKit: more than 256 lines starting with "--", or over 64 KiB
    /// of header lines in one part, skips parsing. Header bytes count from each boundary line to
    /// the first blank line and reset at every boundary.
    /// </summary>
    private static bool CanPreview(ReadOnlySpan<byte> raw)
    {
        int boundaries = 0, partBytes = 0; bool header = true;
        while (!raw.IsEmpty)
        {
            int end = raw.IndexOf((byte)'\n');
            var line = end < 0 ? raw : raw[..end]; raw = end < 0 ? default : raw[(end + 1)..];
            if (line.StartsWith("--"u8))
            {
                if (++boundaries > 256) return false;
                header = true; partBytes = 0;
            }
            else if (line.IsEmpty || line.SequenceEqual("\r"u8)) header = false;
            else if (header && (partBytes += line.Length + 1) > 65536) return false;
        }
        return true;
    }

    /// <summary>
    /// Turns HTML into text: content between style, script or head tags is dropped, http(s) links
    /// keep their target, and block tags start a new line.
    /// </summary>
    static string ReadHtml(string html)
    {
        using var reader = new StringReader(html);
        var tokenizer = new HtmlTokenizer(reader) { DecodeCharacterReferences = true };
        var text = new System.Text.StringBuilder();
        bool unsafeTag = false; string? linkDestination = null;
        while (tokenizer.ReadNextToken(out var token))
        {
            if (token is HtmlTagToken tag)
            {
                if (tag.Name is "style" or "script" or "head") unsafeTag = !tag.IsEndTag;
                if (!unsafeTag && tag.Name == "a")
                {
                    if (tag.IsEndTag && linkDestination != null) text.Append(" (").Append(linkDestination).Append(')');
                    if (!tag.IsEndTag && tag.Attributes.TryGetValue(HtmlAttributeId.Href, out var href)
                        && Uri.TryCreate(href.Value, UriKind.Absolute, out var destination)
                        && destination.Scheme is "https" or "http"
                        && !href.Value.Any(char.IsControl))
                        linkDestination = href.Value;
                    else linkDestination = null;
                }
                if (!unsafeTag && tag.Name is "br" or "p" or "div" or "li" or "tr") text.AppendLine();
            }
            else if (!unsafeTag && token.Kind == HtmlTokenKind.Data && token is HtmlDataToken data)
                text.Append(data.Data);
        }
        return text.ToString();
    }

    /// <summary>
    /// Whenever parsing is skipped or fails, OriginalOnly is returned with no author, so Store
    /// never treats such mail as verified.
    /// </summary>
    static Email Parse(MemoryStream raw)
    {
        // ToArray copies the whole stream regardless of its position.
        MailAttachment Original() => new("povodna-sprava.eml", raw.ToArray(), "message/rfc822");
        Email OriginalOnly() => new(null, null, "(pôvodná e-mailová správa)",
            "Originál správy je uložený v prílohe.", false, [Original()]);
        if (!CanPreview(raw.GetBuffer().AsSpan(0, (int)raw.Length))) return OriginalOnly();
        try
        {
            // With persistent: true, part content is read from raw on demand, so raw must stay
            // open while parts are decoded below.
            using var message = MimeMessage.Load(MimeOptions, raw, persistent: true);
            var fromHeaders = message.Headers.Where(h => h.Id == HeaderId.From).ToList();
            // An author is kept only for exactly one From header holding one bare address; a
            // display-name form fails Envelope.
            var author = fromHeaders.Count == 1 && message.From.Count == 1 && message.From[0] is MailboxAddress author1
                && Envelope(author1.Address, allowEmpty: false) ? author1 : null;
            var subject = Clean(message.Subject, 200);
            // && binds tighter than ||: Auto-Submitted other than "no", or a top-level
            // multipart/report, marks the mail automated.
            var automated = message.Headers["Auto-Submitted"] != null
                && !message.Headers["Auto-Submitted"]!.Equals("no", StringComparison.OrdinalIgnoreCase)
                || message.Body?.ContentType.IsMimeType("multipart", "report") == true;
            var body = message.TextBody;
            bool untrusted = false;
            // An HTML-only body causes the original to be attached; HTML over 512 K characters is
            // not converted and ends with the placeholder body.
            if (string.IsNullOrWhiteSpace(body) && message.HtmlBody is { Length: > 0 } html)
            {
                untrusted = true;
                if (html.Length <= 512 * 1024) body = ReadHtml(html);
            }
            body = (body ?? "").Replace("\0", "").Trim();
            if (body.Length > MaxBodyText) { body = Clip(body, MaxBodyText); untrusted = true; }
            var files = new List<MailAttachment>(); int texts = 0;
            foreach (var p in message.BodyParts)
            {
                // Unnamed inline plain or HTML parts are body text, not files; finding more than
                // one attaches the original.
                if (p is TextPart { IsAttachment: false } text && string.IsNullOrWhiteSpace(text.FileName)
                    && (text.IsHtml || text.IsPlain))
                {
                    if (++texts > 1) untrusted = true;
                    continue;
                }
                // The 65th file or a part that is not a MimePart stops the loop; break drops the
                // remaining parts, and the original is attached.
                if (files.Count >= 64 || p is not MimePart file) { untrusted = true; break; }
                // Directory parts are stripped: "a\\b/c.pdf" becomes "c.pdf".
                var originalName = (file.FileName ?? "").Replace('\\', '/').Split('/')[^1];
                var safe = Clean(originalName, 180); if (string.IsNullOrWhiteSpace(safe) || safe is "." or "..") safe = $"priloha-{files.Count + 1}";
                using var bytes = new MemoryStream();
                file.Content?.DecodeTo(bytes);
                files.Add(new(safe, bytes.ToArray(), Clean(file.ContentType.MimeType, 255)));
            }
            // The raw .eml is attached whenever text was clipped, parts were skipped or the body
            // came from HTML.
            if (untrusted) files.Add(Original());
            var id = message.Headers[HeaderId.MessageId]?.Trim();
            return new(id is { Length: > 0 } ? id : null, author, subject.Length > 0 ? subject : "(bez predmetu)",
                body.Length > 0 ? body : "(správa bez textovej časti)", automated, files);
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException or NotSupportedException or InvalidDataException)
        {
            // Only these parse exception types fall back; any other propagates to the caller.
            return OriginalOnly();
        }
    }

    private sealed record Email(string? Id, MailboxAddress? Author, string Subject, string Body,
        bool Automated, List<MailAttachment> Files);

    /// <summary>
    /// With max 5 and value[4] a high surrogate, 4 characters are kept so no pair is split.
    /// </summary>
    private static string Clip(string value, int max)
    {
        if (value.Length <= max) return value;
        var end = char.IsHighSurrogate(value[max - 1]) ? max - 1 : max;
        return value[..end];
    }

    /// <summary>
    /// Null becomes ""; after trimming and clipping, every control character, newlines included,
    /// becomes a space.
    /// </summary>
    private static string Clean(string? s, int max) => new(Clip((s ?? "").Trim(), max).Select(c => char.IsControl(c) ? ' ' : c).ToArray());

    /// <summary>
    /// A value passes only if MimeKit parses it back to exactly the same address, so "Name
    /// &lt;a@b&gt;" fails.
    /// </summary>
    static bool Envelope(string value, bool allowEmpty)
    {
        if (value is "" or "<>") return allowEmpty;
        return value.Length <= 320 && !value.Any(char.IsControl)
            && MailboxAddress.TryParse(value, out var mb) && string.Equals(mb.Address, value, StringComparison.Ordinal);
    }

    /// <summary>
    /// Unlike Envelope, this accepts display-name forms, only checking the parsed address's domain.
    /// </summary>
    internal static bool RoutesToInbox(SupportOptions options, string mailbox) =>
        Encoding.UTF8.GetByteCount(options.InboundSecret) >= 32
        && MailboxAddress.TryParse(mailbox, out var address)
        && address.Address.EndsWith("@" + Domain, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// True once any verified, non-automated mail has been recorded for the ticket.
    /// </summary>
    internal static Task<bool> CanReplyAsync(AppDbContext db, Guid ticketId) => db.InboundMails.AnyAsync(
        x => x.TicketId == ticketId && x.SenderVerified && !x.Automated);
}
