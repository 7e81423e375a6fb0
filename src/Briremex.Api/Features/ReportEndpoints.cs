/*
 * Serves the accounting reports under /reports: a general ledger with per-account running
 * balances, a trial balance, open receivables and payables, customer insolvency exposure, a VAT
 * summary and the home-page dashboard. Each handler resolves the current company through
 * ICompanyContext, picks a date range and reads journal lines joined to their entries or
 * documents, then shapes anonymous result objects. The ledger and the trial balance default to the
 * fiscal year through FiscalRangeAsync, while the VAT summary defaults to the calendar year
 * through Range. The dashboard combines in-memory document totals, ledger balances,
 * ComputeResult's profit and tax figures and the VAT return for the current period. The shared
 * helpers InEur, OpenEur and VatLines convert document amounts to EUR with each document's
 * currency and exchange rate.
 */
namespace Briremex.Api.Features;

using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Reports;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;
using static Briremex.Api.Infrastructure.Money;

public static partial class ReportEndpoints
{
    /// <summary>
    /// Extension on the caller's route group, so every path below sits under its prefix plus
    /// /reports.
    /// </summary>
    public static void MapReports(this RouteGroupBuilder g)
    {
        var r = g.MapGroup("/reports");

        // Hlavná kniha — riadky za obdobie (kompletný denník, triedené podľa účtu).
        r.MapGet("/general-ledger", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // Explicit from/to query values win; a missing end is filled from the fiscal year (see
            // FiscalRangeAsync).
            var (from, to) = await FiscalRangeAsync(req, db, companyId);
            var acc = req.Query["account"].FirstOrDefault();
            // Closing-period entries are left out unless the query value is exactly true.
            var includeClosing = req.Query["includeClosing"] == "true";
            // An id that is missing or does not parse as a Guid disables that filter instead of
            // failing the request.
            var ccId = Guid.TryParse(req.Query["costCenterId"], out var c) ? c : (Guid?)null;
            var prId = Guid.TryParse(req.Query["projectId"], out var p) ? p : (Guid?)null;
            var accountNames = await db.Accounts.ToDictionaryAsync(a => a.Number, a => a.Name);

            // Account filtering is a prefix match, so account=311 also returns 311.000. The
            // ordering by account, then date, entry number and line number is what the
            // running-balance loop below depends on.
            var linesFlat = await (db.JournalLines.Join(db.JournalEntries,
                l => l.JournalEntryId, e => e.Id, (l, e) => new { l, e })
                .Where(x => x.e.Date >= from && x.e.Date <= to
                    && (acc == null || acc == "" || x.l.AccountNumber.StartsWith(acc))
                    && (includeClosing || x.e.Period != JournalPeriod.Closing)
                    && (ccId == null || x.l.CostCenterId == ccId)
                    && (prId == null || x.l.ProjectId == prId))
                .OrderBy(x => x.l.AccountNumber).ThenBy(x => x.e.Date).ThenBy(x => x.e.Number).ThenBy(x => x.l.LineNo)
                .Select(x => new { x.e.Date, x.e.Number, x.e.DocumentNumber, x.e.Description, x.l.AccountNumber, x.l.Debit, x.l.Credit, x.l.Text })).ToListAsync();

            // Priebežný zostatok po účtoch (kumulatívny MD − D).
            var rows = new List<object>();
            // Running balance and the account it belongs to, carried across loop iterations.
            decimal run = 0;
            string? cur = null;
            foreach (var l in linesFlat)
            {
                // The balance restarts whenever the account changes, which is only correct because
                // the rows arrive grouped by account.
                if (cur != l.AccountNumber) { cur = l.AccountNumber; run = 0; }
                // Debit-positive cumulative sum: a debit of 100 followed by a credit of 30 yields
                // balances 100 and then 70.
                run += l.Debit - l.Credit;
                // The line's own text takes precedence over the entry description. Accounts
                // missing from the chart get a null name.
                rows.Add(new { date = l.Date, number = l.Number, documentNumber = l.DocumentNumber, description = l.Text ?? l.Description, account = l.AccountNumber, accountName = accountNames.GetValueOrDefault(l.AccountNumber), debit = l.Debit, credit = l.Credit, balance = run });
            }

            return Results.Ok(new { rows, from, to });
        });

