/*
 * Serves two financial statements over HTTP: a balance sheet as of a date and an income statement
 * for a date range, each with a prior-period comparison column. Both builders reduce journal data
 * to per-account debit-minus-credit dictionaries (Balances for the balance sheet, Turnover for the
 * income statement). They then sum accounts onto catalog rows, where an account's own row override
 * beats the row's Pick selector. Group and subtotal rows read rows already in the list, so the
 * order in which rows are added matters.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

// ---------------------------------------------------------------------------
// Finančné výkazy: súvaha a výkaz ziskov a strát.
// ---------------------------------------------------------------------------
public static class StatementEndpoints
{
    public static void MapStatements(this RouteGroupBuilder g)
    {
        g.MapGet("/reports/balance-sheet", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var company = cc.RequireCompany();

            // A missing or unparseable asOf falls back to the last day (third tuple item) of the
            // fiscal year that contains today.
            var asOf = DateOnly.TryParse(req.Query["asOf"], out var d)
                ? d
                : (await FiscalYears.RangeForDateAsync(db, company, DateOnly.FromDateTime(DateTime.Today))).Item3;

            return Results.Ok(await BuildBalanceSheetAsync(db, asOf));
        });

        g.MapGet("/reports/income-statement", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var company = cc.RequireCompany();
            // Each bound falls back on its own, so giving only "from" still ends the range at the
            // end of the current fiscal year.
            var (_, fyFrom, fyTo) = await FiscalYears.RangeForDateAsync(db, company, DateOnly.FromDateTime(DateTime.Today));

            var from = DateOnly.TryParse(req.Query["from"], out var f) ? f : fyFrom;
            var to = DateOnly.TryParse(req.Query["to"], out var t) ? t : fyTo;

            return Results.Ok(await BuildIncomeStatementAsync(db, from, to));
        });
    }

    // Preradenia účtov na riadky výkazov nastavené priamo na účte.
    private static async Task<(Dictionary<string, string> balance, Dictionary<string, string> income)> OverridesAsync(AppDbContext db)
    {
        // Only accounts with at least one override are loaded; every other account is placed by
        // catalog selectors alone.
        var rows = await db.Accounts
            .Where(x => x.BalanceSheetRow != null || x.IncomeStatementRow != null)
            .Select(x => new { x.Number, x.BalanceSheetRow, x.IncomeStatementRow })
            .ToListAsync();
        // ToDictionary throws if two loaded rows share an account number and both carry the same
        // kind of override.
        return (
            rows.Where(x => x.BalanceSheetRow != null).ToDictionary(x => x.Number, x => x.BalanceSheetRow!),
            rows.Where(x => x.IncomeStatementRow != null).ToDictionary(x => x.Number, x => x.IncomeStatementRow!));
    }

    // -----------------------------------------------------------------------
    // SÚVAHA
    // -----------------------------------------------------------------------

    public static async Task<BalanceSheetResult> BuildBalanceSheetAsync(AppDbContext db, DateOnly asOf)
    {
        var fy = await FiscalYears.ForDateAsync(db, db.CurrentCompanyId, asOf);
        // The comparison date is the day before the fiscal year starts, e.g. a year starting 1
        // July gives 30 June. Without a fiscal year it falls back to 31 December of the previous
        // calendar year.
        var opening = fy?.From.AddDays(-1) ?? new DateOnly(asOf.Year - 1, 12, 31);

        var cur = await Balances(db, asOf);
        // The previous column is the closing balance of the prior year, not the same day a year
        // earlier.
        var prev = await Balances(db, opening);

        // Because Balances folds class 5/6 lines from earlier years into 428.000, this profit
        // covers only the fiscal year up to the date.
        var curProfit = Profit(cur);
        var prevProfit = Profit(prev);
        var saldo = await SaldoAccounts.LoadAsync(db);
        var (ovrB, _) = await OverridesAsync(db);

        // An overridden account lands only on the row whose Key matches its override. Other
        // accounts go to every row whose Pick accepts them, given the saldo accounts. Credit rows
        // flip the sign so credit balances show as positive.
        StatementRow Row(StatementRowDef r) => new(r.Code, r.Label,
            Sum(cur, n => ovrB.TryGetValue(n, out var x) ? x == r.Key : !ovrB.ContainsKey(n) && r.Pick(n, saldo), r.Credit),
            Sum(prev, n => ovrB.TryGetValue(n, out var x) ? x == r.Key : !ovrB.ContainsKey(n) && r.Pick(n, saldo), r.Credit), r.Level, false);

        var rows = new List<StatementRow>();

        // Rows are selected by code prefix, so catalog order within A. and B. is kept, and each
        // group row is placed above its children.
        var a = StatementCatalog.Assets.Where(r => r.Code.StartsWith("A.")).Select(Row).ToList();
        rows.Add(Group("A.", "Neobežný majetok", a));
        rows.AddRange(a);

        var b = StatementCatalog.Assets.Where(r => r.Code.StartsWith("B.")).Select(Row).ToList();
        rows.Add(Group("B.", "Obežný majetok", b));
        rows.AddRange(b);

        rows.AddRange(StatementCatalog.Assets.Where(r => r.Code == "C.").Select(Row));

        // Only level-1 rows are totalled, such as the groups built by Group, so deeper child rows
        // are not counted twice.
        var totalA = rows.Where(r => r.Level == 1).Sum(r => r.Current);
        var totalAv = rows.Where(r => r.Level == 1).Sum(r => r.Previous);
        rows.Add(new StatementRow("SPOLU", "Spolu majetok", totalA, totalAv, 0, true));

        var lia = new List<StatementRow>();

        var ia = StatementCatalog.Liabilities.Where(r => r.Code.StartsWith("A.")).Select(Row).ToList();
        // Výsledok hospodárenia za účtovné obdobie sa uvádza ako riadok A.III.
        ia.Add(new StatementRow("A.III.", "Výsledok hospodárenia za účtovné obdobie",
            curProfit, prevProfit, 2, false));
        lia.Add(Group("A.", "Vlastné imanie", ia));
        lia.AddRange(ia);

        var ib = StatementCatalog.Liabilities.Where(r => r.Code.StartsWith("B.")).Select(Row).ToList();
        lia.Add(Group("B.", "Záväzky", ib));
        lia.AddRange(ib);

        lia.AddRange(StatementCatalog.Liabilities.Where(r => r.Code == "C.").Select(Row));

        var totalL = lia.Where(r => r.Level == 1).Sum(r => r.Current);
        var totalLv = lia.Where(r => r.Level == 1).Sum(r => r.Previous);
        lia.Add(new StatementRow("SPOLU", "Spolu vlastné imanie a záväzky", totalL, totalLv, 0, true));

        // The sheet counts as balanced when assets and liabilities differ by less than 0.01; the
        // signed difference is returned too.
        return new BalanceSheetResult(asOf, opening, rows, lia,
            Math.Abs(totalA - totalL) < 0.01m, totalA - totalL);
    }

    // Zostatky účtov k dátumu. Výsledok tried 5 a 6 spred začiatku obdobia
    // sa prenáša na účet 428.
    internal static async Task<Dictionary<string, decimal>> Balances(AppDbContext db, DateOnly asOf)
    {
        // Only the start of the fiscal year containing asOf is used; it splits current-period
        // lines from earlier ones.
        var (_, from, _) = await FiscalYears.RangeForDateAsync(db, db.CurrentCompanyId, asOf);
        var all = await AccountingPeriods.BalanceLinesAsync(db, asOf);

        var beforePeriod = all.Where(x => x.Date < from).ToList();
        var balances = new Dictionary<string, decimal>();
        // Every line dated on or after the period start adds debit minus credit, for all account
        // classes.
        foreach (var x in all.Where(x => x.Date >= from))
            balances[x.AccountNumber] = balances.GetValueOrDefault(x.AccountNumber) + x.Debit - x.Credit;
        // Earlier lines carry forward only for classes 0–4, and earlier lines of any other class
        // except 5 and 6 are dropped.
        foreach (var x in beforePeriod.Where(p => p.AccountNumber[0] is '0' or '1' or '2' or '3' or '4'))
            balances[x.AccountNumber] = balances.GetValueOrDefault(x.AccountNumber) + x.Debit - x.Credit;
        // Earlier revenue minus cost, e.g. 1000 credited to a class-6 account and 400 debited to a
        // class-5 account gives 600.
        var internalResult = beforePeriod.Where(p => p.AccountNumber[0] is '5' or '6')
            .Sum(p => p.AccountNumber[0] == '6' ? p.Credit - p.Debit : -(p.Debit - p.Credit));
        if (internalResult != 0)
            balances["428.000"] = balances.GetValueOrDefault("428.000") - internalResult;
        return balances;
    }

    // -----------------------------------------------------------------------
    // VÝKAZ ZISKU A STRATY
    // -----------------------------------------------------------------------

    public static async Task<IncomeStatementResult> BuildIncomeStatementAsync(AppDbContext db, DateOnly from, DateOnly to)
    {
        var cur = await Turnover(db, from, to);
        // The comparison range is the same calendar days one year earlier, with each day clamped
        // to the month length, so 29 February maps to 28 February.
        var prev = await Turnover(db, new DateOnly(from.Year - 1, from.Month, Math.Min(from.Day, DateTime.DaysInMonth(from.Year - 1, from.Month))),
            new DateOnly(to.Year - 1, to.Month, Math.Min(to.Day, DateTime.DaysInMonth(to.Year - 1, to.Month))));

        var (_, ovr) = await OverridesAsync(db);
        StatementRow Row(StatementRowDef r) => new(r.Code, r.Label,
            Sum(cur, n => ovr.TryGetValue(n, out var x) ? x == r.Key : !ovr.ContainsKey(n) && r.Pick(n, null), r.Credit),
            Sum(prev, n => ovr.TryGetValue(n, out var x) ? x == r.Key : !ovr.ContainsKey(n) && r.Pick(n, null), r.Credit), r.Level, false);

        var rows = new List<StatementRow>();
        // Operating revenues I.–III. come first, then operating costs A.–F., in this order.
        string[] operatingRows = ["I.", "II.", "III.", "A.", "B.", "C.", "D.", "E.", "F."];

        foreach (var code in operatingRows)
            rows.Add(Row(Def(code)));
        // The operating result is revenues I.–III. minus costs A.–F., computed separately for each
        // column.
        rows.Add(new StatementRow("*", "Výsledok hospodárenia z hospodárskej činnosti",
            rows.Where(r => r.Code is "I." or "II." or "III.").Sum(r => r.Current)
                - rows.Where(r => r.Code is "A." or "B." or "C." or "D." or "E." or "F.").Sum(r => r.Current),
            rows.Where(r => r.Code is "I." or "II." or "III.").Sum(r => r.Previous)
                - rows.Where(r => r.Code is "A." or "B." or "C." or "D." or "E." or "F.").Sum(r => r.Previous), 0, true));

        rows.Add(Row(Def("IV.")));
        rows.Add(Row(Def("G.")));
        // The financial result is IV. minus G.; both rows must already be in the list for Single
        // to find them.
        rows.Add(new StatementRow("**", "Výsledok hospodárenia z finančnej činnosti",
            rows.Single(r => r.Code == "IV.").Current - rows.Single(r => r.Code == "G.").Current,
            rows.Single(r => r.Code == "IV.").Previous - rows.Single(r => r.Code == "G.").Previous, 0, true));

        // The pre-tax result adds the operating and financial subtotals.
        var pre = rows.Single(r => r.Code == "*").Current + rows.Single(r => r.Code == "**").Current;
        var preV = rows.Single(r => r.Code == "*").Previous + rows.Single(r => r.Code == "**").Previous;
        rows.Add(new StatementRow("***", "Výsledok hospodárenia pred zdanením", pre, preV, 0, true));

        rows.Add(Row(Def("H.")));
        // The after-tax result subtracts tax row H. from the pre-tax result.
        rows.Add(new StatementRow("****", "Výsledok hospodárenia po zdanení",
            pre - rows.Single(r => r.Code == "H.").Current,
            preV - rows.Single(r => r.Code == "H.").Previous, 0, true));

        // The totals returned here cover operating rows only, and the profit equals the after-tax
        // row's current value.
        return new IncomeStatementResult(from, to, rows,
            rows.Where(r => r.Code is "I." or "II." or "III.").Sum(r => r.Current),
            rows.Where(r => r.Code is "A." or "B." or "C." or "D." or "E." or "F.").Sum(r => r.Current),
            pre - rows.Single(r => r.Code == "H.").Current);
    }

    internal static async Task<Dictionary<string, decimal>> Turnover(AppDbContext db, DateOnly from, DateOnly to)
    {
        // Both date bounds are inclusive, and opening-period entries are excluded so carried-in
        // balances do not count as turnover.
        var rows = await db.JournalLines.Join(db.JournalEntries, l => l.JournalEntryId, e => e.Id,
            (l, e) => new { l.AccountNumber, l.Debit, l.Credit, e.Date, e.Period })
            .Where(x => x.Date >= from && x.Date <= to && x.Period != JournalPeriod.Opening)
            .ToListAsync();
        var result = new Dictionary<string, decimal>();
        foreach (var x in rows)
            result[x.AccountNumber] = result.GetValueOrDefault(x.AccountNumber) + x.Debit - x.Credit;
        return result;
    }

    // -----------------------------------------------------------------------
    // POMOCNÉ
    // -----------------------------------------------------------------------

    // Zisk = výnosy (tr. 6) − náklady (tr. 5); záporný je stratou.
    private static decimal Profit(Dictionary<string, decimal> b)
        => -b.Where(k => k.Key[0] == '6').Sum(k => k.Value) - b.Where(k => k.Key[0] == '5').Sum(k => k.Value);

    // Súčet zostatkov účtov vybraných selektorom; pri kreditných riadkoch
    // s opačným znamienkom.
    private static decimal Sum(Dictionary<string, decimal> b, Func<string, bool> pick, bool credit)
        => Money.R2(b.Where(k => k.Key.Length >= 3 && pick(k.Key)).Sum(k => credit ? -k.Value : k.Value));

    /// <summary>
    /// Group rows are always level 1, which is what the balance sheet totals select on.
    /// </summary>
    internal static StatementRow Group(string code, string label, List<StatementRow> parts)
        => new(code, label, parts.Sum(r => r.Current), parts.Sum(r => r.Previous), 1, false);

    /// <summary>
    /// First throws if the code is missing from the income catalog.
    /// </summary>
    internal static StatementRowDef Def(string code)
        => StatementCatalog.Income.First(r => r.Code == code);
}
