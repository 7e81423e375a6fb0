/*
 * Provides the endpoints that close VAT summary statements. Creating a closing computes the
 * statement for a period, stamps each listed document with the new sequence number in SvClosingNo
 * and stores a JSON snapshot of the statement. Cancelling is allowed only for the latest valid
 * closing, and it clears that stamp again. The status endpoint derives the next period from the
 * latest valid closing. UnappliedAsync recomputes each valid closing's statement to find listed
 * documents that carry no closing number.
 */
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Uzávierky súhrnného výkazu (VAT-SI) — zatvoria uvedené doklady, aby ich ďalší výkaz
/// vylúčil. Rovnaký vzor ako priznania DPH (<see cref="VatClosingEndpoints"/>).
/// </summary>
public static class VatSummaryClosings
{
    public static void MapVatSummaryClosings(this RouteGroupBuilder g)
    {
        // All routes below share this prefix, which is also the base of the Location header that
        // the POST handler builds.
        var s = g.MapGroup("/vat-summary-closings");

        s.MapGet("", async (AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var company = await db.Companies.FirstAsync(c => c.Id == companyId);
            // Cancelled closings stay in the listing, newest sequence first. Only the first
            // non-cancelled one sets the last closed date and the suggested next period.
            var all = await db.VatSummaryClosings.OrderByDescending(c => c.SequenceNo).ToListAsync();
            var last = all.FirstOrDefault(c => !c.IsCancelled);
            var (from, to) = NextPeriod(last?.PeriodTo, company.VatPeriod);
            return Results.Ok(
                new VatSummaryClosingStatusDto(last?.PeriodTo, from, to, all.Select(Dto).ToList()));
        });

        s.MapGet("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var c = await db.VatSummaryClosings.FirstOrDefaultAsync(c => c.Id == id)
                    ?? throw ApiException.NotFound("Uzávierka súhrnného výkazu");
            // Closings without a stored snapshot return a null statement instead of failing
            // deserialization.
            var statement = c.StatementJson is null
                ? null
                : JsonSerializer.Deserialize<SummaryStatement>(c.StatementJson);
            return Results.Ok(new { summary = Dto(c), statement });
        });

        s.MapPost("", async (VatSummaryClosingInput input, ClaimsPrincipal me, AppDbContext db, ICompanyContext cc) =>
        {
            // The user name is resolved before CreateAsync runs, so it is stored as ClosedBy on
            // the new closing.
            var closing = await CreateAsync(db, cc.RequireCompany(), input, await VatClosingEndpoints.UserNameAsync(me, db));
            return Results.Created($"/api/vat-summary-closings/{closing.Id}", Dto(closing));
        });

        s.MapPost("/{id:guid}/cancel", async (Guid id, AppDbContext db) =>
            Results.Ok(Dto(await CancelAsync(db, id))));