        // Obraty a zostatky za obdobie (počiatočný stav od začiatku účtovného roka).
        r.MapGet("/trial-balance", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
            Results.Ok(await TrialBalanceAsync(req, db, cc)));

        // Pohľadávky a záväzky s otvoreným zostatkom.
        r.MapGet("/receivables", (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
            OpenItems(req, db, cc, receivables: true));

        // Insolvenčné udalosti odberateľov s otvorenými faktúrami.
        r.MapGet("/receivables/insolvency", async (
            AppDbContext db, ICompanyContext cc, KauzisExposureFeed feed,
            DateOnly asOf, CancellationToken ct) =>
        {
            // The company id scopes the matching of open invoices below.
            var companyId = cc.RequireCompany();
            // One snapshot is read per request and then matched against this company's open
            // invoices as of the required asOf query date.
            var snapshot = await feed.ReadAsync(ct);
            return Results.Ok(await KauzisReceivables.MatchAsync(
                db, companyId, asOf, snapshot, ct));
        }).Produces<KauzisExposureReport>(200)
          .WithSummary("Insolvenčné udalosti odberateľov s otvorenými faktúrami vybranej firmy");

        r.MapGet("/payables", (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
            OpenItems(req, db, cc, receivables: false));

        // Prehľad DPH za obdobie — výstup (vrátane DPH z prijatých platieb) a vstup podľa sadzieb.
        r.MapGet("/vat-summary", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // Unlike the ledger, a missing bound here falls back to the current calendar year, not
            // the fiscal year.
            var (from, to) = Range(req);
            var vatPolicy = await VatPolicy.OfAsync(db, cc.RequireCompany());
            // Documents taxed on payment are excluded here because their VAT is added through the
            // payment-based rows fetched next.
            var docs = await VatClosingEndpoints.VatDocuments(db.Documents.Include(d => d.Items), from, to, vatPolicy.SingleEntry)
                .Where(d => !d.VatOnPayment).ToListAsync();
            var advances = await DocumentService.VatOnPaymentAsync(db, from, to, vatPolicy.SingleEntry);
            // Output VAT comes only from issued document types.
            var output = VatLines(docs.Where(d => DocumentService.IsIssued(d.Type)));
            // Payment-based VAT rows are summed per rate code and rate, with gross computed as
            // Base + Vat.
            foreach (var grp in advances
                .GroupBy(r => new { r.VatRateCode, r.Rate }))
            {
                // Merging matches on the rate alone, and a merged row keeps the existing row's
                // code. For example, invoices at 23 % with net 1000 and VAT 230 plus payments with
                // base 100 and VAT 23 give net 1100, VAT 253 and gross 1353.
                var existing = output.FindIndex(x => x.Rate == grp.Key.Rate);
                var row = new VatLineDto(grp.Key.VatRateCode, grp.Key.Rate, grp.Sum(r => r.Base),
                    grp.Sum(r => r.Vat), grp.Sum(r => r.Base + r.Vat));
                if (existing >= 0)
                {
                    output[existing] = new VatLineDto(output[existing].VatRateCode, output[existing].Rate,
                        output[existing].Net + row.Net, output[existing].Vat + row.Vat, output[existing].Gross + row.Gross);
                }
                else output.Add(row);
            }
            // Re-sorted because rows appended in the loop sit after the rate-ordered rows from
            // VatLines.
            output = output.OrderByDescending(x => x.Rate).ToList();
            // Input VAT is taken from the non-issued types, leaving out bank statements and cash
            // receipts.
            var input = VatLines(docs.Where(d => !DocumentService.IsIssued(d.Type) && d.Type != DocumentType.BankStatement && d.Type != DocumentType.CashReceipt));
            var outputVat = output.Sum(x => x.Vat);
            var inputVat = input.Sum(x => x.Vat);
            // A positive payable means VAT is owed; a negative one means input VAT exceeds output
            // VAT.
            return Results.Ok(new { output, input, outputVat, inputVat, payable = outputVat - inputVat, from, to });
        });

        r.MapGet("/dashboard", async (AppDbContext db, ICompanyContext cc) =>
            Results.Ok(await Dashboard(db, cc)));
    }

