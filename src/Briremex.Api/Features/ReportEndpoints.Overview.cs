/*
 * Registers the "/reports" overview endpoints (VAT ledger, aging, partner balances, open items,
 * partner statement, account book, financial analysis, cash inventory and journal print) and the
 * helpers and records they share. Each handler first calls RequireCompany, reads its period, as-of
 * date, side or partner from the query string through the helpers near the end, and loads data
 * through EF Core. Most aggregation happens in memory after ToListAsync. Aging, partner balances,
 * open items and the partner-statement opening balance all start from SaldoItems.ComputeAsync rows
 * and sum them with SaldoItems.SignedOutstanding. Account book, financial analysis and journal
 * print read journal lines joined to their entries. The two PDF builders take already computed
 * data and return QuestPDF bytes.
 */
namespace Briremex.Api.Features;

using System.Globalization;
using Microsoft.EntityFrameworkCore;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Reports;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;
using static Briremex.Api.Infrastructure.Money;
using Document = Briremex.Api.Domain.Document;

/// <summary>
/// Prehľady (modul „prehlady“): evidencia DPH, saldokonto (otvorené položky, zostatky partnerov,
/// vekovanie, výpis účtu partnera), kniha účtu, finančná analýza, inventúra pokladnice a tlač denníka.
/// Všetky sumy v EUR; saldokonto počíta <see cref="SaldoItems"/>.
/// </summary>
public static partial class ReportEndpoints
{
    /// <summary>Hranice vekovania v dňoch po splatnosti (horná hranica pásma).</summary>
    private static readonly (string Key, string Label, int From, int To)[] AgingBuckets =
    [
        ("notDue", "Do splatnosti", 0, 0),
        ("d30", "1 – 30 dní", 1, 30),
        ("d60", "31 – 60 dní", 31, 60),
        ("d90", "61 – 90 dní", 61, 90),
        ("d180", "91 – 180 dní", 91, 180),
        ("d365", "181 – 365 dní", 181, 365),
        ("over365", "Nad 365 dní", 366, int.MaxValue),
    ];

    /// <summary>
    /// Extension on the caller's route group, so every path below is nested under that group's
    /// prefix plus "/reports".
    /// </summary>
    public static void MapOverviewReports(this RouteGroupBuilder g)
    {
        // All handlers below are registered on this subgroup and share its prefix and any filters
        // or metadata the parent group carries.
        var r = g.MapGroup("/reports");

        // Evidencia DPH — doklady obdobia s typom sumy a riadkom priznania.
        r.MapGet("/vat-ledger", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            // The returned company id is kept here because VatPolicy needs it; handlers that
            // discard it still call RequireCompany for its guard.
            var companyId = cc.RequireCompany();
            var (from, to) = Range(req);
            var vatPolicy = await VatPolicy.OfAsync(db, companyId);
            // The SingleEntry flag from the company's VAT policy is passed into the document
            // filter, so the same period can yield different documents for single-entry and
            // double-entry companies; items are eagerly loaded because the grouping below reads
            // them in memory.
            var docs = await VatClosingEndpoints.VatDocuments(db.Documents.Include(d => d.Items), from, to, vatPolicy.SingleEntry)
                .ToListAsync();
            // Documents are ordered by VAT apply date, falling back to tax date, then by number,
            // and each document then expands into one row per distinct (sum type, rate code, rate)
            // combination of its items.
            var rows = docs
                .OrderBy(d => d.VatApplyDate ?? d.TaxDate).ThenBy(d => d.Number)
                .SelectMany(d => d.Items
                    .GroupBy(i => new { i.VatSumType, i.VatRateCode, i.VatRate })
                    .Select(x =>
                    {
                        // Credit notes flip the sign so they reduce the base and VAT; for example,
                        // a credit note whose grouped items total 100 net and 20 VAT yields Base
                        // -100 and Vat -20.
                        var sign = IsCreditNote(d.Type) ? -1m : 1m;
                        // An unknown or null sum type gives a null catalog entry, and the row then
                        // carries an empty DpRows list and a null KvSection instead of failing.
                        var type = SumTypeCatalog.Find(x.Key.VatSumType);
                        return new VatLedgerRow(d.Id, d.Number, d.Type, d.VatApplyDate ?? d.TaxDate,
                            d.PartnerName, d.PartnerIcDph, x.Key.VatSumType, type?.DpRows ?? [], type?.KvSection,
                            x.Key.VatRateCode, x.Key.VatRate,
                            R2(sign * x.Sum(i => ToEur(i.Net, d.Currency, d.ExchangeRate))),
                            R2(sign * x.Sum(i => ToEur(i.Vat, d.Currency, d.ExchangeRate))));
                    }))
                .ToList();
            // Rows without a sum type are gathered under the empty key, so they sort first; the
            // declaration rows are taken from the first row of each group, which assumes one sum
            // type always maps to the same rows.
            var bySumType = rows.GroupBy(x => x.SumType ?? "")
                .OrderBy(x => x.Key)
                .Select(x => new VatLedgerTotal(x.Key, x.First().DpRows, R2(x.Sum(y => y.Base)), R2(x.Sum(y => y.Vat)), x.Count()))
                .ToList();
            // Grand totals are summed from the already rounded row values, so they match the sum
            // of the displayed rows rather than an unrounded recomputation.
            return Results.Ok(new { from, to, rows, bySumType, @base = R2(rows.Sum(x => x.Base)), vat = R2(rows.Sum(x => x.Vat)) });
        });

