using System.Diagnostics;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Briremex.Tests.Api;

namespace Briremex.Tests.Pdf;

/// <summary>The invoice PDF as the program renders it through the QuestPDF stand-in, read back with poppler.</summary>
[Collection("api")]
public sealed class InvoicePdfTests(ApiFixture api)
{
    private static string Run(string tool, params string[] args)
    {
        var p = Process.Start(new ProcessStartInfo(tool, args) { RedirectStandardOutput = true })!;
        var text = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return text;
    }

    [Fact]
    public async Task AnInvoiceRendersItsItemsTotalsAndPayBySquare()
    {
        var c = api.Factory.CreateClient();
        var login = await (await c.PostAsJsonAsync("/api/auth/login", new { email = "admin@briremex.example", password = "Admin123!" }))
            .Content.ReadFromJsonAsync<JsonElement>();
        c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login.GetProperty("token").GetString());
        var company = (await c.GetFromJsonAsync<JsonElement>("/api/companies"))[0].GetProperty("id").GetString();
        c.DefaultRequestHeaders.Add("X-Company-Id", company);
        var partner = await (await c.PostAsJsonAsync("/api/partners", new
        {
            name = "Odberateľ Žilina s.r.o.", ico = "36512345", street = "Hlavná 5", city = "Žilina", zip = "01001", country = "SK",
        })).Content.ReadFromJsonAsync<JsonElement>();
        var created = await c.PostAsJsonAsync("/api/documents", new
        {
            type = "IssuedInvoice", partnerId = partner.GetProperty("id").GetString(), issueDate = "2026-12-10", taxDate = "2026-12-10",
            dueDate = "2026-12-24", currency = "EUR",
            items = new object[]
            {
                new { description = "Účtovné služby – december", quantity = 2, unitPrice = 100, vatRateCode = "23", unit = "hod" },
                new { description = "Spracovanie miezd", quantity = 1, unitPrice = 50.5, vatRateCode = "23", unit = "ks" },
            },
        });
        created.EnsureSuccessStatusCode();
        var id = (await created.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("id").GetString();
        (await c.PostAsync($"/api/documents/{id}/issue", null)).EnsureSuccessStatusCode();

        var pdf = await c.GetAsync($"/api/documents/{id}/pdf");
        pdf.EnsureSuccessStatusCode();
        var file = Path.Combine(api.Dir, "invoice.pdf");
        await File.WriteAllBytesAsync(file, await pdf.Content.ReadAsByteArrayAsync());

        var text = Run("pdftotext", "-layout", file, "-");
        foreach (var expected in new[] { "FAKTÚRA", "Účtovné služby – december", "Spracovanie miezd", "Odberateľ Žilina s.r.o.", "308,12 €", "PAY by square", "strana 1 / 1" })
            Assert.Contains(expected, text);
        Assert.Contains("image", Run("pdfimages", "-list", file));
    }
}
