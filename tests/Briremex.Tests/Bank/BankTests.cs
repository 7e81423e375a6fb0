/*
 * Drives the bank, cash-register and exchange-rate endpoints end to end over HTTP. CompanyAsync
 * sets up a fresh company: it logs in, sets the company header and stores posting rules,
 * optionally on a factory redirected to a local ECB feed. InvoiceAsync, BankAccountAsync and Camt
 * prepare data. Ok, Problem, DocAsync and LinesAsync check responses and journal lines. The tests
 * import or enter statements, match and post them, apply rules, download rates and revalue foreign
 * balances at year end, comparing results with amounts worked out by hand.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Briremex.Api.Features.Bank;
using Briremex.Tests.Api;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Briremex.Tests.Bank;

/// <summary>Bank, cash and currencies through the program as it starts: each test makes its own company.</summary>
[Collection("api")]
public sealed class BankTests(ApiFixture api)
{
    /// <summary>
    /// The documents, rates and revaluations all use the current year, the same year the fx status
    /// and revalue calls ask for.
    /// </summary>
    private static readonly int Y = DateTime.Today.Year;
    /// <summary>
    /// Formats day and month of year Y as an ISO date.
    /// </summary>
    private static string D(int month, int day) => new DateOnly(Y, month, day).ToString("yyyy-MM-dd");

    // ----- helpers: a company of our own, posting rules, invoices

    private async Task<HttpClient> CompanyAsync(WebApplicationFactory<Briremex.Api.Program>? factory = null)
    {
        // Null means the shared factory. The ECB tests pass a derived one, so the company lives in
        // the host that sees the feed.
        factory ??= api.Factory;
        var c = factory.CreateClient();
        var login = await c.PostAsJsonAsync("/api/auth/login", new { email = "admin@briremex.example", password = "Admin123!" });
        var token = (await login.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString();
        c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var company = await Ok(await c.PostAsJsonAsync("/api/companies", new
        {
            name = "Banka " + Guid.NewGuid().ToString("N")[..8], ico = "55667788", street = "Hlavná 2", city = "Košice",
            zip = "04001", country = "SK", iban = "SK3112000000198742637541", isVatPayer = true,
        }));
        // Every later call on this client carries the new company's id.
        c.DefaultRequestHeaders.Add("X-Company-Id", company.GetProperty("id").GetString());
        // the posting rules a user fills in under Settings
        var rules = new[] { "IssuedInvoice", "ReceivedInvoice", "CashReceipt", "CashExpense" }.Select(t => new
        {
            documentType = t, receivableAccount = "311.000", payableAccount = "321.000", vatOutputAccount = "343.000",
            vatInputAccount = "343.100", defaultRevenueAccount = "602.000", defaultExpenseAccount = "518.000",
            cashAccount = "211.000", bankAccount = "221.000",
        });
        // The same accounts are stored for all four document types. The revaluation lines below
        // rely on 311.000 as receivables.
        await Ok(await c.PutAsJsonAsync("/api/settings/posting-rules", rules));
        return c;
    }

    /// <summary>
    /// Any non-success status fails the test with its body.
    /// </summary>
    private static async Task<JsonElement> Ok(HttpResponseMessage r)
    {
        var body = await r.Content.ReadAsStringAsync();
        Assert.True(r.IsSuccessStatusCode, $"{(int)r.StatusCode} {body}");
        // An empty body, such as a 204 from a delete, gives a default JsonElement instead of a
        // parse error.
        return body.Length == 0 ? default : JsonDocument.Parse(body).RootElement;
    }

    /// <summary>
    /// Asserts the exact status and returns the raw body, so tests can search it for field names or
    /// message text.
    /// </summary>
    private static async Task<string> Problem(HttpResponseMessage r, HttpStatusCode status)
    {
        var body = await r.Content.ReadAsStringAsync();
        Assert.True(status == r.StatusCode, $"{(int)r.StatusCode} {body}");
        return body;
    }

    /// <summary>
    /// Creates a partner and a one-line document dated in March, issues it, and returns its id. EUR
    /// lines use VAT code 23 and other currencies use 0, so 100 EUR totals 123 while a foreign
    /// price stays as it is. Passing a register switches the payment to Cash.
    /// </summary>
    private static async Task<string> InvoiceAsync(HttpClient c, string vs, decimal price, string currency = "EUR",
        decimal? rate = null, string type = "IssuedInvoice", string? cashRegisterId = null)
    {
        var partner = await Ok(await c.PostAsJsonAsync("/api/partners", new { name = "Odberateľ " + vs, country = "SK" }));
        var doc = await Ok(await c.PostAsJsonAsync("/api/documents", new
        {
            type, number = "", partnerId = partner.GetProperty("id").GetString(), issueDate = D(3, 1), dueDate = D(3, 15),
            taxDate = D(3, 1), currency, exchangeRate = rate, variableSymbol = vs,
            paymentMethod = cashRegisterId is null ? "Transfer" : "Cash", cashRegisterId,
            items = new[] { new { lineNo = 1, description = "Služba", quantity = 1, unit = "ks", unitPrice = price,
                vatRateCode = currency == "EUR" ? "23" : "0", discountPercent = 0, accountNumber = "602.000" } },
        }));
        var id = doc.GetProperty("id").GetString()!;
        await Ok(await c.PostAsync($"/api/documents/{id}/issue", null));
        return id;
    }

    /// <summary>
    /// Each account opens at 1000, the base of the closing balances checked below.
    /// </summary>
    private static async Task<string> BankAccountAsync(HttpClient c, string currency = "EUR", string account = "221.000") =>
        (await Ok(await c.PostAsJsonAsync("/api/bank/accounts", new
        {
            name = "Účet " + currency, iban = "SK8911000000002923861171", accountNumber = account, currency,
            isDefault = false, openingBalance = 1000,
        }))).GetProperty("id").GetString()!;

    private static async Task<JsonElement> DocAsync(HttpClient c, string id) => await Ok(await c.GetAsync($"/api/documents/{id}"));

    /// <summary>
    /// Reads up to 200 journal entries and keeps the lines of those whose description contains
    /// origin, such as a statement number with its line, as (account, debit, credit) tuples.
    /// </summary>
    private static async Task<List<(string Account, decimal Debit, decimal Credit)>> LinesAsync(HttpClient c, string origin)
    {
        var page = await Ok(await c.GetAsync("/api/journal?pageSize=200"));
        return page.GetProperty("items").EnumerateArray()
            .Where(e => e.TryGetProperty("description", out var d) && d.GetString()!.Contains(origin))
            .SelectMany(e => e.GetProperty("lines").EnumerateArray())
            .Select(l => (l.GetProperty("accountNumber").GetString()!, l.GetProperty("debit").GetDecimal(), l.GetProperty("credit").GetDecimal()))
            .ToList();
    }

    /// <summary>
    /// Builds a camt.053 statement with a fixed 1000 EUR opening balance. Each entry's sign picks
    /// DBIT or CRDT, and its absolute value is written, so -3.5 becomes 3.50 DBIT. A null reference
    /// or text leaves that element out.
    /// </summary>
    private static string Camt(string number, params (decimal Amount, string Date, string? Ref, string? Text)[] entries) =>
        $"""
        <?xml version="1.0" encoding="UTF-8"?>
        <Document xmlns="urn:iso:std:iso:20022:tech:xsd:camt.053.001.02"><BkToCstmrStmt><Stmt>
          <LglSeqNb>{number}</LglSeqNb><CreDtTm>{D(3, 20)}T18:00:00</CreDtTm>
          <Bal><Tp><CdOrPrtry><Cd>OPBD</Cd></CdOrPrtry></Tp><Amt Ccy="EUR">1000.00</Amt><CdtDbtInd>CRDT</CdtDbtInd></Bal>
          {string.Concat(entries.Select(e => $"""
          <Ntry><Amt Ccy="EUR">{Math.Abs(e.Amount):0.00}</Amt><CdtDbtInd>{(e.Amount < 0 ? "DBIT" : "CRDT")}</CdtDbtInd>
            <BookgDt><Dt>{e.Date}</Dt></BookgDt><NtryDtls><TxDtls>
              {(e.Ref is null ? "" : $"<Refs><EndToEndId>{e.Ref}</EndToEndId></Refs>")}
              {(e.Text is null ? "" : $"<RmtInf><Ustrd>{e.Text}</Ustrd></RmtInf>")}
            </TxDtls></NtryDtls></Ntry>
          """))}
        </Stmt></BkToCstmrStmt></Document>
        """;

    // ----- bank statements

    [Fact]
    public async Task ACamtStatementPaysTwoInvoicesByVariableSymbolAndARuleBooksTheFee()
    {
        // Both invoices are matched by variable symbol, one inside a longer reference and one
        // padded with zeros. The default rules book the fee line to 568.000. The closing balance
        // is 1000 + 123 + 246 − 3.5 = 1365.5.
        var c = await CompanyAsync();
        var first = await InvoiceAsync(c, "2601", 100m);   // 123.00 with VAT
        var second = await InvoiceAsync(c, "2602", 200m);  // 246.00
        await Ok(await c.PostAsync("/api/bank/rules/defaults", null));
        var acc = await BankAccountAsync(c);

        var st = await Ok(await c.PostAsJsonAsync("/api/bank/statements/import", new
        {
            bankAccountId = acc, fileName = "vypis.xml",
            content = Camt("TB-1", (123m, D(3, 18), "/VS2601/SS/KS0308", null), (246m, D(3, 19), "/VS0002602", null),
                (-3.5m, D(3, 20), null, "Poplatok za vedenie uctu")),
        }));
        var lines = st.GetProperty("lines").EnumerateArray().ToList();
        Assert.Equal(new[] { first, second }, lines.Take(2).Select(l => l.GetProperty("matchedDocumentId").GetString()));
        Assert.Equal("568.000", lines[2].GetProperty("accountNumber").GetString());
        Assert.Equal(1365.5m, st.GetProperty("closingBalance").GetDecimal());

        var posted = await Ok(await c.PostAsync($"/api/bank/statements/{st.GetProperty("id")}/post", null));
        Assert.Equal("Posted", posted.GetProperty("status").GetString());
        Assert.Equal("Paid", (await DocAsync(c, first)).GetProperty("status").GetString());
        Assert.Equal(246m, (await DocAsync(c, second)).GetProperty("paidAmount").GetDecimal());
        Assert.Contains(("568.000", 3.5m, 0m), await LinesAsync(c, "TB-1 r. 3"));

        // A posted statement cannot be posted again or deleted, and its bank account cannot be
        // deleted. Importing statement number TB-1 again is refused with 409.
        await Problem(await c.PostAsync($"/api/bank/statements/{st.GetProperty("id")}/post", null), HttpStatusCode.Conflict);
        await Problem(await c.DeleteAsync($"/api/bank/statements/{st.GetProperty("id")}"), HttpStatusCode.Conflict);
        await Problem(await c.DeleteAsync($"/api/bank/accounts/{acc}"), HttpStatusCode.Conflict);
        var again = await Problem(await c.PostAsJsonAsync("/api/bank/statements/import", new
            { bankAccountId = acc, fileName = "vypis.xml", content = Camt("TB-1", (1m, D(3, 21), null, null)) }), HttpStatusCode.Conflict);
        Assert.Contains("TB-1 už bol importovaný", again);
    }

    /// <summary>
    /// The CSV uses semicolons, dd.MM.yyyy dates and a decimal comma, so -250,00 gives 1000 − 250 =
    /// 750. With no number given, the statement is numbered BV plus the year plus 001. The
    /// unmatched line blocks posting with 400 until it gets an account from the chart; 999.000 is
    /// refused, and then 518.000 is debited 250.
    /// </summary>
    [Fact]
    public async Task ACsvLineWithoutMatchWaitsForItsAccountBeforeTheStatementPosts()
    {
        var c = await CompanyAsync();
        var acc = await BankAccountAsync(c);
        var csv = $"datum;suma;vs;protistrana;sprava\n{new DateOnly(Y, 3, 5):dd.MM.yyyy};-250,00;;Prenajímateľ;nájomné marec\n";
        var st = await Ok(await c.PostAsJsonAsync("/api/bank/statements/import", new { bankAccountId = acc, fileName = "v.csv", content = csv }));
        var id = st.GetProperty("id").GetString();
        var line = st.GetProperty("lines")[0];
        Assert.Equal("Unmatched", line.GetProperty("status").GetString());
        Assert.Equal($"BV{Y}001", st.GetProperty("number").GetString());
        Assert.Equal(750m, st.GetProperty("closingBalance").GetDecimal());

        Assert.Contains("Riadky 1 nemajú", await Problem(await c.PostAsync($"/api/bank/statements/{id}/post", null), HttpStatusCode.BadRequest));
        var url = $"/api/bank/statements/{id}/lines/{line.GetProperty("id")}";
        await Problem(await c.PutAsJsonAsync(url, new { accountNumber = "999.000" }), HttpStatusCode.BadRequest);
        await Ok(await c.PutAsJsonAsync(url, new { accountNumber = "518.000" }));
        await Ok(await c.PostAsync($"/api/bank/statements/{id}/post", null));
        Assert.Contains(("518.000", 250m, 0m), await LinesAsync(c, $"BV{Y}001 r. 1"));
    }

    /// <summary>
    /// An EUR account refuses a line with an exchange rate, an XML with no Stmt element, and a CSV
    /// without the expected layout. A plain line of 5 gives 1000 + 5 = 1005, and the unposted
    /// statement can still be deleted.
    /// </summary>
    [Fact]
    public async Task AManualStatementRefusesARateOnAnEuroAccountAndAFileWithoutMovements()
    {
        var c = await CompanyAsync();
        var acc = await BankAccountAsync(c);
        var line = new { date = D(3, 2), amount = 5m, exchangeRate = 1.1m };
        Assert.Contains("vedený v EUR", await Problem(await c.PostAsJsonAsync("/api/bank/statements",
            new { bankAccountId = acc, number = "", statementDate = D(3, 2), lines = new[] { line } }), HttpStatusCode.BadRequest));
        Assert.Contains("Stmt", await Problem(await c.PostAsJsonAsync("/api/bank/statements/import",
            new { bankAccountId = acc, fileName = "x.xml", content = "<Document><x/></Document>" }), HttpStatusCode.BadRequest));
        await Problem(await c.PostAsJsonAsync("/api/bank/statements/import",
            new { bankAccountId = acc, fileName = "x.csv", content = "nič;tu\n" }), HttpStatusCode.BadRequest);

        var st = await Ok(await c.PostAsJsonAsync("/api/bank/statements",
            new { bankAccountId = acc, number = "", statementDate = D(3, 2), lines = new[] { new { date = D(3, 2), amount = 5m } } }));
        Assert.Equal(1005m, st.GetProperty("closingBalance").GetDecimal());
        await Ok(await c.DeleteAsync($"/api/bank/statements/{st.GetProperty("id")}"));
    }

    /// <summary>
    /// Every invalid field is named in the validation body. Spaces in the IBAN are accepted, the
    /// bank code comes from the four digits after the IBAN check digits, and the SWIFT comes back
    /// with it. The code tb is stored as TB, so a second account with code TB gets 409.
    /// </summary>
    [Fact]
    public async Task BankAccountsAreValidatedAndTheirBankComesFromTheIban()
    {
        var c = await CompanyAsync();
        var bad = await Problem(await c.PostAsJsonAsync("/api/bank/accounts",
            new { name = "", iban = "123", accountNumber = "", bankCode = "12" }), HttpStatusCode.BadRequest);
        Assert.All(new[] { "name", "iban", "accountNumber", "bankCode" }, k => Assert.Contains($"\"{k}\"", bad));

        var acc = await Ok(await c.PostAsJsonAsync("/api/bank/accounts", new
            { name = "Tatra", iban = "SK89 1100 0000 0029 2386 1171", accountNumber = "221.000", code = "tb" }));
        Assert.Equal(("1100", "TATRSKBX", "TB"), (acc.GetProperty("bankCode").GetString(), acc.GetProperty("swift").GetString(), acc.GetProperty("code").GetString()));
        await Problem(await c.PostAsJsonAsync("/api/bank/accounts",
            new { name = "Iný", iban = "SK8911000000002923861172", accountNumber = "221.000", code = "TB" }), HttpStatusCode.Conflict);
        var banks = await Ok(await c.GetAsync("/api/bank/banks"));
        Assert.Contains(banks.EnumerateArray(), b => b.GetProperty("code").GetString() == "0900");
    }

    // ----- rules

    [Fact]
    public async Task ARuleNeedsAnAccountOfTheChartAndItsTestFindsTheLinesItWouldBook()
    {
        // The rule error names both the account missing from the chart and the blank value. The
        // rule test matches "najomne" against "Nájomné apríl", ignoring case and accents, and
        // Outgoing leaves out the incoming 80. The first rule gets sequence 10 and books only the
        // outgoing line. Loading the defaults a second time adds nothing.
        var c = await CompanyAsync();
        var bad = await Problem(await c.PostAsJsonAsync("/api/bank/rules", new
            { name = "x", isActive = true, field = "Message", @operator = "Contains", value = " ", direction = "Any", accountNumber = "999.999" }),
            HttpStatusCode.BadRequest);
        Assert.Contains("999.999", bad);
        Assert.Contains("\"value\"", bad);

        var acc = await BankAccountAsync(c);
        var st = await Ok(await c.PostAsJsonAsync("/api/bank/statements", new
        {
            bankAccountId = acc, number = "", statementDate = D(4, 2),
            lines = new[] { new { date = D(4, 2), amount = -80m, message = "Nájomné apríl" }, new { date = D(4, 2), amount = 80m, message = "nájomné vrátené" } },
        }));
        var rule = new { name = "Nájom", isActive = true, field = "Message", @operator = "Contains", value = "najomne", direction = "Outgoing", accountNumber = "518.000", text = "Nájomné" };
        var test = await Ok(await c.PostAsJsonAsync("/api/bank/rules/test", rule));
        Assert.Equal(new[] { -80m }, test.GetProperty("hits").EnumerateArray().Select(h => h.GetProperty("amount").GetDecimal()));

        var created = await Ok(await c.PostAsJsonAsync("/api/bank/rules", rule));
        Assert.Equal(10, created.GetProperty("sequenceNo").GetInt32());
        var applied = await Ok(await c.PostAsync($"/api/bank/statements/{st.GetProperty("id")}/apply-rules", null));
        Assert.Equal(1, applied.GetProperty("applied").GetInt32());
        Assert.Equal(new[] { "518.000", null }, applied.GetProperty("statement").GetProperty("lines").EnumerateArray()
            .Select(l => l.GetProperty("accountNumber").GetString()));

        var defaults = await Ok(await c.PostAsync("/api/bank/rules/defaults", null));
        Assert.True(defaults.GetProperty("added").GetInt32() > 0);
        Assert.Equal(0, (await Ok(await c.PostAsync("/api/bank/rules/defaults", null))).GetProperty("added").GetInt32());
        await Ok(await c.DeleteAsync($"/api/bank/rules/{created.GetProperty("id")}"));
    }

    // ----- exchange rates, the ECB feed and revaluation

    private sealed class Feed : IAsyncDisposable
    {
        /// <summary>
        /// Holds the local feed server, the factory whose ECB URLs point at it, and a client for
        /// publishing. They are disposed in reverse order of creation.
        /// </summary>
        public readonly Microsoft.AspNetCore.Builder.WebApplication StandIn;
        public readonly WebApplicationFactory<Briremex.Api.Program> Factory;
        private readonly HttpClient ecb;

        private Feed(Microsoft.AspNetCore.Builder.WebApplication standIn, WebApplicationFactory<Briremex.Api.Program> baseFactory)
        {
            StandIn = standIn;
            // The daily and history URLs share one root on the local server.
            var root = standIn.Urls.First() + "/ecb/stats/eurofxref/";
            Factory = baseFactory.WithWebHostBuilder(b => b
                .UseSetting("ExchangeRates:EcbUrl", root + "eurofxref-daily.xml")
                .UseSetting("ExchangeRates:EcbHistoryUrl", root + "eurofxref-hist.xml"));
            ecb = new HttpClient { BaseAddress = new Uri(standIn.Urls.First()) };
        }

        public static async Task<Feed> StartAsync(ApiFixture api) => new(await global::StandIn.Server.StartAsync(), api.Factory);

        /// <summary>
        /// Publishes one day of rates; the tests then expect that day in the next daily or history
        /// download.
        /// </summary>
        public async Task PublishAsync(string date, object rates) =>
            await Ok(await ecb.PostAsJsonAsync("/ecb/rates", new { date, rates }));

        public async ValueTask DisposeAsync()
        {
            ecb.Dispose();
            await Factory.DisposeAsync();
            await StandIn.DisposeAsync();
        }
    }

    /// <summary>
    /// With nothing published, the download fails with 502 and names ECB. After two days are
    /// published, the daily import takes the latest day's two currencies. A 1050 USD invoice at
    /// 1.05 is 1000 EUR; at year-end 1.10 it is 1050 / 1.10 = 954.55, a loss of 45.45 debited to
    /// 563.000 against 311.000.
    /// </summary>
    [Fact]
    public async Task EcbRatesDownloadAndAForeignInvoiceRevaluesWithThemAtYearEnd()
    {
        await using var feed = await Feed.StartAsync(api);
        var c = await CompanyAsync(feed.Factory);
        Assert.Contains("ECB", await Problem(await c.PostAsync("/api/exchange-rates/ecb", null), HttpStatusCode.BadGateway));

        await feed.PublishAsync(D(3, 2), new { USD = 1.08m, CZK = 25.1m, JPY = 160m });
        await feed.PublishAsync(D(3, 3), new { USD = 1.10m, CZK = 25.3m });
        var today = await Ok(await c.PostAsync("/api/exchange-rates/ecb", null));
        Assert.Equal((D(3, 3), 2), (today.GetProperty("date").GetString(), today.GetProperty("count").GetInt32()));
        var history = await Ok(await c.PostAsync($"/api/exchange-rates/ecb/history?from={D(1, 1)}", null));
        Assert.Equal((2, 2), (history.GetProperty("days").GetInt32(), history.GetProperty("imported").GetInt32()));   // JPY is not taken

        var usd = await InvoiceAsync(c, "2690", 1050m, "USD", 1.05m);
        await Ok(await c.PostAsync($"/api/documents/{usd}/post", null));
        var status = await Ok(await c.GetAsync($"/api/fx-differences/status?year={Y}"));
        var item = status.GetProperty("items")[0];
        Assert.Equal((1.10m, 954.55m, -45.45m), (item.GetProperty("yearEndRate").GetDecimal(),
            item.GetProperty("eurAtYearEnd").GetDecimal(), item.GetProperty("difference").GetDecimal()));

        // An account missing from the chart is refused as the loss account.
        await Problem(await c.PostAsJsonAsync("/api/fx-differences/revalue", new { year = Y, lossAccount = "999.000" }), HttpStatusCode.BadRequest);
        await Ok(await c.PostAsJsonAsync("/api/fx-differences/revalue", new { year = Y }));
        Assert.Equal(new[] { ("563.000", 45.45m, 0m), ("311.000", 0m, 45.45m) }, await LinesAsync(c, $"saldokonto {Y} – USD"));
        Assert.Equal(1.10m, (await DocAsync(c, usd)).GetProperty("revaluedRate").GetDecimal());
        // a re-run that fails keeps the revaluation it would have replaced
        await Problem(await c.PostAsJsonAsync("/api/fx-differences/revalue", new { year = Y, lossAccount = "999.000" }), HttpStatusCode.BadRequest);
        Assert.Equal(new[] { ("563.000", 45.45m, 0m), ("311.000", 0m, 45.45m) }, await LinesAsync(c, $"saldokonto {Y} – USD"));
        Assert.Equal(1.10m, (await DocAsync(c, usd)).GetProperty("revaluedRate").GetDecimal());

        // Deleting the year's revaluation removes its journal lines and clears the document's
        // revalued rate.
        await Ok(await c.DeleteAsync($"/api/fx-differences/revalue?year={Y}"));
        Assert.Empty(await LinesAsync(c, $"saldokonto {Y} – USD"));
        Assert.Equal(JsonValueKind.Null, (await DocAsync(c, usd)).GetProperty("revaluedRate").ValueKind);
    }

    /// <summary>
    /// The hosted EcbRateJob is run once by hand. Both companies then get the February 6 GBP rate
    /// when they ask for February 8, so latest falls back to the nearest earlier day.
    /// </summary>
    [Fact]
    public async Task TheDailyJobImportsTheFeedIntoEveryCompany()
    {
        await using var feed = await Feed.StartAsync(api);
        var a = await CompanyAsync(feed.Factory);
        var b = await CompanyAsync(feed.Factory);
        await feed.PublishAsync(D(2, 6), new { USD = 1.0412m, GBP = 0.8301m });

        var job = feed.Factory.Services.GetServices<IHostedService>().OfType<EcbRateJob>().Single();
        var status = await job.RunOnceAsync(CancellationToken.None);
        Assert.Null(status.LastError);
        Assert.Equal(DateOnly.Parse(D(2, 6)), status.LastRateDate);
        foreach (var c in new[] { a, b })
        {
            var gbp = await Ok(await c.GetAsync($"/api/exchange-rates/latest?currency=GBP&date={D(2, 8)}"));
            Assert.Equal((0.8301m, "ECB"), (gbp.GetProperty("rate").GetDecimal(), gbp.GetProperty("source").GetString()));
        }
    }

    /// <summary>
    /// EUR as the currency and a zero rate are both refused. Lowercase czk is accepted with 201. A
    /// second rate for the same day and currency replaces the first and answers 200. A date before
    /// any rate gives 404, and after the single row is deleted no CZK rates remain.
    /// </summary>
    [Fact]
    public async Task AManualRateReplacesTheDaysRateAndLatestFallsBackToAnEarlierDay()
    {
        var c = await CompanyAsync();
        var bad = await Problem(await c.PostAsJsonAsync("/api/exchange-rates", new { date = D(5, 4), currency = "EUR", rate = 0 }), HttpStatusCode.BadRequest);
        Assert.Contains("\"currency\"", bad);
        Assert.Contains("\"rate\"", bad);

        var created = await c.PostAsJsonAsync("/api/exchange-rates", new { date = D(5, 4), currency = "czk", rate = 25.12345m });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var again = await Ok(await c.PostAsJsonAsync("/api/exchange-rates", new { date = D(5, 4), currency = "CZK", rate = 25.2m }));
        var latest = await Ok(await c.GetAsync($"/api/exchange-rates/latest?currency=CZK&date={D(5, 9)}"));
        Assert.Equal((25.2m, "manual"), (latest.GetProperty("rate").GetDecimal(), latest.GetProperty("source").GetString()));
        await Problem(await c.GetAsync($"/api/exchange-rates/latest?currency=CZK&date={D(5, 3)}"), HttpStatusCode.NotFound);

        await Ok(await c.DeleteAsync($"/api/exchange-rates/{again.GetProperty("id")}"));
        Assert.Empty((await Ok(await c.GetAsync("/api/exchange-rates?currency=CZK"))).EnumerateArray());
    }

    /// <summary>
    /// The 210 USD receipt at 1.05 is 200 EUR, and the 1050 USD statement line is 1000 EUR. At 1.10
    /// they are worth 190.91 and 954.55, giving differences of −9.09 and −45.45 and a total loss of
    /// 54.54. Cash account 211.100 is credited 9.09.
    /// </summary>
    [Fact]
    public async Task ForeignCashAndBankBalancesRevalueAtYearEnd()
    {
        var c = await CompanyAsync();
        foreach (var (no, name) in new[] { ("211.100", "Pokladnica USD"), ("221.100", "Banka USD") })
            await Ok(await c.PostAsJsonAsync("/api/accounts", new { number = no, name, type = "Asset", isAnalytic = true, isActive = true }));
        await Ok(await c.PostAsJsonAsync("/api/exchange-rates", new { date = D(2, 27), currency = "USD", rate = 1.05m }));
        await Ok(await c.PostAsJsonAsync("/api/exchange-rates", new { date = D(12, 31), currency = "USD", rate = 1.10m }));
        var register = (await Ok(await c.PostAsJsonAsync("/api/cash-registers",
            new { code = "usd", name = "Pokladnica USD", currency = "USD", accountNumber = "211.100", isDefault = false }))).GetProperty("id").GetString();
        var receipt = await InvoiceAsync(c, "1", 210m, "USD", 1.05m, "CashReceipt", register);
        await Ok(await c.PostAsync($"/api/documents/{receipt}/post", null));
        var bank = await BankAccountAsync(c, "USD", "221.100");
        var st = await Ok(await c.PostAsJsonAsync("/api/bank/statements", new
            { bankAccountId = bank, number = "", statementDate = D(3, 2), openingBalance = 0, lines = new[] { new { date = D(3, 2), amount = 1050m } } }));
        Assert.Equal(1000m, st.GetProperty("lines")[0].GetProperty("amountEur").GetDecimal());   // the day before's rate
        await Ok(await c.PutAsJsonAsync($"/api/bank/statements/{st.GetProperty("id")}/lines/{st.GetProperty("lines")[0].GetProperty("id")}",
            new { accountNumber = "411.000" }));
        await Ok(await c.PostAsync($"/api/bank/statements/{st.GetProperty("id")}/post", null));

        var status = await Ok(await c.GetAsync($"/api/fx-cash/status?year={Y}"));
        Assert.Equal(new[] { ("cash", -9.09m), ("bank", -45.45m) }, status.GetProperty("items").EnumerateArray()
            .Select(i => (i.GetProperty("kind").GetString(), i.GetProperty("difference").GetDecimal())));

        // An account missing from the chart is refused as the gain account.
        await Problem(await c.PostAsJsonAsync("/api/fx-cash/revalue", new { year = Y, gainAccount = "000.000" }), HttpStatusCode.BadRequest);
        var done = await Ok(await c.PostAsJsonAsync("/api/fx-cash/revalue", new { year = Y }));
        Assert.Equal(54.54m, done.GetProperty("loss").GetDecimal());
        Assert.Contains(("211.100", 0m, 9.09m), await LinesAsync(c, "zPD USD"));
        await Problem(await c.PostAsJsonAsync("/api/fx-cash/revalue", new { year = Y, gainAccount = "000.000" }), HttpStatusCode.BadRequest);
        Assert.Contains(("211.100", 0m, 9.09m), await LinesAsync(c, "zPD USD"));   // kept by the failed re-run
        var regs = await Ok(await c.GetAsync("/api/cash-registers"));
        // The register stores the rate it was revalued at.
        Assert.Equal(1.10m, regs.EnumerateArray().Single(r => r.GetProperty("id").GetString() == register).GetProperty("revaluedRate").GetDecimal());

        // Deleting the year's revaluation removes its journal lines.
        await Ok(await c.DeleteAsync($"/api/fx-cash/revalue?year={Y}"));
        Assert.Empty(await LinesAsync(c, "zPD USD"));
    }

    // ----- cash

    [Fact]
    public async Task TheCashBookListsPostedCashDocumentsInTheRegistersCurrency()
    {
        // The register's own book runs in USD and closes at 210. Without registerId the book is in
        // EUR, and the same receipt counts at its 200 EUR value.
        var c = await CompanyAsync();
        var register = (await Ok(await c.PostAsJsonAsync("/api/cash-registers",
            new { code = "usd", name = "Pokladnica USD", currency = "USD", accountNumber = "211.000", isDefault = false }))).GetProperty("id").GetString();
        var receipt = await InvoiceAsync(c, "1", 210m, "USD", 1.05m, "CashReceipt", register);
        await Ok(await c.PostAsync($"/api/documents/{receipt}/post", null));

        var book = await Ok(await c.GetAsync($"/api/cash/book?registerId={register}&from={D(3, 1)}"));
        Assert.Equal(("USD", 210m), (book.GetProperty("currency").GetString(), book.GetProperty("closingBalance").GetDecimal()));
        var all = await Ok(await c.GetAsync($"/api/cash/book?from={D(3, 1)}"));
        Assert.Equal(("EUR", 200m), (all.GetProperty("currency").GetString(), all.GetProperty("closingBalance").GetDecimal()));
    }

    /// <summary>
    /// A new company already has one default register. Making a second register default clears the
    /// first, and that new default cannot be deleted (409). Once a document is posted on it,
    /// changing its currency is refused with 409.
    /// </summary>
    [Fact]
    public async Task CashRegistersKeepOneDefaultAndTheirCurrencyOnceTheyHaveDocuments()
    {
        var c = await CompanyAsync();
        var first = (await Ok(await c.GetAsync("/api/cash-registers")))[0];
        Assert.True(first.GetProperty("isDefault").GetBoolean());
        await Problem(await c.PostAsJsonAsync("/api/cash-registers",
            new { code = "", name = "", currency = "US", accountNumber = "21", isDefault = false }), HttpStatusCode.BadRequest);

        var second = await Ok(await c.PostAsJsonAsync("/api/cash-registers",
            new { code = "p2", name = "Druhá", currency = "EUR", accountNumber = "211.000", isDefault = true }));
        var id = second.GetProperty("id").GetString();
        Assert.False((await Ok(await c.GetAsync("/api/cash-registers"))).EnumerateArray()
            .Single(r => r.GetProperty("id").GetString() == first.GetProperty("id").GetString()).GetProperty("isDefault").GetBoolean());
        await Problem(await c.DeleteAsync($"/api/cash-registers/{id}"), HttpStatusCode.Conflict);

        var receipt = await InvoiceAsync(c, "1", 10m, "EUR", null, "CashReceipt", id);
        await Ok(await c.PostAsync($"/api/documents/{receipt}/post", null));
        Assert.Contains("menu a účet nemožno", await Problem(await c.PutAsJsonAsync($"/api/cash-registers/{id}",
            new { code = "P2", name = "Druhá", currency = "CZK", accountNumber = "211.000", isDefault = true }), HttpStatusCode.Conflict));
    }
}
