using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Briremex.Tests.Backup;
using Microsoft.AspNetCore.Hosting;

namespace Briremex.Tests.Api;

/// <summary>The program started on PostgreSQL (Database:Provider=Postgres, a postgres:// URL) answers as on SQLite.</summary>
[Collection("api")]
public sealed class PostgresStartTests(ApiFixture api)
{
    private static async Task<JsonElement> Ok(HttpResponseMessage r)
    {
        var body = await r.Content.ReadAsStringAsync();
        Assert.True(r.IsSuccessStatusCode, $"{(int)r.StatusCode} {r.RequestMessage?.RequestUri}: {body}");
        return JsonSerializer.Deserialize<JsonElement>(body);
    }

    [PostgresFact]
    public async Task OnPostgresTheAdminSignsInAndAPostedInvoiceReachesTheTrialBalance()
    {
        await using var db = new PostgresFactAttribute.Database();
        var b = db.Builder;
        var url = $"postgres://{b.Username}{(string.IsNullOrEmpty(b.Password) ? "" : ":" + b.Password)}@{b.Host}:{b.Port}/{b.Database}";
        await using var app = api.Factory.WithWebHostBuilder(w =>
        {
            w.UseSetting("Database:Provider", "Postgres");
            w.UseSetting("Database:ConnectionString", url);
        });
        var c = app.CreateClient();
        var login = await Ok(await c.PostAsJsonAsync("/api/auth/login", new { email = "admin@briremex.example", password = "Admin123!" }));
        c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login.GetProperty("token").GetString());
        var company = await Ok(await c.PostAsJsonAsync("/api/companies", new
        {
            name = "Postgres s.r.o.", ico = "11223344", dic = "2011223344", icDph = "SK2011223344", street = "Nová 5",
            city = "Žilina", zip = "01001", country = "SK", iban = "SK3112000000198742637541", isVatPayer = true, vatPeriod = "Monthly",
        }));
        c.DefaultRequestHeaders.Add("X-Company-Id", company.GetProperty("id").GetString());
        await Ok(await c.PutAsJsonAsync("/api/settings/posting-rules", new[]
        {
            new { documentType = "IssuedInvoice", receivableAccount = "311.000", payableAccount = "321.000", vatOutputAccount = "343.000",
                vatInputAccount = "343.100", defaultRevenueAccount = "602.000", defaultExpenseAccount = "518.000",
                cashAccount = "211.000", bankAccount = "221.000" },
        }));
        var partner = await Ok(await c.PostAsJsonAsync("/api/partners", new
        {
            code = "P1", name = "Odberateľ a.s.", ico = "87654321", street = "Ulica 2", city = "Košice", zip = "04001",
            country = "SK", defaultDueDays = 14, isActive = true,
        }));
        var invoice = await Ok(await c.PostAsJsonAsync("/api/documents?post=true", new
        {
            type = "IssuedInvoice", number = "FV001", partnerId = partner.GetProperty("id").GetString(), issueDate = "2026-01-10",
            dueDate = "2026-01-24", taxDate = "2026-01-10", currency = "EUR", paymentMethod = "Transfer",
            items = new[] { new { lineNo = 1, description = "Položka", quantity = 1m, unit = "ks", unitPrice = 1000m, vatRateCode = "23", discountPercent = 0m, accountNumber = "602.000" } },
        }));
        Assert.Equal("Posted", invoice.GetProperty("status").GetString());

        var tb = await Ok(await c.GetAsync("/api/reports/trial-balance?from=2026-01-01&to=2026-12-31"));
        var rows = tb.GetProperty("rows").EnumerateArray().ToDictionary(r => r.GetProperty("account").GetString()!);
        Assert.Equal(1230m, rows["311.000"].GetProperty("closingDebit").GetDecimal());
        Assert.Equal(1000m, rows["602.000"].GetProperty("closingCredit").GetDecimal());
    }
}
