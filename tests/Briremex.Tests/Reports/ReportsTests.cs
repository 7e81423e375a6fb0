/*
 * Checks report, statement, Intrastat, inventory and notes endpoints against one fixed set of
 * books. BooksAsync creates a VAT-paying company, fills the posting rules for issued and received
 * invoices and adds a partner. It then posts the capital entry and three invoices and returns the
 * client with the partner id. Every expected figure in the tests follows from those postings, so
 * changing an amount, date or account in BooksAsync shifts the numbers asserted below. Ok, Problem
 * and Pdf check status, problem detail and the PDF signature, and D reads a decimal field. Dates
 * are fixed in 2026 rather than the current year.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Briremex.Tests.Api;

namespace Briremex.Tests.Reports;

/// <summary>Reports, financial statements, notes and inventories, through the program as it starts, each test on a
/// company of its own: capital 5 000 paid into the bank, an issued invoice of 1 000 + 23 % due on 24 January, a
/// received one of 400 + 23 % due on 26 January and an issued one of 2 000 + 23 % due on 19 February 2026.</summary>
[Collection("api")]
public sealed class ReportsTests(ApiFixture api)
{
    /// <summary>
    /// Company-scoped client plus the partner used on every invoice unless another partner id is
    /// passed.
    /// </summary>
    private sealed record Books(HttpClient Client, string PartnerId);

    /// <summary>
    /// By the rules set here the ledger ends as follows: FV001 debits 311.000 with 1 230 against
    /// 602.000 1 000 and 343.000 230. ZF001 debits 518.000 400 and 343.100 92 against 321.000 492.
    /// FV002 debits 311.000 2 460 against 602.000 2 000 and 343.000 460.
    /// </summary>
    private async Task<Books> BooksAsync()
    {
        var c = api.Factory.CreateClient();
        var login = await c.PostAsJsonAsync("/api/auth/login", new { email = "admin@briremex.example", password = "Admin123!" });
        var token = (await login.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString();
        c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var company = await Ok(await c.PostAsJsonAsync("/api/companies", new
        {
            name = "Výkazy s.r.o.", ico = "11223344", dic = "2011223344", icDph = "SK2011223344", street = "Nová 5",
            city = "Žilina", zip = "01001", country = "SK", iban = "SK3112000000198742637541", isVatPayer = true,
            vatPeriod = "Monthly",
        }));
        // All later requests on this client are scoped to the new company.
        c.DefaultRequestHeaders.Add("X-Company-Id", company.GetProperty("id").GetString());
        // The seeded posting rules carry no accounts: the user sets them.
        var rules = new[] { "IssuedInvoice", "ReceivedInvoice" }.Select(t => new
        {
            documentType = t, receivableAccount = "311.000", payableAccount = "321.000", vatOutputAccount = "343.000",
            vatInputAccount = "343.100", defaultRevenueAccount = "602.000", defaultExpenseAccount = "518.000",
            cashAccount = "211.000", bankAccount = "221.000",
        });
        // Both document types get the same set of accounts.
        await Ok(await c.PutAsJsonAsync("/api/settings/posting-rules", rules));
        var partner = await Ok(await c.PostAsJsonAsync("/api/partners", new
        {
            code = "P1", name = "Odberateľ a.s.", ico = "87654321", dic = "2087654321", icDph = "SK2087654321",
            street = "Ulica 2", city = "Košice", zip = "04001", country = "SK", email = "", phone = "", iban = "",
            defaultDueDays = 14, note = "", isActive = true,
        }));
        // ZF001 also uses this partner, so it is both customer and supplier, which the partner
        // balance and statement figures depend on.
        var books = new Books(c, partner.GetProperty("id").GetString()!);
        await Ok(await c.PostAsJsonAsync("/api/journal", new
        {
            date = "2026-01-02", description = "Vklad základného imania",
            lines = new[]
            {
                new { accountNumber = "221.000", accountName = "", debit = 5000m, credit = 0m },
                new { accountNumber = "411.000", accountName = "", debit = 0m, credit = 5000m },
            },
        }));
        // Each invoice line carries the 23 % rate code, so 1 000 becomes 1 230 gross and 400
        // becomes 492.
        await PostDocumentAsync(books, "IssuedInvoice", "FV001", "2026-01-10", "2026-01-24", 1000m, "602.000");
        await PostDocumentAsync(books, "ReceivedInvoice", "ZF001", "2026-01-12", "2026-01-26", 400m, "518.000");
        await PostDocumentAsync(books, "IssuedInvoice", "FV002", "2026-02-05", "2026-02-19", 2000m, "602.000");
        return books;
    }

    /// <summary>
    /// Creates and books a document in one call (post=true), with the tax date equal to the issue
    /// date and the same Intrastat fields on every document. With a stock item the quantity becomes
    /// 1 000 and the unit price price / 1 000, so the line base stays price; 1 000 gives 1 000
    /// pieces at 1.
    /// </summary>
    private static async Task<JsonElement> PostDocumentAsync(Books b, string type, string number, string date, string due,
        decimal price, string account, string? partnerId = null, object? intrastat = null, string? stockItemId = null) =>
        await Ok(await b.Client.PostAsJsonAsync("/api/documents?post=true", new
        {
            type, number, partnerId = partnerId ?? b.PartnerId, issueDate = date, dueDate = due, taxDate = date,
            currency = "EUR", paymentMethod = "Transfer", intrastatTransactionKind = "11", intrastatDeliveryTerms = "DAP",
            intrastatTransportMode = 3,
            items = new[]
            {
                new { lineNo = 1, description = "Položka", quantity = stockItemId is null ? 1m : 1000m, unit = "ks",
                    unitPrice = stockItemId is null ? price : price / 1000m, vatRateCode = "23", discountPercent = 0m,
                    accountNumber = account, stockItemId },
            },
        }));

    /// <summary>
    /// Fails on any non-2xx status with code, request URI and body in the message; an empty body
    /// returns a default JsonElement.
    /// </summary>
    private static async Task<JsonElement> Ok(HttpResponseMessage r)
    {
        var body = await r.Content.ReadAsStringAsync();
        Assert.True(r.IsSuccessStatusCode, $"{(int)r.StatusCode} {r.RequestMessage?.RequestUri}: {body}");
        return body.Length == 0 ? default : JsonSerializer.Deserialize<JsonElement>(body);
    }

    private static async Task<JsonElement> Get(Books b, string url) => await Ok(await b.Client.GetAsync(url));

    /// <summary>
    /// Requires the exact status, then returns the problem body's "detail" text, so the body must
    /// be JSON carrying that field.
    /// </summary>
    private static async Task<string> Problem(HttpResponseMessage r, HttpStatusCode status)
    {
        Assert.Equal(status, r.StatusCode);
        return (await r.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("detail").GetString()!;
    }

    /// <summary>
    /// Requires 200, media type application/pdf and "%PDF" as the first four bytes.
    /// </summary>
    private static async Task<byte[]> Pdf(Books b, string url)
    {
        var r = await b.Client.GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, r.StatusCode);
        Assert.Equal("application/pdf", r.Content.Headers.ContentType?.MediaType);
        var bytes = await r.Content.ReadAsByteArrayAsync();
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
        return bytes;
    }

    private static decimal D(JsonElement e, string name) => e.GetProperty(name).GetDecimal();

    // ── core reports ──

    [Fact]
    public async Task TheTrialBalanceAgreesAndTheLedgerRunsPerAccount()
    {
        var b = await BooksAsync();
        // Turnover debit 9 182 = 5 000 + 1 230 + 492 + 2 460, and it equals the credit turnover
        // because every entry balances.
        var tb = await Get(b, "/api/reports/trial-balance?from=2026-01-01&to=2026-12-31");
        var totals = tb.GetProperty("totals");
        Assert.Equal(9182m, D(totals, "turnoverDebit"));
        Assert.Equal(D(totals, "turnoverDebit"), D(totals, "turnoverCredit"));
        Assert.Equal(D(totals, "closingDebit"), D(totals, "closingCredit"));

        var gl = await Get(b, "/api/reports/general-ledger?from=2026-01-01&to=2026-12-31&account=311");
        // The 311 ledger rows run 1 230, then 1 230 + 2 460 = 3 690.
        Assert.Equal([1230m, 3690m], gl.GetProperty("rows").EnumerateArray().Select(r => D(r, "balance")));
    }

    [Fact]
    public async Task OpenItemsVatAndTheDashboardCountWhatIsPosted()
    {
        var b = await BooksAsync();
        // Nothing is paid, so receivables are 1 230 + 2 460 = 3 690 and payables are ZF001's 492.
        Assert.Equal(3690m, D(await Get(b, "/api/reports/receivables?asOf=2026-03-01"), "receivablesEur"));
        Assert.Equal(492m, D(await Get(b, "/api/reports/payables?asOf=2026-03-01"), "payablesEur"));
        // January only: output VAT 230 from FV001, input 92 from ZF001, payable 230 − 92 = 138;
        // FV002 lies outside the range.
        var vat = await Get(b, "/api/reports/vat-summary?from=2026-01-01&to=2026-01-31");
        Assert.Equal(230m, D(vat, "outputVat"));
        Assert.Equal(92m, D(vat, "inputVat"));
        Assert.Equal(138m, D(vat, "payable"));
        var dash = await Get(b, "/api/reports/dashboard");
        Assert.Equal(3690m, D(dash, "openReceivables"));
        // The bank holds only the capital, as no payments are posted.
        Assert.Equal(5000m, D(dash, "bankBalance"));
    }

    // ── balance sheet, income statement, financial statements ──

    [Fact]
    public async Task TheBalanceSheetBalancesWithTheYearsProfit()
    {
        var b = await BooksAsync();
        var bs = await Get(b, "/api/reports/balance-sheet?year=2026");
        Assert.True(bs.GetProperty("balanced").GetBoolean());
        decimal Total(string side) => bs.GetProperty(side).EnumerateArray().Single(r => r.GetProperty("isTotal").GetBoolean()).GetProperty("current").GetDecimal();
        // 8 690 is the bank's 5 000 plus the 3 690 of receivables.
        Assert.Equal(8690m, Total("assets"));
        Assert.Equal(Total("assets"), Total("liabilities"));
        var pl = await Get(b, "/api/reports/income-statement?year=2026");
        // The "*" row holds the profit, 3 000 revenue less 400 expense.
        Assert.Contains(pl.GetProperty("rows").EnumerateArray(), r => r.GetProperty("code").GetString() == "*" && D(r, "current") == 2600m);
    }

    [Fact]
    public async Task FinancialStatementsBalanceTheirXmlValidatesAndTheirPdfRenders()
    {
        var b = await BooksAsync();
        var fs = await Get(b, "/api/reports/financial-statements?year=2026");
        // The statement carries a BALANCED check of severity ok, and the first rows of both sides
        // agree.
        Assert.Contains(fs.GetProperty("checks").EnumerateArray(), c => c.GetProperty("code").GetString() == "BALANCED" && c.GetProperty("severity").GetString() == "ok");
        Assert.Equal(D(fs.GetProperty("assets")[0], "current"), D(fs.GetProperty("liabilities")[0], "current"));

        var xml = await b.Client.GetStringAsync("/api/reports/financial-statements/xml?year=2026");
        var doc = System.Xml.Linq.XDocument.Parse(xml);
        // The test expects 8782 as the text of r001/s3 under ucPod1Suvaha.
        Assert.Equal("8782", doc.Root!.Element("telo")!.Element("ucPod1Suvaha")!.Element("r001")!.Element("s3")!.Value);
        // The "muj" set is requested as well; only its status is checked.
        var muj = await b.Client.GetAsync("/api/reports/financial-statements/xml?year=2026&set=muj");
        Assert.Equal(HttpStatusCode.OK, muj.StatusCode);
        await Pdf(b, "/api/reports/financial-statements/pdf?year=2026");

        // A non-numeric year is refused, and the detail repeats it.
        Assert.Contains("20x6", await Problem(await b.Client.GetAsync("/api/reports/financial-statements/mapping?year=20x6"), HttpStatusCode.BadRequest));
    }

    [Fact]
    public async Task TheFinancialStatementSchemasReportAWrongElement()
    {
        var b = await BooksAsync();
        var xml = await b.Client.GetStringAsync("/api/reports/financial-statements/xml?year=2026");
        // The generated XML passes the uz-pod schema; renaming element r002 to r999 makes it fail,
        // with the first error naming r999.
        var ok = await Ok(await b.Client.PostAsJsonAsync("/api/filing/validate", new { typ = "uz-pod", xml }));
        Assert.True(ok.GetProperty("valid").GetBoolean());

        var wrong = xml.Replace("<r002>", "<r999>").Replace("</r002>", "</r999>");
        var bad = await Ok(await b.Client.PostAsJsonAsync("/api/filing/validate", new { typ = "uz-pod", xml = wrong }));
        Assert.False(bad.GetProperty("valid").GetBoolean());
        Assert.Contains("r999", bad.GetProperty("errors")[0].GetProperty("message").GetString());

        // A space inside the number is enough to make the file invalid.
        var text = xml.Replace("<s3>8782</s3>", "<s3>8 782</s3>");
        Assert.False((await Ok(await b.Client.PostAsJsonAsync("/api/filing/validate", new { typ = "uz-pod", xml = text })))
            .GetProperty("valid").GetBoolean());
    }

    // ── more reports ──

    [Fact]
    public async Task CashFlowExplainsTheCashAndHistoryAndAssetInventoryAnswer()
    {
        var b = await BooksAsync();
        var cf = await Get(b, "/api/reports/cash-flow?year=2026");
        // Reads the current column of the cash flow row with the given code.
        decimal Row(string code) => D(cf.GetProperty("rows").EnumerateArray().Single(r => r.GetProperty("code").GetString() == code), "current");
        Assert.Equal(0m, Row("A."));   // 2 600 profit − 3 690 more receivables + 1 090 more payables
        // Financing brings in the 5 000 of capital, and the year ends with that same 5 000 of
        // cash.
        Assert.Equal(5000m, Row("C."));
        Assert.Equal(5000m, Row("D."));
        // The first history row shows the 2 600 profit and the 5 000 closing cash.
        var history = (await Get(b, "/api/reports/statement-history")).GetProperty("rows")[0];
        Assert.Equal(2600m, D(history, "profit"));
        Assert.Equal(5000m, D(history, "cashClose"));
        // No assets are booked, so the inventory counts none.
        Assert.Equal(0, (await Get(b, "/api/reports/asset-inventory")).GetProperty("totals").GetProperty("count").GetInt32());
    }

    // ── overview reports ──

    [Fact]
    public async Task AgingPutsOverdueInvoicesInBucketsByDays()
    {
        var b = await BooksAsync();
        var aging = await Get(b, "/api/reports/aging?asOf=2026-03-01");
        // FV001 is 36 days overdue (31–60), FV002 10 days (1–30); ZF001 34 days.
        Assert.Equal([0m, 2460m, 1230m, 0m, 0m, 0m, 0m], aging.GetProperty("receivables").GetProperty("buckets").EnumerateArray().Select(x => x.GetDecimal()));
        // ZF001's 492 lands in the third payables bucket.
        Assert.Equal([0m, 0m, 492m, 0m, 0m, 0m, 0m], aging.GetProperty("payables").GetProperty("buckets").EnumerateArray().Select(x => x.GetDecimal()));
        // On the 20th, FV001 is not yet due and sits in the first bucket, and FV002 is not issued
        // yet. side=receivables leaves payables null.
        var early = await Get(b, "/api/reports/aging?asOf=2026-01-20&side=receivables");
        Assert.Equal(1230m, early.GetProperty("receivables").GetProperty("buckets")[0].GetDecimal());
        Assert.Equal(JsonValueKind.Null, early.GetProperty("payables").ValueKind);
        // An unknown side is refused, with its value in the detail.
        Assert.Contains("foo", await Problem(await b.Client.GetAsync("/api/reports/aging?side=foo"), HttpStatusCode.BadRequest));
    }

    [Fact]
    public async Task SaldoReportsShowPartnerBalancesAndAStatementWithARunningBalance()
    {
        var b = await BooksAsync();
        var balances = (await Get(b, "/api/reports/partner-balances?asOf=2026-03-01")).GetProperty("rows")[0];
        // The one partner's net is 1 230 − 492 + 2 460 = 3 198.
        Assert.Equal(3198m, D(balances, "balanceEur"));
        // The 321 filter leaves only ZF001 open.
        var items = await Get(b, "/api/reports/saldo-items?asOf=2026-03-01&account=321");
        Assert.Equal("ZF001", items.GetProperty("rows").EnumerateArray().Single().GetProperty("documentNumber").GetString());

        var st = await Get(b, $"/api/reports/partner-statement?partnerId={b.PartnerId}&from=2026-01-01&to=2026-12-31");
        // The running balance goes 1 230, 1 230 − 492 = 738, then 738 + 2 460 = 3 198.
        Assert.Equal([1230m, 738m, 3198m], st.GetProperty("rows").EnumerateArray().Select(r => D(r, "balance")));
        Assert.Equal(3198m, D(st, "closing"));
        await Pdf(b, $"/api/reports/partner-statement/pdf?partnerId={b.PartnerId}&from=2026-01-01&to=2026-12-31");
        // A statement without a partner is refused with that message.
        Assert.Equal("Zadajte partnera.", await Problem(await b.Client.GetAsync("/api/reports/partner-statement"), HttpStatusCode.BadRequest));
    }

    [Fact]
    public async Task TheAccountBookTheVatLedgerAndTheJournalPrint()
    {
        var b = await BooksAsync();
        // From February on, the opening balance is FV001's 1 230. The first row, FV002, lists its
        // counter accounts comma-separated, and the closing balance is 1 230 + 2 460 = 3 690.
        var book = await Get(b, "/api/reports/account-book?account=311.000&from=2026-02-01&to=2026-03-31");
        Assert.Equal(1230m, D(book, "opening"));
        Assert.Equal("343.000, 602.000", book.GetProperty("rows")[0].GetProperty("counterAccounts").GetString());
        Assert.Equal(3690m, D(book, "closing"));
        Assert.Equal("Zadajte účet.", await Problem(await b.Client.GetAsync("/api/reports/account-book"), HttpStatusCode.BadRequest));

        // January base 1 000 + 400 = 1 400, VAT 230 + 92 = 322.
        var ledger = await Get(b, "/api/reports/vat-ledger?from=2026-01-01&to=2026-01-31");
        Assert.Equal(1400m, D(ledger, "base"));
        Assert.Equal(322m, D(ledger, "vat"));

        var analysis = await Get(b, "/api/reports/financial-analysis?from=2026-01-01&to=2026-12-31");
        Assert.Equal(2600m, D(analysis, "profit"));
        // No cash is posted, so the first register's book balance is 0.
        Assert.Equal(0m, D((await Get(b, "/api/reports/cash-inventory?asOf=2026-03-01"))[0], "bookBalance"));
        await Pdf(b, "/api/reports/journal-print?from=2026-01-01&to=2026-12-31");
    }

    // ── data warehouse, Intrastat ──

    [Fact]
    public async Task TheDataWarehouseGroupsSalesAndExportsThem()
    {
        var b = await BooksAsync();
        // Only issued invoices count as sales: January 1 230, February 2 460.
        var months = (await Get(b, "/api/reports/data-warehouse?groupBy=month")).GetProperty("rows");
        Assert.Equal([1230m, 2460m], months.EnumerateArray().Select(r => D(r, "gross")));
        var csv = await b.Client.GetStringAsync("/api/reports/data-warehouse/export?from=2026-01-01&to=2026-12-31");
        // The partner's export line sums both invoices: count 2, base 3 000, VAT 690, gross 3 690,
        // with comma decimals and the later invoice's date.
        Assert.Contains("Odberateľ a.s.;P1;P1;Odberateľ a.s.;;;;;2;3000,00;690,00;3690,00;2;05.02.2026", csv);
        var r = await b.Client.GetAsync("/api/reports/data-warehouse?groupBy=foo");
        // An unknown groupBy answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, r.StatusCode);
    }

    [Fact]
    public async Task IntrastatReportsArrivalsFromTheUnionByCommodityCode()
    {
        var b = await BooksAsync();
        // A supplier in another member state, so its invoice counts as an arrival.
        var supplier = await Ok(await b.Client.PostAsJsonAsync("/api/partners", new
        {
            code = "DE1", name = "Lieferant GmbH", ico = "", dic = "", icDph = "DE123456789", street = "Hauptstr. 1",
            city = "Berlin", zip = "10115", country = "DE", email = "", phone = "", iban = "", defaultDueDays = 14, note = "",
            isActive = true,
        }));
        // The card gives the CN code with spaces and 0.05 kg per unit.
        var card = await Ok(await b.Client.PostAsJsonAsync("/api/stock/items", new
        {
            code = "SK01", name = "Skrutky", unit = "ks", ean = "", vatRateCode = "23", salePrice = 2m, purchasePrice = 1m,
            minQuantity = 0m, revenueAccount = "604.000", expenseAccount = "504.000", isActive = true, note = "",
            cnCode = "7318 15 90", originCountry = "DE", netWeightKg = 0.05m,
        }));
        // Passing the stock item turns the line into 1 000 units at 1 each.
        await PostDocumentAsync(b, "ReceivedInvoice", "ZF-DE1", "2026-03-03", "2026-03-20", 1000m, "504.000",
            supplier.GetProperty("id").GetString(), stockItemId: card.GetProperty("id").GetString());

        var report = await Get(b, "/api/reports/intrastat?year=2026&month=3&direction=arrival");
        var row = report.GetProperty("rows").EnumerateArray().Single();
        // The report drops the spaces from the CN code, and weight is 1 000 × 0.05 = 50 kg.
        Assert.Equal("73181590", row.GetProperty("cnCode").GetString());
        Assert.Equal("DE", row.GetProperty("partnerCountry").GetString());
        Assert.Equal(1000m, D(row, "invoicedValue"));
        Assert.Equal(50m, D(row, "netWeightKg"));
        // The export line carries the transaction kind 11, DAP terms and transport mode 3 that
        // PostDocumentAsync sets on every document.
        Assert.Contains("73181590;Skrutky;DE;DE;11;DAP;3;", await b.Client.GetStringAsync("/api/reports/intrastat/export?year=2026&month=3&direction=arrival"));
        // Month 13 is refused; the problem code is read from the body directly because Problem
        // only reads "detail".
        Assert.Equal("invalid_month", (await (await b.Client.GetAsync("/api/reports/intrastat?year=2026&month=13"))
            .Content.ReadFromJsonAsync<JsonElement>()).GetProperty("code").GetString());
    }

    // ── inventories ──

    [Fact]
    public async Task AnInventoryTakesTheLedgerSplitsSaldoAccountsAndLocksWhenClosed()
    {
        var b = await BooksAsync();
        // The earlier date comes before every posting, so no balance sheet account has a balance
        // and the request is refused.
        Assert.Contains("nemá žiadny súvahový účet zostatok",
            await Problem(await b.Client.PostAsJsonAsync("/api/inventories", new { asOf = "2025-06-30" }), HttpStatusCode.BadRequest));
        var inv = await Ok(await b.Client.PostAsJsonAsync("/api/inventories", new { asOf = "2026-03-31" }));
        var id = inv.GetProperty("id").GetString();
        string Item(string account) => inv.GetProperty("items").EnumerateArray()
            .Single(i => i.GetProperty("accountNumber").GetString() == account).GetProperty("id").GetString()!;
        // Book balance is debit minus credit, so 321.000's 492 credit reads −492.
        Assert.Equal(-492m, D(inv.GetProperty("items").EnumerateArray().Single(i => i.GetProperty("accountNumber").GetString() == "321.000"), "bookBalance"));

        // fill-saldo splits 311.000 into its open invoices; the difference is 0 because 1 230 + 2
        // 460 equals the book 3 690.
        var split = await Ok(await b.Client.PostAsync($"/api/inventories/{id}/items/{Item("311.000")}/fill-saldo", null));
        var receivables = split.GetProperty("items").EnumerateArray().Single(i => i.GetProperty("accountNumber").GetString() == "311.000");
        Assert.Equal(["FV001", "FV002"], receivables.GetProperty("details").EnumerateArray().Select(d => d.GetProperty("documentNumber").GetString()));
        Assert.Equal(0m, D(receivables, "difference"));
        // The bank account is not a saldo account, so it cannot be split.
        Assert.Contains("nie je saldokontný", await Problem(await b.Client.PostAsync($"/api/inventories/{id}/items/{Item("221.000")}/fill-saldo", null), HttpStatusCode.BadRequest));

        // Difference is actual minus book: 4 990 − 5 000 = −10.
        var bank = await Ok(await b.Client.PutAsJsonAsync($"/api/inventories/{id}/items/{Item("221.000")}", new { actualBalance = 4990m }));
        Assert.Equal(-10m, D(bank.GetProperty("items").EnumerateArray().Single(i => i.GetProperty("accountNumber").GetString() == "221.000"), "difference"));

        // Closing locks the inventory: editing and deleting answer 409 until reopened, while the
        // PDF still renders.
        await Ok(await b.Client.PostAsync($"/api/inventories/{id}/close", null));
        await Problem(await b.Client.PutAsJsonAsync($"/api/inventories/{id}/items/{Item("221.000")}", new { actualBalance = 5000m }), HttpStatusCode.Conflict);
        await Problem(await b.Client.DeleteAsync($"/api/inventories/{id}"), HttpStatusCode.Conflict);
        await Pdf(b, $"/api/inventories/{id}/pdf?kind=podrobny");
        await Ok(await b.Client.PostAsync($"/api/inventories/{id}/reopen", null));
        // After reopening, the delete succeeds with 204.
        Assert.Equal(HttpStatusCode.NoContent, (await b.Client.DeleteAsync($"/api/inventories/{id}")).StatusCode);

        // A new inventory for the same date is the only one listed, so the deleted one is gone.
        var again = await Ok(await b.Client.PostAsJsonAsync("/api/inventories", new { asOf = "2026-03-31" }));
        var listed = (await Get(b, "/api/inventories")).EnumerateArray().Single();
        Assert.Equal(again.GetProperty("id").GetString(), listed.GetProperty("id").GetString());
        Assert.True(listed.GetProperty("createdAt").GetDateTime().Year >= 2025);
    }

    // ── notes ──

    [Fact]
    public async Task NotesFillFromTheBooksCountTheirStatesAndCarryOver()
    {
        var b = await BooksAsync();
        // The 2026 notes exist on first read, stamped within the last hour.
        Assert.True((await Get(b, "/api/notes/2026")).GetProperty("updatedAt").GetDateTime() > DateTime.UtcNow.AddHours(-1));
        // Filling the cash item takes the 5 000 from the books.
        var cash = await Ok(await b.Client.PostAsync("/api/notes/2026/items/cash/fill", null));
        Assert.Equal(5000m, D(cash.GetProperty("rows")[0], "current"));
        // The reason item cannot be filled from the books.
        Assert.Contains("nemožno načítať", await Problem(await b.Client.PostAsync("/api/notes/2026/items/reason/fill", null), HttpStatusCode.BadRequest));

        // Only the activity item is set to Done.
        await Ok(await b.Client.PutAsJsonAsync("/api/notes/2026/items/activity", new { state = "Done", text = "Poradenstvo.", note = (string?)null, rows = (object?)null, selected = (object?)null }));
        var marked = await Ok(await b.Client.PostAsync("/api/notes/2026/mark-all", null));
        // Mark-all leaves that one item Done, turns every other item into no content and leaves
        // none pending.
        Assert.Equal(1, marked.GetProperty("doneCount").GetInt32());
        Assert.Equal(marked.GetProperty("items").GetArrayLength() - 1, marked.GetProperty("noContentCount").GetInt32());
        Assert.Equal(0, marked.GetProperty("pendingCount").GetInt32());
        await Pdf(b, "/api/notes/2026/pdf");

        // Carry-over to 2027 moves cash's 5 000 into the previous column and resets current to 0.
        var next = await Ok(await b.Client.PostAsync("/api/notes/2027/carry-over", null));
        var carried = next.GetProperty("notes").GetProperty("items").EnumerateArray().Single(i => i.GetProperty("key").GetString() == "cash");
        Assert.Equal(5000m, D(carried.GetProperty("rows")[0], "previous"));
        Assert.Equal(0m, D(carried.GetProperty("rows")[0], "current"));
        // Carrying over into 2026 is refused, with 2025 named in the detail.
        Assert.Contains("2025", await Problem(await b.Client.PostAsync("/api/notes/2026/carry-over", null), HttpStatusCode.BadRequest));
    }
}
