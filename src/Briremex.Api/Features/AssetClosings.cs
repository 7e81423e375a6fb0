/*
 * Manages asset closings. An accounting closing at a month end posts each asset's not-yet-posted
 * share of the year's accounting depreciation as one internal journal entry and marks the plan
 * years as posted. A tax closing at the fiscal year end only flags that year's tax depreciation as
 * applied. The later date of the uncancelled closings of either kind locks asset changes through
 * EnsureOpenAsync. CreateAsync reuses PreviewAsync for accounting closings and stores everything
 * with one SaveChangesAsync, while CancelAsync undoes only the latest closing of a kind.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Uzávierka dlhodobého majetku – účtovná k poslednému dňu mesiaca, daňová k poslednému dňu účtovného roka.
/// Účtovná zaúčtuje odpisy celého majetku jedným hromadným interným dokladom, daňová len označí
/// daňové odpisy roka ako uplatnené (bez dokladu).
/// </summary>
public static class AssetClosings
{
    /// <summary>
    /// Inclusive count of calendar months that ignores the days, e.g. 2024-01-15 to 2024-03-01
    /// gives 0*12 + 2 + 1 = 3, and two dates in the same month give 1.
    /// </summary>
    private static int MonthsBetween(DateOnly from, DateOnly to) => (to.Year - from.Year) * 12 + (to.Month - from.Month) + 1;

    /// <summary>
    /// Moves to the last day of the month, e.g. 2024-02-10 becomes 2024-02-29 because 2024 is a
    /// leap year.
    /// </summary>
    private static DateOnly MonthEnd(DateOnly d) => new(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month));

    /// <summary>Najvyšší dátum nezrušených účtovných uzávierok (null = žiadna).</summary>
    public static async Task<DateOnly?> LockedThroughAsync(AppDbContext db) =>
        await db.AssetClosings.Where(c => c.CancelledAt == null && c.Kind == AssetClosingKind.Accounting)
            .MaxAsync(c => (DateOnly?)c.ClosedThrough);

    /// <summary>Najvyšší dátum daňovej uzávierky (null = žiadna).</summary>
    public static async Task<DateOnly?> TaxLockedThroughAsync(AppDbContext db) =>
        await db.AssetClosings.Where(c => c.CancelledAt == null && c.Kind == AssetClosingKind.Tax)
            .MaxAsync(c => (DateOnly?)c.ClosedThrough);

    /// <summary>Neskorší z dátumov účtovnej a daňovej uzávierky (null = žiadna).</summary>
    public static async Task<DateOnly?> AnyLockedThroughAsync(AppDbContext db)
    {
        var accounting = await LockedThroughAsync(db);
        var tax = await TaxLockedThroughAsync(db);
        // Returns the later of the two dates, the one that exists when only one does, or null when
        // neither kind has an uncancelled closing.
        return accounting is null ? tax : tax is null ? accounting : accounting > tax ? accounting : tax;
    }

    /// <summary>
    /// The comparison is inclusive, so the closing date itself counts as locked; with no closings
    /// the result is false.
    /// </summary>
    public static async Task<bool> IsLockedAsync(AppDbContext db, DateOnly date) =>
        await AnyLockedThroughAsync(db) is { } l && date <= l;

    /// <summary>Odmietne zmenu dlhodobého majetku k dátumu, ktorý už pokrýva uzávierka.</summary>
    public static async Task EnsureOpenAsync(AppDbContext db, DateOnly date)
    {
        if (await AnyLockedThroughAsync(db) is { } l && date <= l)
            throw ApiException.Conflict($"Dlhodobý majetok je uzavretý do {l:d. M. yyyy} (uzávierka dlhodobého majetku) – pre opravu najprv zrušte uzávierku.");
    }

    /// <summary>Koniec ďalšieho obdobia účtovnej uzávierky za poslednou uzávierkou, v rámci otvoreného
    /// účtovného roka (null = žiadny otvorený rok).</summary>
    public static async Task<DateOnly?> NextAccountingDateAsync(AppDbContext db, Guid companyId, int periodMonths)
    {
        // Only accounting closings set the starting point here; tax closings do not move it.
        var locked = await LockedThroughAsync(db);
        var open = await db.FiscalYears.Where(f => f.CompanyId == companyId && !f.IsClosed).OrderBy(f => f.From).ToListAsync();
        if (open.Count == 0) return null;
        // The next period starts on the day after the last accounting closing, or at the first
        // open fiscal year when none exists.
        var start = locked is { } l ? l.AddDays(1) : open.First().From;
        // Takes the open year containing start, otherwise the next open year after it; if start
        // lies past every open year, there is no next date.
        var fy = open.FirstOrDefault(f => f.From <= start && start <= f.To) ?? open.FirstOrDefault(f => f.From > start);
        if (fy is null) return null;
        if (start < fy.From) start = fy.From;
        // Example: start 2024-03-01 with periodMonths 3 gives AddMonths(2) = 2024-05-01, hence
        // 2024-05-31; a periodMonths of zero or below is treated as 1, and the result is capped at
        // the year end.
        var end = MonthEnd(start.AddMonths(Math.Max(1, periodMonths) - 1));
        return end > fy.To ? fy.To : end;
    }

    public static async Task<List<AssetClosingPreviewRow>> PreviewAsync(AppDbContext db, Guid companyId, DateOnly through)
    {
        var fy = await FiscalYears.ForDateAsync(db, companyId, through) ?? throw ApiException.BadRequest($"Dátum {through:d. M. yyyy} nepatrí do žiadneho účtovného roka.");
        // Active account numbers, used to check the expense and depreciation accounts of each
        // asset.
        var accounts = await db.Accounts.Where(a => a.IsActive).Select(a => a.Number).ToHashSetAsync();
        // Assets in service by the closing date and not disposed before the fiscal year began,
        // with their plans loaded and ordered by inventory number.
        var assets = await db.Assets.Include(x => x.Plan)
            .Where(x => x.InServiceDate <= through && (x.DisposalDate == null || x.DisposalDate >= fy.From))
            .OrderBy(x => x.InventoryNumber).ToListAsync();
        var result = new List<AssetClosingPreviewRow>();
        foreach (var a in assets)
        {
            var py = a.Plan.FirstOrDefault(p => p.Year == fy.Year);
            string? error = null;
            // Only the first failing check is reported; rows with an error are still returned so
            // the caller can show them.
            if (py is null) error = "chýba odpisový plán roka";
            else if (!accounts.Contains(a.ExpenseAccount)) error = $"nákladový účet {a.ExpenseAccount} nie je v účtovom rozvrhu";
            else if (!accounts.Contains(a.DepreciationAccount)) error = $"účet oprávok {a.DepreciationAccount} nie je v účtovom rozvrhu";
            // A missing plan year yields zero annual and posted amounts, so such a row never has
            // anything to post.
            var annual = py?.AccountingAmount ?? 0m;
            var posted = py?.PostedAmount ?? 0m;
            decimal earned;
            // From the year end onward the whole annual amount is due.
            if (through >= fy.To) earned = annual;
            else
            {
                // Pomerná časť ročného odpisu za mesiace od mesiaca zaradenia (resp. začiatku roka) do dátumu uzávierky.
                var mFirst = a.InServiceDate > fy.From ? new DateOnly(a.InServiceDate.Year, a.InServiceDate.Month, 1) : fy.From;
                // Example: fiscal year Jan–Dec 2024 and in service 2024-04-10 give mFirst
                // 2024-04-01 and total 9; closing 2024-06-30 gives elapsed 3, so an annual 900
                // earns 300.
                var total = Math.Max(1, MonthsBetween(mFirst, fy.To));
                var elapsed = through < mFirst ? 0 : MonthsBetween(mFirst, through);
                earned = Money.R2(annual * elapsed / total);
            }
            // Only the difference not yet posted is proposed, clamped at zero when more was
            // already posted.
            var amount = Money.R2(Math.Max(0m, earned - posted));
            // A plan year already fully posted proposes nothing at the year end.
            if (py is { Posted: true } && through >= fy.To) amount = 0;
            result.Add(new AssetClosingPreviewRow(a.Id, a.InventoryNumber, a.Name, fy.Year,
                annual, posted, amount, a.ExpenseAccount, a.DepreciationAccount, error));
        }
        return result;
    }

    public static async Task<AssetClosing> CreateAsync(AppDbContext db, ICompanyContext cc, DocumentService docs, AssetClosingInput input)
    {
        var companyId = cc.RequireCompany();
        var through = input.ClosedThrough;
        var fy = await FiscalYears.ForDateAsync(db, companyId, through) ?? throw ApiException.BadRequest($"Dátum {through:d. M. yyyy} nepatrí do žiadneho účtovného roka.");
        if (fy.IsClosed) throw ApiException.Conflict($"Účtovný rok {FiscalYears.Label(fy)} je uzavretý.");
        // Rejects any date that is not the last day of its month, e.g. 2024-02-28.
        if (through != MonthEnd(through)) throw ApiException.BadRequest("Uzávierka dlhodobého majetku sa vykonáva k poslednému dňu mesiaca.");
        // Uncancelled closings of both kinds; each branch below filters them by kind.
        var existing = await db.AssetClosings.Where(c => c.CancelledAt == null).ToListAsync();
        switch (input.Kind)
        {
            // Účtovná musí nasledovať za poslednou účtovnou uzávierkou
            default:
                // Anything other than Tax is checked here: a new accounting closing must lie
                // strictly after the latest accounting one.
                if (existing.Any(c => c.Kind == AssetClosingKind.Accounting && c.ClosedThrough >= through))
                    throw ApiException.Conflict($"Dlhodobý majetok je už uzavretý do {existing.Where(c => c.Kind == AssetClosingKind.Accounting).Max(c => c.ClosedThrough):d. M. yyyy}.");
                break;
            case AssetClosingKind.Tax:
                // A tax closing is allowed only on the fiscal year's last day and only once per
                // such date.
                if (through != fy.To) throw ApiException.BadRequest($"Daňová uzávierka sa vykonáva k poslednému dňu účtovného roka ({fy.To:d. M. yyyy}).");
                if (existing.Any(c => c.Kind == AssetClosingKind.Tax && c.ClosedThrough == through))
                    throw ApiException.Conflict("Daňová uzávierka tohto roka už existuje.");
                break;
        }
        var closing = new AssetClosing { CompanyId = companyId, Kind = input.Kind, ClosedThrough = through,
            Note = string.IsNullOrWhiteSpace(input.Note) ? null : input.Note.Trim() };
        if (input.Kind == AssetClosingKind.Accounting)
        {
            var preview = await PreviewAsync(db, companyId, through);
            var blocked = preview.Where(r => r.Error is not null).ToList();
            // When posting, any asset with an error blocks the whole closing; without posting,
            // errors are tolerated and those assets are merely left out of AssetCount.
            if (input.PostDepreciation && blocked.Count > 0)
                throw ApiException.BadRequest("Chybný dlhodobý majetok: " + string.Join("; ", blocked.Select(r => $"{r.InventoryNumber} {r.Name} – {r.Error}")));
            var toPost = preview.Where(r => r.Error is null && r.Amount > 0).ToList();
            // Counts every error-free asset, including ones with a zero amount.
            closing.AssetCount = preview.Count(r => r.Error is null);
            // Without posting, or with nothing to post, the closing is stored with no entry, no
            // lines and an unset amount.
            if (input.PostDepreciation && toPost.Count > 0)
            {
                // The accounting period containing the closing date must be open before an entry
                // is created.
                await docs.EnsureOpenPeriodAsync(through);
                // Reloads the affected assets with their plans so the plan updates below are
                // tracked and saved.
                var assets = await db.Assets.Include(x => x.Plan).Where(x => toPost.Select(r => r.AssetId).Contains(x.Id)).ToListAsync();
                var lines = new List<JournalLine>();
                foreach (var r in toPost)
                {
                    var a = assets.First(a => a.Id == r.AssetId);
                    // Expense account debited and depreciation account credited by the same amount
                    // for each asset.
                    var ls = new List<JournalLine>
                    {
                        DocumentService.Line(a.ExpenseAccount, r.Amount, 0, null, "Odpis " + a.InventoryNumber + " " + a.Name),
                        DocumentService.Line(a.DepreciationAccount, 0, r.Amount, null, "Odpis " + a.InventoryNumber + " " + a.Name),
                    };
                    lines.AddRange(AssetEndpoints.WithSzcp(ls, a));
                }
                // All accounts used by the lines are ensured before the entry is created.
                await AssetEndpoints.EnsureAccounts(db, companyId, lines);
                var entry = await docs.CreateEntryAsync(through, $"Hromadný interný doklad – účtovné odpisy k {through:d. M. yyyy} (uzávierka DM)", lines);
                closing.JournalEntryId = entry.Id;
                closing.JournalEntryNumber = entry.Number;
                foreach (var r in toPost)
                {
                    var a = assets.First(a => a.Id == r.AssetId);
                    var py = a.Plan.First(p => p.Year == r.Year);
                    py.PostedAmount = Money.R2(py.PostedAmount + r.Amount);
                    // Within half a cent of the annual amount the year counts as fully posted and
                    // is snapped to it exactly, e.g. 999.996 against 1000.
                    if (py.PostedAmount >= py.AccountingAmount - 0.005m) { py.Posted = true; py.PostedAmount = py.AccountingAmount; }
                    py.JournalEntryId = entry.Id;
                    // Each line is added both to the closing's collection and to the set, so
                    // CancelAsync can later reverse it.
                    var line = new AssetClosingLine { AssetClosingId = closing.Id, AssetId = a.Id, Year = r.Year, Amount = r.Amount };
                    closing.Lines.Add(line);
                    db.AssetClosingLines.Add(line);
                }
                closing.Amount = Money.R2(toPost.Sum(r => r.Amount));
            }
        }
        else
        {
            // Daňová uzávierka – odpisy sa nezaúčtujú, iba sa označia ako daňovo uplatnené.
            var assets = await db.Assets.Include(x => x.Plan).Where(x => x.InServiceDate <= through && (x.DisposalDate == null || x.DisposalDate >= fy.From)).ToListAsync();
            // Counts all selected assets, including those skipped below.
            closing.AssetCount = assets.Count;
            foreach (var a in assets)
            {
                var py = a.Plan.FirstOrDefault(p => p.Year == fy.Year);
                // Skips a missing plan year, one already applied, or a zero tax amount, so lines
                // exist only for newly flagged years.
                if (py is null || py.TaxApplied || py.TaxAmount == 0) continue;
                py.TaxApplied = true;
                var line = new AssetClosingLine { AssetClosingId = closing.Id, AssetId = a.Id, Year = py.Year, Amount = py.TaxAmount };
                closing.Lines.Add(line);
                db.AssetClosingLines.Add(line);
            }

            closing.Amount = Money.R2(closing.Lines.Sum(l => l.Amount));
        }
        db.AssetClosings.Add(closing);
        // One save stores the closing, its lines, the plan changes and the created entry together.
        await db.SaveChangesAsync();
        return closing;
    }

    public static async Task CancelAsync(AppDbContext db, ICompanyContext cc, Guid id)
    {
        cc.RequireCompany();
        var c = await db.AssetClosings.Include(x => x.Lines).FirstOrDefaultAsync(x => x.Id == id)
            ?? throw ApiException.NotFound("Uzávierka dlhodobého majetku");
        if (c.CancelledAt is not null) throw ApiException.Conflict("Uzávierka je už zrušená.");
        // Only the closing with the latest date of its kind can be cancelled, which keeps plan
        // reversals in order.
        if (await db.AssetClosings.AnyAsync(x => x.CancelledAt == null
            && x.Kind == c.Kind && x.ClosedThrough > c.ClosedThrough))
            throw ApiException.Conflict("Zrušiť možno iba poslednú uzávierku daného druhu.");
        // Zmaže hromadný doklad odpisov a vráti zaúčtované sumy v odpisovom pláne
        if (c.JournalEntryId is { } jid)
        {
            var entry = await db.JournalEntries.Include(e => e.Lines).FirstOrDefaultAsync(e => e.Id == jid);
            // If the entry no longer exists, the plan amounts are still reversed.
            if (entry is not null)
            {
                // An entry in a locked period blocks cancellation before anything is changed.
                if (entry.IsLocked) throw ApiException.Conflict("Hromadný doklad odpisov je v uzamknutom období.");
                db.JournalEntries.Remove(entry);
            }
            var assetIds = c.Lines.Select(l => l.AssetId).ToList();
            var assets = await db.Assets.Include(x => x.Plan).Where(x => assetIds.Contains(x.Id)).ToListAsync();
            foreach (var l in c.Lines)
            {
                var py = assets.FirstOrDefault(x => x.Id == l.AssetId)?.Plan.FirstOrDefault(p => p.Year == l.Year);
                if (py is null) continue;
                // Subtracts what this closing posted, never going below zero.
                py.PostedAmount = Money.R2(Math.Max(0, py.PostedAmount - l.Amount));
                // The posted flag is cleared once the amount falls more than half a cent below the
                // annual amount.
                if (py.PostedAmount < py.AccountingAmount - 0.005m) py.Posted = false;
                // The entry link is cleared only if the plan year still points to this closing's
                // entry.
                if (py.JournalEntryId == jid) py.JournalEntryId = null;
            }
            c.JournalEntryId = null;
        }
        // Vráti príznak uplatnenia daňových odpisov
        if (c.Kind == AssetClosingKind.Tax && c.Lines.Count > 0)
        {
            // Tax closings have no entry; cancelling them only clears the applied flag on the plan
            // years they flagged.
            var assetIds = c.Lines.Select(l => l.AssetId).ToList();
            var assets = await db.Assets.Include(x => x.Plan).Where(x => assetIds.Contains(x.Id)).ToListAsync();
            foreach (var l in c.Lines)
            {
                var py = assets.FirstOrDefault(x => x.Id == l.AssetId)?.Plan.FirstOrDefault(p => p.Year == l.Year);
                if (py is not null) py.TaxApplied = false;
            }
        }
        // Cancellation keeps the record; the lock dates are recomputed from the remaining
        // uncancelled closings.
        c.CancelledAt = DateTime.UtcNow;
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Whether the closing can be cancelled is decided by the caller and passed in.
    /// </summary>
    public static AssetClosingDto ToDto(AssetClosing c, bool canCancel) =>
        new(c.Id, c.Kind, c.ClosedThrough, c.CreatedAt, c.CancelledAt, c.JournalEntryId, c.JournalEntryNumber, c.AssetCount, c.Amount, c.Note, canCancel);
}
