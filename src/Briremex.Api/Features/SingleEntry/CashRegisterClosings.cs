/*
 * Serves HTTP endpoints that preview, create and reopen period closings of a single cash register.
 * Preview and Close both go through Read. Read works out where the next period starts, lists the
 * issues that block a closing, adds up EUR balances through ReadBook, and for a foreign-currency
 * register at year end gets an FX revaluation quote. It then hashes all of this into
 * PreviewRevision. Close takes a company lock, runs Read again and accepts only when the From and
 * PreviewRevision sent by the client still match. Each register keeps a chain of closings ending
 * at ClosedThrough, and Reopen can undo only the last one.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Npgsql;
using System.Data;
using System.Security.Cryptography;
using System.Text.Json;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Closings;
using Briremex.Api.Features.Sync;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.SingleEntry;

/// <summary>Kontrola uzavretia súvislého obdobia viacerých pokladníc.</summary>
public sealed class CashRegisterClosings : IEndpointModule
{
    public string Prefix => "/single-entry/cash-closings";
    public string PermissionModule => "uctovnictvo";

    public void Map(RouteGroupBuilder secured)
    {
        var g = secured.MapGroup(Prefix);
        g.MapGet("", Preview).WithSummary("Náhľad zostatku a história uzávierok pokladnice");
        // Gives the same preview as the GET route, but reads the year-end FX input from the
        // request body and passes it to Read, which either uses it for the quote or rejects it
        // with BadRequest.
        g.MapPost("/fx-preview", async (
            CashFxPreviewInput input,
            AppDbContext db,
            ICompanyContext cc,
            TimeProvider clock,
            CancellationToken ct) => await PreviewWithFx(
            input.RegisterId,
            input.To,
            input.Fx,
            db,
            cc,
            clock,
            ct)).WithSummary("Kontrola doloženého koncoročného prepočtu valutovej pokladnice");
        g.MapPost("", Close).WithSummary("Uzavretie súvislého obdobia jednej pokladnice");
        g.MapPost("/{id:guid}/reopen", Reopen).WithSummary("Zrušenie poslednej uzávierky pokladnice");
    }

    /// <summary>
    /// Passes no FX input, so a foreign-currency register at year end is quoted by RegisterFx.Quote
    /// with a null input.
    /// </summary>
    private static async Task<RegisterClosePreview> Preview(
        Guid registerId,
        DateOnly to,
        AppDbContext db,
        ICompanyContext cc,
        TimeProvider clock,
        CancellationToken ct) => await PreviewWithFx(registerId, to, null, db, cc, clock, ct);

    private static async Task<RegisterClosePreview> PreviewWithFx(
        Guid registerId,
        DateOnly to,
        RegisterFxInput? fx,
        AppDbContext db,
        ICompanyContext cc,
        TimeProvider clock,
        CancellationToken ct)
    {
        // On PostgreSQL the reads run under RepeatableRead and elsewhere under Serializable, so
        // every query in Read sees one snapshot and the revision hash matches the balances
        // returned.
        var level = db.Database.IsNpgsql()
            ? IsolationLevel.RepeatableRead
            : IsolationLevel.Serializable;
        await using var tx = await db.Database.BeginTransactionAsync(level, ct);
        var register = await Register(db, cc, registerId, ct);
        var preview = await Read(db, register, to, fx, clock, ct);
        await tx.CommitAsync(ct);
        return preview;
    }

    private static async Task<CashRegister> Register(AppDbContext db, ICompanyContext cc, Guid id,
        CancellationToken ct)
    {
        // The company check runs first. The register lookup goes through db.CashRegisters without
        // IgnoreQueryFilters, unlike the queries in ReadBook, and throws NotFound when no row
        // matches.
        await SingleEntryJournal.RequireCompanyAsync(db, cc.RequireCompany());
        return await db.CashRegisters.SingleOrDefaultAsync(r => r.Id == id, ct)
               ?? throw ApiException.NotFound("Pokladnica");
    }

    private static async Task<IResult> Close(
        CashCloseInput input,
        AppDbContext db,
        ICompanyContext cc,
        TimeProvider clock,
        CancellationToken ct)
    {
        // The length is measured after trimming. A null note passes, because comparing a null
        // length with 500 gives false.
        if (input.Note?.Trim().Length > 500)
            throw ApiException.BadRequest("Poznámka môže mať najviac 500 znakov.");

        await using var tx = await db.Database.BeginTransactionAsync(ct);
        // The company lock is taken before the register is read, so two closings or a closing and
        // a reopen for the same company cannot interleave.
        await OfflineLeases.LockCompany(db, cc.RequireCompany(), ct);
        var register = await Register(db, cc, input.RegisterId, ct);
        // Hashes the whole input, including Note, Fx and PreviewRevision. The hash is stored in
        // the FX evidence so that a repeated submission can be recognised.
        var submissionHash = Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(input)));
        // A date already covered by ClosedThrough counts as a retry. It succeeds only when an
        // active closing ends exactly on input.To and its evidence carries the same submission
        // hash. Every other case is a Conflict.
        if (register.ClosedThrough is not null && input.To <= register.ClosedThrough.Value)
        {
            var idempotent = await db.CashRegisterClosings.AsNoTracking()
                .SingleOrDefaultAsync(c => c.CashRegisterId == register.Id
                                        && c.To == input.To
                                        && c.ReopenedAt == null, ct);
            if (idempotent is not null
                && RegisterFx.Evidence(idempotent)?.SubmissionHash == submissionHash)
                return Results.Ok(new Id<Guid>(idempotent.Id));
            throw ApiException.Conflict("Obdobie pokladnice je už uzavreté. Obnovte náhľad uzávierok.");
        }
        // Read runs again under the lock. A document, journal record, closing or FX quote that
        // changed since the preview changes From or PreviewRevision and ends in a Conflict.
        var preview = await Read(db, register, input.To, input.Fx, clock, ct);
        if (preview.From != input.From
            || preview.PreviewRevision != input.PreviewRevision)
            throw ApiException.Conflict("Po otvorení náhľadu sa zmenili údaje pokladnice alebo obdobie. "
                                        + "Obnovte náhľad a skontrolujte zostatok.");
        if (!preview.CanClose)
            throw ApiException.Conflict(string.Join(" ", preview.Issues));

        // Number is one more than the highest number among all of this register's closings,
        // reopened ones included. For example, existing numbers 3, 2 and 1 give 4, and the first
        // closing gets 1.
        var closing = new CashRegisterClosing
        {
            CompanyId = register.CompanyId,
            CashRegisterId = register.Id,
            From = preview.From,
            To = preview.To,
            Number = preview.Closings.Select(x => x.Number).DefaultIfEmpty(0).Max() + 1,
            OpeningEur = preview.OpeningEur,
            IncomeEur = preview.IncomeEur,
            ExpenseEur = preview.ExpenseEur,
            ClosingEur = preview.ClosingEur,
            Note = string.IsNullOrWhiteSpace(input.Note) ? null : input.Note.Trim(),
            ClosedAt = clock.GetUtcNow().UtcDateTime,
            ClosedBy = cc.UserEmail,
        };
        // Only a quoted FX revaluation produces evidence, and it also requires the fiscal year
        // containing To to be open. The evidence stores a new id, the quote and the submission
        // hash, and ReadBook later reads it back as an adjustment.
        if (preview.Fx is not null)
        {
            await FiscalYears.RequireOpenAsync(db, register.CompanyId, preview.To);
            closing.FxEvidenceJson = JsonSerializer.Serialize(new RegisterFxEvidence(
                Guid.NewGuid(), preview.Fx, submissionHash));
        }
        db.CashRegisterClosings.Add(closing);
        // Moving ClosedThrough forward makes the next Read start the following period on the day
        // after To.
        register.ClosedThrough = preview.To;
        await db.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
        return Results.Ok(new Id<Guid>(closing.Id));
    }

    private static async Task<IResult> Reopen(Guid id, AppDbContext db, ICompanyContext cc,
        TimeProvider clock, CancellationToken ct)
    {
        await using var tx = await db.Database.BeginTransactionAsync(ct);
        var company = cc.RequireCompany();
        await OfflineLeases.LockCompany(db, company, ct);
        await SingleEntryJournal.RequireCompanyAsync(db, company);
        var closing = await db.CashRegisterClosings.SingleOrDefaultAsync(c => c.Id == id, ct)
                      ?? throw ApiException.NotFound("Uzávierka pokladnice");
        var register = await db.CashRegisters.SingleAsync(c => c.Id == closing.CashRegisterId, ct);
        // Only the latest active closing can be reopened: it must not be reopened already, and its
        // To must equal the register's ClosedThrough.
        if (closing.ReopenedAt is not null || register.ClosedThrough != closing.To)
            throw ApiException.Conflict("Zrušiť možno iba poslednú platnú uzávierku tejto pokladnice.");
        await FiscalYears.RequireOpenAsync(db, company, closing.From);
        await FiscalYears.RequireOpenAsync(db, company, closing.To);
        // When closing.From falls on or before the company-wide accounting lock date, the reopen
        // is refused.
        if (closing.From <= await AccountingClosings.LockedThroughAsync(db))
            throw ApiException.Conflict("Pre zrušenie uzávierky pokladnice otvorte uzávierku účtovníctva daného obdobia.");
        // ClosedThrough falls back to the latest To among the other active closings, or to null
        // when none is left. For example, with active closings ending 31.3 and 30.6, reopening the
        // 30.6 one sets 31.3.
        register.ClosedThrough = await db.CashRegisterClosings
            .Where(c => c.CashRegisterId == register.Id && c.Id != id && c.ReopenedAt == null)
            .MaxAsync(c => (DateOnly?)c.To, ct);
        closing.ReopenedAt = clock.GetUtcNow().UtcDateTime;
        closing.ReopenedBy = cc.UserEmail;
        await db.SaveChangesAsync(ct);
        await tx.CommitAsync(ct);
        return Results.NoContent();
    }

    /// <summary>
    /// Holds the EUR totals for one period. Native is the balance in the register's currency, or
    /// null when it is not known. Drafts, Unresolved and Count count documents, and Revision hashes
    /// the source rows. For example, Opening 100, Income 50, Expense 30 and FxAdjustment 2 give a
    /// Closing of 122.
    /// </summary>
    internal sealed record Book(decimal Opening, decimal Income, decimal Expense,
        decimal? Native, int Drafts, int Unresolved, bool MissingRate, int Count,
        string? LastNumber, string Revision, decimal FxAdjustment)
    {
        public decimal Closing => Opening + Income - Expense + FxAdjustment;
    }

    private static async Task<RegisterClosePreview> Read(AppDbContext db,
        CashRegister register, DateOnly to, RegisterFxInput? fxInput, TimeProvider clock, CancellationToken ct)
    {
        // Loads all closings of the register, reopened ones included, with the highest number
        // first. That puts the latest closing first in rows, and its id goes into the snapshot
        // hash.
        var closings = await db.CashRegisterClosings.AsNoTracking()
            .Where(c => c.CashRegisterId == register.Id)
            .OrderByDescending(c => c.Number)
            .ToListAsync(ct);
        var nowUtc = clock.GetUtcNow();
        // The future-date check compares with today's calendar date in the Europe/Bratislava time
        // zone, not in UTC.
        var today = DateOnly.FromDateTime(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(
            nowUtc.UtcDateTime, "Europe/Bratislava"));
        var years = await db.FiscalYears.AsNoTracking()
            .Where(f => f.CompanyId == register.CompanyId).OrderBy(f => f.From).ToListAsync(ct);
        var current = years.Find(f => f.From <= to && to <= f.To);
        // With no ClosedThrough, nextDay is DateOnly.MinValue, so the first fiscal year that is
        // not closed supplies the start date.
        var nextDay = register.ClosedThrough?.AddDays(1) ?? DateOnly.MinValue;
        var nextOpenYear = years.Find(f => f.To >= nextDay && !f.IsClosed);
        // The period starts at the first fiscal year that is not closed and ends on or after
        // nextDay. Failing that, it starts the day after ClosedThrough, then at the current year's
        // start, then on 1 January of to's year. It is never earlier than nextDay. For example,
        // with ClosedThrough 31.3.2024 and an open year from 1.1.2024, the start is raised from
        // 1.1 to 1.4.2024.
        var from = nextOpenYear?.From
                   ?? register.ClosedThrough?.AddDays(1)
                   ?? current?.From
                   ?? new DateOnly(to.Year, 1, 1);
        if (from < nextDay) from = nextDay;
        var companyLocked = await AccountingClosings.LockedThroughAsync(db);
        // A row can be reopened only when it is active, ends on ClosedThrough, starts after the
        // accounting lock, and lies inside a single fiscal year that is not closed.
        var rows = closings.Select(x => new RegisterCloseRow(
            x.Id, x.Number, x.From, x.To, x.OpeningEur, x.IncomeEur, x.ExpenseEur, x.ClosingEur,
            x.Note, x.ClosedAt, x.ClosedBy,
            x.ReopenedAt, x.ReopenedBy,
            x.ReopenedAt is null && x.To == register.ClosedThrough && !(x.From <= companyLocked)
            && years.Any(y => !y.IsClosed && x.From >= y.From && x.To <= y.To),
            RegisterFx.Evidence(x)?.Valuation)).ToList();
        var issues = new List<string>();
        if (to > today) issues.Add("Dátum uzávierky nemôže byť v budúcnosti.");
        if (current is null) issues.Add("Pre zvolený deň nie je založený účtovný rok.");
        // The else branch catches a period that starts in an earlier fiscal year than the one
        // containing to, such as from 1.10.2023 to a date in 2024.
        if (to < from) issues.Add($"Ďalšia uzávierka začína {from:d. M. yyyy}.");
        else if (current is not null && from < current.From)
            issues.Add("Najskôr uzavrite predchádzajúci účtovný rok tejto pokladnice.");
        if (current?.IsClosed == true) issues.Add("Účtovný rok je uzavretý.");
        var book = await ReadBook(db, register, from, to, ct);
        if (book.Drafts > 0)
            issues.Add($"Pokladnica obsahuje rozpracované doklady ({book.Drafts}). "
                       + "Skontrolujte ich pred uzavretím.");
        if (book.Unresolved > 0)
            issues.Add($"Doklady s chýbajúcim členením, kurzom alebo nesúladom v peňažnom denníku: "
                       + $"{book.Unresolved}.");
        RegisterFxQuote? fx = null;
        // A quote is made only for a non-EUR register when to is the last day of its fiscal year
        // and the period is not empty. The EUR balance must be nonzero or the native balance must
        // differ from zero, and a null Native also counts as differing. FX input sent in any other
        // case is rejected with BadRequest.
        if (register.Currency != "EUR" && current?.To == to && to >= from
            && ((book.Closing != 0m) || book.Native != 0m))
        {
            fx = await RegisterFx.Quote(db, register, to, book, fxInput, issues, ct);
            if (to <= companyLocked) issues.Add("Pre precenenie otvorte uzávierku účtovníctva daného obdobia.");
        }
        else if (fxInput is not null)
            throw ApiException.BadRequest(
                "Koncoročný kurz patrí k poslednému dňu otvoreného roka valutovej pokladnice so zostatkom.");
        // When an FX quote exists, its target EUR value replaces the closing balance computed from
        // the book.
        var closingEur = fx?.TargetEur ?? book.Closing;
        if (closingEur < 0m) issues.Add("Konečný zostatok pokladnice je záporný. Skontrolujte pohyby a začiatočný stav.");
        // The revision covers the register, the period, ClosedThrough, the latest closing, the
        // book revision and the quote. Close compares the hash of this snapshot with the one the
        // client sent.
        var snapshot = JsonSerializer.SerializeToUtf8Bytes(new
        {
            register.Id,
            register.Currency,
            From = from,
            To = to,
            register.ClosedThrough,
            LastClosingId = rows.FirstOrDefault()?.Id,
            book.Revision,
            fx,
        });
        return new RegisterClosePreview(register.Id, register.Currency, from, to, register.ClosedThrough,
            book.Opening, book.Income, book.Expense, closingEur, issues.Count == 0, issues,
            rows, Convert.ToHexString(SHA256.HashData(snapshot)), fx);
    }

    /// <summary>
    /// Opening comes from OpeningCash records plus posted documents dated before from. Income and
    /// expense cover from through to, and revaluations from active closings are added on top.
    /// </summary>
    internal static async Task<Book> ReadBook(AppDbContext db, CashRegister register,
        DateOnly from, DateOnly to, CancellationToken ct)
    {
        // Loads documents up to to, drafts included, so they can be counted and their fields
        // included in the revision hash.
        var documents = await Vouchers(db, register, to)
            .OrderBy(d => d.Id)
            .Select(d => new
            {
                d.Id,
                d.Number,
                d.IssueDate,
                d.Type,
                d.Status,
                d.ExchangeRate,
                d.Currency,
                d.TotalGross,
            })
            .ToListAsync(ct);
        // Loads the journal rows linked to this register through AccountId, of both the Cash and
        // OpeningCash sources.
        var rows = await db.CashJournalRecords.AsNoTracking().IgnoreQueryFilters()
            .Where(r => r.CompanyId == register.CompanyId
                        && (r.Source == "Cash" || r.Source == "OpeningCash")
                        && r.AccountId == register.Id
                        && r.Date <= to)
            .OrderBy(r => r.SourceId)
            .ToListAsync(ct);
        // ToDictionary throws if two Cash rows share a SourceId.
        var records = rows.Where(r => r.Source == "Cash").ToDictionary(r => r.SourceId);
        var opening = rows.Where(r => r.Source == "OpeningCash").Sum(r => r.AmountEur ?? 0m);
        decimal income = 0m, expense = 0m;
        int unresolved = 0;
        var missingRate = false;
        foreach (var d in documents)
        {
            if (d.Status == DocumentStatus.Draft) continue;
            var signed = d.Type == DocumentType.CashReceipt ? d.TotalGross : -d.TotalGross;
            // A EUR document keeps its signed amount, and a foreign one with a positive rate is
            // converted through Money.ToEur. Without a rate the amount is null, which sets
            // missingRate and adds 0 to the totals.
            decimal? amount = d.Currency == "EUR" ? signed
                : d.ExchangeRate > 0m ? Money.ToEur(signed, d.Currency, d.ExchangeRate) : null;
            if (amount is null) missingRate = true;
            // Remove takes each matched record out of the dictionary. Records left over, including
            // those for drafts, are added to Unresolved when the Book is built.
            var exists = records.Remove(d.Id, out var record);
            // A document counts as unresolved when its currency differs from the register's or it
            // has no rate. It also counts when its record's date or amount differs, or when it has
            // no record but a nonzero amount.
            if (d.Currency != register.Currency || amount is null
                || (exists ? record!.Date != d.IssueDate || record.AmountEur != amount : amount != 0m))
                unresolved++;
            // Expense is kept positive, so an amount of −30 adds 30 to expense.
            if (d.IssueDate < from) opening += amount ?? 0m;
            else if (amount > 0) income += amount.Value;
            else if (amount < 0) expense -= amount.Value;
        }
        var postedDocuments = documents.Where(d => d.Status != DocumentStatus.Draft).ToList();
        // Sums TotalGross of posted documents without conversion. The result is left null when
        // there is a nonzero OpeningCash record, because its native amount is not known.
        var nativeBalance = !rows.Any(r => r.Source == "OpeningCash" && r.AmountEur != 0m)
            ? postedDocuments.Sum(d => d.Type == DocumentType.CashReceipt ? d.TotalGross : -d.TotalGross)
            : (decimal?)null;
        var closings = await db.CashRegisterClosings.AsNoTracking().IgnoreQueryFilters()
            .Where(c => c.CompanyId == register.CompanyId && c.CashRegisterId == register.Id
                        && c.To <= to && c.FxEvidenceJson != null && c.ReopenedAt == null)
            .OrderBy(c => c.To)
            .ToListAsync(ct);
        var fxAdjustment = 0m;
        foreach (var closing in closings)
        {
            var evidence = RegisterFx.Evidence(closing)!.Valuation;
            // Revaluation differences from closings that end before from go into opening, and
            // those inside the period go into the FX adjustment.
            if (closing.To < from) opening += evidence.Difference!.Value;
            else fxAdjustment += evidence.Difference!.Value;
        }
        // The latest revaluation becomes the anchor. Its stored native balance plus posted
        // documents dated after it gives Native, unless a nonzero OpeningCash record is dated
        // after the anchor.
        var anchor = closings.LastOrDefault();
        if (anchor is not null && !rows.Any(r => r.Source == "OpeningCash"
                                                && r.Date > anchor.To && r.AmountEur != 0m))
        {
            var amount = RegisterFx.Evidence(anchor)!.Valuation.NativeBalance;
            if (amount is not null)
                amount += postedDocuments.Where(d => d.IssueDate > anchor.To)
                    .Sum(d => d.Type == DocumentType.CashReceipt ? d.TotalGross : -d.TotalGross);
            nativeBalance = amount;
        }
        // The hash changes when any projected document field, the set of FX closings, or a journal
        // record's Revision changes.
        var revisionBytes = JsonSerializer.SerializeToUtf8Bytes(new
        {
            Documents = documents,
            Closings = closings.Select(c => c.Id),
            Records = rows.Select(r => new { r.SourceId, r.Revision }),
        });
        // LastNumber is the number of the latest posted document. Ties on the same date go to the
        // highest number in ordinal order.
        return new Book(opening, income, expense, nativeBalance, documents.Count - postedDocuments.Count,
            unresolved + records.Count, missingRate, postedDocuments.Count,
            postedDocuments.OrderByDescending(d => d.IssueDate)
                .ThenByDescending(d => d.Number, StringComparer.Ordinal)
                .FirstOrDefault()?.Number,
            Convert.ToHexString(SHA256.HashData(revisionBytes)), fxAdjustment);
    }

    /// <summary>
    /// Selects the company's cash receipts and expenses up to to that belong to this register. For
    /// the default register it also takes documents with no register in the same currency. Opening
    /// items and cancelled documents are left out.
    /// </summary>
    internal static IQueryable<Document> Vouchers(AppDbContext db, CashRegister r, DateOnly to) =>
        db.Documents.AsNoTracking().IgnoreQueryFilters()
            .Where(d => d.CompanyId == r.CompanyId
                        && (d.Type == DocumentType.CashReceipt || d.Type == DocumentType.CashExpense)
                        && (d.CashRegisterId == r.Id || d.CashRegisterId == null && r.IsDefault
                                                    && d.Currency == r.Currency)
                        && !d.IsOpeningItem && d.Status != DocumentStatus.Cancelled && d.IssueDate <= to);
}