        // Vekovanie pohľadávok a záväzkov podľa dní po splatnosti.
        r.MapGet("/aging", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            // The company id is not needed here; the call is kept for its guard, and the saldo
            // computation receives only the db.
            cc.RequireCompany();
            var asOf = AsOf(req);
            var side = Side(req);
            // Side(req) may be null, meaning both sides; the optional partner filter comes from
            // the partnerId query value and is null when it is missing or not a GUID.
            var saldo = await SaldoItems.ComputeAsync(db, asOf, side, PartnerId(req));
            // Builds the aging block for one side ("receivables" or "payables") from the shared
            // saldo rows; it is only invoked for the sides requested below.
            object Part(string s)
            {
                var rows = saldo.Rows.Where(x => x.Side == s).ToList();
                // Returns one amount per AgingBuckets entry, in the same order as the labels sent
                // to the client. Bounds are inclusive on both ends, so 30 days lands in d30 and 31
                // in d60; only DaysOverdue values from 0 upward fall into a band.
                decimal[] Buckets(IEnumerable<SaldoItemRow> items) => AgingBuckets
                    .Select(b => R2(items.Where(x => x.DaysOverdue >= b.From && x.DaysOverdue <= b.To)
                        .Sum(SaldoItems.SignedOutstanding)))
                    .ToArray();
                // Partners are grouped by id together with their name, with "–" standing in for a
                // missing name; the per-partner lists are ordered with the largest signed
                // outstanding total first.
                var partners = rows.GroupBy(x => new { x.PartnerId, Name = x.PartnerName ?? "–" })
                    .Select(x => new AgingPartnerRow(x.Key.PartnerId, x.Key.Name, Buckets(x),
                        R2(x.Sum(SaldoItems.SignedOutstanding)), x.Count()))
                    .OrderByDescending(x => x.Total)
                    .ToList();
                // The side-level buckets are computed over all rows of that side, not summed from
                // the partner rows; count is the number of open items.
                return new { buckets = Buckets(rows), total = R2(rows.Sum(SaldoItems.SignedOutstanding)), count = rows.Count, partners };
            }
            // The bucket key/label list is sent once so the client can label the arrays inside
            // each block; a side not requested is returned as null.
            return Results.Ok(new
            {
                asOf,
                buckets = AgingBuckets.Select(b => new { key = b.Key, label = b.Label }),
                receivables = side is null or "receivables" ? Part("receivables") : null,
                payables = side is null or "payables" ? Part("payables") : null,
            });
        });

        // Saldokonto partnerov — zostatky pohľadávok a záväzkov.
        r.MapGet("/partner-balances", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var asOf = AsOf(req);
            // Both sides are computed unless the side query value narrows them, so one partner can
            // show both a receivable and a payable balance.
            var saldo = await SaldoItems.ComputeAsync(db, asOf, Side(req), PartnerId(req));
            var rows = saldo.Rows
                .GroupBy(x => new { x.PartnerId, Name = x.PartnerName ?? "–" })
                .Select(x =>
                {
                    // Receivables and payables are summed separately with SignedOutstanding per
                    // partner, and BalanceEur is receivables minus payables; for example, 500 owed
                    // to the company and 200 owed by it give a balance of 300.
                    var rec = R2(x.Where(y => y.Side == "receivables").Sum(SaldoItems.SignedOutstanding));
                    var pay = R2(x.Where(y => y.Side == "payables").Sum(SaldoItems.SignedOutstanding));
                    // Overdue counts only rows with DaysOverdue above 0, adding receivables and
                    // subtracting payables, so it uses the same sign convention as the balance.
                    var overdue = R2(x.Where(y => y.DaysOverdue > 0)
                        .Sum(y => y.Side == "receivables" ? SaldoItems.SignedOutstanding(y) : -SaldoItems.SignedOutstanding(y)));
                    // The partner's IČO is taken from the first of the partner's rows that has
                    // one, so rows lacking it do not blank the column.
                    return new PartnerBalanceRow(x.Key.PartnerId, x.Key.Name, x.Select(y => y.PartnerIco).FirstOrDefault(i => i != null),
                        rec, pay, R2(rec - pay), overdue, x.Count());
                })
                .OrderBy(x => x.PartnerName)
                .ToList();
            return Results.Ok(new
            {
                asOf, rows,
                receivablesEur = saldo.ReceivablesEur, payablesEur = saldo.PayablesEur, balanceEur = saldo.BalanceEur,
                byCurrency = saldo.ByCurrency,
            });
        });

        // Saldokonto — otvorené položky partnera alebo účtu.
        r.MapGet("/saldo-items", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var asOf = AsOf(req);
            // A non-numeric or missing overdueDays value leaves the filter null and is ignored
            // instead of being rejected.
            var overdue = int.TryParse(req.Query["overdueDays"], out var od) ? od : (int?)null;
            var includeSettled = req.Query["includeSettled"] == "true";
            // Only the literal string "true" enables includeSettled; the null argument is passed
            // positionally into the ComputeAsync parameter that comes between partner and
            // includeSettled.
            var result = await SaldoItems.ComputeAsync(db, asOf, Side(req), PartnerId(req), null, includeSettled, overdue);
            var account = req.Query["account"].FirstOrDefault();
            // When an account filter is given, the computed result is narrowed and all its totals
            // are recomputed from the remaining rows.
            if (!string.IsNullOrWhiteSpace(account))
            {
                // This is a plain prefix match, so "31" keeps rows on 311, 315 and so on.
                var rows = result.Rows.Where(x => x.Account.StartsWith(account)).ToList();
                var rec = R2(rows.Where(x => x.Side == "receivables").Sum(SaldoItems.SignedOutstanding));
                var pay = R2(rows.Where(x => x.Side == "payables").Sum(SaldoItems.SignedOutstanding));
                // A non-destructive copy of the result record replaces the rows and every total,
                // so the summary figures describe exactly the filtered rows.
                result = result with
                {
                    Rows = rows, ReceivablesEur = rec, PayablesEur = pay, BalanceEur = R2(rec - pay),
                    ByCurrency = rows.GroupBy(x => x.Currency).OrderBy(x => x.Key)
                        .Select(x => new SaldoCurrencyTotal(x.Key,
                            R2(x.Sum(y => IsCreditNote(y.Type) ? -y.Outstanding : y.Outstanding)),
                            R2(x.Sum(SaldoItems.SignedOutstanding)), x.Count()))
                        .ToList(),
                };
            }
            return Results.Ok(result);
        });

        // Výpis účtu partnera (doklady a úhrady za obdobie) a jeho PDF.
        r.MapGet("/partner-statement", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            return Results.Ok(await PartnerStatementAsync(req, db));
        });
        // Builds the same statement as the JSON endpoint and renders it; the company record
        // supplies the name and IČO for the PDF header.
        r.MapGet("/partner-statement/pdf", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var statement = await PartnerStatementAsync(req, db);
            // FindAsync looks the company up by primary key; a missing company ends the request
            // with a not-found error before any rendering.
            var company = await db.Companies.FindAsync(companyId) ?? throw ApiException.NotFound("Firma");
            var pdf = PartnerStatementPdf(statement, company);
            // The file name carries the statement period in yyyyMMdd form, for example
            // vypis-partnera-20240101-20240331.pdf.
            return Results.File(pdf, "application/pdf", $"vypis-partnera-{statement.From:yyyyMMdd}-{statement.To:yyyyMMdd}.pdf");
        });

        // Kniha účtu — zápisy na účte (aj analytických účtoch) za obdobie s priebežným zostatkom.
        r.MapGet("/account-book", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // The account number is trimmed, and an empty value is rejected before any query runs.
            var account = req.Query["account"].FirstOrDefault()?.Trim();
            if (string.IsNullOrEmpty(account)) throw ApiException.BadRequest("Zadajte účet.");
            // The fiscal year containing the period start is looked up next, because the opening
            // balance is built from that year's start.
            var (from, to) = await FiscalRangeAsync(req, db, companyId);
            // Only the year's start date is used; lines are loaded from it so that turnover before
            // the period can be folded into the opening balance.
            var (_, fyFrom, _) = await FiscalYears.RangeForDateAsync(db, companyId, from);
            var includeClosing = req.Query["includeClosing"] == "true";
            var name = await db.Accounts.Where(a => a.Number == account).Select(a => a.Name).FirstOrDefaultAsync();

            // An account matches itself and its analytical sub-accounts written with a dot suffix,
            // so "311" matches "311" and "311.01" but not "3110". Closing-period entries are left
            // out unless includeClosing is "true", and the ordering by date, entry number and line
            // number fixes the order of the running balance.
            var lines = await db.JournalLines
                .Join(db.JournalEntries, l => l.JournalEntryId, e => e.Id, (l, e) => new { l, e })
                .Where(x => (x.l.AccountNumber == account || x.l.AccountNumber.StartsWith(account + "."))
                    && x.e.Date >= fyFrom && x.e.Date <= to
                    && (includeClosing || x.e.Period != JournalPeriod.Closing))
                .OrderBy(x => x.e.Date).ThenBy(x => x.e.Number).ThenBy(x => x.l.LineNo)
                .Select(x => new
                {
                    x.e.Id, x.e.Date, x.e.Number, x.e.DocumentNumber, x.e.Description, x.e.Period,
                    x.l.AccountNumber, x.l.Debit, x.l.Credit, x.l.Text,
                })
                .ToListAsync();

            // Začiatočný stav: začiatočné stavy roka a obraty od začiatku roka do dňa pred obdobím.
            var before = lines.Where(x => x.Date < from || x.Period == JournalPeriod.Opening).ToList();
            // Opening debit and credit cover lines dated before the period plus every
            // opening-period line, whatever its date, so the year's opening balances always land
            // in the opening figure.
            var openingDebit = R2(before.Sum(x => x.Debit));
            var openingCredit = R2(before.Sum(x => x.Credit));
            // Opening-period lines are excluded here as well, so no line is counted both in the
            // opening figure and in the period rows.
            var inRange = lines.Where(x => x.Date >= from && x.Period != JournalPeriod.Opening).ToList();

            // Protiúčty: ostatné účty toho istého zápisu.
            var entryIds = inRange.Select(x => x.Id).Distinct().ToList();
            // Counter accounts are fetched only for entries in the period and are every other
            // account of the same entry, matched with the same exact-or-dotted rule. They are
            // distinct, sorted and comma-joined, and an entry with no other account gets a null
            // through GetValueOrDefault.
            var counter = (await db.JournalLines.Where(l => entryIds.Contains(l.JournalEntryId))
                    .Select(l => new { l.JournalEntryId, l.AccountNumber }).ToListAsync())
                .Where(l => l.AccountNumber != account && !l.AccountNumber.StartsWith(account + "."))
                .GroupBy(l => l.JournalEntryId)
                .ToDictionary(x => x.Key, x => string.Join(", ", x.Select(l => l.AccountNumber).Distinct().Order()));

            // The running balance starts from the opening debit minus credit and is kept unrounded
            // between rows; only the value stored on each row goes through R2.
            var balance = openingDebit - openingCredit;
            var rows = new List<AccountBookRow>(inRange.Count);
            foreach (var l in inRange)
            {
                // Debit raises the balance and credit lowers it; for example, an opening of 1000
                // followed by a 200 credit line shows 800.
                balance += l.Debit - l.Credit;
                rows.Add(new AccountBookRow(l.Date, l.Number, l.DocumentNumber, l.Text ?? l.Description, l.AccountNumber,
                    counter.GetValueOrDefault(l.Id), l.Debit, l.Credit, R2(balance)));
            }

            // Mesačné obraty obdobia s priebežným saldom.
            var months = new List<AccountMonthRow>();
            var running = openingDebit - openingCredit;
            // The loop runs from the first day of the start month through the end date, so a
            // period from 15 March to 10 May gives rows for March, April and May, and a month with
            // no lines still gets a row with zero turnover.
            for (var m = new DateOnly(from.Year, from.Month, 1); m <= to; m = m.AddMonths(1))
            {
                var inMonth = inRange.Where(x => x.Date.Year == m.Year && x.Date.Month == m.Month).ToList();
                var debit = R2(inMonth.Sum(x => x.Debit));
                var credit = R2(inMonth.Sum(x => x.Credit));
                // Each month's balance carries forward from the previous one, so the last month's
                // value equals the closing balance reported below.
                running = R2(running + debit - credit);
                months.Add(new AccountMonthRow($"{m:yyyy-MM}", debit, credit, running));
            }

            // Period turnovers exclude opening-period lines, so closing equals opening plus debit
            // turnover minus credit turnover.
            var turnoverDebit = R2(inRange.Sum(x => x.Debit));
            var turnoverCredit = R2(inRange.Sum(x => x.Credit));
            return Results.Ok(new
            {
                account, name, from, to,
                openingDebit, openingCredit, opening = R2(openingDebit - openingCredit),
                rows, months,
                turnoverDebit, turnoverCredit,
                closing = R2(openingDebit - openingCredit + turnoverDebit - turnoverCredit),
            });
        });

        // Finančná analýza — ukazovatele likvidity, zadlženosti a rentability.
        r.MapGet("/financial-analysis", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var (from, to) = await FiscalRangeAsync(req, db, companyId);
            // Maps each account number to its configured analysis group; a group that is null or
            // not in FinancialAnalysis.Groups is replaced by DefaultAnalysisGroup below.
            var accounts = await db.Accounts.ToDictionaryAsync(a => a.Number, a => a.FinancialAnalysisGroup);
            // Balance-sheet classes 0 to 4 come from the balance lines up to the period end and
            // are netted to debit minus credit per account; empty account numbers are dropped.
            var balances = (await AccountingPeriods.BalanceLinesAsync(db, to))
                .Where(l => l.AccountNumber.Length > 0 && l.AccountNumber[0] is >= '0' and <= '4')
                .GroupBy(l => l.AccountNumber)
                .ToDictionary(x => x.Key, x => x.Sum(l => l.Debit - l.Credit));
            // Result accounts in classes 5 and 6 are taken only as normal-period turnover within
            // the period, so opening and closing postings do not distort profit.
            var turnovers = (await db.JournalLines
                    .Join(db.JournalEntries, l => l.JournalEntryId, e => e.Id,
                        (l, e) => new { l.AccountNumber, l.Debit, l.Credit, e.Date, e.Period })
                    .Where(x => x.Date >= from && x.Date <= to && x.Period == JournalPeriod.Normal
                        && (x.AccountNumber.StartsWith("5") || x.AccountNumber.StartsWith("6")))
                    .ToListAsync())
                .GroupBy(x => x.AccountNumber)
                .ToDictionary(x => x.Key, x => x.Sum(l => l.Debit - l.Credit));

            // Every known group starts at zero, so each key exists even when no account feeds it
            // and the lookups below cannot miss.
            var groups = FinancialAnalysis.Groups.ToDictionary(x => x, _ => 0m);
            foreach (var (number, value) in balances.Concat(turnovers))
            {
                // For example, account 231 with no configured group and a credit balance of 300
                // has a value of -300, falls to ShortTermLiab by default and, being on the
                // liability side, adds +300.
                var group = accounts.GetValueOrDefault(number) is { } gr && FinancialAnalysis.Groups.Contains(gr)
                    ? gr : DefaultAnalysisGroup(number);
                // Aktíva a náklady s debetným zostatkom, pasíva a výnosy s kreditným.
                var assetSide = group is FinancialAnalysis.Cash or FinancialAnalysis.Receivables or FinancialAnalysis.Stock
                    or FinancialAnalysis.Fixed or FinancialAnalysis.Costs or FinancialAnalysis.None;
                // Asset and cost groups keep debit minus credit, while liability, equity and
                // revenue groups take its negation, so each group normally ends up positive.
                groups[group] += assetSide ? value : -value;
            }
            // Group totals are rounded once after all accounts have been added, not per account.
            foreach (var k in groups.Keys.ToList()) groups[k] = R2(groups[k]);

            var cash = groups[FinancialAnalysis.Cash];
            var receivables = groups[FinancialAnalysis.Receivables];
            var stock = groups[FinancialAnalysis.Stock];
            var currentAssets = cash + receivables + stock;
            var totalAssets = currentAssets + groups[FinancialAnalysis.Fixed];
            var shortTerm = groups[FinancialAnalysis.ShortTermLiab];
            var debt = shortTerm + groups[FinancialAnalysis.LongTermLiab];
            var revenue = groups[FinancialAnalysis.Revenue];
            // Profit is revenue minus costs from this period's turnover; for example, revenue 1200
            // and costs 900 give 300.
            var profit = R2(revenue - groups[FinancialAnalysis.Costs]);
            // Vlastné imanie vrátane výsledku bežného obdobia (účty 5 a 6 sa ešte neuzavreli do 431).
            var equity = R2(groups[FinancialAnalysis.Equity] + profit);

            // A zero denominator yields null rather than throwing, so a company without
            // liabilities shows no liquidity value. For example, Ratio(150, 100) is 1.5, and
            // Ratio(40, 200, 100) is 20 for a percentage.
            static decimal? Ratio(decimal a, decimal b, decimal scale = 1m) => b == 0 ? null : Math.Round(a / b * scale, 2);
            // Each indicator carries a key, area, Slovak label, value and formula text for
            // display; the value is null wherever its denominator is zero.
            var indicators = new List<AnalysisIndicator>
            {
                new("current_liquidity", "likvidita", "Bežná likvidita (3. stupňa)", Ratio(currentAssets, shortTerm), "obežný majetok / krátkodobé záväzky"),
                new("quick_liquidity", "likvidita", "Pohotová likvidita (2. stupňa)", Ratio(cash + receivables, shortTerm), "(peniaze + pohľadávky) / krátkodobé záväzky"),
                new("cash_liquidity", "likvidita", "Okamžitá likvidita (1. stupňa)", Ratio(cash, shortTerm), "peniaze / krátkodobé záväzky"),
                new("debt_ratio", "zadlženosť", "Celková zadlženosť (%)", Ratio(debt, totalAssets, 100m), "cudzie zdroje / aktíva"),
                new("equity_ratio", "zadlženosť", "Koeficient samofinancovania (%)", Ratio(equity, totalAssets, 100m), "vlastné imanie / aktíva"),
                new("debt_equity", "zadlženosť", "Miera zadlženia", Ratio(debt, equity), "cudzie zdroje / vlastné imanie"),
                new("roa", "rentabilita", "Rentabilita aktív ROA (%)", Ratio(profit, totalAssets, 100m), "výsledok hospodárenia / aktíva"),
                new("roe", "rentabilita", "Rentabilita vlastného imania ROE (%)", Ratio(profit, equity, 100m), "výsledok hospodárenia / vlastné imanie"),
                new("ros", "rentabilita", "Rentabilita tržieb ROS (%)", Ratio(profit, revenue, 100m), "výsledok hospodárenia / výnosy"),
            };
            return Results.Ok(new { from, to, groups, totalAssets = R2(totalAssets), debt = R2(debt), equity, profit, indicators });
        });

        // Inventúra pokladnice k dátumu (výčetka): účtovný zostatok každej pokladnice.
        r.MapGet("/cash-inventory", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var asOf = AsOf(req);
            // A missing or invalid cashRegisterId selects all registers instead of failing.
            var registerId = Guid.TryParse(req.Query["cashRegisterId"], out var rid) ? rid : (Guid?)null;
            // The register balances as of the date come from the dashboard helper, and this
            // endpoint adds the document count, the last document number and a warning to them.
            var balances = await CashBalances.ForDashboardAsync(db, asOf);
            // Only cash receipts and expenses that are neither drafts nor cancelled and were
            // issued by the as-of date are counted.
            var docs = await db.Documents
                .Where(d => (d.Type == DocumentType.CashReceipt || d.Type == DocumentType.CashExpense)
                    && d.Status != DocumentStatus.Cancelled && d.Status != DocumentStatus.Draft && d.IssueDate <= asOf)
                .Select(d => new { d.CashRegisterId, d.Number, d.IssueDate })
                .ToListAsync();
            // The register filter compares the balance id with the requested id; with no id every
            // balance passes.
            var rows = balances
                .Where(b => registerId == null || b.Id == registerId)
                .Select(b =>
                {
                    var own = docs.Where(d => d.CashRegisterId == b.Id).ToList();
                    // The last document is taken by issue date, then by number as a string, so
                    // numbers without padding can sort unexpectedly within one day; a register
                    // without documents gets an empty number.
                    var last = own.OrderBy(d => d.IssueDate).ThenBy(d => d.Number).LastOrDefault();
                    // A negative EUR balance takes precedence; the foreign-currency warning
                    // appears only when the EUR balance is not negative.
                    string? warning = b.Balance < 0
                        ? "Záporný zostatok pokladnice – skontrolujte príjmy a výdavky."
                        : b.ForeignBalance < 0 ? "Záporný zostatok pokladnice v cudzej mene." : null;
                    return new CashInventoryDto(asOf, b.Account, b.Id, b.Name, b.Currency, b.Balance, own.Count,
                        last?.Number ?? "", b.ForeignBalance, b.Rate, b.Valuation, warning);
                })
                .ToList();
            return Results.Ok(rows);
        });

        // Tlač účtovného denníka za obdobie (PDF).
        r.MapGet("/journal-print", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var (from, to) = await FiscalRangeAsync(req, db, companyId);
            var includeClosing = req.Query["includeClosing"] == "true";
            var company = await db.Companies.FindAsync(companyId) ?? throw ApiException.NotFound("Firma");
            // Lines are eagerly loaded because JournalPdf prints every line of each entry; entries
            // are ordered by date and number, and closing entries are left out unless
            // includeClosing is "true".
            var entries = await db.JournalEntries.Include(e => e.Lines)
                .Where(e => e.Date >= from && e.Date <= to && (includeClosing || e.Period != JournalPeriod.Closing))
                .OrderBy(e => e.Date).ThenBy(e => e.Number)
                .ToListAsync();
            // The file name carries the period in yyyyMMdd form, for example
            // dennik-20240101-20241231.pdf.
            var pdf = JournalPdf(entries, company, from, to);
            return Results.File(pdf, "application/pdf", $"dennik-{from:yyyyMMdd}-{to:yyyyMMdd}.pdf");
        });
    }

    /// <summary>Pohľadávky alebo záväzky s otvoreným zostatkom k dátumu (saldokonto jednej strany).</summary>
    private static async Task<IResult> OpenItems(HttpRequest req, AppDbContext db, ICompanyContext cc, bool receivables)
    {
        // Open items for one fixed side; the overdueDays and includeSettled query values are read
        // the same way as in the saldo-items endpoint.
        cc.RequireCompany();
        var overdue = int.TryParse(req.Query["overdueDays"], out var od) ? od : (int?)null;
        return Results.Ok(await SaldoItems.ComputeAsync(db, AsOf(req), receivables ? "receivables" : "payables",
            PartnerId(req), null, req.Query["includeSettled"] == "true", overdue));
    }

    // ── výpis účtu partnera ──

    public static async Task<PartnerStatement> PartnerStatementAsync(HttpRequest req, AppDbContext db)
    {
        // The partner id is required; a missing or invalid id is rejected with a bad request, and
        // an unknown id with a not-found error.
        var partnerId = PartnerId(req) ?? throw ApiException.BadRequest("Zadajte partnera.");
        var partner = await db.Partners.FirstOrDefaultAsync(p => p.Id == partnerId) ?? throw ApiException.NotFound("Partner");
        var (from, to) = Range(req);

        // Začiatočný zostatok = saldo otvorených položiek deň pred obdobím.
        var opening = (await SaldoItems.ComputeAsync(db, from.AddDays(-1), null, partnerId)).BalanceEur;

        // Only invoices and credit notes enter the statement; documents issued after the period
        // end are excluded, but earlier ones are kept so that their payments in the period still
        // appear.
        var types = new[] { DocumentType.IssuedInvoice, DocumentType.IssuedCreditNote, DocumentType.ReceivedInvoice, DocumentType.ReceivedCreditNote };
        var docs = await db.Documents.Include(d => d.Payments)
            .Where(d => d.PartnerId == partnerId && types.Contains(d.Type)
                && d.Status != DocumentStatus.Draft && d.Status != DocumentStatus.Cancelled && d.IssueDate <= to)
            .ToListAsync();

        // Collects signed EUR movements before they are sorted; a positive amount is a debit (more
        // owed to the company) and a negative one a credit.
        var moves = new List<(DateOnly Date, string Kind, string Number, string Text, decimal Amount)>();
        foreach (var d in docs)
        {
            // Kladne: partner dlhuje firme viac (pohľadávka rastie, záväzok klesá).
            var receivable = d.Type is DocumentType.IssuedInvoice or DocumentType.IssuedCreditNote;
            // A received invoice gives -1 (the liability grows), and an issued credit note gives 1
            // × -1 = -1; for example, a 100 EUR received invoice becomes -100 and its payment
            // +100.
            var sign = (receivable ? 1m : -1m) * (IsCreditNote(d.Type) ? -1m : 1m);
            // One exchange rate per document, relative to the period end, is used both for the
            // document total and for any payment without a stored EUR amount.
            var rate = DocumentService.EffectiveRate(d, to);
            // The document itself appears only when it was issued within the period; an earlier
            // issue date is already reflected in the opening balance.
            if (d.IssueDate >= from)
                moves.Add((d.IssueDate, "document", d.Number, DocumentLabel(d.Type), R2(sign * ToEur(d.TotalGross, d.Currency, rate))));
            // Payments take the opposite sign of their document and prefer the stored EUR amount;
            // the bank statement number, when present, replaces the document number.
            foreach (var p in d.Payments.Where(p => p.Date >= from && p.Date <= to))
                moves.Add((p.Date, "payment", p.BankStatementNumber ?? d.Number, $"Úhrada dokladu {d.Number}",
                    R2(-sign * (p.AmountEur ?? ToEur(p.Amount, d.Currency, rate)))));
        }

        var balance = opening;
        var rows = new List<PartnerStatementRow>();
        // Movements are sorted by date, then kind, so a document precedes a payment on the same
        // day, then by number.
        foreach (var m in moves.OrderBy(m => m.Date).ThenBy(m => m.Kind).ThenBy(m => m.Number))
        {
            // The balance is carried from the opening value and rounded after each movement, so
            // the final balance is the closing figure.
            balance = R2(balance + m.Amount);
            // Each movement shows on one side only: a positive amount goes to Debit, a negative
            // one to Credit as a positive number, and a zero amount to neither.
            rows.Add(new PartnerStatementRow(m.Date, m.Kind, m.Number, m.Text,
                m.Amount > 0 ? m.Amount : 0m, m.Amount < 0 ? -m.Amount : 0m, balance));
        }
        // Debit and credit totals are summed from the rows; the closing value is the last running
        // balance, or the opening balance when there were no movements.
        return new PartnerStatement(partner.Id, partner.Name, partner.Ico, from, to, opening, rows,
            R2(rows.Sum(x => x.Debit)), R2(rows.Sum(x => x.Credit)), balance);
    }

    /// <summary>
    /// Renders the statement as a single A4 table: an opening row, one row per movement and a bold
    /// totals row, with amounts in the Slovak number format.
    /// </summary>
    private static byte[] PartnerStatementPdf(PartnerStatement s, Company company)
    {
        // The Slovak culture gives a decimal comma and space-grouped thousands for N2, and
        // day-month-year dates through D.
        var sk = CultureInfo.GetCultureInfo("sk-SK");
        string N(decimal v) => v.ToString("N2", sk);
        string D(DateOnly d) => d.ToString("d. M. yyyy", sk);
        return QuestPDF.Fluent.Document.Create(c => c.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.Margin(36);
            page.DefaultTextStyle(t => t.FontSize(9).FontFamily("Lato"));
            page.Header().Column(col =>
            {
                col.Item().Text($"{company.Name}, IČO {company.Ico}").FontSize(9).FontColor(Colors.Grey.Darken1);
                col.Item().PaddingTop(4).Text("Výpis účtu partnera").Bold().FontSize(14);
                col.Item().Text($"{s.PartnerName}{(string.IsNullOrEmpty(s.PartnerIco) ? "" : $", IČO {s.PartnerIco}")}").SemiBold();
                col.Item().Text($"Obdobie {D(s.From)} – {D(s.To)}, sumy v EUR").FontColor(Colors.Grey.Darken1);
            });
            // The six columns match the header cells and every row below, and QuestPDF fills cells
            // left to right, so each row must add exactly six cells.
            page.Content().PaddingTop(10).Table(t =>
            {
                t.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(60); cd.ConstantColumn(80); cd.RelativeColumn();
                    cd.ConstantColumn(70); cd.ConstantColumn(70); cd.ConstantColumn(75);
                });
                t.Header(h =>
                {
                    h.Cell().BorderBottom(1).PaddingVertical(3).Text("Dátum").SemiBold();
                    h.Cell().BorderBottom(1).PaddingVertical(3).Text("Doklad").SemiBold();
                    h.Cell().BorderBottom(1).PaddingVertical(3).Text("Text").SemiBold();
                    h.Cell().BorderBottom(1).PaddingVertical(3).AlignRight().Text("Má dať").SemiBold();
                    h.Cell().BorderBottom(1).PaddingVertical(3).AlignRight().Text("Dal").SemiBold();
                    h.Cell().BorderBottom(1).PaddingVertical(3).AlignRight().Text("Zostatok").SemiBold();
                });
                // The label spans five columns, so the opening amount lands in the last (balance)
                // column.
                t.Cell().ColumnSpan(5).BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(2).Text("Začiatočný zostatok");
                t.Cell().BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(2).AlignRight().Text(N(s.Opening));
                // A zero debit or credit is left blank, while the balance is always printed.
                foreach (var r in s.Rows)
                {
                    t.Cell().BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(2).Text(D(r.Date));
                    t.Cell().BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(2).Text(r.Number);
                    t.Cell().BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(2).Text(r.Text);
                    t.Cell().BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(2).AlignRight().Text(r.Debit == 0 ? "" : N(r.Debit));
                    t.Cell().BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(2).AlignRight().Text(r.Credit == 0 ? "" : N(r.Credit));
                    t.Cell().BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(2).AlignRight().Text(N(r.Balance));
                }
                // The label spans three columns so the debit and credit totals line up under their
                // columns and the closing balance under the balance column.
                t.Cell().ColumnSpan(3).PaddingVertical(3).Text("Spolu / konečný zostatok").Bold();
                t.Cell().PaddingVertical(3).AlignRight().Text(N(s.Debit)).Bold();
                t.Cell().PaddingVertical(3).AlignRight().Text(N(s.Credit)).Bold();
                t.Cell().PaddingVertical(3).AlignRight().Text(N(s.Closing)).Bold();
            });
            // The footer prints "Strana x / y" using QuestPDF's page placeholders.
            page.Footer().AlignRight().Text(x => { x.Span("Strana "); x.CurrentPageNumber(); x.Span(" / "); x.TotalPages(); });
        })).GeneratePdf();
    }

    /// <summary>
    /// Prints the journal as a seven-column table with one row per entry line, entries separated by
    /// thin rules, and a final totals row.
    /// </summary>
    private static byte[] JournalPdf(List<JournalEntry> entries, Company company, DateOnly from, DateOnly to)
    {
        var sk = CultureInfo.GetCultureInfo("sk-SK");
        // Unlike the statement PDF, zero amounts are printed as blank, which also applies to the
        // grand totals.
        string N(decimal v) => v == 0 ? "" : v.ToString("N2", sk);
        return QuestPDF.Fluent.Document.Create(c => c.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.Margin(30);
            page.DefaultTextStyle(t => t.FontSize(8.5f).FontFamily("Lato"));
            page.Header().Column(col =>
            {
                col.Item().Text($"{company.Name}, IČO {company.Ico}").FontColor(Colors.Grey.Darken1);
                col.Item().PaddingTop(2).Text($"Účtovný denník {from.ToString("d. M. yyyy", sk)} – {to.ToString("d. M. yyyy", sk)}").Bold().FontSize(13);
            });
            page.Content().PaddingTop(8).Table(t =>
            {
                t.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(50); cd.ConstantColumn(42); cd.ConstantColumn(70); cd.RelativeColumn();
                    cd.ConstantColumn(62); cd.ConstantColumn(62); cd.ConstantColumn(62);
                });
                t.Header(h =>
                {
                    // Header cells are produced in the same order as the seven columns defined
                    // above; only the two amount columns are right-aligned.
                    foreach (var (label, right) in new[] { ("Dátum", false), ("Č.", false), ("Doklad", false), ("Text", false), ("Účet", false), ("Má dať", true), ("Dal", true) })
                    {
                        // Each cell chain starts from a fresh container, and AlignRight is added
                        // to it only for amount columns before the text is set.
                        IContainer cell = h.Cell().BorderBottom(1).PaddingVertical(3);
                        if (right) cell = cell.AlignRight();
                        cell.Text(label).SemiBold();
                    }
                });
                foreach (var e in entries)
                {
                    // Date, entry number and document number are printed only on the first line of
                    // each entry, so an entry reads as one block.
                    var first = true;
                    foreach (var l in e.Lines.OrderBy(l => l.LineNo))
                    {
                        t.Cell().PaddingVertical(1).Text(first ? e.Date.ToString("dd.MM.yyyy", sk) : "");
                        t.Cell().PaddingVertical(1).Text(first ? e.Number.ToString(sk) : "");
                        t.Cell().PaddingVertical(1).Text(first ? e.DocumentNumber ?? "" : "");
                        // A line's own text wins; the entry description is the fallback only on
                        // the first line, so later lines without text stay blank.
                        t.Cell().PaddingVertical(1).Text(l.Text ?? (first ? e.Description : ""));
                        t.Cell().PaddingVertical(1).Text(l.AccountNumber);
                        t.Cell().PaddingVertical(1).AlignRight().Text(N(l.Debit));
                        t.Cell().PaddingVertical(1).AlignRight().Text(N(l.Credit));
                        first = false;
                    }
                    // A two-point spacer spanning all seven columns separates entries.
                    t.Cell().ColumnSpan(7).BorderBottom(0.5f).BorderColor(Colors.Grey.Lighten2).Height(2);
                }
                // The label spans five columns so the debit and credit totals of all lines fall
                // under the Má dať and Dal columns.
                t.Cell().ColumnSpan(5).PaddingVertical(3).Text($"Spolu ({entries.Count} zápisov)").Bold();
                t.Cell().PaddingVertical(3).AlignRight().Text(N(entries.Sum(e => e.Lines.Sum(l => l.Debit)))).Bold();
                t.Cell().PaddingVertical(3).AlignRight().Text(N(entries.Sum(e => e.Lines.Sum(l => l.Credit)))).Bold();
            });
            page.Footer().AlignRight().Text(x => { x.Span("Strana "); x.CurrentPageNumber(); x.Span(" / "); x.TotalPages(); });
        })).GeneratePdf();
    }

    // ── pomocné ──

    private static DateOnly AsOf(HttpRequest req) =>
        DateOnly.TryParse(req.Query["asOf"], out var d) ? d : DateOnly.FromDateTime(DateTime.Today);

    /// <summary>
    /// A missing or malformed partnerId yields null, which callers treat as no partner filter,
    /// except the statement, which rejects it.
    /// </summary>
    private static Guid? PartnerId(HttpRequest req) =>
        Guid.TryParse(req.Query["partnerId"], out var id) ? id : null;

    /// <summary>
    /// Maps the side query value onto the two values SaldoItems uses; a missing or empty value and
    /// "all" mean both sides, and anything else is rejected with a bad request.
    /// </summary>
    private static string? Side(HttpRequest req) => req.Query["side"].FirstOrDefault() switch
    {
        "receivables" => "receivables",
        "payables" => "payables",
        null or "" or "all" => null,
        var s => throw ApiException.BadRequest($"Neznáma strana saldokonta „{s}“ – použite receivables alebo payables."),
    };

    /// <summary>
    /// Issued and received credit notes are the only types treated as negative in the VAT ledger,
    /// the saldo items and the partner statement.
    /// </summary>
    private static bool IsCreditNote(DocumentType t) => t is DocumentType.IssuedCreditNote or DocumentType.ReceivedCreditNote;

    /// <summary>
    /// Any type other than the four statement types falls back to the enum name.
    /// </summary>
    private static string DocumentLabel(DocumentType t) => t switch
    {
        DocumentType.IssuedInvoice => "Vystavená faktúra",
        DocumentType.IssuedCreditNote => "Vystavený dobropis",
        DocumentType.ReceivedInvoice => "Prijatá faktúra",
        DocumentType.ReceivedCreditNote => "Prijatý dobropis",
        _ => t.ToString(),
    };

    /// <summary>Okruh finančnej analýzy účtu bez vlastného nastavenia — podľa syntetického účtu.</summary>
    private static string DefaultAnalysisGroup(string number)
    {
        // An empty number gets the None group, which the caller counts on the asset side.
        if (number.Length == 0) return FinancialAnalysis.None;
        // The synthetic account is the first three characters, or the whole number when it is
        // shorter; for example, "221.01" gives "221", which falls to Cash.
        var syn = number.Length >= 3 ? number[..3] : number;
        // Classes are tested in order, so special synthetic accounts come before their class
        // default; for example, "231" becomes ShortTermLiab rather than Cash, "411" becomes Equity
        // and "461" LongTermLiab.
        return number[0] switch
        {
            '0' => FinancialAnalysis.Fixed,
            '1' => FinancialAnalysis.Stock,
            '2' when syn is "231" or "232" or "241" or "249" => FinancialAnalysis.ShortTermLiab,
            '2' => FinancialAnalysis.Cash,
            '3' when SaldoAccounts.DefaultReceivablePrefixes.Contains(syn) || syn is "314" or "336" or "341" or "343" or "345" or "351" or "355" or "373" or "381" or "385" or "388" => FinancialAnalysis.Receivables,
            '3' => FinancialAnalysis.ShortTermLiab,
            '4' when syn[..2] is "41" or "42" or "43" => FinancialAnalysis.Equity,
            '4' => FinancialAnalysis.LongTermLiab,
            '5' => FinancialAnalysis.Costs,
            '6' => FinancialAnalysis.Revenue,
            _ => FinancialAnalysis.None,
        };
    }
}