    // Sadzba dane z príjmov: 10 % pre výnosy do 100 000 €, inak 21 %.
    public static decimal IncomeTaxRate(decimal taxableRevenue)
        => taxableRevenue <= 100_000m ? 0.10m : 0.21m;

    /// <summary>
    /// Figures for the dashboard result panel. TaxBase is the rounded taxable profit, and
    /// NonTaxCosts is total costs minus taxable costs.
    /// </summary>
    public record DashboardResult(decimal TaxableRevenue, decimal TaxableCosts,
        decimal ProfitBeforeTax, decimal NonTaxCosts, decimal TaxBase, decimal IncomeTax, int Year);

    // Výsledok hospodárenia: trieda 6 − trieda 5; neuznané účty a 513 sa do základu dane nezapočítajú.
    // Daň sa počíta len z kladného základu.
    public static DashboardResult ComputeResult(
        IEnumerable<(string Account, decimal Debit, decimal Credit)> lines,
        IReadOnlySet<string> nonTaxAccounts,
        int year)
    {
        // Totals over all class 5 and 6 lines, plus the subsets that count toward the tax base.
        decimal revenue = 0, costs = 0, taxRevenue = 0, taxCosts = 0;
        foreach (var (account, debit, credit) in lines)
        {
            // Skips empty account numbers so the account[0] checks below cannot index past the
            // end.
            if (account.Length == 0) continue;
            // An account is non-deductible if it is in the supplied set or starts with 513.
            var nonTax = nonTaxAccounts.Contains(account) || account.StartsWith("513");
            // Class 6 is treated as credit-normal, so revenue is credit minus debit. Lines of any
            // class other than 5 or 6 are ignored.
            if (account[0] == '6')
            {
                var amount = credit - debit;
                revenue += amount;
                if (!nonTax) taxRevenue += amount;
            }
            else if (account[0] == '5')
            {
                // Class 5 is debit-normal, so cost is debit minus credit.
                var amount = debit - credit;
                costs += amount;
                if (!nonTax) taxCosts += amount;
            }
        }

        var profit = R2(taxRevenue - taxCosts);
        // The rate depends on taxable revenue, not on profit. Revenue 120 000 with costs 90 000
        // gives profit 30 000 at 21 %, which is tax 6 300. Revenue 80 000 with costs 60 000 gives
        // 20 000 at 10 %, which is 2 000. A profit of zero or less yields no tax.
        var rate = profit > 0 ? IncomeTaxRate(taxRevenue) : 0m;
        // ProfitBeforeTax uses all revenue and costs, including the non-deductible ones.
        return new DashboardResult(
            R2(taxRevenue), R2(taxCosts),
            R2(revenue - costs), R2(costs - taxCosts),
            profit, profit > 0 ? R2(profit * rate) : 0m,
            year);
    }

