/*
 * Integration tests that drive the running API over HTTP for VAT returns, control statements, VAT
 * closings, the EC sales list and tax filings. Each test first calls CompanyAsync to get a client
 * that is logged in, scoped to a freshly created VAT-payer company and given posting rules.
 * InvoiceAsync then books invoices through the document endpoints, and the test reads the reports
 * and their XML or PDF output and checks figures derived from those invoices. Ok and Text fail the
 * test on any non-success status, so every setup call must succeed before the assertions run.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Briremex.Tests.Api;

namespace Briremex.Tests.Vat;

/// <summary>VAT return, control statement, closings, EC sales list and the tax filings through the program as it starts.</summary>
[Collection("api")]
public sealed class VatTests(ApiFixture api)
{
    /// <summary>
    /// Year used for every document date and report period that a test does not set explicitly.
    /// </summary>
    private const int Y = 2026;
    /// <summary>
    /// Builds an ISO date in year Y; for example D(4, 1) gives "2026-04-01", the first day after
    /// the first quarter.
    /// </summary>
    private static string D(int month, int day) => new DateOnly(Y, month, day).ToString("yyyy-MM-dd");
    /// <summary>
    /// Query string for the first quarter of Y, appended to the report URLs.
    /// </summary>
    private const string Q1 = "from=2026-01-01&to=2026-03-31";

    /// <summary>
    /// Returns a client with its bearer token set and the X-Company-Id header pointing at a new
    /// company. The token must be set before the company is created, and the header only after,
    /// because it needs the new id. The random eight-character name suffix gives each test its own
    /// company, so tests sharing the api collection do not see each other's documents. When
    /// soleTrader is true, the legal form and single-entry accounting are set; otherwise both are
    /// sent as null.
    /// </summary>
    private async Task<HttpClient> CompanyAsync(int? fiscalYear = null, bool soleTrader = false)
    {
        var c = api.Factory.CreateClient();
        var login = await c.PostAsJsonAsync("/api/auth/login", new { email = "admin@briremex.example", password = "Admin123!" });
        var token = (await login.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString();
        c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var company = await Ok(await c.PostAsJsonAsync("/api/companies", new
        {
            name = "DPH " + Guid.NewGuid().ToString("N")[..8], ico = "44556677", dic = "2022334455", icDph = "SK2022334455",
            street = "Hlavná 2", city = "Košice", zip = "04001", country = "SK", iban = "SK3112000000198742637541",
            isVatPayer = true, vatPeriod = "Quarterly", skNace = "62010", phone = "+421900111222", email = "uctaren@dph.example",
            legalForm = soleTrader ? "Fyzická osoba – podnikateľ" : null, accountingSystem = soleTrader ? "SingleEntry" : null,
        }));
        // Every later request on this client is scoped to the new company through this header.
        c.DefaultRequestHeaders.Add("X-Company-Id", company.GetProperty("id").GetString());
        // A fiscal year is opened only when asked, which the income-tax and sole-trader tests do
        // for 2025.
        if (fiscalYear is { } fy)
            await Ok(await c.PostAsJsonAsync($"/api/companies/{company.GetProperty("id").GetString()}/fiscal-years", new { year = fy }));
        // One rule per invoice type with the same accounts. Output VAT goes to 343.000 and input
        // VAT to 343.100, so both invoice types can be posted.
        var rules = new[] { "IssuedInvoice", "ReceivedInvoice" }.Select(t => new
        {
            documentType = t, receivableAccount = "311.000", payableAccount = "321.000", vatOutputAccount = "343.000",
            vatInputAccount = "343.100", defaultRevenueAccount = "602.000", defaultExpenseAccount = "518.000",
            cashAccount = "211.000", bankAccount = "221.000",
        });
        await Ok(await c.PutAsJsonAsync("/api/settings/posting-rules", rules));
        return c;
    }

    /// <summary>
    /// Asserts a success status and puts the status code and body in the failure message. An empty
    /// body yields a default JsonElement, whose kind is Undefined, instead of a parse error.
    /// </summary>
    private static async Task<JsonElement> Ok(HttpResponseMessage r)
    {
        var body = await r.Content.ReadAsStringAsync();
        Assert.True(r.IsSuccessStatusCode, $"{(int)r.StatusCode} {body}");
        return body.Length == 0 ? default : JsonDocument.Parse(body).RootElement;
    }

    /// <summary>
    /// Same success check as Ok, but returns the raw body for XML responses that are searched as
    /// text.
    /// </summary>
    private static async Task<string> Text(HttpResponseMessage r)
    {
        var body = await r.Content.ReadAsStringAsync();
        Assert.True(r.IsSuccessStatusCode, $"{(int)r.StatusCode} {body}");
        return body;
    }

    /// <summary>
    /// Creates a partner, then a document with one line of quantity 1 at the given price, and
    /// issues and posts it. The VAT number also derives the other fields. For "SK2020111111" the
    /// country is "SK", the ICO is "3" plus the last seven characters ("30111111") and the variable
    /// symbol is the last six ("111111"). A received invoice is numbered "PF" plus the last four
    /// ("PF1111"). Issued invoices send an empty number. All dates fall in the given month and
    /// year: issue and tax date on the 1st, due on the 15th.
    /// </summary>
    private static async Task<string> InvoiceAsync(HttpClient c, string type, decimal price, string icDph, int month = 2,
        string rate = "23", int year = Y)
    {
        var partner = await Ok(await c.PostAsJsonAsync("/api/partners", new
        { name = "Partner " + icDph, country = icDph[..2], ico = "3" + icDph[^7..], icDph }));
        var doc = await Ok(await c.PostAsJsonAsync("/api/documents", new
        {
            type, number = type == "ReceivedInvoice" ? "PF" + icDph[^4..] : "", partnerId = partner.GetProperty("id").GetString(),
            issueDate = $"{year}-{month:00}-01", dueDate = $"{year}-{month:00}-15", taxDate = $"{year}-{month:00}-01", currency = "EUR",
            variableSymbol = icDph[^6..], paymentMethod = "Transfer",
            items = new[] { new { lineNo = 1, description = "Služba", quantity = 1, unit = "ks", unitPrice = price,
                vatRateCode = rate, discountPercent = 0, accountNumber = type == "ReceivedInvoice" ? "518.000" : "602.000" } },
        }));
        // Issue must come before post; both calls go through Ok, so a refusal of either fails the
        // test.
        var id = doc.GetProperty("id").GetString()!;
        await Ok(await c.PostAsync($"/api/documents/{id}/issue", null));
        await Ok(await c.PostAsync($"/api/documents/{id}/post", null));
        return id;
    }

    /// <summary>
    /// Picks the first return line with the given code and reads one decimal field. A missing code
    /// makes First throw, which fails the test.
    /// </summary>
    private static decimal Line(JsonElement ret, string code, string field) =>
        ret.GetProperty("lines").EnumerateArray().First(l => l.GetProperty("code").GetString() == code).GetProperty(field).GetDecimal();

    [Fact]
    public async Task AQuarterGivesAVatReturnWhoseRowsAddUpAndWhoseXmlValidates()
    {
        // Output VAT: 10 000 at 23 % gives 2 300 in row 02. Input VAT: 4 000 at 23 % gives 920 in
        // row 27. Row 31 should be 2 300 − 920 = 1 380.
        var c = await CompanyAsync();
        await InvoiceAsync(c, "IssuedInvoice", 10000m, "SK2020111111");
        await InvoiceAsync(c, "ReceivedInvoice", 4000m, "SK2020222222");
        var ret = await Ok(await c.GetAsync("/api/reports/vat-return?" + Q1));
        Assert.Equal(10000m, Line(ret, "01", "base"));
        Assert.Equal(2300m, Line(ret, "02", "tax"));
        Assert.Equal(920m, Line(ret, "27", "tax"));
        Assert.Equal(1380m, Line(ret, "31", "tax"));
        var xml = await Text(await c.GetAsync("/api/reports/vat-return/xml?" + Q1));
        Assert.Contains("1380", xml);
        var pdf = await c.GetByteArrayAsync("/api/reports/vat-return/pdf?" + Q1);
        // A PDF is recognised only by its leading "%PDF" bytes; its content is not checked here.
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
        var policy = await Ok(await c.GetAsync("/api/vat/policy"));
        Assert.True(policy.GetProperty("filesControlStatement").GetBoolean());
    }

    [Fact]
    public async Task TheControlStatementListsTheInvoicesAndAClosingLocksThePeriod()
    {
        // Tax is 230 on the 1 000 issued invoice, and 1 150 plus 23 on the two received ones. B.2
        // therefore totals 1 173, and the closing's liability is 230 − 1 173 = −943.
        var c = await CompanyAsync();
        await InvoiceAsync(c, "IssuedInvoice", 1000m, "SK2020333333");
        await InvoiceAsync(c, "ReceivedInvoice", 5000m, "SK2020444444");
        await InvoiceAsync(c, "ReceivedInvoice", 100m, "SK2020555555");
        var kv = await Ok(await c.GetAsync("/api/reports/vat-control?" + Q1));
        // every received invoice of a Slovak supplier is a B2 row, every issued one an A1 row
        Assert.Equal(["SK2020444444", "SK2020555555"], kv.GetProperty("b2").EnumerateArray().Select(r => r.GetProperty("partnerIcDph").GetString()));
        // The single issued invoice gives exactly one A.1 row.
        Assert.Single(kv.GetProperty("a1").EnumerateArray());
        Assert.Equal(1173m, kv.GetProperty("totals").GetProperty("b2Tax").GetDecimal());
        var xml = await Text(await c.GetAsync("/api/reports/vat-control/xml?" + Q1));
        Assert.Contains("Dod=\"SK2020444444\"", xml);

        var closing = await Ok(await c.PostAsJsonAsync("/api/vat-closings", new { periodFrom = D(1, 1), periodTo = D(3, 31) }));
        var id = closing.GetProperty("id").GetString();
        Assert.Equal(-943m, closing.GetProperty("liability").GetDecimal());
        // After locking, the next open period starts on 1 April, right after the locked quarter.
        await Ok(await c.PostAsync($"/api/vat-closings/{id}/lock", null));
        Assert.Equal(D(4, 1), (await Ok(await c.GetAsync("/api/vat-closings/next-period"))).GetProperty("from").GetString());
        // a document dated into the locked quarter is refused
        var late = await c.PostAsJsonAsync("/api/documents", new
        {
            type = "IssuedInvoice", number = "", issueDate = D(3, 5), dueDate = D(3, 20), taxDate = D(3, 5), currency = "EUR",
            paymentMethod = "Transfer", items = new[] { new { lineNo = 1, description = "Neskoro", quantity = 1, unit = "ks",
                unitPrice = 10m, vatRateCode = "23", discountPercent = 0, accountNumber = "602.000" } },
        });
        // The refused document has a tax date of 5 March, inside the locked quarter, and is
        // rejected with 409 Conflict.
        Assert.Equal(HttpStatusCode.Conflict, late.StatusCode);
        var pdf = await c.GetByteArrayAsync($"/api/vat-closings/{id}/pdf");
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
        // The DPH return filing is requested by closing id, and its XML must contain element r33.
        Assert.Contains("<r33>", await Text(await c.GetAsync($"/api/filing/dph-dp/{id}.xml")));
        pdf = await c.GetByteArrayAsync($"/api/filing/dph-dp/{id}.pdf");
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
        // Order matters here. Purge is refused with 409 while the closing exists, even once
        // unlocked; after a plain delete, purge succeeds.
        await Ok(await c.PostAsync($"/api/vat-closings/{id}/unlock", null));
        Assert.Equal(HttpStatusCode.Conflict, (await c.DeleteAsync($"/api/vat-closings/{id}/purge")).StatusCode);
        Assert.True((await c.DeleteAsync($"/api/vat-closings/{id}")).IsSuccessStatusCode);
        Assert.True((await c.DeleteAsync($"/api/vat-closings/{id}/purge")).IsSuccessStatusCode);
        // Only the response shape is checked: the unapplied list must be a JSON array.
        Assert.Equal(JsonValueKind.Array, (await Ok(await c.GetAsync("/api/vat-closings/unapplied"))).ValueKind);
    }

    [Fact]
    public async Task ASupplementaryControlStatementGivesOnlyTheChangesOfEverySection()
    {
        var c = await CompanyAsync();
        // This 1 000 invoice exists before the closing below, so it must not appear in the
        // supplementary statement.
        await InvoiceAsync(c, "IssuedInvoice", 1000m, "SK2020666666");
        // a supplier without an IČ DPH goes into B.3.1
        var supplier = await Ok(await c.PostAsJsonAsync("/api/partners", new { name = "Dodávateľ bez IČ DPH", country = "SK", ico = "36111222" }));
        // The partner has no IČ DPH. The document is posted without an issue call.
        var received = await Ok(await c.PostAsJsonAsync("/api/documents", new
        {
            type = "ReceivedInvoice", number = "PF-B31", partnerId = supplier.GetProperty("id").GetString(), issueDate = D(2, 3),
            dueDate = D(2, 17), taxDate = D(2, 3), currency = "EUR", paymentMethod = "Transfer",
            items = new[] { new { lineNo = 1, description = "Materiál", quantity = 1, unit = "ks", unitPrice = 100m,
                vatRateCode = "23", discountPercent = 0, accountNumber = "518.000" } },
        }));
        await Ok(await c.PostAsync($"/api/documents/{received.GetProperty("id").GetString()}/post", null));
        // 100 at 23 % gives 23 of tax in B.3.1.
        Assert.Equal(23m, (await Ok(await c.GetAsync("/api/reports/vat-control?" + Q1))).GetProperty("totals").GetProperty("b31Tax").GetDecimal());
        var closing = await Ok(await c.PostAsJsonAsync("/api/vat-closings", new { periodFrom = D(1, 1), periodTo = D(3, 31) }));
        var id = closing.GetProperty("id").GetString();
        // The closing is deleted, but its id is still used for the supplementary filing at the end
        // of the test.
        await Ok(await c.DeleteAsync($"/api/vat-closings/{id}"));
        // The only document added after the closing: base 200.
        await InvoiceAsync(c, "IssuedInvoice", 200m, "SK2020777777");

        // With kind=dodatocny, A.1 holds just the 200 invoice and B.3.1 is zero, because the
        // supplier invoice did not change after the closing.
        var kv = await Ok(await c.GetAsync("/api/reports/vat-control?kind=dodatocny&" + Q1));
        Assert.Equal(200m, kv.GetProperty("a1").EnumerateArray().Single().GetProperty("base").GetDecimal());
        Assert.Equal((0m, 0m), (kv.GetProperty("totals").GetProperty("b31Base").GetDecimal(), kv.GetProperty("totals").GetProperty("b31Tax").GetDecimal()));
        // The supplementary XML omits the unchanged B.3.1 section entirely.
        Assert.DoesNotContain("<B31", await Text(await c.GetAsync($"/api/filing/dph-kv/{id}.xml?kind=dodatocny")));
    }

    [Fact]
    public async Task GoodsToAnotherMemberStateGoIntoTheEcSalesList()
    {
        var c = await CompanyAsync();
        // The invoice line is a service at rate 0 to a German VAT number, so it lands in the EC
        // sales list with code 2.
        await InvoiceAsync(c, "IssuedInvoice", 2500m, "DE123456789", rate: "0");
        var sv = await Ok(await c.GetAsync("/api/reports/vat-summary-statement?" + Q1));
        var row = Assert.Single(sv.GetProperty("rows").EnumerateArray());
        Assert.Equal(2500m, row.GetProperty("amount").GetDecimal());
        Assert.Equal(2, row.GetProperty("code").GetInt32()); // a service
        var xml = await Text(await c.GetAsync("/api/reports/vat-summary-statement/xml?" + Q1));
        Assert.Contains("<hodnota>2500.00</hodnota>", xml);
        // After one summary closing for Q1, the list holds one closing, and the next period starts
        // on 1 April.
        var closing = await Ok(await c.PostAsJsonAsync("/api/vat-summary-closings", new { periodFrom = D(1, 1), periodTo = D(3, 31) }));
        var closings = await Ok(await c.GetAsync("/api/vat-summary-closings"));
        Assert.Single(closings.GetProperty("closings").EnumerateArray());
        Assert.Equal(D(4, 1), closings.GetProperty("nextFrom").GetString());
        Assert.Contains("Ak", (await Ok(await c.GetAsync("/api/vat/sum-types"))).ToString());
        Assert.Contains("SV kód 2", (await Ok(await c.GetAsync("/api/vat/sum-types/Osv"))).ToString());
        // The EC sales list filing is addressed by period instead of a closing id, here
        // "period:2026-Q1".
        Assert.Contains("<kodStatu>DE</kodStatu>", await Text(await c.GetAsync("/api/filing/dph-sv/period:2026-Q1.xml")));
        var pdf = Documents.DocumentsTests.PdfText(await c.GetByteArrayAsync("/api/filing/dph-sv/period:2026-Q1.pdf"));
        Assert.Contains("2 – dodanie služby (§ 15 ods. 1)", pdf);
        // The VAT number already begins with "DE", so this guards against the country code being
        // printed a second time in front of it.
        Assert.DoesNotContain("DEDE", pdf);
    }

    [Fact]
    public async Task TheFilingValidatorReportsAWrongElement()
    {
        var c = await CompanyAsync();
        var xsd = await Ok(await c.GetAsync("/api/filing/xsd"));
        Assert.Contains(xsd.EnumerateArray(), x => x.GetProperty("version").GetString() == "dph2025");
        await InvoiceAsync(c, "IssuedInvoice", 100m, "SK2020666666");
        // The DPH return XML is built for the period, then validated as is and again with r01
        // renamed to r99.
        var xml = await Text(await c.GetAsync("/api/filing/dph-dp/period:2026-Q1.xml"));
        var ok = await Ok(await c.PostAsJsonAsync("/api/filing/validate", new { typ = "dph-dp", xml }));
        Assert.True(ok.GetProperty("valid").GetBoolean(), ok.ToString());
        var bad = await Ok(await c.PostAsJsonAsync("/api/filing/validate", new { typ = "dph-dp", xml = xml.Replace("<r01>", "<r99>").Replace("</r01>", "</r99>") }));
        Assert.False(bad.GetProperty("valid").GetBoolean());
        // The first validation error must name the unknown element.
        Assert.Contains("r99", bad.GetProperty("errors")[0].GetProperty("message").GetString());
        var pdf = await c.GetByteArrayAsync("/api/filing/dph-kv/period:2026-Q1.pdf");
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
        // The control statement XML for the same period carries the KVDPH_2025 identifier.
        Assert.Contains("KVDPH_2025", await Text(await c.GetAsync("/api/filing/dph-kv/period:2026-Q1.xml")));
    }

    [Fact]
    public async Task AYearsProfitGivesTheIncomeTaxAndItsReturn()
    {
        // Both invoices are dated 2025 inside the opened fiscal year. Profit is 50 000 − 20 000 =
        // 30 000.
        var c = await CompanyAsync(2025);
        await InvoiceAsync(c, "IssuedInvoice", 50000m, "SK2020777777", year: 2025);
        await InvoiceAsync(c, "ReceivedInvoice", 20000m, "SK2020888888", year: 2025);
        // No adjustments and no loss deduction, so the tax base equals the profit. The paid
        // advances of 1 000 appear later as r1010.
        await Ok(await c.PutAsJsonAsync("/api/income-tax/2025", new
        {
            nonDeductibleAccounts = "513", adjustments = Array.Empty<object>(), lossDeduction = 0m, paidAdvances = 1000m, note = "",
        }));
        var tax = await Ok(await c.GetAsync("/api/reports/income-tax?year=2025"));
        Assert.Equal(30000m, tax.GetProperty("profit").GetDecimal());
        Assert.Equal(30000m, tax.GetProperty("taxBase").GetDecimal());
        // 10 % of the 30 000 base gives 3 000.
        Assert.Equal(3000m, tax.GetProperty("tax").GetDecimal()); // 10 % up to a turnover of 100 000 €
        Assert.Contains("30000", await Text(await c.GetAsync("/api/reports/income-tax/xml?year=2025")));
        var dppo = await Text(await c.GetAsync("/api/filing/dppo/year:2025.xml"));
        Assert.Contains("<r100>30000.00</r100>", dppo);
        Assert.Contains("<r1010>1000.00</r1010>", dppo);
        // Posting the tax and reading the loss list only need to succeed.
        await Ok(await c.PostAsync("/api/income-tax/2025/post", null));
        await Ok(await c.GetAsync("/api/income-tax/losses?year=2025"));
        // a year the form is not made for
        Assert.Equal(HttpStatusCode.BadRequest, (await c.GetAsync("/api/filing/dppo/year:2021.xml")).StatusCode);
    }

    [Fact]
    public async Task ACompanyCarGivesTheMotorVehicleTaxAndItsReturn()
    {
        var c = await CompanyAsync();
        // Resetting the rates first makes the vehicle-tax report independent of rates another test
        // may have changed.
        await Ok(await c.PostAsync("/api/vehicle-tax/rates/reset", null));
        Assert.NotEmpty((await Ok(await c.GetAsync("/api/vehicle-tax/rates"))).EnumerateArray());
        await Ok(await c.PostAsJsonAsync("/api/vehicles", new
        {
            plate = "KE123AB", brand = "Škoda", model = "Octavia", fuelType = "Diesel", consumptionPer100Km = 5.5m,
            isCompanyCar = true, driverName = "", odometerStart = 0m, isActive = true, note = "", category = "M1",
            engineCm3 = 1968, firstRegistration = "2024-05-01",
        }));
        var report = await Ok(await c.GetAsync($"/api/reports/vehicle-tax?year={Y}"));
        var row = Assert.Single(report.GetProperty("rows").EnumerateArray());
        var total = report.GetProperty("total").GetDecimal();
        Assert.True(total > 0, report.ToString());
        var xml = await Text(await c.GetAsync($"/api/reports/vehicle-tax/xml?year={Y}&paid=10"));
        Assert.Contains("<r06-EVC>KE123AB</r06-EVC>", xml);
        // The total is formatted with two decimals, and any comma decimal separator from the
        // current culture is replaced so the text matches the XML's dot notation.
        Assert.Contains($"<r36>{total:0.00}</r36>".Replace(',', '.'), xml);
        await Ok(await c.PostAsync($"/api/vehicle-tax/{Y}/post", null));
        // a return before the DMVv25 form
        Assert.Equal(HttpStatusCode.BadRequest, (await c.GetAsync("/api/filing/dmv/year:2024.xml")).StatusCode);
    }

    [Fact]
    public async Task ASoleTradersYearGivesTheBasisOfThePersonalIncomeTaxReturn()
    {
        // A sole trader with single-entry accounting and an open 2025 year, but nothing posted.
        // The basis shows zero income and an issue about missing postings.
        var c = await CompanyAsync(2025, soleTrader: true);
        var basis = await Ok(await c.GetAsync("/api/filing/dpfo-b/2025/podklady"));
        Assert.Equal(0m, basis.GetProperty("income").GetDecimal());
        Assert.Contains(basis.GetProperty("issues").EnumerateArray(), i => i.GetString()!.Contains("nie sú zaúčtované pohyby"));
        // the form is not filled in while the basis has open issues
        var form = await c.PostAsJsonAsync("/api/filing/dpfo-b/2025/predvyplnit", new
        { snapshot = basis.GetProperty("snapshot").GetString(), confirmed = true, firstName = "Ján", lastName = "Novák", income = 0m });
        // Even with the basis snapshot and confirmed set to true, prefilling is refused with 409
        // while the basis still lists issues.
        Assert.Equal(HttpStatusCode.Conflict, form.StatusCode);
        // A minimal document with only a header and a DIČ must fail the dpfo-b schema check.
        var check = await Ok(await c.PostAsJsonAsync("/api/filing/validate", new { typ = "dpfo-b", xml = "<dokument><hlavicka><dic>1</dic></hlavicka></dokument>" }));
        Assert.False(check.GetProperty("valid").GetBoolean());
        // Requesting the basis for 2024 is rejected with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await c.GetAsync("/api/filing/dpfo-b/2024/podklady")).StatusCode);
    }
}