/// <summary>
/// One VAT ledger row per document and item group; Base and Vat are in EUR and are negative for
/// credit notes.
/// </summary>
public record VatLedgerRow(Guid DocumentId, string Number, DocumentType Type, DateOnly Date,
    string? PartnerName, string? PartnerIcDph, string? SumType, IReadOnlyList<string> DpRows, string? KvSection,
    string VatRateCode, decimal VatRate, decimal Base, decimal Vat);

public record VatLedgerTotal(string SumType, IReadOnlyList<string> DpRows, decimal Base, decimal Vat, int Items);

/// <summary>
/// Buckets holds one amount per AgingBuckets entry in the same order; Items is the number of open
/// items of the partner.
/// </summary>
public record AgingPartnerRow(Guid? PartnerId, string PartnerName, decimal[] Buckets, decimal Total, int Items);

/// <summary>
/// BalanceEur is receivables minus payables, and OverdueEur uses the same sign convention for items
/// past their due date.
/// </summary>
public record PartnerBalanceRow(Guid? PartnerId, string PartnerName, string? PartnerIco,
    decimal ReceivablesEur, decimal PayablesEur, decimal BalanceEur, decimal OverdueEur, int Items);

/// <summary>
/// Balance is the running account balance after this line, in debit-minus-credit terms.
/// </summary>
public record AccountBookRow(DateOnly Date, int Number, string? DocumentNumber, string Text, string Account,
    string? CounterAccounts, decimal Debit, decimal Credit, decimal Balance);

public record AnalysisIndicator(string Key, string Area, string Label, decimal? Value, string Formula);

/// <summary>
/// Debit and Credit are never both non-zero; Balance is the running value after this movement.
/// </summary>
public record PartnerStatementRow(DateOnly Date, string Kind, string Number, string Text, decimal Debit, decimal Credit, decimal Balance);

/// <summary>
/// Closing equals Opening plus Debit minus Credit, since every row moves the running balance by its
/// signed amount.
/// </summary>
public record PartnerStatement(Guid PartnerId, string PartnerName, string? PartnerIco, DateOnly From, DateOnly To,
    decimal Opening, List<PartnerStatementRow> Rows, decimal Debit, decimal Credit, decimal Closing);