    // Rýchle informácie na domovskej stránke.
    // asOf: pevný „dnes“ pre výpočty.
    public static async Task<object> Dashboard(AppDbContext db, ICompanyContext cc, DateOnly? asOf = null)
    {
        cc.RequireCompany();
        // Every date comparison below uses this value, so passing asOf fixes the results to that
        // day.
        var today = asOf ?? DateOnly.FromDateTime(DateTime.Today);
        // Upper bound of the due-soon window used in Aging.
        var in7 = today.AddDays(7);
        // Cancelled documents are excluded once here, and every in-memory list below is derived
        // from this one load.
        var docs = await db.Documents.Where(d => d.Status != DocumentStatus.Cancelled).ToListAsync();
        // Drafts are dropped from the money figures but still counted in counts.drafts.
        var active = docs.Where(d => d.Status != DocumentStatus.Draft).ToList();
        // A document is open while its gross total exceeds the amount paid.
        var openIssued = active.Where(d => d.Type == DocumentType.Invoice && d.TotalGross > d.PaidAmount).ToList();
        var openReceived = active.Where(d => d.Type == DocumentType.ReceivedInvoice && d.TotalGross > d.PaidAmount).ToList();
        var issued = active.Where(d => d.Type == DocumentType.Invoice).ToList();
        var credit = active.Where(d => d.Type == DocumentType.CreditNote).ToList();

        // Net revenue in EUR for the documents matching f: issued invoices minus credit notes.
        decimal Net(Func<Document, bool> f) =>
            issued.Where(f).Sum(d => InEur(d, d.TotalNet)) - credit.Where(f).Sum(d => InEur(d, d.TotalNet));

        bool ThisMonth(Document d) => d.IssueDate.Year == today.Year && d.IssueDate.Month == today.Month;

        // Skutočné zostatky z účtovníctva (ak je nastavené účtovacie pravidlo, inak default 211/221).
        var rule = await db.PostingRules.FirstOrDefaultAsync(x => x.DocumentType == DocumentType.Invoice);
        // Without an invoice posting rule, cash falls back to 211.000 and bank to 221.000.
        var cashAcc = rule?.CashAccount ?? "211.000";
        var bankAcc = rule?.BankAccount ?? "221.000";
        // Ledger lines up to today, restricted to the 211 and 221 prefixes. Balance then sums
        // debit minus credit for one exact account number.
        var moneyLines = (await AccountingPeriods.BalanceLinesAsync(db, today))
            .Where(l => l.AccountNumber.StartsWith("211") || l.AccountNumber.StartsWith("221")).ToList();

        decimal Balance(string account) =>
            R2(moneyLines.Where(l => l.AccountNumber == account).Sum(l => l.Debit - l.Credit));

        // Výsledok hospodárenia za bežný rok (informatívny).
        var results = await db.JournalLines
            .Join(db.JournalEntries, l => l.JournalEntryId, e => e.Id,
                (l, e) => new { l.AccountNumber, l.Debit, l.Credit, e.Date, e.Period })
            .Where(x => x.Date.Year == today.Year
                && x.Period != JournalPeriod.Closing
                && (x.AccountNumber.StartsWith("5") || x.AccountNumber.StartsWith("6")))
            .ToListAsync();
        var nonTaxAccounts = (await db.Accounts.Where(a => a.IsNonTax).Select(a => a.Number).ToListAsync()).ToHashSet();
        var names = await db.Accounts.ToDictionaryAsync(a => a.Number, a => a.Name);
        // Lines of the current calendar year, excluding the closing period, feed the result and
        // tax computation.
        var result = ComputeResult(results.Select(x => (x.AccountNumber, x.Debit, x.Credit)), nonTaxAccounts, today.Year);

        var cash = (await CashBalances.ForDashboardAsync(db, today, moneyLines))
            .Select(r => new { id = r.Id, name = r.Name, code = r.Code, account = r.Account, currency = r.Currency, balance = r.Balance, foreignBalance = r.ForeignBalance, rate = r.Rate, valuation = r.Valuation }).ToList();

        // Rovnaké radenie ako v číselníku peňažných účtov.
        var bankAccounts = await db.BankAccounts.Where(b => b.IsActive).OrderByDescending(b => b.IsDefault)
            .ThenBy(b => b.SequenceNo).ThenBy(b => b.Name).ToListAsync();

        // Stav výpisov: posledný importovaný výpis z bankového účtu.
        var lastStatements = await db.BankStatements
            .GroupBy(s => s.BankAccountId)
            .Select(g => new { id = g.Key, date = g.Max(s => s.StatementDate) })
            .ToDictionaryAsync(x => x.id, x => x.date);
        // The display name falls back from the name to the bank name to the IBAN. The balance
        // comes from the ledger account, and lastImportDate is the newest statement date, or null
        // when no statement exists.
        var banks = bankAccounts.Select(b => new {
            id = (Guid?)b.Id, name = !string.IsNullOrWhiteSpace(b.Name) ? b.Name : (b.BankName ?? b.Iban),
            code = b.Iban, account = b.AccountNumber, currency = b.Currency,
            balance = Balance(b.AccountNumber),
            lastImportDate = lastStatements.TryGetValue(b.Id, out var d) ? (DateOnly?)d : null,
        }).ToList();

        // Účty 221 s pohybmi, ktoré nemajú položku v číselníku.
        foreach (var acc in moneyLines.Where(l => l.AccountNumber.StartsWith("221"))
            .Select(l => l.AccountNumber).Distinct().OrderBy(a => a))
        {
            // Adds 221 ledger accounts that have movements but no active registered bank account,
            // assuming EUR.
            if (banks.All(b => b.account != acc))
                banks.Add(new { id = (Guid?)null, name = names.GetValueOrDefault(acc) ?? "Bankový účet", code = "", account = acc, currency = "EUR",
                    balance = Balance(acc), lastImportDate = (DateOnly?)null });
        }
        // When nothing was found, a zero-balance placeholder for the default bank account keeps
        // the list non-empty.
        if (banks.Count == 0) banks.Add(new { id = (Guid?)null, name = names.GetValueOrDefault(bankAcc) ?? "Bankový účet", code = "", account = bankAcc, currency = "EUR",
            balance = 0m, lastImportDate = (DateOnly?)null });

        // DPH priznanie za aktuálne obdobie.
        var period = await VatPeriods.OfCompanyAsync(db, cc.RequireCompany());
        // The VAT period that contains today, based on the company's filing period.
        var (vFrom, vTo) = VatPeriods.RangeFor(period, today);
        var vatPolicy = await VatPolicy.OfAsync(db, cc.RequireCompany());
        // The return is computed only when the VAT policy files returns; otherwise the vat block
        // below is null.
        VatReturn? vat = vatPolicy.FilesReturn
            ? await VatReturnEndpoints.Compute(vFrom, vTo, db, cc) : null;

        // Doklady s DPH za predchádzajúce obdobie.
        var (prevFrom, prevTo) = VatPeriods.Previous(period, today);
        // Drives previousLabel: it is set only if some in-return document with non-zero VAT has a
        // tax date in the previous period.
        var hasPrevVat = docs.Any(d =>
            VatClosingEndpoints.IsInReturn(d, vatPolicy.SingleEntry) && d.TaxDate >= prevFrom && d.TaxDate <= prevTo && d.TotalVat != 0);

        // Twelve monthly net-revenue points ending with the current month. k = 0 is eleven months
        // back and k = 11 is this month, each labelled year-MM.
        var month12 = Enumerable.Range(0, 12).Select(k =>
        {
            var m = today.AddMonths(-11 + k);
            return new { label = $"{m.Year}-{m.Month:00}", value = Net(d => d.IssueDate.Year == m.Year && d.IssueDate.Month == m.Month) };
        }).ToList();

        // Queried again from the database, so the ten most recently updated documents can include
        // drafts and cancelled ones.
        var activity = await db.Documents.OrderByDescending(d => d.UpdatedAt).Take(10).ToListAsync();

        var receivedMonth = active.Where(d => d.Type == DocumentType.ReceivedInvoice && ThisMonth(d)).ToList();

        // Summarises open items. Partners without a name are grouped under –. The top list is
        // returned as topDebtors or topCreditors depending on the flag.
        object Aging(List<Document> items, bool receivables)
        {
            var top = items.GroupBy(d => d.PartnerName ?? "–")
                .Select(g => new { name = g.Key, amount = R2(g.Sum(OpenEur)) })
                .OrderByDescending(x => x.amount).Take(5).ToList();
            // Overdue means due strictly before today; due-soon runs from today through seven days
            // ahead, inclusive.
            var overdue = items.Where(d => d.DueDate < today).ToList();
            return new
            {
                total = R2(items.Sum(OpenEur)),
                overdue = R2(overdue.Sum(OpenEur)),
                dueSoon = R2(items.Where(d => d.DueDate >= today && d.DueDate <= in7).Sum(OpenEur)),
                count = items.Count,
                overdueCount = overdue.Count,
                topDebtors = receivables ? top : null,
                topCreditors = receivables ? null : top,
            };
        }

        return new
        {
            openReceivables = openIssued.Sum(OpenEur),
            overdueReceivables = openIssued.Where(d => d.DueDate < today).Sum(OpenEur),
            openPayables = openReceived.Sum(OpenEur),
            overduePayables = openReceived.Where(d => d.DueDate < today).Sum(OpenEur),
            revenueMonth = Net(ThisMonth),
            revenueYear = Net(d => d.IssueDate.Year == today.Year),
            cashBalance = Balance(cashAcc),
            bankBalance = Balance(bankAcc),
            activity = activity.Select(d => DocumentMapping.ToDto(d, false, null, null, null)),
            months = month12,
            today,
            receivables = Aging(openIssued, true),
            payables = Aging(openReceived, false),
            counts = new
            {
                invoicesMonth = issued.Count(ThisMonth),
                invoicesMonthSum = R2(Net(ThisMonth)),
                receivedMonth = receivedMonth.Count,
                receivedMonthSum = R2(receivedMonth.Sum(d => InEur(d, d.TotalNet))),
                drafts = docs.Count(d => d.Status == DocumentStatus.Draft
                    && (d.Type == DocumentType.Invoice || d.Type == DocumentType.ReceivedInvoice || d.Type == DocumentType.IssuedProforma
                        || d.Type == DocumentType.CreditNote || d.Type == DocumentType.ReceivedCreditNote)),
                openQuotes = docs.Count(d => d.Type == DocumentType.Quote && IsOpen(d)),
                openOrders = docs.Count(d => d.Type == DocumentType.OrderReceived && IsOpen(d)),
            },
            cash,
            banks,
            result = new
            {
                taxableRevenue = result.TaxableRevenue,
                taxableCosts = result.TaxableCosts,
                profitBeforeTax = result.ProfitBeforeTax,
                nonTaxCosts = result.NonTaxCosts,
                taxBase = result.TaxBase,
                incomeTax = result.IncomeTax,
                rate = IncomeTaxRate(result.TaxableRevenue) * 100m,
                year = result.Year,
            },
            vat = vat != null
                ? new
                {
                    label = VatPeriods.Label(period, vFrom),
                    period,
                    from = vFrom,
                    to = vTo,
                    outputTax = vat.OutputTax,
                    inputTax = vat.InputTax,
                    result = vat.Result,
                    resultLabel = vat.ResultLabel,
                    documents = vat.Documents,
                    previousLabel = hasPrevVat ? VatPeriods.Label(period, prevFrom) : null,
                    line08 = vat.Lines.FirstOrDefault(l => l.Code == "08")?.Tax ?? 0m,
                    line28 = vat.Lines.FirstOrDefault(l => l.Code == "28")?.Tax ?? 0m,
                }
                : null,
        };
    }

