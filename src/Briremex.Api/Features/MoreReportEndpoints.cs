/*
 * Registers three GET report endpoints on a route group: an indirect cash flow statement for a
 * year and the year before, a per-fiscal-year history of headline figures, and an inventory of
 * fixed and small assets as of a date. The cash flow and history endpoints both get their numbers
 * from YearFigures. YearFigures loads journal balance lines up to the fiscal year's end and
 * derives every figure in memory, filtering those lines by account-number prefix and by date. The
 * inventory endpoint reads assets and small assets directly and computes accumulated depreciation
 * from each asset's plan.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Sestavy nad obdobím a majetkom: cash flow, historický prehľad a inventár majetku.</summary>
public static class MoreReportEndpoints
{
    public static void MapMoreReports(this RouteGroupBuilder g)
    {
        // Výkaz cash flow (nepriama metóda) — z denníka, bežné a predchádzajúce obdobie
        g.MapGet("/reports/cash-flow", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // A missing or non-integer year parameter falls back to the current calendar year, and
            // the comparison column is always year − 1.
            int year = int.TryParse(req.Query["year"], out var y) ? y : DateTime.Today.Year;
            var cur = await YearFigures(db, year);
            var prev = await YearFigures(db, year - 1);
            List<StatementRow> rows = [];
            // Every value is rounded with Money.R2 here: level 1 marks section headers, level 2
            // detail rows, and level 0 the totals.
            void AddRow(string code, string label, decimal c, decimal p, int level = 2, bool total = false)
                => rows.Add(new StatementRow(code, label, Money.R2(c), Money.R2(p), level, total));
            AddRow("A.", "Peňažné toky z prevádzkovej činnosti", cur.OpCash, prev.OpCash, 1);
            AddRow("A.1.", "Výsledok hospodárenia pred zdanením", cur.Profit, prev.Profit);
            AddRow("A.2.", "Odpisy dlhodobého majetku", cur.Depreciation, prev.Depreciation);
            // Signs are flipped so that increases in receivables and stock, and amounts spent on
            // investments, show as negative cash effects.
            AddRow("A.3.", "Zmena stavu pohľadávok (− nárast)", -cur.DeltaReceivables, -prev.DeltaReceivables);
            AddRow("A.4.", "Zmena stavu záväzkov (+ nárast)", cur.DeltaPayables, prev.DeltaPayables);
            AddRow("A.5.", "Zmena stavu zásob (− nárast)", -cur.DeltaStock, -prev.DeltaStock);
            AddRow("B.", "Peňažné toky z investičnej činnosti", -cur.Investments, -prev.Investments, 1);
            AddRow("B.1.", "Obstaranie dlhodobého majetku", -cur.Investments, -prev.Investments);
            AddRow("C.", "Peňažné toky z finančnej činnosti", cur.Financing, prev.Financing, 1);
            AddRow("C.1.", "Zmena vlastného imania (vklady) a úverov", cur.Financing, prev.Financing);
            AddRow("D.", "Čisté zvýšenie / zníženie peňažných prostriedkov",
                cur.OpCash - cur.Investments + cur.Financing, prev.OpCash - prev.Investments + prev.Financing, 0, true);
            AddRow("E.", "Peňažné prostriedky na začiatku obdobia", cur.CashOpen, prev.CashOpen, 1);
            AddRow("F.", "Peňažné prostriedky na konci obdobia", cur.CashClose, prev.CashClose, 0, true);
            // Checks only the current year: opening cash plus net change must match closing cash
            // within 1 unit. For example, 1000 + 500 − 200 + 100 = 1400 against a closing 1400.40
            // gives 0.40, so closes is true.
            bool closes = Math.Abs(cur.CashOpen + cur.OpCash - cur.Investments + cur.Financing - cur.CashClose) < 1m;
            return Results.Ok(new { year, rows, closes });
        });

        // Historický prehľad: za každý účtovný rok — súhrnné čísla (výnosy, náklady, výsledok, aktíva, imanie, záväzky, peniaze).
        g.MapGet("/reports/statement-history", async (AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // Years come back ascending, and YearFigures runs once per year in turn, reloading the
            // journal lines each time.
            var years = await db.FiscalYears.Where(f => f.CompanyId == companyId)
                .OrderBy(f => f.Year).Select(f => f.Year).ToListAsync();
            List<object> rows = [];
            foreach (int y in years)
            {
                var fig = await YearFigures(db, y);
                rows.Add(new { year = y, fig.Revenue, fig.Costs, fig.Profit, fig.TotalAssets, fig.Equity, fig.Liabilities, fig.CashClose });
            }
            return Results.Ok(new { rows });
        });

        // Inventár dlhodobého a drobného majetku k dátumu — obstarávacia cena, oprávky,
        // zostatková hodnota.
        g.MapGet("/reports/asset-inventory", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // A missing or unparsable asOf falls back to today.
            var asOf = DateOnly.TryParse(req.Query["asOf"], out var a) ? a : DateOnly.FromDateTime(DateTime.Today);
            // Keeps assets put in service on or before asOf that are either still in service or
            // were disposed of after asOf.
            var assets = await db.Assets.Include(x => x.Plan)
                .Where(x => x.InServiceDate <= asOf && (x.Status == AssetStatus.InService || x.DisposalDate > asOf))
                .OrderBy(x => x.InventoryNumber).ToListAsync();
            var fixedAssets = assets.Select(x =>
            {
                // Accumulated depreciation counts every plan entry of earlier years plus only the
                // posted entries of asOf's own year. With 100 per year from 2021 and asOf in 2024
                // with 2024 unposted, this gives 300.
                var dep = x.Plan.Where(p => p.Year < asOf.Year || (p.Year == asOf.Year && p.Posted))
                    .Sum(p => p.AccountingAmount);
                return new { id = x.Id, inventoryNumber = x.InventoryNumber, name = x.Name, commissionedAt = x.InServiceDate,
                    x.AcquisitionPrice, accumulatedDepreciation = dep,
                    residualValue = x.AcquisitionPrice - dep, account = x.AssetAccount };
            }).ToList();
            // Small assets are returned as loaded. Their cost total is price × quantity, while
            // count adds one per record, not per unit.
            var small = await db.SmallAssets
                .Where(x => x.AcquisitionDate <= asOf && (x.Status == SmallAssetStatus.InUse || x.DisposalDate > asOf))
                .OrderBy(x => x.InventoryNumber).ToListAsync();
            return Results.Ok(new
            {
                asOf, fixedAssets, smallAssets = small,
                totals = new
                {
                    cost = fixedAssets.Sum(x => x.AcquisitionPrice),
                    residual = fixedAssets.Sum(x => x.residualValue),
                    smallCost = small.Sum(x => x.Price * x.Quantity),
                    count = fixedAssets.Count + small.Count
                }
            });
        });
    }

    /// <summary>Základné čísla za účtovný rok, vypočítané z denníka.</summary>
    private static async Task<Figures> YearFigures(AppDbContext db, int year)
    {
        // from and to bound the requested fiscal year of the current company.
        var (from, to) = await FiscalYears.RangeForAsync(db, db.CurrentCompanyId, year);
        // The lines run up to the year's end and include earlier years, which lets BalanceAt
        // compute opening balances; PeriodSum narrows them to this year itself.
        var lines = await AccountingPeriods.BalanceLinesAsync(db, to);
        var saldo = await SaldoAccounts.LoadAsync(db);
        // Prefix match: the account matches if its number starts with any of the given prefixes.
        static bool hit(string n, params string[] p) => p.Any(n.StartsWith);
        // Turnover within the year, leaving out closing-period entries so that year-end closing
        // postings do not cancel the revenue and cost sums. The credit flag returns credit minus
        // debit.
        decimal PeriodSum(Func<string, bool> pick, bool credit = false)   // výnos/náklad, okrem uzávierkových
            => lines.Where(x => pick(x.AccountNumber) && x.Date >= from && x.Period != JournalPeriod.Closing)
                    .Sum(x => credit ? x.Credit - x.Debit : x.Debit - x.Credit);
        // Balance up to asOf. When asOf falls before the year start (the opening date from − 1),
        // closing-period lines are also counted whatever their date.
        decimal BalanceAt(Func<string, bool> pick, DateOnly asOf, bool credit = false)   // bilančný zostatok
            => lines.Where(x => pick(x.AccountNumber) && (x.Date <= asOf || (asOf < from && x.Period == JournalPeriod.Closing)))
                    .Sum(x => credit ? x.Credit - x.Debit : x.Debit - x.Credit);

        // Receivables are debit balances of groups 31 and 35, plus any class 3 account that the
        // saldo settings mark as a receivable.
        decimal Receivables(DateOnly d) => BalanceAt(n => hit(n, "31", "35") || (n[0] == '3' && saldo.IsReceivable(n)), d);
        // Payables are read as credit balances, so a growing payable yields a positive delta.
        decimal Payables(DateOnly d) => BalanceAt(n => hit(n, "32", "33", "34", "36", "37") || (n[0] == '3' && saldo.IsPayable(n)), d, true);
        decimal Stock(DateOnly d) => BalanceAt(n => n[0] == '1', d);
        // Peniaze: účty 21, 22, 25 a 26.
        decimal Cash(DateOnly d) => BalanceAt(n => hit(n, "21", "22", "25", "26"), d);

        decimal revenue = PeriodSum(n => n[0] == '6', credit: true);
        decimal costs = PeriodSum(n => n[0] == '5');
        decimal profit = revenue - costs;
        decimal depreciation = PeriodSum(n => hit(n, "551"));
        // Delta is the closing balance minus the balance on the day before the year starts. For
        // example, 800 at opening and 1100 at closing give 300, which row A.3 shows as −300.
        decimal deltaReceivables = Receivables(to) - Receivables(from.AddDays(-1));
        decimal deltaPayables = Payables(to) - Payables(from.AddDays(-1));
        decimal deltaStock = Stock(to) - Stock(from.AddDays(-1));
        decimal investments = PeriodSum(n => hit(n, "01", "02", "03", "04") && !hit(n, "07", "08"));
        // Financing is the credit-side turnover on equity, loan and bank-credit groups, so inflows
        // come out positive.
        decimal financing = PeriodSum(n => hit(n, "41", "42", "46", "47", "23", "24"), credit: true);
        decimal cashOpen = Cash(from.AddDays(-1));
        decimal cashClose = Cash(to);
        // Prevádzkový tok = výsledok + odpisy − nárast pohľadávok + nárast záväzkov − nárast zásob.
        decimal opCash = profit + depreciation - deltaReceivables + deltaPayables - deltaStock;

        // The inputs are rounded one by one while opCash is rounded from unrounded parts, so the
        // rounded parts can differ from OpCash by a cent. TotalAssets sums debit balances of
        // classes 0–3 apart from the payable groups. Equity adds the class 4 credit balance to the
        // cumulative class 6 minus class 5 result up to the year's end.
        return new Figures(
            Revenue: Money.R2(revenue),
            Costs: Money.R2(costs),
            Profit: Money.R2(profit),
            Depreciation: Money.R2(depreciation),
            DeltaReceivables: Money.R2(deltaReceivables),
            DeltaPayables: Money.R2(deltaPayables),
            DeltaStock: Money.R2(deltaStock),
            Investments: Money.R2(investments),
            Financing: Money.R2(financing),
            CashOpen: Money.R2(cashOpen),
            CashClose: Money.R2(cashClose),
            TotalAssets: Money.R2(BalanceAt(n => n[0] is '0' or '1' or '2' or '3'
                && !hit(n, "32", "33", "34", "36", "37", "23", "24") && !(n[0] == '3' && saldo.IsPayable(n)), to)),
            Equity: Money.R2(BalanceAt(n => n[0] == '4' && !hit(n, "45", "46", "47"), to, true) + lines
                .Where(x => x.AccountNumber[0] == '6' || x.AccountNumber[0] == '5')
                .Where(x => x.Date <= to)
                .Sum(x => x.AccountNumber[0] == '6' ? x.Credit - x.Debit : -(x.Debit - x.Credit))),
            Liabilities: Money.R2(BalanceAt(n => hit(n, "32", "33", "34", "36", "37", "45", "46", "47", "23", "24"), to, credit: true)),
            OpCash: Money.R2(opCash));
    }

    /// <summary>Súhrnné čísla za jeden účtovný rok.</summary>
    private record Figures(decimal Revenue, decimal Costs, decimal Profit, decimal Depreciation,
        decimal DeltaReceivables, decimal DeltaPayables, decimal DeltaStock, decimal Investments,
        decimal Financing, decimal CashOpen, decimal CashClose, decimal TotalAssets,
        decimal Equity, decimal Liabilities, decimal OpCash);
}
