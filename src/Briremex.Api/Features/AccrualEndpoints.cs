/*
 * Exposes HTTP endpoints that create accrual schedules and post their monthly releases as journal
 * entries. A schedule ties a cost account (starting with 5) or a revenue account (starting with 6)
 * to an accrual account and holds dated monthly amounts. CreateAsync saves the schedule and
 * immediately posts each month through PostMonthAsync. Months in a missing or closed fiscal year
 * are returned as skipped, and the post-due endpoint or PendingAsync picks them up later. A month
 * counts as posted once its JournalEntryId is set, and both pending queries filter on that.
 */
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace Briremex.Api.Features;

public static class AccrualEndpoints
{
    public static void MapAccruals(this RouteGroupBuilder g)
    {
        g.MapPost("/journal/accruals", async (AccrualScheduleInput input, AppDbContext db, ICompanyContext cc) =>
            Results.Ok(await CreateAsync(db, cc, input)))
            .Produces<AccrualScheduleResult>();
        g.MapGet("/journal/accruals/pending", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // A missing or unparseable asOf query value falls back to 31 December of the current
            // year, so the list covers every unposted month up to year end.
            var asOf = DateOnly.TryParse(req.Query["asOf"], out var a) ? a : new DateOnly(DateTime.Today.Year, 12, 31);
            return Results.Ok(await PendingAsync(db, cc.CompanyId, asOf));
        })
            .Produces<List<AccrualPendingRow>>();
        g.MapPost("/journal/accruals/post-due", async (AccrualPostDueInput? input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // The body is optional; without it, or without AsOf, the cutoff defaults to 31
            // December of the current year, as in the pending endpoint.
            var asOf = input?.AsOf ?? new DateOnly(DateTime.Today.Year, 12, 31);
            // mesiace s vypršaným alebo dnešným splatením, ešte nezaúčtované
            var months = await db.AccrualScheduleMonths
                .Where(m => m.JournalEntryId == null && m.Month <= asOf)
                .OrderBy(m => m.Month).ToListAsync();
            // Returns a zero-count result with an explanatory message instead of an error when
            // nothing is due.
            if (months.Count == 0)
                return Results.Ok(new AccrualPostDueResult(0, new List<EntryBrief>(), new List<string> { "Nie je čo zaúčtovať – žiadny nezaúčtovaný mesiac s vypršaným splatením" }, 0));
            // Loads only the schedules referenced by the due months, using their distinct schedule
            // ids.
            var schedules = await db.AccrualSchedules
                .Where(s => months.Select(m => m.ScheduleId).Distinct().Contains(s.Id))
                .ToDictionaryAsync(s => s.Id);
            var partnerIds = schedules.Values.Where(s => s.PartnerId != null).Select(s => s.PartnerId!.Value).Distinct().ToList();
            var partners = await db.Partners.Where(p => partnerIds.Contains(p.Id)).ToDictionaryAsync(p => p.Id, p => p.Name);
            // Fiscal years are loaded once and passed to every PostMonthAsync call, so the
            // per-month lookup runs in memory.
            var years = await db.FiscalYears.Where(f => f.CompanyId == companyId).ToListAsync();
            var created = new List<EntryBrief>();
            var skipped = new List<string>();
            foreach (var m in months.OrderBy(x => x.Month))
            {
                // A month whose schedule was not loaded is skipped silently and appears in neither
                // list.
                if (!schedules.TryGetValue(m.ScheduleId, out var s)) continue;
                // Each call saves on its own, so entries posted before a later exception stay
                // committed.
                var res = await PostMonthAsync(db, companyId, s, m, years);
                if (res.entry != null) created.Add(res.entry);
                else if (res.skip != null) skipped.Add(res.skip + " – zaúčtuje sa cez Hromadné zmeny → Preúčtovanie časového rozlíšenia");
            }
            // The total is the sum of the posted entry amounts, passed through Money.R2.
            return Results.Ok(new AccrualPostDueResult(created.Count, created, skipped, Money.R2(created.Sum(c => c.Total))));
        })
            .Produces<AccrualPostDueResult>();
    }

    /// <summary>Mesiace rozpúšťania, ktoré ešte nie sú zaúčtované k zadanému dátumu.</summary>
    public static async Task<List<AccrualPendingRow>> PendingAsync(AppDbContext db, Guid companyId, DateOnly asOf)
    {
        var months = await db.AccrualScheduleMonths
            .Where(m => m.JournalEntryId == null && m.Month <= asOf)
            .OrderBy(m => m.Month).ToListAsync();
        // Returns early so no schedule, partner or fiscal-year queries run when nothing is
        // pending.
        if (months.Count == 0) return new List<AccrualPendingRow>();
        var ids = months.Select(m => m.ScheduleId).Distinct().ToList();
        var schedules = await db.AccrualSchedules.Where(s => ids.Contains(s.Id)).ToDictionaryAsync(s => s.Id);
        var partnerIds = schedules.Values.Where(s => s.PartnerId != null).Select(s => s.PartnerId!.Value).Distinct().ToList();
        var partners = await db.Partners.Where(p => partnerIds.Contains(p.Id)).ToDictionaryAsync(p => p.Id, p => p.Name);
        var years = await db.FiscalYears.Where(f => f.CompanyId == companyId).ToListAsync();
        return months.Where(m => schedules.ContainsKey(m.ScheduleId)).Select(m =>
        {
            var s = schedules[m.ScheduleId];
            // The fiscal year is matched by the last day of the month, the same date
            // PostMonthAsync uses for the entry. For example, month 2024-02-01 is checked as
            // 2024-02-29.
            var last = new DateOnly(m.Month.Year, m.Month.Month, DateTime.DaysInMonth(m.Month.Year, m.Month.Month));
            var fy = years.FirstOrDefault(f => f.From <= last && last <= f.To);
            // Reports the same condition under which PostMonthAsync would skip the month, without
            // posting anything.
            var yearState = fy == null ? "účtovný rok nie je založený" : fy.IsClosed ? "účtovný rok je uzavretý" : "pripravené na zaúčtovanie";
            return new AccrualPendingRow(s.Id, m.Id, m.Month.ToString("yyyy-MM"), m.Amount, s.AccountNumber, s.AccrualAccount,
                DefaultText(s), s.PartnerId != null ? partners.GetValueOrDefault(s.PartnerId.Value) : null, yearState);
        }).ToList();
    }

    private static string DefaultText(AccrualSchedule s)
    {
        // Explicit schedule text wins. Otherwise the wording is chosen only by whether the account
        // starts with '5'; any other prefix gets the revenue wording.
        if (!string.IsNullOrWhiteSpace(s.Text)) return s.Text.Trim();
        return s.AccountNumber.StartsWith('5') ? "Rozpustenie nákladov budúcich období" : "Rozpustenie výnosov budúcich období";
    }

    /// <summary>
    /// Zaúčtuje jeden mesiac rozpúšťania: JE medzi účtom nákladu/výnosu a účtom ČR
    /// (náklad: MD náklad / D ČR; výnos: MD ČR / D výnos), väzba na JE v mesačnom riadku.
    /// </summary>
    public static async Task<(EntryBrief? entry, string? skip)> PostMonthAsync(AppDbContext db, Guid companyId, AccrualSchedule s, AccrualScheduleMonth m, List<FiscalYear> years)
    {
        // The sign of the stored amount is ignored, and the booking direction comes only from the
        // account type. A zero amount returns (null, null), so callers record neither an entry nor
        // a skip.
        var amount = Money.R2(Math.Abs(m.Amount));
        if (amount == 0) return (null, null);
        // The entry is dated on the last day of the month being released, which also selects its
        // fiscal year.
        var date = new DateOnly(m.Month.Year, m.Month.Month, DateTime.DaysInMonth(m.Month.Year, m.Month.Month));
        var fy = years.FirstOrDefault(f => f.From <= date && date <= f.To);
        // Skip messages name the month as MM/yyyy and say whether the fiscal year is missing or
        // closed.
        if (fy == null || fy.IsClosed) return (null, $"{m.Month:MM/yyyy} – účtovný rok {(fy == null ? "nie je založený" : FiscalYears.Label(fy) + " je uzavretý")}");
        var cost = s.AccountNumber.StartsWith('5');
        var text = DefaultText(s);
        var e = new JournalEntry
        {
            CompanyId = companyId,
            FiscalYear = fy.Year,
            Date = date,
            Number = await JournalNumbers.NextAsync(db, companyId, fy.Year),
            Description = $"{text} – {m.Month:MM/yyyy}",
            Origin = s.SourceEntryId is { } sourceId ? $"accrual:{sourceId}" : "accrual",
            PartnerId = s.PartnerId,
            SearchKey = SearchText.Key(text),
        };
        // LineNo is computed from the current line count at creation time, before the line is
        // added, so the two lines get numbers 1 and 2. Every line carries the schedule's partner
        // and analytical dimensions.
        JournalLine Line(string account, decimal d, decimal c) => new()
        {
            JournalEntryId = e.Id, LineNo = e.Lines.Count + 1, AccountNumber = account,
            Debit = d, Credit = c, Text = $"{text} {m.Month:MM/yyyy}", PartnerId = s.PartnerId,
            CostCenterId = s.CostCenterId, ProjectId = s.ProjectId, ActivityId = s.ActivityId, EmployeeId = s.EmployeeId,
        };
        // For a cost, the expense account is debited and the accrual account credited. For
        // revenue, the accrual account is debited and the revenue account credited. Both lines
        // carry the same amount, so the entry balances.
        if (cost) { e.Lines.Add(Line(s.AccountNumber, amount, 0)); e.Lines.Add(Line(s.AccrualAccount, 0, amount)); }
        else { e.Lines.Add(Line(s.AccrualAccount, amount, 0)); e.Lines.Add(Line(s.AccountNumber, 0, amount)); }
        db.JournalEntries.Add(e);
        // Linking the month before the single SaveChangesAsync persists the entry and the link
        // together. From then on, the month no longer matches the pending filters.
        m.JournalEntryId = e.Id;
        await db.SaveChangesAsync();
        return (new EntryBrief(e.Id, e.Number, e.Date, e.Description, e.Lines.Count, amount, false), null);
    }

    /// <summary>
    /// Založí rozvrh časového rozlíšenia medzi účtom nákladov/výnosov a účtom časového
    /// rozlíšenia a hneď zaúčtuje mesiace v otvorených účtovných rokoch; ostatné vráti
    /// ako preskočené. Mesiace s nulovou sumou sa vynechajú.
    /// </summary>
    public static async Task<AccrualScheduleResult> CreateAsync(AppDbContext db, ICompanyContext cc, AccrualScheduleInput input)
    {
        var companyId = cc.RequireCompany();
        // Null account inputs become empty strings, so the following length check rejects them
        // with a bad request.
        var acc = (input.AccountNumber ?? "").Trim();
        var accrual = (input.AccrualAccount ?? "").Trim();
        if (acc.Length == 0 || accrual.Length == 0)
            throw ApiException.BadRequest("Zadajte účet nákladov/výnosov a účet časového rozlíšenia.");
        // The account type is decided by the first character only: '5' means cost and '6' means
        // revenue.
        var isCost = acc[0] == '5';
        var isRevenue = acc[0] == '6';
        if (!isCost && !isRevenue)
            throw ApiException.BadRequest("Časovo rozlíšiť možno iba náklady (účty 5xx) alebo výnosy (účty 6xx).");
        // Only active accounts qualify, and both numbers must match exactly after trimming.
        var accountNumbers = await db.Accounts.Where(a => a.IsActive).Select(a => a.Number).ToListAsync();
        if (!accountNumbers.Contains(acc)) throw ApiException.BadRequest($"Účet {acc} nie je v účtovom rozvrhu.");
        if (!accountNumbers.Contains(accrual)) throw ApiException.BadRequest($"Účet {accrual} nie je v účtovom rozvrhu.");
        if (input.Months == null || input.Months.Count == 0) throw ApiException.BadRequest("Zadajte mesiace rozpúšťania.");

        var schedule = new AccrualSchedule
        {
            CompanyId = companyId,
            AccountNumber = acc,
            AccrualAccount = accrual,
            Text = string.IsNullOrWhiteSpace(input.Text) ? null : input.Text.Trim(),
            PartnerId = input.PartnerId,
            CostCenterId = input.CostCenterId,
            ProjectId = input.ProjectId,
            ActivityId = input.ActivityId,
            EmployeeId = input.EmployeeId,
            SourceEntryId = input.SourceEntryId,
        };
        foreach (var ms in input.Months)
        {
            // A month must be "yyyy-MM", for example "2024-03", which parses to 2024-03-01; a
            // value such as "2024-3" fails the exact parse.
            if (!DateOnly.TryParseExact(ms.Month + "-01", "yyyy-MM-dd", out var first))
                throw ApiException.BadRequest($"Neplatný mesiac '{ms.Month}' (očakáva sa RRRR-MM).");
            // Zero months are dropped silently here, and the check below rejects input that
            // contains only zeros.
            var amount = Money.R2(Math.Abs(ms.Amount));
            if (amount == 0) continue;
            schedule.Months.Add(new AccrualScheduleMonth { CompanyId = companyId, ScheduleId = schedule.Id, Month = first, Amount = amount });
        }
        if (schedule.Months.Count == 0) throw ApiException.BadRequest("Zadajte aspoň jeden mesiac s nenulovou sumou.");
        db.AccrualSchedules.Add(schedule);
        // The schedule and its months are saved before any posting, so they persist even if every
        // month is skipped.
        await db.SaveChangesAsync();

        var years = await db.FiscalYears.Where(f => f.CompanyId == companyId).ToListAsync();
        var created = new List<EntryBrief>();
        var skipped = new List<string>();
        // Months are posted in chronological order, so journal numbers within a fiscal year follow
        // month order.
        foreach (var m in schedule.Months.OrderBy(x => x.Month))
        {
            var (entry, skip) = await PostMonthAsync(db, companyId, schedule, m, years);
            if (entry != null) created.Add(entry);
            else if (skip != null) skipped.Add(skip + " – zaúčtuje sa cez Hromadné zmeny → Preúčtovanie časového rozlíšenia");
        }
        return new AccrualScheduleResult(created, skipped, Money.R2(created.Sum(c => c.Total)));
    }
}
