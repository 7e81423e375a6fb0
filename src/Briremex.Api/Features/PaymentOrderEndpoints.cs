/*
 * Serves the payment-order API for the current company. Orders are created and edited as drafts;
 * Apply validates and rebuilds their lines, and DetailAsync and ToDto read them back. Orders can
 * be suggested from unpaid received documents, exported as pain.001.001.03 XML and settled. Status
 * moves from Draft to Exported on the first SEPA download and to Settled on request, and only
 * drafts may be edited or deleted. IBAN checks, SEPA text cleanup and symbol packing are helpers
 * shared by validation and export.
 */
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Príkazy na úhradu: platby záväzkov z bankového účtu firmy, návrh platieb, export do SEPA XML
/// (pain.001.001.03) a vysporiadanie.</summary>
public static class PaymentOrderEndpoints
{
    public static void MapPaymentOrders(this RouteGroupBuilder g)
    {
        var po = g.MapGroup("/payment-orders");

        // Filters are optional and combine. From and to are inclusive, and the search term matches
        // the order number, the note, or any line's partner name or document number.
        po.MapGet("", async (HttpRequest req, PaymentOrderStatus? status, DateOnly? from, DateOnly? to, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var q = ListQuery.From(req);
            var query = db.PaymentOrders.Include(x => x.Lines).AsQueryable();
            if (status is { } s) query = query.Where(x => x.Status == s);
            if (from is { } f) query = query.Where(x => x.Date >= f);
            if (to is { } t) query = query.Where(x => x.Date <= t);
            if (!string.IsNullOrWhiteSpace(q.Search))
            {
                var term = q.Search.Trim();
                query = query.Where(x => x.Number.Contains(term) || (x.Note != null && x.Note.Contains(term))
                    || x.Lines.Any(l => l.PartnerName.Contains(term) || (l.DocumentNumber != null && l.DocumentNumber.Contains(term))));
            }
            // The total is counted on the filtered query before paging, so the client gets the
            // full match count alongside one page sorted newest first.
            var total = await query.CountAsync();
            var page = await query.OrderByDescending(x => x.Date).ThenByDescending(x => x.Number)
                .Skip(q.Skip).Take(q.Take).ToListAsync();
            // All bank account names are loaded once and looked up per row, so an order whose
            // account is gone shows an empty name.
            var accounts = await AccountNamesAsync(db);
            return Results.Ok(new Paged<PaymentOrderDto>(page.Select(x => ToDto(x, accounts)).ToList(), total, q.Page, q.Take));
        }).Produces<Paged<PaymentOrderDto>>();

        po.MapPost("", async (PaymentOrderInput input, AppDbContext db, ICompanyContext cc, DocumentService docs) =>
        {
            var companyId = cc.RequireCompany();
            await RequireBankAccountAsync(db, input.BankAccountId);
            // The number comes from the payment-order document numbering for the year of the order
            // date; Apply then validates the input and adds the lines.
            var x = new PaymentOrder
            {
                CompanyId = companyId, Status = PaymentOrderStatus.Draft, CreatedAt = DateTime.UtcNow,
                Number = await docs.NextNumberAsync(DocumentType.PaymentOrder, input.Date.Year, null, input.Date),
            };
            Apply(x, input);
            db.PaymentOrders.Add(x);
            await db.SaveChangesAsync();
            return Results.Created($"/api/payment-orders/{x.Id}", await DetailAsync(db, x));
        }).Produces<PaymentOrderDto>(StatusCodes.Status201Created);

        po.MapGet("/suggest", async (DateOnly? asOf, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // Without asOf, the suggestion covers documents due up to seven days after the
            // server's local date.
            var date = asOf ?? DateOnly.FromDateTime(DateTime.Today).AddDays(7);
            return Results.Ok(await SuggestAsync(db, date));
        }).Produces<PaymentOrderSuggestion>();

        po.MapGet("/{id:guid}", async (Guid id, AppDbContext db) =>
            Results.Ok(await DetailAsync(db, await LoadAsync(db, id)))).Produces<PaymentOrderDto>();

        po.MapPut("/{id:guid}", async (Guid id, PaymentOrderInput input, AppDbContext db) =>
        {
            var x = await LoadAsync(db, id);
            EnsureDraft(x, "upraviť");
            await RequireBankAccountAsync(db, input.BankAccountId);
            // Editing replaces every line: the old ones are removed, Apply creates new ones, and
            // each is marked Added so SaveChanges inserts it. If Apply throws on invalid input,
            // nothing is saved.
            db.PaymentOrderLines.RemoveRange(x.Lines);
            x.Lines.Clear();
            Apply(x, input);
            foreach (var l in x.Lines) db.Entry(l).State = EntityState.Added;
            await db.SaveChangesAsync();
            return Results.Ok(await DetailAsync(db, x));
        }).Produces<PaymentOrderDto>();

        po.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await LoadAsync(db, id);
            EnsureDraft(x, "zmazať");
            db.PaymentOrderLines.RemoveRange(x.Lines);
            db.PaymentOrders.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        }).Produces(StatusCodes.Status204NoContent);

        po.MapGet("/{id:guid}/sepa", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            var x = await LoadAsync(db, id);
            // An order with no lines can exist as a draft but cannot be exported. Every recipient
            // IBAN is checked again, and the error names each bad line by number and partner.
            if (x.Lines.Count == 0) throw ApiException.BadRequest("Príkaz na úhradu nemá žiadne platby.");
            var company = await db.Companies.FindAsync(cc.RequireCompany()) ?? throw ApiException.NotFound("Firma");
            var account = await db.BankAccounts.FindAsync(x.BankAccountId) ?? throw ApiException.NotFound("Bankový účet");
            if (string.IsNullOrWhiteSpace(account.Iban))
                throw ApiException.BadRequest("Bankový účet príkazu nemá IBAN.");
            var bad = x.Lines.Where(l => !Iban.IsValid(l.Iban)).Select(l => $"{l.LineNo}. {l.PartnerName}").ToList();
            if (bad.Count > 0)
                throw ApiException.BadRequest("Neplatný IBAN príjemcu: " + string.Join(", ", bad) + ".");
            var xml = Pain001(x, company, account);
            // Only the first export from a draft changes the status and stamps ExportedAt; later
            // downloads rebuild the XML with a new message id but leave the order unchanged.
            if (x.Status == PaymentOrderStatus.Draft)
            {
                x.Status = PaymentOrderStatus.Exported;
                x.ExportedAt = DateTime.UtcNow;
                await db.SaveChangesAsync();
            }
            return Results.File(Encoding.UTF8.GetBytes(xml), "application/xml", $"{FileName(x.Number)}.xml");
        }).Produces<Stream>(StatusCodes.Status200OK, "application/xml");

        po.MapPost("/{id:guid}/settle", async (Guid id, AppDbContext db) =>
        {
            var x = await LoadAsync(db, id);
            // Settling is refused only for an already settled order, so both a draft and an
            // exported order can be settled.
            if (x.Status == PaymentOrderStatus.Settled)
                throw ApiException.Conflict("Príkaz na úhradu je už vysporiadaný.");
            x.Status = PaymentOrderStatus.Settled;
            await db.SaveChangesAsync();
            return Results.Ok(await DetailAsync(db, x));
        }).Produces<PaymentOrderDto>();
    }

    /// <summary>
    /// Lines are always included because detail, edit, export and delete all work on them; an
    /// unknown id becomes a not-found error.
    /// </summary>
    private static async Task<PaymentOrder> LoadAsync(AppDbContext db, Guid id) =>
        await db.PaymentOrders.Include(x => x.Lines).FirstOrDefaultAsync(x => x.Id == id)
        ?? throw ApiException.NotFound("Príkaz na úhradu");

    private static void EnsureDraft(PaymentOrder x, string action)
    {
        if (x.Status != PaymentOrderStatus.Draft)
            throw ApiException.Conflict($"Exportovaný alebo vysporiadaný príkaz na úhradu nemožno {action}.");
    }

    /// <summary>
    /// Only checks that the account exists; DetailAsync reports its currency later as a warning
    /// rather than rejecting it.
    /// </summary>
    private static async Task RequireBankAccountAsync(AppDbContext db, Guid id)
    {
        if (!await db.BankAccounts.AnyAsync(b => b.Id == id))
            throw ApiException.BadRequest("Bankový účet neexistuje.");
    }

    /// <summary>
    /// Validates everything before touching the entity and reports all problems at once, keyed by
    /// field path such as lines[2].iban. A null line list counts as no lines. Line numbers restart
    /// at 1 in input order, and optional texts go through N, so blank strings become null.
    /// </summary>
    private static void Apply(PaymentOrder x, PaymentOrderInput i)
    {
        var errors = new Dictionary<string, string[]>();
        if (i.DueDate < i.Date) errors["dueDate"] = ["Dátum splatnosti nemôže byť pred dátumom príkazu."];
        for (var k = 0; k < (i.Lines?.Count ?? 0); k++)
        {
            var l = i.Lines![k];
            if (string.IsNullOrWhiteSpace(l.PartnerName)) errors[$"lines[{k}].partnerName"] = ["Príjemca je povinný."];
            if (!Iban.IsValid(l.Iban)) errors[$"lines[{k}].iban"] = ["Neplatný IBAN."];
            if (l.Amount <= 0) errors[$"lines[{k}].amount"] = ["Suma musí byť väčšia ako 0."];
        }
        if (errors.Count > 0) throw ApiException.Validation(errors);

        x.BankAccountId = i.BankAccountId;
        x.Date = i.Date;
        x.DueDate = i.DueDate;
        x.Note = N(i.Note);
        var lineNo = 1;
        foreach (var l in i.Lines ?? [])
            x.Lines.Add(new PaymentOrderLine
            {
                Id = Guid.CreateVersion7(), PaymentOrderId = x.Id, LineNo = lineNo++,
                DocumentId = l.DocumentId, PartnerName = l.PartnerName.Trim(),
                Iban = Iban.Normalize(l.Iban), Bic = N(l.Bic)?.ToUpperInvariant(), Amount = Money.R2(l.Amount),
                VariableSymbol = N(l.VariableSymbol), ConstantSymbol = N(l.ConstantSymbol), SpecificSymbol = N(l.SpecificSymbol),
                Message = N(l.Message),
            });
    }

    /// <summary>
    /// Blank or whitespace-only text becomes null; anything else is trimmed.
    /// </summary>
    private static string? N(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    private static async Task<Dictionary<Guid, string>> AccountNamesAsync(AppDbContext db) =>
        await db.BankAccounts.ToDictionaryAsync(b => b.Id, b => b.Name);

    /// <summary>
    /// Builds the detail view with warnings for a missing bank account, for an account not in EUR,
    /// and for each document that appears on more than one line. For example, two lines pointing to
    /// one invoice give one warning. Warnings are null when there are none.
    /// </summary>
    private static async Task<PaymentOrderDto> DetailAsync(AppDbContext db, PaymentOrder x)
    {
        // čísla dokladov sa dopĺňajú z dokladov (po prečíslovaní platí aktuálne číslo)
        var ids = x.Lines.Where(l => l.DocumentId != null).Select(l => l.DocumentId!.Value).ToList();
        // Line document numbers are refreshed from the documents themselves, so a renumbered
        // document shows its current number; lines whose document no longer exists keep the stored
        // number.
        if (ids.Count > 0)
        {
            var numbers = await db.Documents.Where(d => ids.Contains(d.Id)).ToDictionaryAsync(d => d.Id, d => d.Number);
            foreach (var l in x.Lines)
                if (l.DocumentId is { } did && numbers.TryGetValue(did, out var n)) l.DocumentNumber = n;
        }
        var warnings = new List<string>();
        var account = await db.BankAccounts.FindAsync(x.BankAccountId);
        if (account is null) warnings.Add("Bankový účet príkazu neexistuje.");
        else if (account.Currency != "EUR") warnings.Add($"Bankový účet je v mene {account.Currency} – SEPA príkaz je v EUR.");
        foreach (var dup in x.Lines.Where(l => l.DocumentId != null).GroupBy(l => l.DocumentId).Where(g => g.Count() > 1))
            warnings.Add($"Doklad {dup.First().DocumentNumber} je v príkaze viackrát.");
        var accounts = account is null ? new Dictionary<Guid, string>() : new() { [account.Id] = account.Name };
        return ToDto(x, accounts, warnings.Count > 0 ? warnings : null);
    }

    /// <summary>
    /// Lines are listed by LineNo, and the total is the sum of line amounts passed through
    /// Money.R2.
    /// </summary>
    private static PaymentOrderDto ToDto(PaymentOrder x, IReadOnlyDictionary<Guid, string> accounts, List<string>? warnings = null) => new(
        x.Id, x.Number, x.BankAccountId, accounts.GetValueOrDefault(x.BankAccountId) ?? "",
        x.Date, x.DueDate, x.Status,
        x.Lines.OrderBy(l => l.LineNo).Select(l => new PaymentOrderLineDto(l.Id, l.LineNo, l.DocumentId, l.DocumentNumber,
            l.PartnerName, l.Iban, l.Bic, l.Amount, l.VariableSymbol, l.ConstantSymbol, l.SpecificSymbol, l.Message)).ToList(),
        Money.R2(x.Lines.Sum(l => l.Amount)), x.ExportedAt, x.Note, warnings);

    /// <summary>Návrh platieb: neuhradené došlé faktúry a preddavkové faktúry splatné do dátumu, ktoré ešte
    /// nie sú v nevysporiadanom príkaze; IBAN z dokladu, inak z partnera.</summary>
    public static async Task<PaymentOrderSuggestion> SuggestAsync(AppDbContext db, DateOnly asOf)
    {
        // Documents already on a draft or exported order are excluded. Once an order is settled,
        // its documents can be suggested again if they still show an unpaid remainder.
        var pending = await db.PaymentOrders.Where(o => o.Status != PaymentOrderStatus.Settled)
            .SelectMany(o => o.Lines).Where(l => l.DocumentId != null).Select(l => l.DocumentId!.Value).ToListAsync();
        // A document without a due date is judged by its issue date. The remainder, TotalGross
        // minus PaidAmount, must be positive: for example, 120.00 gross with 20.00 paid suggests
        // 100.00.
        var docs = await db.Documents
            .Where(d => (d.Type == DocumentType.ReceivedInvoice || d.Type == DocumentType.ReceivedProforma)
                && (d.Status == DocumentStatus.Issued || d.Status == DocumentStatus.Posted)
                && d.TotalGross > d.PaidAmount
                && (d.DueDate ?? d.IssueDate) <= asOf)
            .OrderBy(d => d.DueDate).ThenBy(d => d.Number)
            .ToListAsync();
        docs = docs.Where(d => !pending.Contains(d.Id)).ToList();
        var partnerIds = docs.Where(d => d.PartnerId != null).Select(d => d.PartnerId!.Value).Distinct().ToList();
        var partners = await db.Partners.Where(p => partnerIds.Contains(p.Id)).ToDictionaryAsync(p => p.Id);
        var lines = new List<PaymentOrderLineDto>();
        foreach (var d in docs)
        {
            var p = d.PartnerId is { } pid ? partners.GetValueOrDefault(pid) : null;
            // Suggested lines have no Id yet and are numbered in due-date order. The name and IBAN
            // prefer the document's own values over the partner's, the BIC comes only from the
            // partner, and the message is the external number or else the document number.
            lines.Add(new PaymentOrderLineDto(null, lines.Count + 1, d.Id, d.Number,
                d.PartnerName ?? p?.Name ?? "", Iban.Normalize(d.SupplierIban ?? p?.Iban ?? ""), p?.Bic,
                Money.R2(d.TotalGross - d.PaidAmount), d.VariableSymbol, d.ConstantSymbol, d.SpecificSymbol,
                d.ExternalNumber ?? d.Number));
        }
        return new PaymentOrderSuggestion(asOf, lines);
    }

    // ----- SEPA pain.001.001.03 -----

    private static readonly XNamespace Pain = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03";

    /// <summary>SEPA úhrada (Customer Credit Transfer Initiation) – jedna dávka za príkaz, platba za riadok.</summary>
    public static string Pain001(PaymentOrder x, Company company, BankAccount account)
    {
        // Builds one PmtInf block for the whole order, so the group header and the block carry the
        // same count and control sum. The debtor bank uses Bic, then Swift, else Othr with
        // NOTPROVIDED. Elements built as null, such as a missing creditor BIC or message, are left
        // out of the XML.
        var inv = CultureInfo.InvariantCulture;
        string Amt(decimal a) => a.ToString("0.00", inv);
        var lines = x.Lines.OrderBy(l => l.LineNo).ToList();
        var total = lines.Sum(l => l.Amount);
        // The message id joins the order number and the UTC time to the second, cut to 35
        // characters, so repeated exports get distinct ids unless they fall in the same second.
        var msgId = Text($"{x.Number}-{DateTime.UtcNow:yyyyMMddHHmmss}", 35);
        XElement Party(string name) => new(Pain + "Nm", Text(name, 70));
        var doc = new XDocument(new XDeclaration("1.0", "UTF-8", null),
            new XElement(Pain + "Document",
                new XElement(Pain + "CstmrCdtTrfInitn",
                    new XElement(Pain + "GrpHdr",
                        new XElement(Pain + "MsgId", msgId),
                        new XElement(Pain + "CreDtTm", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", inv)),
                        new XElement(Pain + "NbOfTxs", lines.Count),
                        new XElement(Pain + "CtrlSum", Amt(total)),
                        new XElement(Pain + "InitgPty", Party(company.Name))),
                    new XElement(Pain + "PmtInf",
                        new XElement(Pain + "PmtInfId", Text(x.Number, 35)),
                        new XElement(Pain + "PmtMtd", "TRF"),
                        new XElement(Pain + "NbOfTxs", lines.Count),
                        new XElement(Pain + "CtrlSum", Amt(total)),
                        new XElement(Pain + "PmtTpInf", new XElement(Pain + "SvcLvl", new XElement(Pain + "Cd", "SEPA"))),
                        new XElement(Pain + "ReqdExctnDt", x.DueDate.ToString("yyyy-MM-dd", inv)),
                        new XElement(Pain + "Dbtr", Party(company.Name)),
                        new XElement(Pain + "DbtrAcct", new XElement(Pain + "Id", new XElement(Pain + "IBAN", Iban.Normalize(account.Iban))),
                            new XElement(Pain + "Ccy", "EUR")),
                        new XElement(Pain + "DbtrAgt", new XElement(Pain + "FinInstnId",
                            (account.Bic ?? account.Swift) is { Length: > 0 } dbic
                                ? new XElement(Pain + "BIC", dbic.Trim().ToUpperInvariant())
                                : new XElement(Pain + "Othr", new XElement(Pain + "Id", "NOTPROVIDED")))),
                        new XElement(Pain + "ChrgBr", "SLEV"),
                        lines.Select(l => new XElement(Pain + "CdtTrfTxInf",
                            new XElement(Pain + "PmtId", new XElement(Pain + "EndToEndId", EndToEnd(l))),
                            new XElement(Pain + "Amt", new XElement(Pain + "InstdAmt", new XAttribute("Ccy", "EUR"), Amt(l.Amount))),
                            l.Bic is { Length: > 0 } bic
                                ? new XElement(Pain + "CdtrAgt", new XElement(Pain + "FinInstnId", new XElement(Pain + "BIC", bic)))
                                : null,
                            new XElement(Pain + "Cdtr", Party(l.PartnerName)),
                            new XElement(Pain + "CdtrAcct", new XElement(Pain + "Id", new XElement(Pain + "IBAN", Iban.Normalize(l.Iban)))),
                            l.Message is { Length: > 0 } msg
                                ? new XElement(Pain + "RmtInf", new XElement(Pain + "Ustrd", Text(msg, 140)))
                                : null))))));
        var sb = new StringBuilder();
        // A StringWriter reports UTF-16 by default, which XDocument.Save would write into the
        // declaration; this writer reports UTF-8, so the declaration matches the bytes returned.
        using (var w = new Utf8StringWriter(sb)) doc.Save(w);
        return sb.ToString();
    }

    /// <summary>Slovenské symboly v EndToEndId: /VS…/SS…/KS… (zvyklosť slovenských bánk), inak NOTPROVIDED.</summary>
    private static string EndToEnd(PaymentOrderLine l)
    {
        // Symbols are joined in the order VS, SS, KS, so VS 123 and KS 0308 give "/VS123/KS0308";
        // empty symbols are skipped.
        var s = (l.VariableSymbol is { Length: > 0 } vs ? "/VS" + vs : "")
              + (l.SpecificSymbol is { Length: > 0 } ss ? "/SS" + ss : "")
              + (l.ConstantSymbol is { Length: > 0 } ks ? "/KS" + ks : "");
        return s.Length == 0 ? "NOTPROVIDED" : Text(s, 35);
    }

    /// <summary>Text v znakovej sade SEPA (latinka bez diakritiky), skrátený na dĺžku.</summary>
    private static string Text(string s, int max)
    {
        // Decomposing the text and dropping combining marks strips diacritics, so "Príkaz č. 5"
        // becomes "Prikaz c. 5". Any other character outside letters, digits and the listed
        // punctuation turns into a space. The edges are then trimmed and the result is cut to max
        // characters.
        var plain = new string(s.Normalize(NormalizationForm.FormD)
            .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray());
        var ok = new string(plain.Select(c => char.IsAsciiLetterOrDigit(c) || "/-?:().,'+ ".Contains(c) ? c : ' ').ToArray()).Trim();
        return ok.Length <= max ? ok : ok[..max];
    }

    /// <summary>
    /// Every character other than ASCII letters, digits, hyphen and underscore becomes an
    /// underscore, so "PU/7" yields "PU_7".
    /// </summary>
    private static string FileName(string number) =>
        string.Concat(number.Select(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '_' ? c : '_'));

    private sealed class Utf8StringWriter(StringBuilder sb) : StringWriter(sb, CultureInfo.InvariantCulture)
    {
        public override Encoding Encoding => Encoding.UTF8;
    }

    /// <summary>IBAN: normalizácia (bez medzier, veľké písmená) a kontrola mod 97.</summary>
    private static class Iban
    {
        public static string Normalize(string? s) => (s ?? "").Replace(" ", "").ToUpperInvariant();

        public static bool IsValid(string? s)
        {
            var iban = Normalize(s);
            // Spaces are removed and letters uppercased first. The IBAN is then rejected if its
            // length is outside 15 to 34, if any character is not an ASCII letter or digit, or if
            // either of the first two characters is not a letter.
            if (iban.Length is < 15 or > 34 || !iban.All(char.IsAsciiLetterOrDigit)
                || !char.IsAsciiLetter(iban[0]) || !char.IsAsciiLetter(iban[1])) return false;
            // The four leading characters move to the end, and each letter counts as 10 to 35 (A
            // to Z). The number is reduced mod 97 digit by digit: the running value is multiplied
            // by 100 for a two-digit letter value and by 10 for a digit, so it never exceeds 9635.
            // The IBAN is valid when the remainder is 1.
            var rearranged = iban[4..] + iban[..4];
            var mod = 0;
            foreach (var c in rearranged)
            {
                var v = char.IsAsciiDigit(c) ? c - '0' : c - 'A' + 10;
                mod = v >= 10 ? (mod * 100 + v) % 97 : (mod * 10 + v) % 97;
            }
            return mod == 1;
        }
    }
}
