/*
 * Exercises fixed and small assets end to end over HTTP against the application built by the
 * shared fixture. Each test first calls NewCompanyAsync, which logs in, creates a uniquely named
 * company and pins its id in the X-Company-Id header, so no test sees another test's assets. Asset
 * builds the request body for a card acquired and put in service on Jan1. Amounts pulls one column
 * out of the returned plan. Ok fails the test on any non-success status before it parses the JSON.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Briremex.Tests.Api;

namespace Briremex.Tests.Assets;

/// <summary>Fixed and small assets through the program as it starts, each test in a company of its own.</summary>
[Collection("api")]
public sealed class AssetTests(ApiFixture api)
{
    /// <summary>
    /// Read once from the machine clock, so the expected pro-rata and closing amounts below change
    /// with the current month.
    /// </summary>
    private static readonly DateOnly Today = DateOnly.FromDateTime(DateTime.Today);
    /// <summary>
    /// This is the acquisition and in-service date of every asset here, so the monthly amounts in
    /// the tests count from January.
    /// </summary>
    private static readonly string Jan1 = new DateOnly(Today.Year, 1, 1).ToString("yyyy-MM-dd");

    /// <summary>
    /// The bearer token has to be set before the company POST. The company header can only be added
    /// after it, because the id comes from that response. The six-character GUID suffix keeps
    /// company names apart.
    /// </summary>
    private async Task<HttpClient> NewCompanyAsync()
    {
        var http = api.Factory.CreateClient();
        var login = await http.PostAsJsonAsync("/api/auth/login", new { email = "admin@briremex.example", password = "Admin123!" });
        var token = (await login.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString();
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var co = await Ok(await http.PostAsJsonAsync("/api/companies", new
        {
            name = "Majetok " + Guid.NewGuid().ToString("N")[..6], ico = "", dic = "", icDph = "", street = "Hlavná 1",
            city = "Žilina", zip = "01001", country = "SK", iban = "", isVatPayer = true,
        }));
        http.DefaultRequestHeaders.Add("X-Company-Id", co.GetProperty("id").GetString());
        return http;
    }

    /// <summary>
    /// Puts the status code and the raw body into the failure message, so a rejected request shows
    /// the server's reason.
    /// </summary>
    private static async Task<JsonElement> Ok(HttpResponseMessage r)
    {
        var text = await r.Content.ReadAsStringAsync();
        Assert.True(r.IsSuccessStatusCode, $"{(int)r.StatusCode}: {text}");
        return JsonDocument.Parse(text).RootElement;
    }

    /// <summary>
    /// Defaults to the straight-line method. An empty inService makes the in-service date equal to
    /// Jan1, and accountingYears is sent as an explicit null. The disposal test expects the
    /// residual value on expenseAccount 551.000.
    /// </summary>
    private static object Asset(string name, decimal price, int group, string method = "Straight", string inService = "") => new
    {
        inventoryNumber = "", name, acquisitionDate = Jan1, inServiceDate = inService == "" ? Jan1 : inService,
        acquisitionPrice = price, group, method, accountingYears = (int?)null,
        assetAccount = "022.000", depreciationAccount = "082.000", expenseAccount = "551.000", note = "",
    };

    /// <summary>
    /// Returns the named decimal of every plan row in order. For example, "taxAmount" gives one
    /// yearly tax amount per row.
    /// </summary>
    private static decimal[] Amounts(JsonElement asset, string kind) =>
        asset.GetProperty("plan").EnumerateArray().Select(r => r.GetProperty(kind).GetDecimal()).ToArray();

    /// <summary>
    /// Group 1 refuses the accelerated method with 400, while group 2 accepts it. The accounting
    /// plan spreads 24000 evenly over six years. The commissioning protocol is checked only for its
    /// PDF header bytes.
    /// </summary>
    [Fact]
    public async Task AnAssetGetsItsTaxAndAccountingPlans()
    {
        var http = await NewCompanyAsync();
        Assert.Equal(HttpStatusCode.BadRequest, (await http.PostAsJsonAsync("/api/assets", Asset("Auto", 24000, 1, "Accelerated"))).StatusCode);
        // Tax trace for 24000: 24000/6 = 4000, leaving 20000; then 2×20000/6 = 6666.67, leaving
        // 13333.33; then 2×13333.33/5 = 5333.33, leaving 8000; then 2×8000/4 = 4000, 2×4000/3 =
        // 2666.67 and 2×1333.33/2 = 1333.33, which sums to exactly 24000.
        var x = await Ok(await http.PostAsJsonAsync("/api/assets", Asset("Stroj", 24000, 2, "Accelerated")));

        // Skupina 2: 6 rokov; zrýchlene koeficient 6 v prvom roku, potom 2 × zostatok / (7 − rokov odpisovania).
        Assert.Equal(new[] { 4000m, 6666.67m, 5333.33m, 4000m, 2666.67m, 1333.33m }, Amounts(x, "taxAmount"));
        Assert.Equal(new[] { 4000m, 4000m, 4000m, 4000m, 4000m, 4000m }, Amounts(x, "accountingAmount"));
        Assert.Equal(24000m, Amounts(x, "taxAmount").Sum());
        var pdf = await http.GetByteArrayAsync($"/api/assets/{x.GetProperty("id").GetString()}/protocol/commissioning.pdf");
        Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
    }

    /// <summary>
    /// A 1200 improvement raises 2400 to 3600, and the accounting plan follows it. Depreciating
    /// next year is refused with 400, while the current year posts plan row 0: 2400 straight-line
    /// in group 1 gives 600 a year.
    /// </summary>
    [Fact]
    public async Task ATechnicalImprovementRaisesThePlanAndADepreciationPostsInOrder()
    {
        var http = await NewCompanyAsync();
        var id = (await Ok(await http.PostAsJsonAsync("/api/assets", Asset("Počítač", 2400, 1)))).GetProperty("id").GetString();

        // Zhodnotenie v deň zaradenia je posledný pohyb karty a dá sa zmazať.
        var improved = await Ok(await http.PostAsJsonAsync($"/api/assets/{id}/movements",
            new { date = Jan1, type = "TechnicalImprovement", text = "", amount = 1200, documentNumber = "TZ1" }));
        Assert.Equal(3600m, improved.GetProperty("acquisitionPrice").GetDecimal());
        Assert.Equal(3600m, Amounts(improved, "accountingAmount").Sum());
        // The improvement is the card's last movement, and the delete answers with the card as it
        // stands afterwards.
        var mid = improved.GetProperty("movements").EnumerateArray().Last().GetProperty("id").GetString();
        var back = await Ok(await http.DeleteAsync($"/api/assets/{id}/movements/{mid}"));
        Assert.Equal(2400m, back.GetProperty("acquisitionPrice").GetDecimal());

        Assert.Equal(HttpStatusCode.BadRequest, (await http.PostAsJsonAsync($"/api/assets/{id}/depreciate", new { year = Today.Year + 1 })).StatusCode);
        var x = await Ok(await http.PostAsJsonAsync($"/api/assets/{id}/depreciate", new { year = Today.Year }));
        Assert.True(x.GetProperty("plan")[0].GetProperty("posted").GetBoolean());
        Assert.Equal(600m, x.GetProperty("depreciatedTotal").GetDecimal());
    }

    /// <summary>
    /// The disposal protocol answers 409 until the asset is disposed. Preview and dispose use the
    /// same date and reason code. After disposal, depreciating the year is refused with 409.
    /// </summary>
    [Fact]
    public async Task ADisposalMidYearWritesOffTheRestAndPrintsItsProtocol()
    {
        var http = await NewCompanyAsync();
        var id = (await Ok(await http.PostAsJsonAsync("/api/assets", Asset("Tlačiareň", 2400, 1)))).GetProperty("id").GetString();
        Assert.Equal(HttpStatusCode.Conflict, (await http.GetAsync($"/api/assets/{id}/protocol/disposal.pdf")).StatusCode);

        var date = Today.ToString("yyyy-MM-dd");
        var preview = await Ok(await http.GetAsync($"/api/assets/{id}/disposal-preview?date={date}&reason=liquidation"));
        var x = await Ok(await http.PostAsJsonAsync($"/api/assets/{id}/dispose", new { date, reasonCode = "liquidation", reason = "Nefunkčná" }));

        // For example, disposing in June gives 50 × 6 = 300 depreciated, so the residual 2400 −
        // 300 = 2100 goes to 551.000, the expense account set by Asset.
        var proRata = 50m * Today.Month; // 600 € ročne, pomerne za mesiace do vyradenia
        Assert.Equal(proRata, preview.GetProperty("proRataDepreciation").GetDecimal());
        Assert.Equal("Disposed", x.GetProperty("status").GetString());
        Assert.Equal(proRata, x.GetProperty("depreciatedTotal").GetDecimal());
        Assert.Equal("551.000", preview.GetProperty("residualAccount").GetString());
        Assert.Equal(2400m - proRata, preview.GetProperty("residualValue").GetDecimal());
        var pdf = await http.GetByteArrayAsync($"/api/assets/{id}/protocol/disposal.pdf");
        Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
        Assert.Equal(HttpStatusCode.Conflict, (await http.PostAsJsonAsync($"/api/assets/{id}/depreciate", new { year = Today.Year })).StatusCode);
    }

    /// <summary>
    /// 1800 in group 1 depreciates 450 a year, or 37.5 a month, so a closing through the end of
    /// March posts 37.5 × 3 = 112.5 with a journal entry. A date one day short of the month's end
    /// is refused with 400. After the cancel returns 204, the preview shows nothing posted before.
    /// </summary>
    [Fact]
    public async Task AnAssetClosingPostsTheMonthsDepreciationAndIsCancelled()
    {
        var http = await NewCompanyAsync();
        await Ok(await http.PostAsJsonAsync("/api/assets", Asset("Tlačiareň", 1800, 1)));
        var end = new DateOnly(Today.Year, Today.Month, DateTime.DaysInMonth(Today.Year, Today.Month));

        Assert.Equal(HttpStatusCode.BadRequest,
            (await http.PostAsJsonAsync("/api/assets/closings", new { kind = "Accounting", closedThrough = end.AddDays(-1).ToString("yyyy-MM-dd") })).StatusCode);
        var closing = await Ok(await http.PostAsJsonAsync("/api/assets/closings", new { kind = "Accounting", closedThrough = end.ToString("yyyy-MM-dd") }));
        Assert.Equal(37.5m * Today.Month, closing.GetProperty("amount").GetDecimal());
        Assert.True(closing.GetProperty("journalEntryId").ValueKind == JsonValueKind.String);
        Assert.True(closing.GetProperty("createdAt").GetDateTime().Year > 2000);

        var cancel = await http.PostAsync($"/api/assets/closings/{closing.GetProperty("id").GetString()}/cancel", null);
        Assert.Equal(HttpStatusCode.NoContent, cancel.StatusCode);
        Assert.DoesNotContain((await Ok(await http.GetAsync($"/api/assets/closings/preview?through={end:yyyy-MM-dd}"))).EnumerateArray(),
            r => r.GetProperty("postedBefore").GetDecimal() != 0);
    }

    /// <summary>
    /// An empty name with a negative price is refused. A record sent with an empty inventory number
    /// gets K0001 in the new company. Disposing with an empty reason stores Vyradenie, and the
    /// listing still counts the disposed record, so total is 1.
    /// </summary>
    [Fact]
    public async Task ASmallAssetIsRecordedAndDisposed()
    {
        var http = await NewCompanyAsync();
        Assert.Equal(HttpStatusCode.BadRequest,
            (await http.PostAsJsonAsync("/api/small-assets", new { inventoryNumber = "", name = "", acquisitionDate = Jan1, price = -1, quantity = 1 })).StatusCode);
        var x = await Ok(await http.PostAsJsonAsync("/api/small-assets",
            new { inventoryNumber = "", name = "Stolička", acquisitionDate = Jan1, price = 120, quantity = 4, location = "Kancelária" }));
        Assert.Equal("K0001", x.GetProperty("inventoryNumber").GetString());

        var id = x.GetProperty("id").GetString();
        var disposed = await Ok(await http.PostAsJsonAsync($"/api/small-assets/{id}/dispose", new { date = Jan1, reason = "" }));
        Assert.Equal("Disposed", disposed.GetProperty("status").GetString());
        Assert.Equal("Vyradenie", disposed.GetProperty("disposalReason").GetString());
        Assert.Equal(1, (await Ok(await http.GetAsync("/api/small-assets"))).GetProperty("total").GetInt32());
    }
}
