/*
 * Manages VAT closings for the current company: HTTP endpoints list, create, lock, unlock, cancel
 * and purge closings, list documents needing a check, suggest the next period and render a PDF
 * report. CreateAsync validates the period, stores the computed return figures, stamps matching
 * documents with VatLocked and the new closing number, and can add a journal entry that moves 343
 * account balances to one settlement account. LockAsync only succeeds if the period's document set
 * and return totals still match what CreateAsync stored. DeleteAsync undoes CreateAsync's document
 * stamps and journal entry and keeps the closing as a cancelled record. EnsureOpenAsync and Locked
 * give other code a 409 with PeriodLockedCode for dates inside a locked closing.
 */
using System.Security.Claims;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Net.Http.Headers;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Calendar;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;
using Document = Briremex.Api.Domain.Document;

namespace Briremex.Api.Features;

/// <summary>
/// Uzávierka DPH — uzatvára zdaňovacie obdobie (mesačné alebo štvrťročné, § 77 ZDPH). Doklady s dátumom DPH v uzavretom
/// období sú zamknuté: nemožno ich upravovať, stornovať ani mazať. Doklad patrí do obdobia podľa dátumu DPH
/// (ak nie je zadaný, podľa dátumu zdaniteľného plnenia).
///
/// Nová uzávierka musí začínať po poslednej platnej uzávierke. Zrušiť možno iba poslednú nezamknutú uzávierku, čím sa
/// doklady uvoľnia a možno vytvoriť novú. Pri vytvorení uzávierky sa do <c>ReturnJson</c> uložia riadky priznania.
/// </summary>
public static partial class VatClosingEndpoints
{
    /// <summary>
    /// Uzávierka nemohla byť zamknutá nakoľko sa po jej zhotovení zmenil rozsah alebo výška priznania — pribudli doklady
    /// alebo sa zmenil výsledok priznania. V tomto prípade je potrebné uzávierku zrušiť a vytvoriť novú.
    /// </summary>
    public const string StaleCode = "vat_closing_stale";

    /// <summary>
    /// Kód chyby pri zmene dokladu, ktorého dátum DPH patrí do zamknutej uzávierky.
    /// </summary>
    public const string PeriodLockedCode = "vat_period_locked";