    // ── pomocné ──

    public static async Task<object> TrialBalanceAsync(HttpRequest req, AppDbContext db, ICompanyContext cc)
    {
        // Opening figures are accumulated from the start of the fiscal year that contains from.
        var companyId = cc.RequireCompany();
        var (from, to) = await FiscalRangeAsync(req, db, companyId);
        var (_, fyFrom, _) = await FiscalYears.RangeForDateAsync(db, companyId, from);
        var accounts = await db.Accounts.OrderBy(a => a.Number).ToListAsync();
        // Only lines between the fiscal-year start and to are loaded, without closing-period
        // entries.
        var lines = await db.JournalLines
            .Join(db.JournalEntries, l => l.JournalEntryId, e => e.Id,
                (l, e) => new { l.AccountNumber, l.Debit, l.Credit, e.Date, e.Period })
            .Where(x => x.Date <= to && x.Date >= fyFrom && x.Period != JournalPeriod.Closing)
            .Select(x => new LedgerLine(x.AccountNumber, x.Debit, x.Credit, x.Date, x.Period))
            .ToListAsync();
        // from splits these lines into the opening state and the turnovers of the requested range.
        var balances = AccountTurnovers.ByAccount(lines, from);

        var rows = accounts.Select(a =>
            {
                // Accounts with no lines get the default value. Ledger accounts that are missing
                // from the chart never appear, because rows are built from the chart.
                var b = balances.GetValueOrDefault(a.Number);
                return new
                {
                    account = a.Number,
                    name = a.Name,
                    openingDebit = b.OpeningDebit,
                    openingCredit = b.OpeningCredit,
                    turnoverDebit = b.Debit,
                    turnoverCredit = b.Credit,
                    closingDebit = Math.Max(b.Closing, 0m),
                    closingCredit = Math.Max(-b.Closing, 0m),
                };
            })
            .Where(x => x.openingDebit != 0 || x.openingCredit != 0 || x.turnoverDebit != 0 || x.turnoverCredit != 0)
            .ToList();

        // Totals cover only the rows that remain after accounts with no opening balance and no
        // turnover are dropped.
        var totals = new
        {
            openingDebit = rows.Sum(x => x.openingDebit),
            openingCredit = rows.Sum(x => x.openingCredit),
            turnoverDebit = rows.Sum(x => x.turnoverDebit),
            turnoverCredit = rows.Sum(x => x.turnoverCredit),
            closingDebit = rows.Sum(x => x.closingDebit),
            closingCredit = rows.Sum(x => x.closingCredit),
        };

        return new { rows, totals, from, to, fyFrom };
    }

