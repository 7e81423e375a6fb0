/*
 * Integration tests that drive the company API over HTTP against the host built by the shared
 * `ApiFixture`, covering fiscal years, trash and restore, logos, export and import, purging,
 * partners, accounts, posting rules, VAT rates, number series, properties, catalogs, registry,
 * calendar, cost dimensions and services. Each test first creates a company of its own through
 * `CompanyAsync`, so its rows stay apart from other tests in the "api" collection. Clients are
 * logged in as the admin and carry a bearer token, plus an `X-Company-Id` header when a company is
 * given. The purge test also reaches into the service container to age a row and run the
 * background job by hand.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Briremex.Api.Data;
using Briremex.Api.Features;
using Briremex.Tests.Api;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Briremex.Tests.Companies;

/// <summary>Companies and their master data, through the program as it starts (issue 7).</summary>
[Collection("api")]
public sealed class CompaniesTests(ApiFixture api)
{
    private async Task<HttpClient> AdminAsync(Guid? company = null)
    {
        // Every call builds a fresh client and logs in again, so headers set on one client never
        // leak into another.
        var c = api.Factory.CreateClient();
        // Login must succeed before anything else; a failure throws here instead of surfacing
        // later as a puzzling 401 on the real request.
        var r = await c.PostAsJsonAsync("/api/auth/login", new { email = "admin@briremex.example", password = "Admin123!" });
        r.EnsureSuccessStatusCode();
        // The token is read from the JSON body's `token` property and sent as a Bearer
        // authorization header on every later request from this client.
        var token = (await r.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString();
        c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // The company header is added only when an id is passed. Without it the client acts
        // outside any company, which is what company listing, deleting and creating use.
        if (company is { } id) c.DefaultRequestHeaders.Add("X-Company-Id", id.ToString());
        return c;
    }

    /// <summary>A new company of its own and an admin client opened on it.</summary>
    private async Task<(Guid Id, HttpClient Client)> CompanyAsync(string name)
    {
        // Creation goes through a client with no company header, since the company does not exist
        // yet; the response must be 201 Created with the new `id`.
        var r = await (await AdminAsync()).PostAsJsonAsync("/api/companies",
            new { name, ico = "87654321", isVatPayer = true, vatPeriod = "Monthly" });
        Assert.Equal(HttpStatusCode.Created, r.StatusCode);
        var id = (await r.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetGuid();
        // A second client is opened with the new id as its company header. Company-scoped
        // endpoints such as partners or accounts then act on this company alone.
        return (id, await AdminAsync(id));
    }

    /// <summary>
    /// `expected` defaults to 200 OK. On a mismatch the assertion message carries the numeric
    /// status and the raw body, so a failing test shows the server's error text.
    /// </summary>
    private static async Task<JsonElement> Json(HttpResponseMessage r, HttpStatusCode expected = HttpStatusCode.OK)
    {
        Assert.True(r.StatusCode == expected, $"{(int)r.StatusCode}: {await r.Content.ReadAsStringAsync()}");
        return await r.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>
    /// Returns the error `code` string from a JSON body, or null when the body has no `code`
    /// property. Tests pair it with the status code to check which rule rejected a request.
    /// </summary>
    private static async Task<string?> Code(HttpResponseMessage r) =>
        (await r.Content.ReadFromJsonAsync<JsonElement>()).TryGetProperty("code", out var c) ? c.GetString() : null;

    [Fact]
    public async Task ACompanyGetsASecondFiscalYearThatClosesAndReopens()
    {
        var (id, c) = await CompanyAsync("Dva roky s.r.o.");

        // A fiscal year created from just a year number is expected to start on 1 January of that
        // year.
        var fy = await Json(await c.PostAsJsonAsync($"/api/companies/{id}/fiscal-years", new { year = 2025 }));
        Assert.Equal("2025-01-01", fy.GetProperty("from").GetString());
        // A second year 2025 for the same company is refused with 409 Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await c.PostAsJsonAsync($"/api/companies/{id}/fiscal-years", new { year = 2025 })).StatusCode);
        // A year whose range runs from 2024-01-01 to 2025-03-31 overlaps the 2025 year just made
        // and is rejected with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await c.PostAsJsonAsync($"/api/companies/{id}/fiscal-years",
            new { year = 2024, from = "2024-01-01", to = "2025-03-31" })).StatusCode);

        var fyId = fy.GetProperty("id").GetGuid();
        // Closing returns the year with `isClosed` true. The edit right after must then fail with
        // 409, because a closed year's dates cannot change.
        Assert.True((await Json(await c.PostAsync($"/api/companies/{id}/fiscal-years/{fyId}/close", null))).GetProperty("isClosed").GetBoolean());
        Assert.Equal(HttpStatusCode.Conflict, (await c.PutAsJsonAsync($"/api/companies/{id}/fiscal-years/{fyId}",
            new { from = "2025-02-01", to = "2025-12-31" })).StatusCode);
        // Reopening sets `isClosed` back to false.
        Assert.False((await Json(await c.PostAsync($"/api/companies/{id}/fiscal-years/{fyId}/reopen", null))).GetProperty("isClosed").GetBoolean());

        var company = await Json(await c.GetAsync($"/api/companies/{id}"));
        // The company already had a year for the current date when it was created. The listing is
        // expected to return 2025 followed by the current year, in that order.
        Assert.Equal([2025, DateTime.Today.Year], company.GetProperty("fiscalYears").EnumerateArray().Select(f => f.GetProperty("year").GetInt32()));
    }

    [Fact]
    public async Task ACompanyInTheTrashLeavesTheListAndComesBack()
    {
        var (id, c) = await CompanyAsync("Do koša s.r.o.");
        var admin = await AdminAsync();

        // The name query parameter must match the company's name; here it does not, so the delete
        // fails with `company_name_mismatch`.
        var wrongName = await admin.DeleteAsync($"/api/companies/{id}?name=In%C3%A1");
        Assert.Equal((HttpStatusCode.BadRequest, "company_name_mismatch"), (wrongName.StatusCode, await Code(wrongName)));
        // This name passes the name check, since the error turns into `archive_required`. Without
        // `confirmWithoutArchive` a company that was never exported cannot be deleted.
        var noArchive = await admin.DeleteAsync($"/api/companies/{id}?name=do%20ko%C5%A1a%20s.r.o.");
        Assert.Equal((HttpStatusCode.Conflict, "archive_required"), (noArchive.StatusCode, await Code(noArchive)));
        // With the confirm flag the delete answers 202 Accepted. The company goes to the trash
        // instead of being removed at once.
        var deleted = await Json(await admin.DeleteAsync($"/api/companies/{id}?name=do%20ko%C5%A1a%20s.r.o.&confirmWithoutArchive=true"), HttpStatusCode.Accepted);
        // `purgeAfter` is expected to be exactly 30 days after `deletedAt`. For example, a
        // deletion at 10:00 on the 1st gives a purge time of 10:00 on the 31st.
        Assert.Equal(DateTime.Parse(deleted.GetProperty("deletedAt").GetString()!).AddDays(30),
            DateTime.Parse(deleted.GetProperty("purgeAfter").GetString()!));

        // A local helper that lists a path with the company-less admin client and reports whether
        // this company's id appears in the returned array.
        async Task<bool> Listed(string path) => (await Json(await admin.GetAsync(path))).EnumerateArray().Any(x => x.GetProperty("id").GetGuid() == id);
        Assert.False(await Listed("/api/companies"));
        Assert.True(await Listed("/api/companies/deleted"));
        // The client still holds the deleted company's id in its header, so any company-scoped
        // call is expected to answer 403 with `company_deleted`.
        var blocked = await c.GetAsync("/api/partners");
        Assert.Equal((HttpStatusCode.Forbidden, "company_deleted"), (blocked.StatusCode, await Code(blocked)));

        // Restoring moves the company from the deleted list back to the normal list, and
        // company-scoped calls work again.
        await Json(await c.PostAsync($"/api/companies/{id}/restore", null));
        Assert.True(await Listed("/api/companies"));
        Assert.False(await Listed("/api/companies/deleted"));
        // A second restore of a company that is no longer in the trash is refused with 409.
        Assert.Equal(HttpStatusCode.Conflict, (await c.PostAsync($"/api/companies/{id}/restore", null)).StatusCode);
    }

    [Fact]
    public async Task ALogoIsAPngOrJpegOnly()
    {
        var (id, c) = await CompanyAsync("Logo s.r.o.");
        byte[] png = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3, 4];

        // The multipart part must be named `file`. The server is expected to return the stored
        // bytes unchanged with the `image/png` media type.
        var upload = new MultipartFormDataContent { { new ByteArrayContent(png), "file", "logo.png" } };
        await Json(await c.PostAsync($"/api/companies/{id}/logo", upload));
        var got = await c.GetAsync($"/api/companies/{id}/logo");
        Assert.Equal("image/png", got.Content.Headers.ContentType?.MediaType);
        Assert.Equal(png, await got.Content.ReadAsByteArrayAsync());

        // A text body is rejected even though its file name ends in `.png`, so the file name alone
        // does not make an upload acceptable.
        var text = new MultipartFormDataContent { { new ByteArrayContent("<svg/>"u8.ToArray()), "file", "logo.png" } };
        Assert.Equal(HttpStatusCode.BadRequest, (await c.PostAsync($"/api/companies/{id}/logo", text)).StatusCode);
        // Deleting the logo returns 204, and a later fetch gives 404 because no logo is stored.
        Assert.Equal(HttpStatusCode.NoContent, (await c.DeleteAsync($"/api/companies/{id}/logo")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync($"/api/companies/{id}/logo")).StatusCode);
    }

    [Fact]
    public async Task AnExportedCompanyImportsAsANewOneWithItsData()
    {
        var (id, c) = await CompanyAsync("Archív s.r.o.");
        var partner = await Json(await c.PostAsJsonAsync("/api/partners", new { name = "Archivovaný partner", ico = "11223344" }), HttpStatusCode.Created);
        var year = DateTime.Today.Year;
        // `post=true` creates the invoice and posts it at once. The empty `number` leaves
        // numbering to the server, and the posted document gets a journal entry.
        var invoice = await Json(await c.PostAsJsonAsync("/api/documents?post=true", new
        {
            type = "IssuedInvoice", number = "", partnerId = partner.GetProperty("id").GetGuid(), issueDate = $"{year}-01-10",
            dueDate = $"{year}-01-24", taxDate = $"{year}-01-10", currency = "EUR", paymentMethod = "Transfer",
            items = new[] { new { lineNo = 1, description = "Služba", quantity = 1, unit = "ks", unitPrice = 100m, vatRateCode = "23", discountPercent = 0, accountNumber = "602.000" } },
        }), HttpStatusCode.Created);
        // A number series with prefix EX and next number 7 is added, so the test can check that
        // series counters survive the export.
        await Json(await c.PostAsJsonAsync("/api/number-series", new { documentType = "IssuedInvoice", year = DateTime.Today.Year, prefix = "EX", nextNumber = 7 }), HttpStatusCode.Created);

        // The export is a zip archive. The import below sends its bytes back together with a new
        // company name.
        var zip = await c.GetAsync($"/api/companies/{id}/export");
        Assert.Equal("application/zip", zip.Content.Headers.ContentType?.MediaType);
        var form = new MultipartFormDataContent
        {
            { new ByteArrayContent(await zip.Content.ReadAsByteArrayAsync()), "file", "archiv.zip" },
            { new StringContent("Obnovená s.r.o."), "name" },
        };
        var restored = await Json(await c.PostAsync("/api/companies/import", form), HttpStatusCode.Created);
        var copy = restored.GetProperty("id").GetGuid();
        // Importing makes a separate company with a new id instead of overwriting the source.
        Assert.NotEqual(id, copy);

        // A client scoped to the copy is needed, because partners, series and documents are read
        // through the company header.
        var cc = await AdminAsync(copy);
        var partners = await Json(await cc.GetAsync("/api/partners"));
        Assert.Equal(["Archivovaný partner"], partners.GetProperty("items").EnumerateArray().Select(p => p.GetProperty("name").GetString()));
        var series = await Json(await cc.GetAsync("/api/number-series"));
        // The EX series is expected in the copy with its counter still at 7, so numbering
        // continues where the source left off.
        Assert.Contains(series.EnumerateArray(), s => s.GetProperty("code").GetString() == "EX" && s.GetProperty("nextNumber").GetInt32() == 7);
        // the posted invoice and its journal entry point at each other in the new company too
        var copied = Assert.Single((await Json(await cc.GetAsync("/api/documents"))).GetProperty("items").EnumerateArray());
        Assert.Equal((invoice.GetProperty("number").GetString(), "Posted"), (copied.GetProperty("number").GetString(), copied.GetProperty("status").GetString()));
        // The copied document keeps its number and Posted status but gets a new id. The links
        // checked next must therefore point at the new ids.
        Assert.NotEqual(invoice.GetProperty("id").GetGuid(), copied.GetProperty("id").GetGuid());
        // A page size of 100 is large enough to see every journal entry of this small company;
        // exactly one entry is expected.
        var entry = Assert.Single((await Json(await cc.GetAsync("/api/journal?pageSize=100"))).GetProperty("items").EnumerateArray());
        Assert.Equal((copied.GetProperty("journalEntryId").GetGuid(), copied.GetProperty("id").GetGuid()),
            (entry.GetProperty("id").GetGuid(), entry.GetProperty("documentId").GetGuid()));
        // After the export, the source company carries an `archivedAt` time. That is what lets a
        // delete pass the archive check without the confirm flag.
        Assert.NotNull((await Json(await c.GetAsync($"/api/companies/{id}"))).GetProperty("archivedAt").GetString());

        // Bytes that do not form a zip archive are rejected with 400 and `archive_invalid`.
        var broken = new MultipartFormDataContent { { new ByteArrayContent("nie je zip"u8.ToArray()), "file", "archiv.zip" } };
        var bad = await c.PostAsync("/api/companies/import", broken);
        Assert.Equal((HttpStatusCode.BadRequest, "archive_invalid"), (bad.StatusCode, await Code(bad)));
    }

    [Fact]
    public async Task ThePurgeJobRemovesACompanyWhoseTimeHasPassedAndKeepsAFreshOne()
    {
        var (old, _) = await CompanyAsync("Stará s.r.o.");
        var (fresh, _) = await CompanyAsync("Čerstvá s.r.o.");
        var admin = await AdminAsync();
        // Both companies are trashed with confirmation, so both start their 30-day wait.
        await Json(await admin.DeleteAsync($"/api/companies/{old}?name=Star%C3%A1%20s.r.o.&confirmWithoutArchive=true"), HttpStatusCode.Accepted);
        await Json(await admin.DeleteAsync($"/api/companies/{fresh}?name=%C4%8Cerstv%C3%A1%20s.r.o.&confirmWithoutArchive=true"), HttpStatusCode.Accepted);
        // The old company's `DeletedAt` is pushed 31 days back, one day past the 30-day window.
        // `ExecuteUpdateAsync` writes straight to the database, and `IgnoreQueryFilters` lets the
        // query reach the trashed row.
        using (var scope = api.Factory.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<AppDbContext>().Companies.IgnoreQueryFilters()
                .Where(x => x.Id == old).ExecuteUpdateAsync(s => s.SetProperty(x => x.DeletedAt, DateTime.UtcNow.AddDays(-31)));

        // The purge job is taken from the registered hosted services and run once by hand, so the
        // test does not wait for its schedule.
        var job = api.Factory.Services.GetServices<IHostedService>().OfType<CompanyPurgeJob>().Single();
        await job.RunOnceAsync(CancellationToken.None);

        using (var scope = api.Factory.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            // The old company is gone along with its accounts and fiscal years. An audit entry
            // with action `Purged` and the company's id as text must remain.
            Assert.False(await db.Companies.IgnoreQueryFilters().AnyAsync(x => x.Id == old));
            Assert.False(await db.Accounts.IgnoreQueryFilters().AnyAsync(x => x.CompanyId == old));
            Assert.False(await db.FiscalYears.AnyAsync(x => x.CompanyId == old));
            Assert.True(await db.AuditEntries.IgnoreQueryFilters().AnyAsync(x => x.EntityId == old.ToString() && x.Action == "Purged"));
            // The fresh company, trashed less than 30 days ago, must still exist.
            Assert.True(await db.Companies.IgnoreQueryFilters().AnyAsync(x => x.Id == fresh));
        }
    }

    [Fact]
    public async Task APartnerIsActiveUnlessSaidOtherwiseAndIsChecked()
    {
        var (_, c) = await CompanyAsync("Partneri s.r.o.");

        // No `isActive` is sent, so the partner is expected to default to active and receive the
        // first generated code, 00001. The IBAN is stored with its spaces removed.
        var p = await Json(await c.PostAsJsonAsync("/api/partners", new { name = "Odberateľ a.s.", ico = "11223344", iban = "SK31 1200 0000 1987 4263 7541" }), HttpStatusCode.Created);
        Assert.True(p.GetProperty("isActive").GetBoolean());
        Assert.Equal("00001", p.GetProperty("code").GetString());
        Assert.Equal("SK3112000000198742637541", p.GetProperty("iban").GetString());
        var list = await Json(await c.GetAsync("/api/partners"));
        Assert.Equal(1, list.GetProperty("total").GetInt32());

        var id = p.GetProperty("id").GetGuid();
        var summary = await Json(await c.GetAsync($"/api/partners/{id}/documents-summary"));
        // A partner with no documents reports a count of 0 under `all` in its summary.
        Assert.Equal(0, summary.GetProperty("all").GetProperty("count").GetInt32());

        // A blank name, a too-short `ico` and a malformed IBAN each give a validation error. The
        // errors object is expected to list them in the order name, ico, iban.
        var bad = await Json(await c.PostAsJsonAsync("/api/partners", new { name = " ", ico = "123", iban = "XX12" }), HttpStatusCode.BadRequest);
        Assert.Equal(["name", "ico", "iban"], bad.GetProperty("errors").EnumerateObject().Select(e => e.Name));
        // Reusing the code 00001 for another partner in the same company is refused with 409.
        Assert.Equal(HttpStatusCode.Conflict, (await c.PostAsJsonAsync("/api/partners", new { code = "00001", name = "Dvojník" })).StatusCode);

        // Without documents a partner is removed outright.
        Assert.Equal(HttpStatusCode.NoContent, (await c.DeleteAsync($"/api/partners/{id}")).StatusCode);
        // After the delete the partner is gone, so fetching it returns 404.
        Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync($"/api/partners/{id}")).StatusCode);
    }

    [Fact]
    public async Task AnAnalyticAccountTakesAnOpeningBalanceAndPostingRulesAndVatRatesAreKept()
    {
        var (_, c) = await CompanyAsync("Účty s.r.o.");
        var year = DateTime.Today.Year;

        // An analytic account is created active by default. It belongs to the test company only.
        var acc = await Json(await c.PostAsJsonAsync("/api/accounts", new { number = "311.100", name = "Odberatelia SK", type = "Asset", isAnalytic = true }), HttpStatusCode.Created);
        Assert.True(acc.GetProperty("isActive").GetBoolean());
        var id = acc.GetProperty("id").GetGuid();
        // An opening balance of 150.5 on the debit side with no credit is set for the current
        // year.
        await Json(await c.PostAsJsonAsync($"/api/accounts/{id}/opening-balance", new { year, debit = 150.5m, credit = 0m }));
        var balances = await Json(await c.GetAsync($"/api/accounts/{id}/balances?year={year}"));
        Assert.Equal(150.5m, balances.GetProperty("opening").GetDecimal());
        // With no postings, every month keeps the opening figure, so December (index 11 of
        // `months`) still shows 150.5.
        Assert.Equal(150.5m, balances.GetProperty("months")[11].GetProperty("balance").GetDecimal());
        // Balances for 1999 are expected to return 404 for this company.
        Assert.Equal(HttpStatusCode.NotFound, (await c.GetAsync($"/api/accounts/{id}/balances?year=1999")).StatusCode);
        // A second account with number 311.100 is refused with 409, and a number containing a
        // letter is rejected with 400.
        Assert.Equal(HttpStatusCode.Conflict, (await c.PostAsJsonAsync("/api/accounts", new { number = "311.100", name = "Znova", type = "Asset" })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await c.PostAsJsonAsync("/api/accounts", new { number = "31a", name = "Zlé", type = "Asset" })).StatusCode);

        // Posting rules are replaced with a PUT of an array. The response lists the rules,
        // including the IssuedInvoice row with the new receivable account.
        var rules = await Json(await c.PutAsJsonAsync("/api/settings/posting-rules", new[] { new
        {
            documentType = "IssuedInvoice", receivableAccount = "311.100", payableAccount = "321.000", vatOutputAccount = "343.100",
            vatInputAccount = "343.000", defaultRevenueAccount = "602.000", defaultExpenseAccount = "501.000", cashAccount = "211.000", bankAccount = "221.000",
        } }));
        Assert.Contains(rules.EnumerateArray(), r => r.GetProperty("documentType").GetString() == "IssuedInvoice" && r.GetProperty("receivableAccount").GetString() == "311.100");

        // The PUT body is an array of rates. The response is the company's full rate list, from
        // which the new X7 rate is picked.
        var rates = await Json(await c.PutAsJsonAsync("/api/vat-rates", new[] { new { code = "X7", rate = 7m, name = "Skúšobná 7 %", validFrom = "2026-01-01", outputAccount = "343.100" } }));
        var added = rates.EnumerateArray().Single(r => r.GetProperty("code").GetString() == "X7");
        // A second X7 rate starting 2026-06-01 falls inside the validity of the one from
        // 2026-01-01 and is rejected with 400.
        var overlap = await c.PutAsJsonAsync("/api/vat-rates", new[] { new { code = "X7", rate = 8m, name = "Druhá", validFrom = "2026-06-01" } });
        Assert.Equal(HttpStatusCode.BadRequest, overlap.StatusCode);
        // An output account that is not in the company's chart is rejected. The error key uses the
        // array index, as in `[0].outputAccount`, so the client can point at the right row.
        var foreign = await Json(await c.PutAsJsonAsync("/api/vat-rates", new[] { new { code = "X8", rate = 8m, name = "Zlý účet", validFrom = "2026-01-01", outputAccount = "999.000" } }), HttpStatusCode.BadRequest);
        Assert.True(foreign.GetProperty("errors").TryGetProperty("[0].outputAccount", out _));
        Assert.Equal(HttpStatusCode.NoContent, (await c.DeleteAsync($"/api/vat-rates/{added.GetProperty("id").GetGuid()}")).StatusCode);
    }

    [Fact]
    public async Task NumberSeriesAreUniquePerYearAndTheLastOneStays()
    {
        var (id, c) = await CompanyAsync("Rady s.r.o.");
        var year = DateTime.Today.Year;

        // The prefix is sent in lower case and comes back upper-cased as the code EX. The default
        // format `{prefix}{year}{number:0000}` and the `isDefault` flag come back as well.
        var s = await Json(await c.PostAsJsonAsync("/api/number-series", new { documentType = "IssuedInvoice", year, prefix = "ex", isDefault = true }), HttpStatusCode.Created);
        Assert.Equal(("EX", "{prefix}{year}{number:0000}", true), (s.GetProperty("code").GetString(), s.GetProperty("format").GetString(), s.GetProperty("isDefault").GetBoolean()));
        // Another IssuedInvoice series with prefix EX in the same year is refused with 409.
        Assert.Equal(HttpStatusCode.Conflict, (await c.PostAsJsonAsync("/api/number-series", new { documentType = "IssuedInvoice", year, prefix = "EX" })).StatusCode);
        // The format `{prefix}` alone is rejected with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await c.PostAsJsonAsync("/api/number-series", new { documentType = "IssuedInvoice", year, prefix = "EY", format = "{prefix}" })).StatusCode);

        // A new fiscal year takes the series of the year before.
        await Json(await c.PostAsJsonAsync($"/api/companies/{id}/fiscal-years", new { year = year + 1 }));
        var all = await Json(await c.GetAsync("/api/number-series"));
        // Creating the next fiscal year copies the EX series into year + 1.
        Assert.Contains(all.EnumerateArray(), x => x.GetProperty("code").GetString() == "EX" && x.GetProperty("year").GetInt32() == year + 1);

        // Deleting the EX series leaves exactly one IssuedInvoice series for this year, and that
        // one must be marked as default.
        Assert.Equal(HttpStatusCode.NoContent, (await c.DeleteAsync($"/api/number-series/{s.GetProperty("id").GetGuid()}")).StatusCode);
        var invoices = (await Json(await c.GetAsync("/api/number-series"))).EnumerateArray()
            .Where(x => x.GetProperty("documentType").GetString() == "IssuedInvoice" && x.GetProperty("year").GetInt32() == year).ToList();
        Assert.True(Assert.Single(invoices).GetProperty("isDefault").GetBoolean());
        // Deleting that last IssuedInvoice series of the year is refused with 409, so a document
        // type always keeps at least one series for the year.
        var last = await c.DeleteAsync($"/api/number-series/{invoices[0].GetProperty("id").GetGuid()}");
        Assert.Equal(HttpStatusCode.Conflict, last.StatusCode);
    }

    [Fact]
    public async Task APropertyAssignedToAPartnerFiltersTheListAndTheCataloguesAnswer()
    {
        var (_, c) = await CompanyAsync("Vlastnosti s.r.o.");
        var p = (await Json(await c.PostAsJsonAsync("/api/partners", new { name = "VIP klient" }), HttpStatusCode.Created)).GetProperty("id").GetGuid();
        await Json(await c.PostAsJsonAsync("/api/partners", new { name = "Bežný klient" }), HttpStatusCode.Created);
        var prop = (await Json(await c.PostAsJsonAsync("/api/properties", new { scope = "Partner", code = "VIP", name = "Dôležitý" }), HttpStatusCode.Created)).GetProperty("id").GetGuid();
        // A second Partner property with code VIP is refused with 409.
        Assert.Equal(HttpStatusCode.Conflict, (await c.PostAsJsonAsync("/api/properties", new { scope = "Partner", code = "VIP", name = "Znova" })).StatusCode);

        // Assignments are replaced with a PUT carrying the full set of property ids for the one
        // partner.
        await Json(await c.PutAsJsonAsync($"/api/properties/assignments/Partner/{p}", new { propertyIds = new[] { prop } }));
        // Filtering by the property returns only the partner that has it. The property list then
        // shows a `used` count of 1 for that property.
        var filtered = await Json(await c.GetAsync($"/api/partners?property={prop}"));
        Assert.Equal(["VIP klient"], filtered.GetProperty("items").EnumerateArray().Select(x => x.GetProperty("name").GetString()));
        Assert.Equal(1, (await Json(await c.GetAsync("/api/properties")))[0].GetProperty("used").GetInt32());

        // The catalogs are expected to list SK first among countries, to include CZK among
        // currencies, and to hold at least one tax office.
        Assert.Equal("SK", (await Json(await c.GetAsync("/api/catalogs/countries")))[0].GetProperty("code").GetString());
        Assert.Contains((await Json(await c.GetAsync("/api/catalogs/currencies"))).EnumerateArray(), x => x.GetProperty("code").GetString() == "CZK");
        Assert.NotEmpty((await Json(await c.GetAsync("/api/catalogs/tax-offices"))).EnumerateArray());
    }

    [Fact]
    public async Task ARegisteredLetterIsNumberedResolvedAndExportedAndTheCalendarHoldsEvents()
    {
        var (_, c) = await CompanyAsync("Registratúra s.r.o.");

        var rec = await Json(await c.PostAsJsonAsync("/api/registry", new { registeredAt = "2026-03-02", direction = "Incoming", subject = "Výzva", counterpartyName = "DÚ Žilina" }), HttpStatusCode.Created);
        // The first registry entry of 2026 gets the number `2026/0001`: the year from
        // `registeredAt`, a slash, and a four-digit sequence.
        Assert.Equal("2026/0001", rec.GetProperty("number").GetString());
        // A missing counterparty name shows up as its own key in the validation errors.
        var missing = await Json(await c.PostAsJsonAsync("/api/registry", new { direction = "Incoming", subject = "" }), HttpStatusCode.BadRequest);
        Assert.True(missing.GetProperty("errors").TryGetProperty("counterpartyName", out _));
        // Resolving with a date moves the entry's status to Resolved.
        var resolved = await Json(await c.PostAsJsonAsync($"/api/registry/{rec.GetProperty("id").GetGuid()}/resolve", new { resolvedAt = "2026-03-10" }));
        Assert.Equal("Resolved", resolved.GetProperty("status").GetString());
        // The CSV export uses semicolons as separators. The date is written day first without
        // leading zeros, and the direction is written as a translated word, as the expected line
        // shows.
        var csv = await (await c.GetAsync("/api/registry/export?year=2026")).Content.ReadAsStringAsync();
        Assert.Contains("2026/0001;2. 3. 2026;Došlý;DÚ Žilina;Výzva;", csv);

        await Json(await c.PostAsJsonAsync("/api/calendar/events", new { date = "2026-02-10", title = "Audítor" }), HttpStatusCode.Created);
        // The calendar for January–February 2026 returns the user's own event together with
        // generated deadlines.
        var cal = await Json(await c.GetAsync("/api/calendar?from=2026-01-01&to=2026-02-28"));
        var items = cal.GetProperty("items").EnumerateArray().ToList();
        Assert.Contains(items, i => i.GetProperty("title").GetString() == "Audítor");
        // 25 January 2026 is a Sunday: the VAT deadline moves to Monday.
        Assert.Contains(items, i => i.GetProperty("code").GetString() == "vat_control_statement" && i.GetProperty("date").GetString() == "2026-01-26");
        // A `from` value that is not a date is rejected with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await c.GetAsync("/api/calendar?from=xx")).StatusCode);
    }

    [Fact]
    public async Task ATemplateSplitsAnAmountOverCostDimensionsAndServicesCheckTheirVatRate()
    {
        var (_, c) = await CompanyAsync("Strediská s.r.o.");
        // Cost centre and project are created with their own codes. A second cost centre with code
        // 10 is refused with 409.
        var cc = (await Json(await c.PostAsJsonAsync("/api/cost-centers", new { code = "10", name = "Výroba" }), HttpStatusCode.Created)).GetProperty("id").GetGuid();
        var pj = (await Json(await c.PostAsJsonAsync("/api/projects", new { code = "20", name = "Zákazka" }), HttpStatusCode.Created)).GetProperty("id").GetGuid();
        Assert.Equal(HttpStatusCode.Conflict, (await c.PostAsJsonAsync("/api/cost-centers", new { code = "10", name = "Znova" })).StatusCode);

        // The template splits by 50 percent to the cost centre and sends what is left to the
        // project as a `Remainder` item.
        var tpl = await Json(await c.PostAsJsonAsync("/api/szcp-templates", new
        {
            code = "50-50", name = "Polovica",
            items = new object[] { new { type = "Percent", value = 50m, costCenterId = cc }, new { type = "Remainder", value = 0m, projectId = pj } },
        }), HttpStatusCode.Created);
        Assert.True(tpl.GetProperty("isActive").GetBoolean());
        Assert.Single((await Json(await c.GetAsync("/api/szcp-templates"))).EnumerateArray());
        // Splitting 100.01 puts 50.01 on the percent item, so 50.005 must round up. The remainder
        // then gets 100.01 − 50.01 = 50.00, and the parts add back to the full amount.
        var parts = await Json(await c.PostAsJsonAsync("/api/szcp-templates/split", new { amount = 100.01m, templateId = tpl.GetProperty("id").GetGuid() }));
        Assert.Equal([50.01m, 50.00m], parts.EnumerateArray().Select(x => x.GetProperty("amount").GetDecimal()));
        // A single Percent item of 120 exceeds 100 percent and is rejected with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await c.PostAsJsonAsync("/api/szcp-templates", new
        {
            code = "ZLA", name = "Cez 100 %", items = new[] { new { type = "Percent", value = 120m, costCenterId = cc } },
        })).StatusCode);

        var report = await Json(await c.GetAsync($"/api/reports/szcp?year={DateTime.Today.Year}"));
        // The first row of the report for the current year is expected to be the cost centre
        // created above.
        Assert.Equal("Výroba", report.GetProperty("rows")[0].GetProperty("name").GetString());

        // A service with a positive price and VAT code 23 is accepted.
        await Json(await c.PostAsJsonAsync("/api/services", new { code = "S1", name = "Konzultácia", unit = "hod", unitPrice = 50m, vatRateCode = "23" }), HttpStatusCode.Created);
        var bad = await Json(await c.PostAsJsonAsync("/api/services", new { code = "S2", name = "Zlá", unit = "hod", unitPrice = -5m, vatRateCode = "99" }), HttpStatusCode.BadRequest);
        // A negative price and an unknown VAT rate code each give an error. `Order()` sorts the
        // keys, so the test does not depend on the order of the errors.
        Assert.Equal(["unitPrice", "vatRateCode"], bad.GetProperty("errors").EnumerateObject().Select(e => e.Name).Order());
    }
}
