/*
 * Drives the accounting API end to end through a client from the shared fixture. CompanyAsync logs
 * in, creates a fresh company with the chosen accounting system and returns a client whose headers
 * carry the bearer token and the company id, so each test works on books of its own. Tests then
 * post entries, accruals, year-end and control requests through that client. They check results
 * either from response fields or by summing journal lines with BalanceAsync. Ok and Problem assert
 * the status before any body is used, so a failing call reports its status code and body text.
 * Every date is built in the current calendar year.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Briremex.Tests.Api;

namespace Briremex.Tests.Journal;

/// <summary>Journal, accruals, year end, control and single entry through the program as it starts: each test makes its own company.</summary>
[Collection("api")]
public sealed class JournalTests(ApiFixture api)
{
    /// <summary>
    /// Current calendar year; the entries go into it, and the accrual and year-end tests reach into
    /// Y + 1, which the accrual test creates explicitly before posting there.
    /// </summary>
    private static readonly int Y = DateTime.Today.Year;
    /// <summary>
    /// Formats a day of year Y as ISO yyyy-MM-dd, so D(2, 1) gives the first of February of Y in
    /// the form the API reads.
    /// </summary>
    private static string D(int month, int day) => new DateOnly(Y, month, day).ToString("yyyy-MM-dd");

    /// <summary>
    /// The order of steps matters: the bearer token must be set before the company can be created,
    /// and X-Company-Id can only be added afterwards because its value comes from the create
    /// response. system is "DoubleEntry" by default and "SingleEntry" in the single-entry test.
    /// </summary>
    private async Task<HttpClient> CompanyAsync(string system = "DoubleEntry")
    {
        var c = api.Factory.CreateClient();
        var login = await c.PostAsJsonAsync("/api/auth/login", new { email = "admin@briremex.example", password = "Admin123!" });
        var token = (await login.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString();
        c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // The name gets the first eight hex characters of a new Guid, so every call creates a
        // company with a distinct name.
        var company = await Ok(await c.PostAsJsonAsync("/api/companies", new
        {
            name = "Denník " + Guid.NewGuid().ToString("N")[..8], ico = "44556677", street = "Hlavná 3", city = "Žilina",
            zip = "01001", country = "SK", isVatPayer = true, accountingSystem = system,
        }));
        // Every later request on this client is scoped to the new company through this header; the
        // accrual test reads it back to build a company URL.
        c.DefaultRequestHeaders.Add("X-Company-Id", company.GetProperty("id").GetString());
        return c;
    }

    /// <summary>
    /// Fails the test on any non-2xx status, putting code and body in the message. An empty body
    /// returns a default JsonElement, whose properties must not be read.
    /// </summary>
    private static async Task<JsonElement> Ok(HttpResponseMessage r)
    {
        var body = await r.Content.ReadAsStringAsync();
        Assert.True(r.IsSuccessStatusCode, $"{(int)r.StatusCode} {body}");
        return body.Length == 0 ? default : JsonDocument.Parse(body).RootElement;
    }

    /// <summary>
    /// Requires exactly the given status and returns the raw body text, so tests can search it for
    /// a message or a problem code.
    /// </summary>
    private static async Task<string> Problem(HttpResponseMessage r, HttpStatusCode status)
    {
        var body = await r.Content.ReadAsStringAsync();
        Assert.True(status == r.StatusCode, $"{(int)r.StatusCode} {body}");
        return body;
    }

    /// <summary>
    /// Each tuple is account, debit, credit, with an empty account name. The first test shows that
    /// an entry whose debit total differs from its credit total, 100 against 90, is refused.
    /// </summary>
    private static object Entry(string date, string text, params (string Acc, decimal Md, decimal D)[] lines) => new
    {
        date, description = text,
        lines = lines.Select(l => new { accountNumber = l.Acc, accountName = "", debit = l.Md, credit = l.D }).ToArray(),
    };

    /// <summary>
    /// Reads one page of at most 500 entries, keeps those of the given fiscal year and sums debit
    /// minus credit over the lines on the account. Cancelling entries are listed too, so they are
    /// counted as well.
    /// </summary>
    private static async Task<decimal> BalanceAsync(HttpClient c, string account, int year)
    {
        var page = await Ok(await c.GetAsync("/api/journal?pageSize=500"));
        return page.GetProperty("items").EnumerateArray().Where(e => e.GetProperty("fiscalYear").GetInt32() == year)
            .SelectMany(e => e.GetProperty("lines").EnumerateArray())
            .Where(l => l.GetProperty("accountNumber").GetString() == account)
            .Sum(l => l.GetProperty("debit").GetDecimal() - l.GetProperty("credit").GetDecimal());
    }

    [Fact]
    public async Task AJournalEntryIsCreatedEditedCancelledAndDeletedAndAnUnbalancedOneIsRefused()
    {
        var c = await CompanyAsync();
        // 100 debit against 90 credit leaves the entry unbalanced, and the API answers 400 with
        // that message.
        var bad = await Problem(await c.PostAsJsonAsync("/api/journal",
            Entry(D(2, 1), "Nákup", ("518.000", 100m, 0m), ("211.000", 0m, 90m))), HttpStatusCode.BadRequest);
        Assert.Contains("nie je vyvážený", bad);

        var e = await Ok(await c.PostAsJsonAsync("/api/journal", Entry(D(2, 1), "Nákup", ("518.000", 100m, 0m), ("211.000", 0m, 100m))));
        var id = e.GetProperty("id").GetString();
        Assert.Equal(100m, e.GetProperty("totalDebit").GetDecimal());

        // A dictionary carries the edit so correctionReason travels beside the new date, text and
        // lines; the response totals then show the new 120.
        var edit = new Dictionary<string, object?>
        {
            ["date"] = D(2, 2), ["description"] = "Nákup opravený", ["correctionReason"] = "preklep v sume",
            ["lines"] = new[] { new { accountNumber = "518.000", accountName = "", debit = 120m, credit = 0m },
                new { accountNumber = "211.000", accountName = "", debit = 0m, credit = 120m } },
        };
        var edited = await Ok(await c.PutAsJsonAsync($"/api/journal/{id}", edit));
        Assert.Equal(120m, edited.GetProperty("totalCredit").GetDecimal());

        // Cancelling without a reason and a date is refused; the second call supplies both and
        // returns the cancelling entry.
        await Problem(await c.PostAsJsonAsync($"/api/journal/{id}/cancel", new { }), HttpStatusCode.BadRequest);
        var storno = await Ok(await c.PostAsJsonAsync($"/api/journal/{id}/cancel", new { reason = "duplicita", date = D(2, 3) }));
        // The edited 120 debit and the cancelling entry together net 518.000 to 0 in year Y.
        Assert.Equal(0m, await BalanceAsync(c, "518.000", Y));

        // This entry is posted and then deleted, so the total of 2 counts only the edited entry
        // and its cancellation.
        var other = await Ok(await c.PostAsJsonAsync("/api/journal", Entry(D(2, 5), "Iný", ("518.000", 5m, 0m), ("211.000", 0m, 5m))));
        await Ok(await c.DeleteAsync($"/api/journal/{other.GetProperty("id").GetString()}"));
        var list = await Ok(await c.GetAsync("/api/journal?pageSize=50"));
        Assert.Equal(2, list.GetProperty("total").GetInt32());
        Assert.NotNull(storno.GetProperty("id").GetString());
    }

    [Fact]
    public async Task BulkChangeAccountMovesLinesToAnotherAccount()
    {
        var c = await CompanyAsync();
        var e = await Ok(await c.PostAsJsonAsync("/api/journal", Entry(D(4, 1), "Materiál", ("518.000", 40m, 0m), ("211.000", 0m, 40m))));
        // Mode "marked" with the entry ids limits the account change to the listed entries.
        var r = await Ok(await c.PostAsJsonAsync("/api/journal/bulk/change-account", new
        {
            scope = new { mode = "marked", entryIds = new[] { e.GetProperty("id").GetString() } },
            oldAccount = "518.000", newAccount = "501.000",
        }));
        // The 40 debit that was on 518.000 now sits on 501.000.
        Assert.Equal(40m, await BalanceAsync(c, "501.000", Y));
        Assert.True(r.ValueKind == JsonValueKind.Object);
    }

    [Fact]
    public async Task AnAccrualOverSixMonthsPostsItsMonthsAndTheDueOnesOfTheNextYearOnceItIsFounded()
    {
        var c = await CompanyAsync();
        // m runs 9..14: for m = 13 the year is Y + 12 / 12 = Y + 1 and the month 12 % 12 + 1 = 1.
        // The six amounts fall in September to December of Y, then January and February of Y + 1.
        var s = await Ok(await c.PostAsJsonAsync("/api/journal/accruals", new
        {
            accountNumber = "518.000", accrualAccount = "381.000", text = "Poistenie",
            months = Enumerable.Range(9, 6).Select(m => new { month = $"{Y + (m - 1) / 12}-{(m - 1) % 12 + 1:00}", amount = 50m }).ToArray(),
        }));
        Assert.Equal(4, s.GetProperty("created").GetArrayLength());   // Sep–Dec; Jan, Feb of next year: no year yet
        // Four months of 50 give 200 on the expense account in Y.
        Assert.Equal(200m, await BalanceAsync(c, "518.000", Y));
        var next = new DateOnly(Y + 1, 1, 31).ToString("yyyy-MM-dd");
        // As of 31 January of Y + 1 only the January amount is due and waiting.
        Assert.Single((await Ok(await c.GetAsync($"/api/journal/accruals/pending?asOf={next}"))).EnumerateArray());
        var companyId = c.DefaultRequestHeaders.GetValues("X-Company-Id").Single();
        // Creating fiscal year Y + 1 lets post-due post that January amount into it.
        await Ok(await c.PostAsJsonAsync($"/api/companies/{companyId}/fiscal-years", new { year = Y + 1 }));
        var posted = await Ok(await c.PostAsJsonAsync("/api/journal/accruals/post-due", new { asOf = next }));
        Assert.Equal(1, posted.GetProperty("count").GetInt32());
        Assert.Equal(50m, await BalanceAsync(c, "518.000", Y + 1));
        // After posting, only February stays pending through the end of Y + 1.
        Assert.Single((await Ok(await c.GetAsync($"/api/journal/accruals/pending?asOf={Y + 1}-12-31"))).EnumerateArray());
    }

    [Fact]
    public async Task AYearClosesCarriesItsBalancesOverAndReopens()
    {
        var c = await CompanyAsync();
        // After both entries 221.000 holds 1 300 debit, 411.000 1 000 credit and 602.000 300
        // credit.
        await Ok(await c.PostAsJsonAsync("/api/journal", Entry(D(1, 2), "Vklad", ("221.000", 1000m, 0m), ("411.000", 0m, 1000m))));
        await Ok(await c.PostAsJsonAsync("/api/journal", Entry(D(5, 2), "Tržba", ("221.000", 300m, 0m), ("602.000", 0m, 300m))));
        await Ok(await c.GetAsync($"/api/year-end/status?year={Y}"));
        await Ok(await c.GetAsync($"/api/year-end/checks?year={Y}"));
        // Closing a year five back is refused with 400.
        await Problem(await c.PostAsJsonAsync("/api/year-end/close", new { year = Y - 5 }), HttpStatusCode.BadRequest);
        var close = await Ok(await c.PostAsJsonAsync("/api/year-end/close", new { year = Y }));
        // The result of 300 comes from the revenue on 602.000, with no costs booked.
        Assert.Equal(300m, close.GetProperty("resultOfYear").GetDecimal());
        var carry = await Ok(await c.PostAsJsonAsync("/api/year-end/carry-over", new { year = Y }));
        Assert.Equal(Y + 1, carry.GetProperty("toYear").GetInt32());
        // Carry-over opens Y + 1 with the bank at 1 300 and 431.000 at −300, a credit of 300,
        // where the year's result lands.
        Assert.Equal(1300m, await BalanceAsync(c, "221.000", Y + 1));
        Assert.Equal(-300m, await BalanceAsync(c, "431.000", Y + 1));
        // Deleting the close reopens Y; afterwards 710.000 nets to zero in that year.
        Assert.Equal(HttpStatusCode.NoContent, (await c.DeleteAsync($"/api/year-end/close?year={Y}")).StatusCode);
        Assert.Equal(0m, await BalanceAsync(c, "710.000", Y));
    }

    [Fact]
    public async Task AControlRunFindsAnInactiveAccountInUseAndItsFixReactivatesIt()
    {
        var c = await CompanyAsync();
        await Ok(await c.PostAsJsonAsync("/api/journal", Entry(D(3, 1), "Materiál", ("518.000", 10m, 0m), ("211.000", 0m, 10m))));
        // The account is looked up so its id, name and type can be echoed back in the update.
        var acc = (await Ok(await c.GetAsync("/api/accounts"))).EnumerateArray().First(a => a.GetProperty("number").GetString() == "518.000");
        // Local function reused later: the account is deactivated before the first run and again
        // after the fix has reactivated it.
        async Task DeactivateAsync() => await Ok(await c.PutAsJsonAsync($"/api/accounts/{acc.GetProperty("id").GetString()}", new
        {
            number = "518.000", name = acc.GetProperty("name").GetString(), type = acc.GetProperty("type"), isAnalytic = true, isActive = false,
        }));
        await DeactivateAsync();

        // The check code must be among those the control endpoint offers.
        Assert.Contains((await Ok(await c.GetAsync("/api/control/checks"))).EnumerateArray(), x => x.GetProperty("code").GetString() == "ACCOUNT_INACTIVE_USED");
        var run = await Ok(await c.PostAsJsonAsync("/api/control/run", new { codes = new[] { "ACCOUNT_INACTIVE_USED" } }));
        var runId = run.GetProperty("id").GetString();
        var finding = (await Ok(await c.GetAsync($"/api/control/runs/{runId}/findings"))).EnumerateArray()
            .Single(f => f.GetProperty("code").GetString() == "ACCOUNT_INACTIVE_USED");
        var fid = finding.GetProperty("id").GetString();
        // Ignoring hides the finding from the run's list; unignore brings it back so it can be
        // fixed.
        await Ok(await c.PostAsync($"/api/control/findings/{fid}/ignore", null));
        Assert.Empty((await Ok(await c.GetAsync($"/api/control/runs/{runId}/findings"))).EnumerateArray());
        await Ok(await c.PostAsync($"/api/control/findings/{fid}/unignore", null));
        await Ok(await c.PostAsync($"/api/control/findings/{fid}/fix", null));
        // A second fix of the same finding answers 409.
        await Problem(await c.PostAsync($"/api/control/findings/{fid}/fix", null), HttpStatusCode.Conflict);
        var again = await Ok(await c.PostAsJsonAsync("/api/control/run", new { codes = new[] { "ACCOUNT_INACTIVE_USED" } }));
        Assert.Empty((await Ok(await c.GetAsync($"/api/control/runs/{again.GetProperty("id").GetString()}/findings"))).EnumerateArray());
        await DeactivateAsync();
        var third = await Ok(await c.PostAsJsonAsync("/api/control/run", new { codes = new[] { "ACCOUNT_INACTIVE_USED" } }));
        // Fix-all on the third run repairs the one finding raised there.
        Assert.Equal(1, (await Ok(await c.PostAsync($"/api/control/runs/{third.GetProperty("id").GetString()}/fix-all", null))).GetProperty("fixed").GetInt32());
        // The company now has three runs, one per run request above.
        Assert.Equal(3, (await Ok(await c.GetAsync("/api/control/runs"))).GetArrayLength());
        // The PDF of the first run still renders after the fixes; only its first four characters
        // are checked.
        var pdf = await c.GetAsync($"/api/control/runs/{runId}/pdf");
        Assert.Equal("%PDF", (await pdf.Content.ReadAsStringAsync())[..4]);
    }

    [Fact]
    public async Task ASingleEntryCompanyReadsItsCashJournalAndItsYearStatements()
    {
        var c = await CompanyAsync("SingleEntry");
        // A single-entry company refuses a double-entry journal posting with 409.
        await Problem(await c.PostAsJsonAsync("/api/journal", Entry(D(2, 1), "x", ("518.000", 1m, 0m), ("211.000", 0m, 1m))), HttpStatusCode.Conflict);
        var journal = await Ok(await c.GetAsync($"/api/single-entry/journal?from={D(1, 1)}&to={D(12, 31)}"));
        Assert.True(journal.ValueKind == JsonValueKind.Object);
        var report = await Ok(await c.GetAsync($"/api/reports/single-entry/{Y}"));
        // an incomplete statement is not exported
        Assert.False(report.GetProperty("ready").GetBoolean());
        Assert.Contains("statement_incomplete", await Problem(await c.GetAsync($"/api/reports/single-entry/{Y}/xml"), HttpStatusCode.Conflict));
        var register = (await Ok(await c.GetAsync("/api/cash-registers"))).EnumerateArray().First().GetProperty("id").GetString();
        // The preview returns the period start and a previewRevision, which the close request
        // echoes back.
        var preview = await Ok(await c.GetAsync($"/api/single-entry/cash-closings?registerId={register}&to={D(6, 30)}"));
        var closed = await Ok(await c.PostAsJsonAsync("/api/single-entry/cash-closings", new
        {
            registerId = register, from = preview.GetProperty("from").GetString(), to = D(6, 30),
            previewRevision = preview.GetProperty("previewRevision").GetString(),
        }));
        // A later preview reports the end of the closed period as closedThrough.
        Assert.Equal(D(6, 30), (await Ok(await c.GetAsync($"/api/single-entry/cash-closings?registerId={register}&to={D(7, 31)}"))).GetProperty("closedThrough").GetString());
        // The closing just made can be reopened.
        await Ok(await c.PostAsync($"/api/single-entry/cash-closings/{closed.GetProperty("id").GetString()}/reopen", null));
    }
}