    /// <summary>
    /// Returns the requested range, filling a missing bound from the fiscal year.
    /// </summary>
    public static async Task<(DateOnly, DateOnly)> FiscalRangeAsync(
        HttpRequest req, AppDbContext db, Guid companyId)
    {
        var f = DateOnly.TryParse(req.Query["from"], out var fd) ? fd : (DateOnly?)null;
        var t = DateOnly.TryParse(req.Query["to"], out var td) ? td : (DateOnly?)null;
        // Both bounds are given, so they are returned unchanged, without checking their order.
        if (f != null && t != null) return (f.Value, t.Value);
        // The fiscal year is chosen by from, else by to, else by today's date.
        var (_, s, e) = await FiscalYears.RangeForDateAsync(db, companyId, f ?? t ?? DateOnly.FromDateTime(DateTime.Today));
        // Only the missing bound is filled: with just from given, to becomes the end of the fiscal
        // year containing from.
        return (f ?? s, t ?? e);
    }

    /// <summary>
    /// Calendar-year defaults of the current year, used by the VAT summary.
    /// </summary>
    private static (DateOnly from, DateOnly to) Range(HttpRequest req)
    {
        var y = DateTime.Today.Year;
        var from = DateOnly.TryParse(req.Query["from"], out var f) ? f : new DateOnly(y, 1, 1);
        var to = DateOnly.TryParse(req.Query["to"], out var t) ? t : new DateOnly(y, 12, 31);
        return (from, to);
    }