        s.MapGet("/unapplied", async (AppDbContext db, ICompanyContext cc) =>
        {
            // The returned company id is not needed; the call only enforces that a company is
            // selected.
            cc.RequireCompany();
            return Results.Ok(await UnappliedAsync(db));
        });
    }

    /// <summary>
    /// Posledná zrušená uzávierka presne za zvolené obdobie.
    /// </summary>
    public static Task<VatSummaryClosing?> LastCancelledAsync(AppDbContext db, DateOnly from, DateOnly to) =>
        db.VatSummaryClosings
            .Where(x => x.IsCancelled && x.PeriodFrom == from && x.PeriodTo == to)
            .OrderByDescending(x => x.SequenceNo)
            .FirstOrDefaultAsync();

    /// <summary>
    /// Doklad, ktorý patrí do obdobia platnej uzávierky súhrnného výkazu, no jej číslom
    /// označený nie je (napr. po spätnej zmene dátumu).
    /// </summary>
    public record UnappliedSvDocument(
        Guid DocumentId, string Number, DocumentType Type, DateOnly VatDate, string PartnerName,
        string Country, string? IcDph, int Code, decimal Amount, int ClosingNo,
        DateOnly PeriodFrom, DateOnly PeriodTo);

    /// <summary>
    /// For each valid closing, oldest first, the statement is recomputed as the "riadny" kind for
    /// its exact period. Documents it lists whose SvClosingNo is still null are reported with that
    /// closing's number and period. Documents stamped with any number, even a different closing's,
    /// are not reported.
    /// </summary>
    public static async Task<List<UnappliedSvDocument>> UnappliedAsync(AppDbContext db)
    {
        var result = new List<UnappliedSvDocument>();
        var closings = await db.VatSummaryClosings.Where(x => !x.IsCancelled).OrderBy(x => x.SequenceNo).ToListAsync();
        foreach (var closing in closings)
        {
            var statement = await VatSummaryStatement.ComputeAsync(db, closing.PeriodFrom, closing.PeriodTo, "riadny");
            var ids = statement.Documents.Select(d => d.DocumentId).Distinct().ToList();
            // A closing whose recomputed statement lists no documents is skipped without querying
            // Documents.
            if (ids.Count == 0) continue;
            var open = (await db.Documents.Where(d => ids.Contains(d.Id) && d.SvClosingNo == null)
                .Select(d => d.Id).ToListAsync()).ToHashSet();
            result.AddRange(statement.Documents.Where(d => open.Contains(d.DocumentId)).Select(d =>
                new UnappliedSvDocument(d.DocumentId, d.Number, d.Type, d.VatDate, d.PartnerName,
                    d.Country, d.IcDph, d.Code, d.Amount, closing.SequenceNo,
                    closing.PeriodFrom, closing.PeriodTo)));
        }
        // The combined result is sorted by VAT date, then by document number, across all closings.
        return result.OrderBy(d => d.VatDate).ThenBy(d => d.Number).ToList();
    }

    /// <summary>
    /// Zatvorí súhrnný výkaz za obdobie (typicky mesiac): výkaz sa spočíta, doklady, ktoré
    /// uvádza, sa označia uzávierkou a výkaz sa uloží.
    /// </summary>
    public static async Task<VatSummaryClosing> CreateAsync(AppDbContext db, Guid companyId,
        VatSummaryClosingInput input, string? closedBy)
    {
        // Both bounds are inclusive, so a one-day period where from equals to is accepted.
        if (input.PeriodTo < input.PeriodFrom)
            throw ApiException.BadRequest("Obdobie do nemôže byť pred obdobím od.");
        var last = await db.VatSummaryClosings.Where(x => !x.IsCancelled).OrderByDescending(x => x.SequenceNo)
            .FirstOrDefaultAsync();
        // Periods of valid closings must not overlap. If the last valid closing ends on 31 Jan, a
        // start of 31 Jan is rejected and 1 Feb is accepted. Cancelled closings do not block a
        // period.
        if (last is not null && input.PeriodFrom <= last.PeriodTo)
            throw ApiException.Conflict(
                $"Obdobie musí začínať po poslednej uzávierke súhrnného výkazu č. {last.SequenceNo} " +
                $"({last.PeriodTo:d. M. yyyy}).");

        // The maximum includes cancelled closings, so their numbers are never reused. With
        // closings 1 and 2, where 2 is cancelled, the next number is 3. An empty table gives 0, so
        // numbering starts at 1.
        var sequenceNo = await db.VatSummaryClosings.Select(x => (int?)x.SequenceNo).MaxAsync() ?? 0;
        sequenceNo++;

        // Any other kind, including null, falls back to "riadny".
        var kind = input.Kind is "opravny" or "dodatocny" ? input.Kind! : "riadny";
        var statement = await VatSummaryStatement.ComputeAsync(db, input.PeriodFrom, input.PeriodTo, kind);
        var ids = statement.Documents.Select(d => d.DocumentId).Distinct().ToList();
        // Every listed document gets the new number, and any earlier SvClosingNo value is
        // overwritten.
        foreach (var doc in await db.Documents.Where(d => ids.Contains(d.Id)).ToListAsync())
            doc.SvClosingNo = sequenceNo;

        var closing = new VatSummaryClosing
        {
            CompanyId = companyId,
            SequenceNo = sequenceNo,
            ClosedAt = DateOnly.FromDateTime(DateTime.Today),
            PeriodFrom = input.PeriodFrom,
            PeriodTo = input.PeriodTo,
            Kind = kind,
            DocumentCount = ids.Count,
            RowCount = statement.Rows.Count,
            Total = statement.Total,
            ClosedBy = closedBy,
            Note = string.IsNullOrWhiteSpace(input.Note) ? null : input.Note.Trim(),
            // Snapshot spočítaného výkazu — náhľad uzávierky sa zobrazuje z neho.
            StatementJson = JsonSerializer.Serialize(statement)
        };
        db.VatSummaryClosings.Add(closing);
        // One save commits the document stamps and the new closing together.
        await db.SaveChangesAsync();
        return closing;
    }

    public static async Task<VatSummaryClosing> CancelAsync(AppDbContext db, Guid id)
    {
        var closing = await db.VatSummaryClosings.FirstOrDefaultAsync(c => c.Id == id)
                      ?? throw ApiException.NotFound("Uzávierka súhrnného výkazu");
        if (closing.IsCancelled) throw ApiException.Conflict("Uzávierka je už zrušená.");
        // Späť možno vziať len poslednú platnú uzávierku.
        var lastValidId = await db.VatSummaryClosings.Where(c => !c.IsCancelled)
            .OrderByDescending(c => c.SequenceNo).Select(c => c.Id).FirstAsync();
        if (lastValidId != closing.Id)
            throw ApiException.Conflict(
                "Zrušiť možno iba poslednú uzávierku súhrnného výkazu.");
        // Documents are released by sequence number, so UnappliedAsync and later closings see them
        // as open again.
        foreach (var doc in await db.Documents.Where(d => d.SvClosingNo == closing.SequenceNo).ToListAsync())
            doc.SvClosingNo = null;
        closing.IsCancelled = true;
        // CancelledAt is a UTC timestamp, while ClosedAt holds only the local date.
        closing.CancelledAt = DateTime.UtcNow;
        await db.SaveChangesAsync();
        return closing;
    }

    /// <summary>
    /// Today's date is passed so the period helper has a reference point when no valid closing
    /// exists yet.
    /// </summary>
    private static (DateOnly From, DateOnly To) NextPeriod(DateOnly? lastTo, VatPeriod period) =>
        VatPeriods.Next(period, lastTo, DateOnly.FromDateTime(DateTime.Today));

    /// <summary>
    /// The DTO leaves out CompanyId and the stored statement snapshot; only the detail endpoint
    /// returns the snapshot.
    /// </summary>
    public static VatSummaryClosingDto Dto(VatSummaryClosing x) => new(x.Id, x.SequenceNo, x.ClosedAt,
        x.PeriodFrom, x.PeriodTo, x.Kind, x.DocumentCount, x.RowCount, x.Total, x.ClosedBy, x.IsCancelled,
        x.CancelledAt, x.Note);
}
