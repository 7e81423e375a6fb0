/*
 * Serves HTTP endpoints under /offset-agreements that list, create, edit, delete, post, unpost and
 * print offset agreements with one partner, plus a query for a partner's candidate documents.
 * Create and update both run BuildAsync. It checks the requested documents and calls Allocate to
 * cut both sides down to the smaller side's total. Every handler only stages changes and then
 * calls SaveChangesAsync once, so an exception thrown earlier saves nothing. PostAsync turns a
 * draft into one journal entry plus one offset payment per document. UnpostAsync finds those
 * payments through the stored journal entry id, removes them with the entry, and sets the
 * agreement back to draft.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Zápočet (kompenzácia) pohľadávok a záväzkov s jedným partnerom.
///
/// <para>Do dohody vstupujú pohľadávky (vystavené faktúry, prijaté dobropisy) a záväzky (vystavené
/// dobropisy, prijaté faktúry) v EUR, ktoré sú vystavené alebo zaúčtované a majú nezaplatený zostatok.
/// Započíta sa menší zo súčtov oboch strán; na každej strane sa doklady uhrádzajú podľa splatnosti.</para>
///
/// <para>Zaúčtovanie vytvorí jeden účtovný zápis a ku každému dokladu platbu spôsobom zápočet.
/// Zrušenie zaúčtovania zápis aj platby odstráni a vráti stav dokladov.</para>
/// </summary>
public static class OffsetAgreementEndpoints
{
    /// <summary>Typy dokladov, ktoré môžu vstúpiť do dohody.</summary>
    public static readonly DocumentType[] CandidateTypes =
    [
        DocumentType.Invoice,            // pohľadávka
        DocumentType.CreditNote,         // záväzok
        DocumentType.ReceivedInvoice,    // záväzok
        DocumentType.ReceivedCreditNote, // pohľadávka
    ];

    /// <summary><c>Receivable</c> pri pohľadávke, <c>Payable</c> pri záväzku, <c>null</c> ak do dohody nepatrí.</summary>
    public static OffsetSide? SideOf(DocumentType t) => t switch
    {
        DocumentType.Invoice or DocumentType.ReceivedCreditNote => OffsetSide.Receivable,
        DocumentType.CreditNote or DocumentType.ReceivedInvoice => OffsetSide.Payable,
        _ => null,
    };

    public static void MapOffsetAgreements(this RouteGroupBuilder g)
    {
        var b = g.MapGroup("/offset-agreements");

        b.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // ListQuery supplies the search text, sort key, direction and paging values (Skip,
            // Take, Page) used below.
            var q = ListQuery.From(req);
            IQueryable<OffsetAgreement> qb = db.OffsetAgreements
                .Include(a => a.Lines).AsQueryable();
            // Each filter is optional. A missing or unparsable value is ignored because TryParse
            // just leaves that filter off. Status matching ignores case.
            if (Enum.TryParse<OffsetAgreementStatus>(req.Query["status"], true, out var status))
                qb = qb.Where(a => a.Status == status);
            if (Guid.TryParse(req.Query["partnerId"], out var partnerId))
                qb = qb.Where(a => a.PartnerId == partnerId);
            if (DateOnly.TryParse(req.Query["from"], out var from)) qb = qb.Where(a => a.Date >= from);
            if (DateOnly.TryParse(req.Query["to"], out var to)) qb = qb.Where(a => a.Date <= to);
            // The search matches the agreement number, partner name, note, or the number of any
            // document on the agreement's lines.
            if (!string.IsNullOrWhiteSpace(q.Search))
            {
                var s = q.Search.Trim();
                qb = qb.Where(a => a.Number.Contains(s) || a.PartnerName.Contains(s)
                    || (a.Note != null && a.Note.Contains(s))
                    || a.Lines.Any(l => l.DocumentNumber.Contains(s)));
            }

            // The count runs before sorting and paging, so the total covers every filtered
            // agreement, not just the current page.
            var total = await qb.CountAsync();
            // For number, partnerName, total and status, any direction other than "desc" sorts
            // ascending. Date sorts ascending only with an explicit "asc". Any unknown sort key
            // falls to the default: newest date first, then number descending.
            qb = (q.Sort, q.Dir) switch
            {
                ("number", "desc") => qb.OrderByDescending(a => a.Number),
                ("number", _) => qb.OrderBy(a => a.Number),
                ("partnerName", "desc") => qb.OrderByDescending(a => a.PartnerName).ThenByDescending(a => a.Date),
                ("partnerName", _) => qb.OrderBy(a => a.PartnerName).ThenBy(a => a.Date),
                ("total", "desc") => qb.OrderByDescending(a => a.Total),
                ("total", _) => qb.OrderBy(a => a.Total),
                ("status", "desc") => qb.OrderByDescending(a => a.Status).ThenByDescending(a => a.Date),
                ("status", _) => qb.OrderBy(a => a.Status).ThenBy(a => a.Date),
                ("date", "asc") => qb.OrderBy(a => a.Date).ThenBy(a => a.Number),
                _ => qb.OrderByDescending(a => a.Date).ThenByDescending(a => a.Number),
            };
            // Lines were included in the query because ToDto sums both sides from them, even
            // though the list response omits the lines.
            var items = await qb.Skip(q.Skip).Take(q.Take).ToListAsync();
            return Results.Ok(new Paged<OffsetAgreementDto>(
                items.Select(a => ToDto(a, false)).ToList(), total, q.Page, q.Take));
        });

        // partnerId is not in the route template, so it binds from the query string. An unknown
        // partner produces a 400 from CandidatesAsync.
        b.MapGet("/candidates", async (Guid partnerId, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            return Results.Ok(await CandidatesAsync(db, partnerId));
        });

        b.MapGet("/{id:guid}", async (Guid id, AppDbContext db) =>
            Results.Ok(ToDto(await Load(db, id), true)));

        // BuildAsync validates first, so a rejected input never reaches numbering. A blank number
        // takes the next one in the series for the agreement date's year. Any duplicate, generated
        // or typed, gives a 409.
        b.MapPost("", async (OffsetAgreementInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var a = new OffsetAgreement { CompanyId = companyId };
            await BuildAsync(db, a, input);
            a.Number = string.IsNullOrWhiteSpace(input.Number)
                ? await NextNumberAsync(db, input.Date.Year) : input.Number.Trim();
            if (await db.OffsetAgreements.AnyAsync(x => x.Number == a.Number))
                throw ApiException.Conflict($"Dohoda s číslom {a.Number} už existuje.");
            db.OffsetAgreements.Add(a);
            await db.SaveChangesAsync();
            return Results.Created($"/api/offset-agreements/{a.Id}", ToDto(a, true));
        });

        // Only non-posted agreements can be edited. A blank number keeps the current one, and the
        // duplicate check ignores this agreement itself.
        b.MapPut("/{id:guid}", async (Guid id, OffsetAgreementInput input, AppDbContext db) =>
        {
            var a = await Load(db, id);
            if (a.Status == OffsetAgreementStatus.Posted)
                throw ApiException.Conflict("Zaúčtovanú dohodu nemožno meniť – najprv zrušte jej zaúčtovanie.");
            // The old lines are marked for deletion before BuildAsync replaces a.Lines with a
            // fresh list, so only the rebuilt lines remain after saving.
            db.OffsetAgreementLines.RemoveRange(a.Lines);
            await BuildAsync(db, a, input);
            if (!string.IsNullOrWhiteSpace(input.Number))
            {
                var num = input.Number.Trim();
                if (await db.OffsetAgreements.AnyAsync(x => x.Number == num && x.Id != id))
                    throw ApiException.Conflict($"Dohoda s číslom {num} už existuje.");
                a.Number = num;
            }
            await db.SaveChangesAsync();
            return Results.Ok(ToDto(a, true));
        });

        // A posted agreement has a journal entry and payments, so it must be unposted before it
        // can be deleted.
        b.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var a = await Load(db, id);
            if (a.Status == OffsetAgreementStatus.Posted)
                throw ApiException.Conflict("Zaúčtovanú dohodu nemožno zmazať – najprv zrušte jej zaúčtovanie.");
            db.OffsetAgreements.Remove(a);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        // PostAsync stages the entry, the payments and the document status changes. The following
        // SaveChangesAsync commits them together.
        b.MapPost("/{id:guid}/post", async (Guid id, AppDbContext db,
            Documents.DocumentService docs) =>
        {
            var a = await Load(db, id);
            await PostAsync(db, docs, a);
            await db.SaveChangesAsync();
            return Results.Ok(ToDto(a, true));
        });

        b.MapPost("/{id:guid}/unpost", async (Guid id, AppDbContext db) =>
        {
            var a = await Load(db, id);
            await UnpostAsync(db, a);
            await db.SaveChangesAsync();
            return Results.Ok(ToDto(a, true));
        });

        // PDF tlač dohody.
        b.MapGet("/{id:guid}/pdf", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            // The company comes from the request context and must exist. The partner may be null,
            // because FindAsync does not throw, and it is passed to Render as is.
            var a = await Load(db, id);
            var company = await db.Companies.FindAsync(cc.RequireCompany())
                ?? throw ApiException.NotFound("Firma");
            var partner = await db.Partners.FindAsync(a.PartnerId);
            return Results.File(OffsetAgreementPdf.Render(a, company, partner),
                "application/pdf", a.Number + ".pdf");
        });
    }

    /// <summary>
    /// Doklady partnera, ktoré možno do dohody započítať – s nezaplateným zostatkom, zoradené podľa
    /// splatnosti a rozdelené na pohľadávky a záväzky.
    /// </summary>
    public static async Task<OffsetCandidatesDto> CandidatesAsync(AppDbContext db, Guid partnerId)
    {
        // The partner must exist; otherwise the request fails with 400 before any documents are
        // read.
        var partner = await db.Partners.FindAsync(partnerId)
            ?? throw ApiException.BadRequest("Vyberte partnera.");
        // These filters match the checks in BuildAsync (partner, type, EUR, Issued or Posted), so
        // every offered candidate passes them.
        var docs = await db.Documents
            .Where(d => d.PartnerId == partnerId && CandidateTypes.Contains(d.Type) && d.Currency == "EUR"
                && (d.Status == DocumentStatus.Issued || d.Status == DocumentStatus.Posted))
            .ToListAsync();

        // The outstanding-balance filter runs in memory because Outstanding is C# code. After
        // rounding, more than 0.004 means at least one cent. Documents without a due date sort
        // last, the same order Allocate uses.
        var items = docs
            .Where(d => Outstanding(d) > 0.004m)
            .Select(d => new OffsetCandidateDto(
                d.Id, d.Type, d.Number, SideOf(d.Type)!.Value, d.Status,
                d.IssueDate, d.DueDate, d.VariableSymbol,
                d.TotalGross, d.PaidAmount, Outstanding(d)))
            .OrderBy(d => d.DueDate ?? DateOnly.MaxValue).ThenBy(d => d.Number)
            .ToList();

        // Side totals are the rounded sums of outstanding balances, before any amount is chosen
        // for the agreement.
        return new OffsetCandidatesDto(
            partnerId, partner.Name,
            items.Where(d => d.Side == OffsetSide.Receivable).ToList(),
            items.Where(d => d.Side == OffsetSide.Payable).ToList(),
            Money.R2(items.Where(d => d.Side == OffsetSide.Receivable).Sum(d => d.Outstanding)),
            Money.R2(items.Where(d => d.Side == OffsetSide.Payable).Sum(d => d.Outstanding)));
    }

    /// <summary>Nezaplatený zostatok dokladu.</summary>
    public static decimal Outstanding(Document d) => Money.R2(d.TotalGross - d.PaidAmount);

    /// <summary>
    /// Zostavenie dohody zo vstupu: overí partnera, doklady a započítané sumy a cez
    /// <see cref="Allocate"/> zarovná obe strany na spoločnú sumu.
    /// </summary>
    public static async Task BuildAsync(AppDbContext db, OffsetAgreement a, OffsetAgreementInput input)
    {
        // Missing date and missing lines are collected together and reported as one validation
        // error.
        var errors = new Dictionary<string, string[]>();
        if (input.Date == default) errors["date"] = ["Zadajte dátum dohody."];
        if (input.Lines == null || input.Lines.Count == 0)
            errors["lines"] = ["Vyberte aspoň jednu pohľadávku a jeden záväzok."];
        if (errors.Count > 0) throw ApiException.Validation(errors);

        var partner = await db.Partners.FindAsync(input.PartnerId)
            ?? throw ApiException.BadRequest("Vyberte partnera.");

        var inputLines = input.Lines ?? [];
        // Comparing distinct ids with the line count catches repeats. For example, three lines
        // with only two distinct document ids give a 400.
        var ids = inputLines.Select(l => l.DocumentId).Distinct().ToList();
        // Rovnaký doklad nesmie byť v jednej dohode dvakrát.
        if (ids.Count != inputLines.Count)
            throw ApiException.BadRequest("Doklad je v dohode uvedený viackrát.");
        // One query loads all the referenced documents. An id with no matching row is reported in
        // the loop below.
        var docs = await db.Documents.Where(d => ids.Contains(d.Id)).ToListAsync();

        var lines = new List<OffsetAgreementLine>();
        foreach (var li in inputLines)
        {
            // Checks run in this order: existence, partner, type, currency, status, outstanding
            // balance, amount. The first failure stops the build with a 400 naming the document.
            var d = docs.FirstOrDefault(x => x.Id == li.DocumentId)
                ?? throw ApiException.BadRequest("Doklad v dohode neexistuje.");
            if (d.PartnerId != partner.Id)
                throw ApiException.BadRequest(
                    $"Doklad {d.Number} nepatrí partnerovi {partner.Name}.");
            var side = SideOf(d.Type)
                ?? throw ApiException.BadRequest($"Doklad {d.Number} nie je faktúra ani dobropis.");
            // Zápočet podporuje iba doklady v EUR.
            if (d.Currency != "EUR")
                throw ApiException.BadRequest(
                    $"Doklad {d.Number} je v cudzej mene – zápočet podporuje iba doklady v EUR.");
            if (d.Status != DocumentStatus.Issued && d.Status != DocumentStatus.Posted)
                throw ApiException.BadRequest(
                    $"Doklad {d.Number} nie je vystavený ani zaúčtovaný, alebo je už uhradený či stornovaný.");

            var outstanding = Outstanding(d);
            if (outstanding <= 0.004m)
                throw ApiException.BadRequest($"Doklad {d.Number} je už uhradený.");

            // Bez zadanej sumy sa započíta celý nezaplatený zostatok.
            var amount = Money.R2(li.Amount ?? outstanding);
            if (amount <= 0)
                throw ApiException.BadRequest($"Započítaná suma dokladu {d.Number} musí byť kladná.");
            // Amounts more than 0.004 above the outstanding balance are rejected. Math.Min below
            // still caps the stored amount at the outstanding balance.
            if (amount > outstanding + 0.004m)
                throw ApiException.BadRequest(
                    $"Doklad {d.Number}: započítaná suma {amount:N2} € prevyšuje nezaplatený zostatok {outstanding:N2} €.");

            // The line keeps copies of the document number, type, side, due date and outstanding
            // balance. Allocate, ToDto and PostAsync sort by these copies without reloading the
            // documents.
            lines.Add(new OffsetAgreementLine
            {
                AgreementId = a.Id, DocumentId = d.Id, DocumentNumber = d.Number,
                DocumentType = d.Type, Side = side, DueDate = d.DueDate,
                Outstanding = outstanding, Amount = Math.Min(amount, outstanding),
            });
        }

        // Allocate may lower amounts and drop lines. A total of zero means one side is empty, for
        // example when only receivables were chosen.
        var total = Allocate(lines);
        if (total <= 0)
            throw ApiException.BadRequest(
                "Dohoda musí obsahovať aspoň jednu pohľadávku a jeden záväzok s nezaplateným zostatkom.");

        // The agreement fields are written only after every check has passed.
        a.Date = input.Date;
        a.PartnerId = partner.Id;
        a.PartnerName = partner.Name;
        a.Note = string.IsNullOrWhiteSpace(input.Note) ? null : input.Note.Trim();
        a.Total = total;
        a.Lines = lines;
    }

    /// <summary>
    /// Zarovná obe strany dohody na menší z ich súčtov: na každej strane sa táto suma rozdelí postupne
    /// podľa splatnosti (a čísla dokladu), položky s nulovou sumou sa vypustia. Vráti započítanú sumu.
    /// </summary>
    public static decimal Allocate(List<OffsetAgreementLine> lines)
    {
        // For example, receivables of 100 and 50 (total 150) against a payable of 120 give a total
        // of 120. Receivables in due order get 100, then 20; the payable keeps 120.
        var receivables = lines.Where(l => l.Side == OffsetSide.Receivable).Sum(l => l.Amount);
        var payables = lines.Where(l => l.Side == OffsetSide.Payable).Sum(l => l.Amount);
        var total = Money.R2(Math.Min(receivables, payables));

        // Each side is filled independently up to the common total in due-date order, then by
        // document number. On the larger side, later-due lines are reduced first.
        foreach (var side in new[] { OffsetSide.Receivable, OffsetSide.Payable })
        {
            var remaining = total;
            foreach (var l in lines.Where(l => l.Side == side)
                         .OrderBy(l => l.DueDate ?? DateOnly.MaxValue).ThenBy(l => l.DocumentNumber).ToList())
            {
                // Each amount is capped by what remains of the total. Rounding at every step keeps
                // the side sum exactly equal to the total.
                var a = Money.R2(Math.Min(l.Amount, remaining));
                l.Amount = a;
                remaining = Money.R2(remaining - a);
            }
        }
        // Lines cut to zero are removed, so documents not needed to reach the total leave the
        // agreement.
        lines.RemoveAll(l => l.Amount <= 0);
        return total;
    }

    /// <summary>
    /// Zaúčtuje dohodu: vytvorí účtovný zápis a ku každému dokladu platbu spôsobom zápočet.
    /// </summary>
    public static async Task PostAsync(AppDbContext db, Documents.DocumentService docs, OffsetAgreement a)
    {
        // Posting needs an unposted agreement with at least one line and a positive total, and the
        // period check runs before anything is staged.
        if (a.Status == OffsetAgreementStatus.Posted)
            throw ApiException.Conflict("Dohoda je už zaúčtovaná.");
        if (a.Lines.Count == 0 || a.Total <= 0)
            throw ApiException.BadRequest("Dohoda nemá započítané doklady.");
        await docs.EnsureOpenPeriodAsync(a.Date);

        var ids = a.Lines.Select(l => l.DocumentId).ToList();
        // The documents are reloaded with their payments, because payments or cancellations may
        // have happened since the agreement was built.
        var documents = await db.Documents.Include(d => d.Payments)
            .Where(d => ids.Contains(d.Id)).ToDictionaryAsync(d => d.Id);

        // Pri DPH z platby a pri zálohách nesmie dátum zápočtu padnúť do uzavretého obdobia DPH.
        await EnsurePaymentVatOpenAsync(db, a.CompanyId, documents.Values, a.Date);

        // Posting rules are keyed by document type. A type without a rule uses a
        // default-constructed PostingRule for its accounts.
        var rules = await db.PostingRules.ToDictionaryAsync(x => x.DocumentType);
        var lines = new List<JournalLine>();
        // Lines go in side order, then due date, then number, which is the same ordering ToDto
        // uses.
        foreach (var l in a.Lines.OrderBy(l => l.Side).ThenBy(l => l.DueDate ?? DateOnly.MaxValue)
                     .ThenBy(l => l.DocumentNumber))
        {
            if (!documents.TryGetValue(l.DocumentId, out var d))
                throw ApiException.Conflict($"Doklad {l.DocumentNumber} už neexistuje.");
            if (d.Status is DocumentStatus.Cancelled or DocumentStatus.Draft)
                throw ApiException.Conflict($"Doklad {d.Number} je stornovaný alebo rozpracovaný.");
            // The outstanding balance is checked again against current payments. An agreement
            // built earlier is refused if it would now overpay a document.
            var outstanding = Outstanding(d);
            if (l.Amount > outstanding + 0.004m)
                throw ApiException.Conflict(
                    $"Doklad {d.Number} má nezaplatený zostatok iba {outstanding:N2} €, započítať nemožno {l.Amount:N2} €.");

            var rule = rules.GetValueOrDefault(d.Type) ?? new PostingRule();
            // Vystavené doklady idú na účet pohľadávok, prijaté na účet záväzkov; pohľadávky sa uzatvárajú
            // na strane Dal, záväzky na strane Má dať.
            var account = d.Type is DocumentType.Invoice or DocumentType.CreditNote
                ? rule.ReceivableAccount : rule.PayableAccount;
            // Invoice and ReceivedCreditNote (receivable side) post to credit; CreditNote and
            // ReceivedInvoice (payable side) post to debit. Both sides sum to Total, so the entry
            // balances. For example, an invoice of 80 gives credit 80 and a received invoice of 80
            // gives debit 80.
            var debit = d.Type is DocumentType.CreditNote or DocumentType.ReceivedInvoice;
            var eur = Money.ToEur(l.Amount, d.Currency, d.ExchangeRate);
            lines.Add(DocumentService.Line(account, debit ? eur : 0, debit ? 0 : eur,
                d.PartnerId, "Zápočet " + d.Number));
        }
        await ValuableEndpoints.EnsureAccounts(db, a.CompanyId, lines);

        // The description names the agreement and partner. The next text joins the agreement
        // number, partner name and every document number.
        var entry = await docs.CreateEntryAsync(a.Date, $"Dohoda o zápočte {a.Number} – {a.PartnerName}",
            lines, null,
            $"{a.Number} {a.PartnerName} {string.Join(' ', a.Lines.Select(l => l.DocumentNumber))}", true);
        entry.PartnerId = a.PartnerId;
        entry.PartnerName = a.PartnerName;
        entry.VariableSymbol = a.Number;

        // Ku každému dokladu platba vo výške započítanej sumy.
        foreach (var l in a.Lines)
        {
            // The lookup cannot miss here, because the previous loop already threw for any absent
            // document.
            var d = documents[l.DocumentId];
            var p = new DocumentPayment
            {
                DocumentId = d.Id, Date = a.Date, Amount = l.Amount,
                Method = PaymentMethod.Offset,
                JournalEntryId = entry.Id, BankStatementNumber = a.Number,
            };
            // The payment is added both to the document's collection and to the DbSet. This way
            // the PaidAmount sum on the next line already includes it.
            d.Payments.Add(p);
            db.DocumentPayments.Add(p);
            d.PaidAmount = d.Payments.Sum(p => p.Amount);
            // Doklad, ktorý nie je len vystavený, sa po úplnej úhrade označí ako uhradený.
            if (d.PaidAmount >= d.TotalGross && d.TotalGross > 0 && d.Status != DocumentStatus.Issued)
                d.Status = DocumentStatus.Paid;
            // The timestamp is updated for every document that received an offset payment, whether
            // or not its status changed.
            d.UpdatedAt = DateTime.UtcNow;
        }

        // UnpostAsync uses the stored JournalEntryId to find this agreement's payments.
        a.Status = OffsetAgreementStatus.Posted;
        a.JournalEntryId = entry.Id;
    }

    /// <summary>
    /// Zruší zaúčtovanie dohody: odstráni účtovný zápis a platby zápočtu z dokladov a vráti
    /// uhradeným dokladom stav zaúčtovaný.
    /// </summary>
    public static async Task UnpostAsync(AppDbContext db, OffsetAgreement a)
    {
        // Only a posted agreement can be unposted. Without a JournalEntryId, only the status and
        // entry id are reset.
        if (a.Status != OffsetAgreementStatus.Posted)
            throw ApiException.Conflict("Dohoda nie je zaúčtovaná.");
        if (a.JournalEntryId is { } jid)
        {
            var entry = await db.JournalEntries.Include(e => e.Lines)
                .FirstOrDefaultAsync(e => e.Id == jid);
            // A locked entry blocks unposting. A missing entry is tolerated, and its payments are
            // still removed.
            if (entry is { IsLocked: true })
                throw ApiException.Conflict("Zápis dohody je v uzavretom období – zaúčtovanie nemožno zrušiť.");

            // Platby zápočtu nesmú patriť do uzavretého obdobia DPH.
            var ids = a.Lines.Select(l => l.DocumentId).ToList();
            var documents = await db.Documents.Include(x => x.Payments)
                .Where(x => ids.Contains(x.Id)).ToListAsync();
            // Offset payments are grouped by date, and each date checks only the documents that
            // have this entry's payment on it. PostAsync uses the agreement date, so normally
            // there is one group.
            foreach (var date in documents.SelectMany(d => d.Payments.Where(p => p.JournalEntryId == jid))
                         .Select(p => p.Date).Distinct())
            {
                await EnsurePaymentVatOpenAsync(db, a.CompanyId,
                    documents.Where(d => d.Payments.Any(p => p.JournalEntryId == jid && p.Date == date)), date);
            }
            if (entry is not null) db.JournalEntries.Remove(entry);
            foreach (var d in documents)
            {
                var payments = d.Payments.Where(p => p.JournalEntryId == jid).ToList();
                // Documents without a payment from this entry are left untouched.
                if (payments.Count == 0) continue;
                foreach (var p in payments)
                {
                    d.Payments.Remove(p);
                    db.DocumentPayments.Remove(p);
                }
                d.PaidAmount = d.Payments.Sum(p => p.Amount);
                // Only a Paid document that now falls short goes back to Posted. Issued or Posted
                // documents keep their status.
                if (d.Status == DocumentStatus.Paid && d.PaidAmount < d.TotalGross)
                    d.Status = DocumentStatus.Posted;
                d.UpdatedAt = DateTime.UtcNow;
            }
        }
        // The agreement becomes a draft again and can be edited, deleted or posted again.
        a.Status = OffsetAgreementStatus.Draft;
        a.JournalEntryId = null;
    }

    /// <summary>
    /// Ak je medzi dokladmi doklad s DPH z platby alebo zálohový doklad (nie počiatočná položka) a dátum
    /// patrí do uzavretého obdobia DPH firmy, ktorá DPH účtuje, zápočet odmietne.
    /// </summary>
    private static async Task EnsurePaymentVatOpenAsync(AppDbContext db, Guid companyId,
        IEnumerable<Document> documents, DateOnly date)
    {
        // The check applies only if some non-opening document has VAT on payment or is a proforma.
        // It then rejects only when the date falls in a locked closing and the company books VAT.
        if (!documents.Any(d => (d.VatOnPayment || DocumentService.IsProforma(d.Type))
                && !d.IsOpeningItem)) return;
        var locked = await VatClosingEndpoints.LockedClosingAtAsync(db, date);
        if (locked is null) return;
        var policy = await VatPolicy.OfAsync(db, companyId);
        if (policy.BooksVat) throw VatClosingEndpoints.Locked(locked, "date");
    }

    /// <summary>Ďalšie v rade číslo dohody – <c>DZ2026001</c>.</summary>
    public static async Task<string> NextNumberAsync(AppDbContext db, int year)
    {
        // The text after the prefix is parsed, and anything non-numeric counts as 0. For example,
        // existing numbers ending 007 and 012 give a next number ending 013, and no numbers give
        // 001. Manually entered numbers with the prefix also count toward the maximum.
        var prefix = $"DZ{year}";
        var max = (await db.OffsetAgreements.Where(a => a.Number.StartsWith(prefix))
                .Select(a => a.Number).ToListAsync())
            .Select(n => int.TryParse(n[prefix.Length..], out var v) ? v : 0)
            .DefaultIfEmpty(0).Max();
        return $"{prefix}{max + 1:000}";
    }

    /// <summary>
    /// Total is the stored value, while the two side sums are recomputed from the current lines.
    /// The list endpoint passes false, so no line data is returned.
    /// </summary>
    public static OffsetAgreementDto ToDto(OffsetAgreement a, bool includeLines)
    {
        var lines = a.Lines.OrderBy(l => l.Side).ThenBy(l => l.DueDate ?? DateOnly.MaxValue)
            .ThenBy(l => l.DocumentNumber).ToList();
        return new OffsetAgreementDto(a.Id, a.Number, a.Date, a.PartnerId, a.PartnerName, a.Note,
            a.Status, a.Total,
            Money.R2(lines.Where(l => l.Side == OffsetSide.Receivable).Sum(l => l.Amount)),
            Money.R2(lines.Where(l => l.Side == OffsetSide.Payable).Sum(l => l.Amount)),
            a.JournalEntryId, a.CreatedAt,
            includeLines ? lines.Select(l => new OffsetLineDto(l.Id, l.DocumentId, l.DocumentNumber,
                l.DocumentType, l.Side, l.DueDate, l.Outstanding, l.Amount)).ToList() : []);
    }

    /// <summary>
    /// Lines are always included because editing, posting and the DTO all work from them. An
    /// unknown id gives a 404.
    /// </summary>
    private static async Task<OffsetAgreement> Load(AppDbContext db, Guid id) =>
        await db.OffsetAgreements.Include(a => a.Lines).FirstOrDefaultAsync(a => a.Id == id)
        ?? throw ApiException.NotFound("Dohoda o zápočte");
}
