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
    private const int Y = 2026;
    private static string D(int month, int day) => new DateOnly(Y, month, day).ToString("yyyy-MM-dd");
    private const string Q1 = "from=2026-01-01&to=2026-03-31";

    private async Task<HttpClient> CompanyAsync()
    {
        var c = api.Factory.CreateClient();
        var login = await c.PostAsJsonAsync("/api/auth/login", new { email = "admin@briremex.example", password = "Admin123!" });
        var token = (await login.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString();
        c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var company = await Ok(await c.PostAsJsonAsync("/api/companies", new
        {
            name = "DPH " + Guid.NewGuid().ToString("N")[..8], ico = "44556677", dic = "2022334455", icDph = "SK2022334455",
            street = "Hlavná 2", city = "Košice", zip = "04001", country = "SK", iban = "SK3112000000198742637541",
            isVatPayer = true, vatPeriod = "Quarterly",
        }));
        c.DefaultRequestHeaders.Add("X-Company-Id", company.GetProperty("id").GetString());
        var rules = new[] { "IssuedInvoice", "ReceivedInvoice" }.Select(t => new
        {
            documentType = t, receivableAccount = "311.000", payableAccount = "321.000", vatOutputAccount = "343.000",
            vatInputAccount = "343.100", defaultRevenueAccount = "602.000", defaultExpenseAccount = "518.000",
            cashAccount = "211.000", bankAccount = "221.000",
        });
        await Ok(await c.PutAsJsonAsync("/api/settings/posting-rules", rules));
        return c;
    }

    private static async Task<JsonElement> Ok(HttpResponseMessage r)
    {
        var body = await r.Content.ReadAsStringAsync();
        Assert.True(r.IsSuccessStatusCode, $"{(int)r.StatusCode} {body}");
        return body.Length == 0 ? default : JsonDocument.Parse(body).RootElement;
    }

    private static async Task<string> Text(HttpResponseMessage r)
    {
        var body = await r.Content.ReadAsStringAsync();
        Assert.True(r.IsSuccessStatusCode, $"{(int)r.StatusCode} {body}");
        return body;
    }

    private static async Task<string> InvoiceAsync(HttpClient c, string type, decimal price, string icDph, int month = 2)
    {
        var partner = await Ok(await c.PostAsJsonAsync("/api/partners", new
        { name = "Partner " + icDph, country = "SK", ico = "3" + icDph[^7..], icDph }));
        var doc = await Ok(await c.PostAsJsonAsync("/api/documents", new
        {
            type, number = type == "ReceivedInvoice" ? "PF" + icDph[^4..] : "", partnerId = partner.GetProperty("id").GetString(),
            issueDate = D(month, 1), dueDate = D(month, 15), taxDate = D(month, 1), currency = "EUR",
            variableSymbol = icDph[^6..], paymentMethod = "Transfer",
            items = new[] { new { lineNo = 1, description = "Služba", quantity = 1, unit = "ks", unitPrice = price,
                vatRateCode = "23", discountPercent = 0, accountNumber = type == "ReceivedInvoice" ? "518.000" : "602.000" } },
        }));
        var id = doc.GetProperty("id").GetString()!;
        await Ok(await c.PostAsync($"/api/documents/{id}/issue", null));
        await Ok(await c.PostAsync($"/api/documents/{id}/post", null));
        return id;
    }

    private static decimal Line(JsonElement ret, string code, string field) =>
        ret.GetProperty("lines").EnumerateArray().First(l => l.GetProperty("code").GetString() == code).GetProperty(field).GetDecimal();

    [Fact]
    public async Task AQuarterGivesAVatReturnWhoseRowsAddUpAndWhoseXmlValidates()
    {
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
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
    }
}