    /// <summary>
    /// Flattens items into EUR. Credit-note items carry a sign of −1, so a net of 100 on an invoice
    /// and 40 on a credit note at the same rate gives 60. Lines are grouped by rate code and rate
    /// and sorted by rate, highest first.
    /// </summary>
    internal static List<VatLineDto> VatLines(IEnumerable<Document> ds) => ds
        .SelectMany(d => d.Items.Select(i => (i, Sign: d.Type is DocumentType.CreditNote or DocumentType.ReceivedCreditNote ? -1m : 1m,
            Eval: (Func<decimal, decimal>)(v => Briremex.Api.Infrastructure.Money.ToEur(v, d.Currency, d.ExchangeRate)))))
        .GroupBy(x => new { x.i.VatRateCode, x.i.VatRate })
        .OrderByDescending(g => g.Key.VatRate)
        .Select(g => new VatLineDto(g.Key.VatRateCode, g.Key.VatRate, g.Sum(x => x.Eval(x.i.Net) * x.Sign),
            g.Sum(x => x.Eval(x.i.Vat) * x.Sign), g.Sum(x => x.Eval(x.i.Gross) * x.Sign))).ToList();

    internal static decimal InEur(Document d, decimal v) =>
        Money.ToEur(v, d.Currency, d.ExchangeRate);

    /// <summary>
    /// The unpaid remainder, converted to EUR with the document's own exchange rate.
    /// </summary>
    internal static decimal OpenEur(Document d) =>
        Money.ToEur(d.TotalGross - d.PaidAmount, d.Currency, d.ExchangeRate);

    /// <summary>
    /// A quote or order is open while it is still a draft or issued and has not yet been converted
    /// into another document.
    /// </summary>
    internal static bool IsOpen(Document d) =>
        (d.Status == DocumentStatus.Draft || d.Status == DocumentStatus.Issued)
        && d.ConvertedToId == null;
}