    /// <summary>
    /// Registers every closing route under a "/vat-closings" subgroup of the given group.
    /// </summary>
    public static void MapVatClosings(this RouteGroupBuilder g)
    {
        var grp = g.MapGroup("/vat-closings");

        grp.MapGet("", async (AppDbContext db, ICompanyContext cc) =>
        {
            // Only the call matters here; the returned company id is not used.
            cc.RequireCompany();
            // Sorting runs in the database; ToDto is a plain C# method, so mapping happens in
            // memory after ToListAsync.
            return (await db.VatClosings.OrderBy(x => x.SequenceNo).ToListAsync()).Select(ToDto).ToList();
        });

        // Load throws NotFound for an unknown id, so this route never returns null.
        grp.MapGet("/{id:guid}", async (Guid id, AppDbContext db) => ToDto(await Load(db, id)));

        // Doklady s neuplatnenou DPH alebo s dátumom DPH neskorším ako dátum plnenia (okrem stornovaných a otvorených
        // dokladov a počiatočných stavov) — prehľad pre kontrolu pred uzávierkou.
        grp.MapGet("/unapplied", async (AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // A document qualifies if VAT was not applied, or if its VAT date is later than its
            // tax date (e.g. tax date 31 Jan, VAT date 5 Feb); a null VatApplyDate alone never
            // qualifies.
            var docs = await db.Documents
                .Where(d => (d.VatNotApplied || (d.VatApplyDate != null && d.VatApplyDate > d.TaxDate))
                            && d.Status != DocumentStatus.Cancelled && d.Status != DocumentStatus.Draft && !d.IsOpeningItem)
                .OrderBy(d => d.TaxDate).ThenBy(d => d.Number).ToListAsync();
            // Both amounts are converted to EUR with the document's own currency and exchange
            // rate.
            return Results.Ok(docs.Select(d => new
            {
                id = d.Id, type = d.Type, number = d.Number, partnerName = d.PartnerName, partnerIcDph = d.PartnerIcDph,
                taxDate = d.TaxDate, vatApplyDate = d.VatApplyDate, vatNotApplied = d.VatNotApplied, customsConfirmed = d.CustomsConfirmed,
                totalVat = Money.ToEur(d.TotalVat, d.Currency, d.ExchangeRate), totalGross = Money.ToEur(d.TotalGross, d.Currency, d.ExchangeRate),
                status = d.Status
            }).ToList());
        });

        grp.MapPost("", async (VatClosingInput input, ClaimsPrincipal me, AppDbContext db, ICompanyContext cc) =>
        {
            // closedBy is the user's display name resolved from claims by UserNameAsync.
            var x = await CreateAsync(db, cc, input, await UserNameAsync(me, db));
            return Results.Created($"/api/vat-closings/{x.Id}", ToDto(x));
        });

        grp.MapPost("/{id:guid}/lock", async (Guid id, AppDbContext db, ICompanyContext cc) =>
            ToDto(await LockAsync(db, cc, id)));

        // Odomknutie — uzávierka ostáva v zozname a doklady ostávajú do nej zahrnuté.
        grp.MapPost("/{id:guid}/unlock", async (Guid id, AppDbContext db) =>
        {
            // Only the flag changes; documents keep VatLocked and VatClosingNo, and LockAsync can
            // lock the closing again later.
            var x = await Load(db, id);
            x.IsLocked = false;
            await db.SaveChangesAsync();
            return ToDto(x);
        });

        // DeleteAsync cancels the closing and keeps its record; purge removes it afterwards.
        grp.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) => { await DeleteAsync(db, id); return Results.NoContent(); });

        // Vymazanie — zrušená uzávierka sa odstráni zo zoznamu uzávierok
        grp.MapDelete("/{id:guid}/purge", async (Guid id, AppDbContext db) =>
        {
            var x = await Load(db, id);
            // Requiring cancellation first ensures documents were released and the transfer entry
            // removed by DeleteAsync before the row disappears.
            if (!x.IsCancelled) throw ApiException.Conflict("Vymazať možno iba zrušenú uzávierku – najprv ju zrušte.");
            db.VatClosings.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        // Nasledujúce obdobie od poslednej uzávierky (alebo od dnešného dňa, ak ešte žiadna nie je). 
        // Pre mesačné obdobie mesiac, pre štvrťročné celý kvartál (§ 77 ods. 1 ZDPH), pomocník pre klienta.
        grp.MapGet("/next-period", async (AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var period = await VatPeriods.OfCompanyAsync(db, companyId);
            // The cast to DateOnly? makes FirstOrDefaultAsync return null when no non-cancelled
            // closing exists, rather than a default date.
            var lastTo = await db.VatClosings.Where(x => !x.IsCancelled).OrderByDescending(x => x.SequenceNo).Select(x => (DateOnly?)x.PeriodTo).FirstOrDefaultAsync();
            var (from, to) = VatPeriods.Next(period, lastTo, DateOnly.FromDateTime(DateTime.Today));
            return Results.Ok(new { from, to, period = period.ToString(), label = VatPeriods.Label(period, from), isLocked = true });
        });

        // Protokol o uzávierke (PDF)
        grp.MapGet("/{id:guid}/pdf", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            var x = await Load(db, id);
            // The company supplies name, address and IDs for the PDF header.
            var company = await db.Companies.FindAsync(cc.RequireCompany()) ?? throw ApiException.NotFound("Firma");
            // The download name carries the closing's sequence number, e.g. uzavierka-dph-3.pdf.
            return Results.File(RenderPdf(x, company), "application/pdf", $"uzavierka-dph-{x.SequenceNo}.pdf");
        });
    }

    /// <summary>Typy dokladov vstupujúcich do priznania (faktúry, dobropis a colné doklady).</summary>
    public static readonly DocumentType[] ReturnTypes =
        [DocumentType.IssuedInvoice, DocumentType.ReceivedInvoice, DocumentType.ReceivedCreditNote];

    // CREATE

    public static async Task<VatClosing> CreateAsync(AppDbContext db, ICompanyContext cc, VatClosingInput input, string closedBy)
    {
        var companyId = cc.RequireCompany();
        // A one-day period (from equal to to) passes this check; IsWholePeriod decides the rest.
        if (input.PeriodTo < input.PeriodFrom) throw ApiException.BadRequest("Obdobie do nemôže byť pred obdobím od.");

        // Uzávierka DPH = zdaňovacie obdobie (VatPeriods). Kontrola pred vyhotovením:
        var period = await VatPeriods.OfCompanyAsync(db, companyId);
        if (!VatPeriods.IsWholePeriod(period, input.PeriodFrom, input.PeriodTo))
            throw ApiException.BadRequest(
                $"Uzávierka DPH musí pokrývať celé zdaňovacie obdobie – {(period == VatPeriod.Quarterly ? "kalendárny štvrťrok" : "kalendárny mesiac")} " +
                $"(§ 77 ZDPH); obdobie {input.PeriodFrom:d. M. yyyy} – {input.PeriodTo:d. M. yyyy} ním nie je.");
        // Cancelled closings are ignored, so a period whose closing was cancelled can be closed
        // again.
        var last = await db.VatClosings.Where(x => !x.IsCancelled).OrderByDescending(x => x.SequenceNo).FirstOrDefaultAsync();
        // The new period must start strictly after the last one: if the last ended on 31 Mar, a
        // start of 31 Mar is rejected and 1 Apr is accepted.
        if (last != null && input.PeriodFrom <= last.PeriodTo)
            throw ApiException.Conflict($"Obdobie musí začínať po poslednej uzávierke č. {last.SequenceNo} ({last.PeriodTo:d. M. yyyy}).");
        // The maximum covers cancelled closings too, so numbers are never reused: with closings 1
        // and 2 where 2 is cancelled, the next gets 3. The int? cast lets MaxAsync yield null on
        // an empty table, giving 0 and a first number of 1.
        var seq = await db.VatClosings.Select(x => (int?)x.SequenceNo).MaxAsync() ?? 0;

        // These totals are stored on the closing and compared again in LockAsync to detect
        // changes.
        var ret = await VatReturnEndpoints.Compute(input.PeriodFrom, input.PeriodTo, db, cc);
        var status = await VatPolicy.OfAsync(db, companyId);

        // Uses the same selection as LockAsync, so every document found here gets a closing number
        // and LockAsync's count of unnumbered documents starts at zero.
        var docs = await VatDocuments(db.Documents, input.PeriodFrom, input.PeriodTo, status.SingleEntry).ToListAsync();
        foreach (var d in docs)
        {
            // Changes stay on tracked entities and are written by the single SaveChangesAsync
            // below.
            d.VatLocked = true;
            d.VatClosingNo = seq + 1;
        }

        var x = new VatClosing
        {
            CompanyId = companyId, SequenceNo = seq + 1, ClosedAt = DateOnly.FromDateTime(DateTime.Today),
            PeriodFrom = input.PeriodFrom, PeriodTo = input.PeriodTo, DocumentCount = docs.Count,
            ClosedBy = closedBy, OutputVat = ret.OutputTax, InputVat = ret.InputTax, Liability = ret.Result,
            Note = string.IsNullOrWhiteSpace(input.Note) ? null : input.Note.Trim(),
            ReturnJson = JsonSerializer.Serialize(ret.Lines),
        };
        // The control statement snapshot is stored only for companies that file one.
        if (status.FilesControlStatement)
            x.ControlJson = JsonSerializer.Serialize(VatReturnEndpoints.StoredControl.From(
                await VatControlStatement.ComputeAsync(db, input.PeriodFrom, input.PeriodTo, "riadny")));

        // Voliteľné preúčtovanie zostatkov účtov DPH (343) na vyrovnávací účet interným dokladom IDR
        // ku koncu uzatváraného obdobia.
        if (input.TransferVatBalances) await TransferVatBalancesAsync(db, companyId, x, input.VatSettlementAccount);

        // One SaveChangesAsync persists the closing, document stamps and any transfer journal
        // entry together.
        db.VatClosings.Add(x);
        await db.SaveChangesAsync();
        return x;
    }

    /// <summary>
    /// Builds a journal entry that clears each 343 account's balance at PeriodTo into the target
    /// account, and records the entry and amount on the closing.
    /// </summary>
    private static async Task TransferVatBalancesAsync(AppDbContext db, Guid companyId, VatClosing x, string? settlementAccount)
    {
        // Only active accounts are loaded; ToDictionaryAsync throws if two active accounts share a
        // number.
        var accounts = await db.Accounts.Where(a => a.IsActive).ToDictionaryAsync(a => a.Number);
        // An explicit account is trimmed and used; otherwise the VAT output account of an
        // issued-invoice posting rule is taken, with "343.000" when there is none.
        var target = string.IsNullOrWhiteSpace(settlementAccount)
            ? await db.PostingRules.Where(r => r.DocumentType == DocumentType.IssuedInvoice)
                  .Select(r => r.VatOutputAccount).FirstOrDefaultAsync() ?? "343.000"
            : settlementAccount.Trim();
        if (!accounts.ContainsKey(target)) throw ApiException.BadRequest($"Účet {target} pre preúčtovanie DPH nie je v účtovom rozvrhu.");
        if (!target.StartsWith("343")) throw ApiException.BadRequest("Zostatky DPH sa preúčtujú na účet skupiny 343.");

        var balances = new Dictionary<string, decimal>();
        // Balances are summed per account as debit minus credit; e.g. debits 1200 and credits 500
        // on 343.100 give 700. The target account itself is skipped.
        foreach (var line in await AccountingPeriods.BalanceLinesAsync(db, x.PeriodTo))
            if (line.AccountNumber.StartsWith("343") && line.AccountNumber != target)
                balances[line.AccountNumber] = balances.GetValueOrDefault(line.AccountNumber) + line.Debit - line.Credit;
        // Balances below half a cent in magnitude are dropped; sorting by account number fixes the
        // line order.
        var sources = balances.Where(b => Math.Abs(b.Value) >= 0.005m).OrderBy(b => b.Key).ToList();
        // The target is recorded even when no entry is created.
        x.TransferAccount = target;
        if (sources.Count == 0) return;

        // The entry is dated PeriodTo, so its fiscal year and journal number follow that date.
        var fyYear = await FiscalYears.YearForAsync(db, companyId, x.PeriodTo);
        var number = await JournalNumbers.NextAsync(db, companyId, fyYear);
        var text = $"IDR – preúčtovanie zostatkov DPH za obdobie {x.PeriodFrom:d. M. yyyy} – {x.PeriodTo:d. M. yyyy}";
        var entry = new JournalEntry
        {
            CompanyId = companyId, FiscalYear = fyYear, Date = x.PeriodTo, Number = number,
            Description = text, IsSystem = true, Origin = $"vat-closing:{x.Id}",
            SearchKey = SearchText.Key(text),
        };
        // Each source account adds two lines, so line numbers run 1,2 for the first account, 3,4
        // for the next, and so on.
        var seq = 1;
        foreach (var (acc, raw) in sources)
        {
            // The sign of raw picks the direction: 700 debits target and credits the source by
            // 700; −300 debits the source and credits target by 300. Either way the source ends at
            // zero.
            var bal = Money.R2(Math.Abs(raw));   // kladný zostatok (MD) sa preúčtuje na vyrovnávací účet
            var lineText = "Preúčtovanie DPH " + acc + " " + accounts[acc].Name;
            entry.Lines.Add(new JournalLine { JournalEntryId = entry.Id, LineNo = seq++,
                AccountNumber = raw > 0 ? target : acc, Debit = bal, Credit = 0, Text = lineText });
            entry.Lines.Add(new JournalLine { JournalEntryId = entry.Id, LineNo = seq++,
                AccountNumber = raw > 0 ? acc : target, Debit = 0, Credit = bal, Text = lineText });
        }
        // The entry is only added to the context; CreateAsync saves it with the closing.
        db.JournalEntries.Add(entry);
        x.TransferEntryId = entry.Id;
        x.TransferEntryNumber = entry.Number;
        // Debits equal the sum of absolute source balances, e.g. 700 + 300 = 1000.
        x.TransferAmount = Money.R2(entry.Lines.Sum(l => l.Debit));
    }

    // RULES

    public static async Task DeleteAsync(AppDbContext db, Guid id)
    {
        var x = await Load(db, id);
        // Cancelling twice is rejected so documents and entries are released once.
        if (x.IsCancelled) throw ApiException.Conflict("Uzávierka je už zrušená.");
        // FirstAsync always finds a row because x itself is not cancelled at this point; only the
        // newest live closing may be cancelled.
        if (await db.VatClosings.Where(c => !c.IsCancelled).OrderByDescending(c => c.SequenceNo).Select(c => c.Id).FirstAsync() != x.Id)
            throw ApiException.Conflict("Zrušiť možno iba poslednú uzávierku DPH.");
        if (x.IsLocked) throw ApiException.Conflict("Uzávierka je zamknutá – najprv ju odomknite.");

        // Documents are found by VAT-date range rather than VatClosingNo; live closings never
        // overlap, so the range identifies this closing's documents.
        var docs = await db.Documents.Where(d => d.VatLocked && (d.VatApplyDate ?? d.TaxDate) >= x.PeriodFrom && (d.VatApplyDate ?? d.TaxDate) <= x.PeriodTo).ToListAsync();
        foreach (var d in docs) { d.VatLocked = false; d.VatClosingNo = null; }

        // A missing entry is skipped; a locked one blocks the whole cancellation before anything
        // is saved.
        if (x.TransferEntryId is { } tid)
        {
            var entry = await db.JournalEntries.Include(e => e.Lines).FirstOrDefaultAsync(e => e.Id == tid);
            if (entry != null)
            {
                if (entry.IsLocked) throw ApiException.Conflict("Interný doklad preúčtovania DPH je v uzavretom období – uzávierku nemožno zrušiť.");
                db.JournalEntries.Remove(entry);
            }
        }

        // Transfer references are cleared while TransferAccount stays; the record remains listed
        // until purged.
        x.IsCancelled = true;
        x.CancelledAt = DateTime.UtcNow;
        x.TransferEntryId = null;
        x.TransferEntryNumber = null;
        x.TransferAmount = 0;
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Returns the newest cancelled closing with exactly these bounds, or null.
    /// </summary>
    public static Task<VatClosing?> LastCancelledAsync(AppDbContext db, DateOnly from, DateOnly to) =>
        db.VatClosings.Where(x => x.IsCancelled && x.PeriodFrom == from && x.PeriodTo == to)
            .OrderByDescending(x => x.SequenceNo).FirstOrDefaultAsync();
    
    /// <summary>
    /// Locking fails with StaleCode if documents or totals changed since creation, forcing a cancel
    /// and re-create.
    /// </summary>
    public static async Task<VatClosing> LockAsync(AppDbContext db, ICompanyContext cc, Guid id)
    {
        var x = await Load(db, id);
        if (x.IsCancelled) throw ApiException.Conflict("Zrušenú uzávierku nemožno zamknúť.");

        var status = await VatPolicy.OfAsync(db, cc.RequireCompany());
        // Counts in-range documents without a closing number, i.e. ones that entered the period
        // after CreateAsync.
        var added = await VatDocuments(db.Documents, x.PeriodFrom, x.PeriodTo, status.SingleEntry).CountAsync(d => d.VatClosingNo == null);
        if (added > 0)
            throw ApiException.Conflict($"Od vytvorenia uzávierky pribudli doklady ({added}) – zrušte ju a vytvorte znova, potom zamknite.", StaleCode);

        var recomputed = await VatReturnEndpoints.Compute(x.PeriodFrom, x.PeriodTo, db, cc);
        // Comparison is exact, so a one-cent difference in any total rejects the lock.
        if (recomputed.OutputTax != x.OutputVat || recomputed.InputTax != x.InputVat || recomputed.Result != x.Liability)
            throw ApiException.Conflict(
                $"Od vytvorenia uzávierky sa výsledok priznania zmenil (daň na výstupe {recomputed.OutputTax:0.00} € oproti {x.OutputVat:0.00} €, odpočítanie {recomputed.InputTax:0.00} € oproti {x.InputVat:0.00} €) – zrušte ju a vytvorte znova, potom zamknite.", StaleCode);

        x.IsLocked = true;
        await db.SaveChangesAsync();
        return x;
    }

    /// <summary>
    /// A document enters the return by its VAT date only if its type is in ReturnTypes, it is not
    /// an opening item, VAT is applied, VAT is not due on payment and it does not pay another
    /// document.
    /// </summary>
    public static bool EntersReturnByVatDate(Document d) =>
        ReturnTypes.Contains(d.Type) && !d.IsOpeningItem && !d.VatNotApplied && !d.VatOnPayment && d.PaysDocumentId == null;

    /// <summary>
    /// Single-entry companies include Issued documents; otherwise only Posted or Paid count.
    /// IsInReturn must keep the same rule for in-memory checks.
    /// </summary>
    public static IQueryable<Document> InReturn(IQueryable<Document> documents, bool singleEntry) =>
        singleEntry
            ? documents.Where(d => d.Status == DocumentStatus.Issued || d.Status == DocumentStatus.Posted || d.Status == DocumentStatus.Paid)
            : documents.Where(d => d.Status == DocumentStatus.Posted || d.Status == DocumentStatus.Paid);

    public static bool IsInReturn(Document d, bool singleEntry) =>
        d.Status == DocumentStatus.Posted || d.Status == DocumentStatus.Paid || (singleEntry && d.Status == DocumentStatus.Issued);

    /// <summary>
    /// The VAT date is VatApplyDate, else TaxDate, with both bounds inclusive; e.g. tax date 28 Mar
    /// with VAT date 2 Apr falls in April.
    /// </summary>
    public static IQueryable<Document> VatDocuments(IQueryable<Document> documents, DateOnly from, DateOnly to, bool singleEntry) =>
        InReturn(documents.Where(d => (d.VatApplyDate ?? d.TaxDate) >= from && (d.VatApplyDate ?? d.TaxDate) <= to
                                        && !d.IsOpeningItem && !d.VatNotApplied), singleEntry);

    /// <summary>Zamknutá uzávierka, ktorej obdobie obsahuje daný dátum DPH.</summary>
    public static Task<VatClosing?> LockedClosingAtAsync(AppDbContext db, DateOnly vatDate) =>
        db.VatClosings.Where(c => !c.IsCancelled && c.IsLocked && c.PeriodFrom <= vatDate && c.PeriodTo >= vatDate)
            .OrderByDescending(c => c.SequenceNo).FirstOrDefaultAsync();

    /// <summary>Chyba 409 pre zápis do zamknutého obdobia DPH.</summary>
    public static ApiException Locked(VatClosing x, string? field = null) =>
        new(409, "Konflikt", LockedMessage(x), null, PeriodLockedCode)
        { Extensions = field != null ? new Dictionary<string, object?> { ["field"] = field } : null };

    /// <summary>Správa pre chybu „uzavreté obdobie".</summary>
    public static string LockedMessage(VatClosing x) =>
        $"Obdobie DPH {PeriodLabel(x)} je uzavreté (uzávierka DPH č. {x.SequenceNo} zo dňa {x.ClosedAt:d. M. yyyy}) – odomknite uzávierku alebo zmeňte dátum DPH.";

    /// <summary>
    /// Only locked, non-cancelled closings block a date; an unlocked closing leaves its documents
    /// editable through this check.
    /// </summary>
    public static async Task EnsureOpenAsync(AppDbContext db, DateOnly vatDate)
    {
        var closed = await LockedClosingAtAsync(db, vatDate);
        if (closed != null) throw Locked(closed);
    }

    /// <summary>
    /// 1 Jan–31 Mar spans months and is labelled as a quarter; 1 Apr–30 Apr is labelled as a month.
    /// </summary>
    public static string PeriodLabel(VatClosing x) =>
        // Obdobie presahujúce jeden mesiac sa zobrazí ako štvrťrok, inak ako mesiac
        TaxDeadlines.PeriodLabel(x.PeriodFrom.Year != x.PeriodTo.Year || x.PeriodFrom.Month != x.PeriodTo.Month
            ? VatPeriod.Quarterly : VatPeriod.Monthly, x.PeriodFrom);

    // PROTOKOL

    internal static async Task<string> UserNameAsync(ClaimsPrincipal me, AppDbContext db)
    {
        // The user id comes from NameIdentifier, else "sub"; if it parses as a GUID and the user
        // exists, the stored name wins.
        if (Guid.TryParse(me.FindFirstValue(ClaimTypes.NameIdentifier) ?? me.FindFirstValue("sub"), out var uid)
            && await db.Users.FindAsync(uid) is { } u)
            return u.Name;
        // Otherwise the name claims and identity name are tried in turn, ending with an empty
        // string.
        return me.FindFirstValue("name") ?? me.FindFirstValue(ClaimTypes.Name) ?? me.Identity?.Name ?? "";
    }

    // HELPERS

    private static async Task<VatClosing> Load(AppDbContext db, Guid id) =>
        await db.VatClosings.FindAsync(id) ?? throw ApiException.NotFound("Uzávierka DPH");

    /// <summary>
    /// Positional record: argument order must match VatClosingDto's constructor.
    /// </summary>
    public static VatClosingDto ToDto(VatClosing x) => new(x.Id, x.SequenceNo, x.ClosedAt, x.PeriodFrom, x.PeriodTo,
        x.DocumentCount, x.ClosedBy, x.IsLocked, x.OutputVat, x.InputVat, x.Liability, x.Note,
        x.TransferEntryId, x.TransferEntryNumber, x.TransferAccount, x.TransferAmount, x.IsCancelled, x.CancelledAt);

    // PDF
    private static byte[] RenderPdf(VatClosing x, Company company)
    {
        var sk = System.Globalization.CultureInfo.GetCultureInfo("sk-SK");
        // Inside this method Money means this local formatter, not the Money class, e.g. 1234.5
        // becomes "1 234,50 €" in Slovak culture.
        string Money(decimal v) => v.ToString("N2", sk) + " €";
        string D(DateOnly d) => d.ToString("d. M. yyyy", sk);

        // Fully qualified because the Document alias at the top points to the domain type.
        return QuestPDF.Fluent.Document.Create(c => c.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.Margin(40);
            page.DefaultTextStyle(t => t.FontSize(10).FontFamily("Lato"));

            page.Header().Row(row =>
            {
                row.RelativeItem().Column(col =>
                {
                    col.Item().Text(company.Name).Bold();
                    col.Item().Text($"{company.Street}, {company.Zip} {company.City}");
                    col.Item().Text("IČO: " + company.Ico + "  IČ DPH: " + company.IcDph);
                });
                row.ConstantItem(200).AlignRight().Column(col =>
                {
                    col.Item().Text("Uzávierka DPH").Bold().FontSize(16);
                    col.Item().Text($"Por. číslo {x.SequenceNo}");
                });
            });

            page.Content().PaddingTop(24).Column(col =>
            {
                col.Item().PaddingBottom(10).Text("Obdobie " + D(x.PeriodFrom) + " – " + D(x.PeriodTo)).FontSize(12).SemiBold();
                col.Item().Table(t =>
                {
                    t.ColumnsDefinition(cd => { cd.RelativeColumn(3); cd.RelativeColumn(2); });
                    // Each call adds a label and a value cell; with two columns that fills one
                    // table row, so call order is row order.
                    void row(string label, string value, bool bold = false)
                    {
                        t.Cell().BorderBottom(.25f).PaddingVertical(3).Text(label);
                        var cell = t.Cell().BorderBottom(.25f).PaddingVertical(3).AlignRight().Text(value);
                        if (bold) cell.Bold();
                    }
                    row("Daň na výstupe vrátane opráv (r. 19 + r. 08)", Money(x.OutputVat));
                    row("Odpočítanie dane vrátane opráv (r. 27 − r. 28)", Money(x.InputVat));
                    // The sign picks the label and the absolute value is shown: −250 prints as
                    // "Nadmerný odpočet" 250,00 €.
                    row(x.Liability >= 0 ? "Vlastná daňová povinnosť (r. 31)" : "Nadmerný odpočet (r. 32)", Money(Math.Abs(x.Liability)), bold: true);
                    row("Počet uzavretých dokladov", x.DocumentCount.ToString());
                    row("Dátum uzávierky", D(x.ClosedAt));
                    row("Uzavrel", x.ClosedBy);
                    row("Stav", x.IsLocked ? "zamknutá" : "odomknutá");
                });
                if (x.Note != null) col.Item().PaddingTop(10).Text(x.Note);
                col.Item().PaddingTop(16).Text("Doklady s dátumom DPH v uzavretom období sú zamknuté – nemožno ich upravovať, stornovať ani mazať.")
                    .FontSize(8.5f).FontColor(Colors.Grey.Darken1);
            });

            // Page numbers are filled in by QuestPDF at render time.
            page.Footer().AlignCenter().Text(t => { t.Span("Strana "); t.CurrentPageNumber(); t.Span(" / "); t.TotalPages(); });
        })).GeneratePdf();
    }
}
