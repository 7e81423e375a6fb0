/*
 * Integration tests that drive the stock, sales and retail HTTP API of a running test host. Each
 * test makes a fresh company through NewCompanyAsync, so no test sees another's data. The nested
 * Co client carries the login token and the company header. The small builders below it make
 * anonymous request bodies, which are serialized to JSON. Most tests follow the same order: create
 * master data (items, partners), post movements or documents, then read state or summaries back
 * and check the figures. Failure paths are checked by exact HTTP status: 400 for invalid input and
 * 409 for state conflicts.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Briremex.Tests.Api;

namespace Briremex.Tests.Stock;

/// <summary>Sales, stock and retail through the program as it starts, each test in a company of its own.</summary>
[Collection("api")]
public sealed class StockTests(ApiFixture api)
{
    /// <summary>
    /// Taken once per test run from the local clock, so the year in expected numbers and the
    /// rejected future closing date both follow the machine's date.
    /// </summary>
    private static readonly DateOnly Today = DateOnly.FromDateTime(DateTime.Today);
    // Pohyby v aktuálnom účtovnom roku novej firmy, nie v budúcnosti.
    private static readonly string Day = new DateOnly(Today.Year, 1, 1).ToString("yyyy-MM-dd");

    /// <summary>
    /// Thin wrapper around a client that already carries the bearer token and company header,
    /// turning responses into JSON roots and failing the test on any non-success status.
    /// </summary>
    private sealed class Co(HttpClient http)
    {
        public readonly HttpClient Http = http;

        /// <summary>
        /// A null body is sent as an empty JSON object rather than no content, so action endpoints
        /// like post or close still receive a JSON body.
        /// </summary>
        public async Task<HttpResponseMessage> Post(string url, object? body = null) =>
            await Http.PostAsJsonAsync(url, body ?? new { });

        /// <summary>
        /// The status code and raw body go into the assertion message, so a failing call shows the
        /// server's error text. The body is read as a string first so it can be both reported and
        /// parsed.
        /// </summary>
        public async Task<JsonElement> Ok(HttpResponseMessage r)
        {
            var text = await r.Content.ReadAsStringAsync();
            Assert.True(r.IsSuccessStatusCode, $"{(int)r.StatusCode}: {text}");
            return JsonDocument.Parse(text).RootElement;
        }

        public async Task<JsonElement> PostOk(string url, object? body = null) => await Ok(await Post(url, body));
        public async Task<JsonElement> Get(string url) => await Ok(await Http.GetAsync(url));
        /// <summary>
        /// Creates a resource and returns only its "id" string; the null-forgiving operator assumes
        /// every create endpoint returns one.
        /// </summary>
        public async Task<string> Id(string url, object body) => (await PostOk(url, body)).GetProperty("id").GetString()!;
    }

    /// <summary>
    /// The order matters: log in, set the bearer header, create the company, then add X-Company-Id.
    /// Only after that step are later calls scoped to the new company.
    /// </summary>
    private async Task<Co> NewCompanyAsync()
    {
        var http = api.Factory.CreateClient();
        var login = await http.PostAsJsonAsync("/api/auth/login", new { email = "admin@briremex.example", password = "Admin123!" });
        var token = (await login.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString();
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var co = new Co(http);
        // A six-hex-character slice of a new GUID keeps company names distinct across tests
        // sharing the fixture.
        var id = await co.Id("/api/companies", new
        {
            name = "Sklad " + Guid.NewGuid().ToString("N")[..6], ico = "", dic = "", icDph = "", street = "Hlavná 1",
            city = "Žilina", zip = "01001", country = "SK", iban = "", isVatPayer = true,
        });
        // Added to the default headers, so every later request through this client, including raw
        // Http calls, targets this company.
        http.DefaultRequestHeaders.Add("X-Company-Id", id);
        return co;
    }

    /// <summary>
    /// Defaults give a sale price of 20 and a purchase price of 10 at VAT code "23". Serial
    /// tracking is off unless a test asks for it.
    /// </summary>
    private static object Item(string code, decimal salePrice = 20, decimal purchasePrice = 10, bool serials = false) => new
    {
        code, name = "Tovar " + code, unit = "ks", ean = "", vatRateCode = "23", salePrice, purchasePrice, minQuantity = 0,
        revenueAccount = "", expenseAccount = "", isActive = true, note = "", tracksSerialNumbers = serials,
    };

    /// <summary>
    /// Takes the first warehouse listed for the company. No warehouse is created in these tests, so
    /// this relies on a new company already having one.
    /// </summary>
    private static async Task<string> WarehouseAsync(Co co) =>
        (await co.Get("/api/stock/warehouses"))[0].GetProperty("id").GetString()!;

    /// <summary>
    /// Builds a movement body dated Day; each element of lines is one item line, and serial
    /// numbers, when given, ride inside a line.
    /// </summary>
    private static object Move(string type, string warehouseId, params object[] lines) =>
        new { type, warehouseId, date = Day, lines };

    /// <summary>
    /// Creating a movement only stores it; the separate post call is what changes stock. The post
    /// response is returned, so callers can read the assigned number or status.
    /// </summary>
    private static async Task<JsonElement> PostedAsync(Co co, object movement)
    {
        var id = await co.Id("/api/stock/movements", movement);
        return await co.PostOk($"/api/stock/movements/{id}/post");
    }

    /// <summary>
    /// Scans the whole state list for the item's row. It throws if the item has no row, for example
    /// an item that never had a posted movement.
    /// </summary>
    private static async Task<JsonElement> StateOf(Co co, string itemId)
    {
        foreach (var row in (await co.Get("/api/stock/state")).GetProperty("items").EnumerateArray())
            if (row.GetProperty("stockItemId").GetString() == itemId) return row;
        throw new InvalidOperationException("no state row");
    }

    /// <summary>
    /// Every call creates a partner with the same code "ODB"; each test calls it once in its own
    /// company.
    /// </summary>
    private static async Task<string> PartnerAsync(Co co) => await co.Id("/api/partners", new
    {
        code = "ODB", name = "Odberateľ s.r.o.", ico = "", dic = "", icDph = "", street = "Ulica 1", city = "Žilina", zip = "01001",
        country = "SK", email = "", phone = "", iban = "", defaultDueDays = 14, note = "", isActive = true,
    });

    /// <summary>
    /// One-line document with all three dates set to Day and account 604.000. The quantity and unit
    /// price come from the caller, and the net line value is their product before 23% VAT.
    /// </summary>
    private static object Doc(string type, string partnerId, string itemId, decimal quantity, decimal price) => new
    {
        type, number = "", partnerId, issueDate = Day, dueDate = Day, taxDate = Day, currency = "EUR", paymentMethod = "Transfer",
        externalNumber = "F-1",
        items = new[] { new { lineNo = 1, description = "Tovar", quantity, unit = "ks", unitPrice = price, vatRateCode = "23",
            discountPercent = 0, accountNumber = "604.000", stockItemId = itemId } },
    };

    /// <summary>
    /// Asserts a 200 response and a PDF header, then returns the raw bytes so a caller can search
    /// the content.
    /// </summary>
    private static async Task<byte[]> PdfAsync(Co co, string url)
    {
        var r = await co.Http.GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, r.StatusCode);
        var bytes = await r.Content.ReadAsByteArrayAsync();
        // The first four bytes are decoded as ASCII and must read "%PDF"; a body shorter than four
        // bytes makes GetString throw and fails the test.
        Assert.StartsWith("%PDF", Encoding.ASCII.GetString(bytes, 0, 4));
        return bytes;
    }

    /// <summary>
    /// Weighted price check: 10 received at 12.5 and 3 issued leave 7 pieces. The issue keeps the
    /// receipt price, so value is 7 × 12.5 = 87.5.
    /// </summary>
    [Fact]
    public async Task AReceiptOfTenAndAnIssueOfThreeLeaveSevenAtTheReceiptPrice()
    {
        var co = await NewCompanyAsync();
        var wh = await WarehouseAsync(co);
        var item = await co.Id("/api/stock/items", Item("T1"));

        // The issue line has no unitPrice, so its cost must come from stock; the asserts below
        // show it took 12.5.
        var receipt = await PostedAsync(co, Move("Receipt", wh, new { stockItemId = item, quantity = 10, unitPrice = 12.5m }));
        await PostedAsync(co, Move("Issue", wh, new { stockItemId = item, quantity = 3 }));
        // The receipt number is "PR", the year, then a four-digit sequence, which is 0001 for the
        // first receipt of a new company.
        Assert.Equal($"PR{Today.Year}0001", receipt.GetProperty("number").GetString());

        var row = await StateOf(co, item);
        Assert.Equal(7m, row.GetProperty("quantity").GetDecimal());
        Assert.Equal(12.5m, row.GetProperty("avgPrice").GetDecimal());
        Assert.Equal(87.5m, row.GetProperty("value").GetDecimal());

        // Výdaj nad stav sa nezaúčtuje a pohyb ostane rozpracovaný.
        var tooMuch = await co.Id("/api/stock/movements", Move("Issue", wh, new { stockItemId = item, quantity = 30 }));
        // Asking for 30 when only 7 are on stock makes posting fail with 400. The next assert
        // shows the failed post leaves the movement in Draft.
        Assert.Equal(HttpStatusCode.BadRequest, (await co.Post($"/api/stock/movements/{tooMuch}/post")).StatusCode);
        Assert.Equal("Draft", (await co.Get($"/api/stock/movements/{tooMuch}")).GetProperty("status").GetString());
    }

    /// <summary>
    /// Serial tracking: both movements are only created, never posted, yet the serial records
    /// change as soon as the movements exist.
    /// </summary>
    [Fact]
    public async Task AReceiptRecordsItsSerialNumbersAndAnIssueTakesThemOff()
    {
        var co = await NewCompanyAsync();
        var wh = await WarehouseAsync(co);
        var item = await co.Id("/api/stock/items", Item("S1", serials: true));

        await co.PostOk("/api/stock/movements", Move("Receipt", wh,
            new { stockItemId = item, quantity = 2, unitPrice = 60, serials = new[] { new { serialNumber = "SN-1" }, new { serialNumber = "SN-2" } } }));
        var issue = await co.PostOk("/api/stock/movements", Move("Issue", wh,
            new { stockItemId = item, quantity = 1, serials = new[] { new { serialNumber = "SN-1" } } }));

        // ToDictionary keys by serial number and throws on a duplicate, so this also checks that
        // each number appears once.
        var serials = (await co.Get($"/api/stock/serials?itemId={item}")).GetProperty("items").EnumerateArray()
            .ToDictionary(s => s.GetProperty("serialNumber").GetString()!);
        Assert.False(serials["SN-1"].GetProperty("isOnStock").GetBoolean());
        Assert.Equal(issue.GetProperty("id").GetString(), serials["SN-1"].GetProperty("issuedMovementId").GetString());
        Assert.True(serials["SN-2"].GetProperty("isOnStock").GetBoolean());

        // Číslo, ktoré je na sklade, nemožno prijať znova.
        var again = await co.Post("/api/stock/movements", Move("Receipt", wh,
            new { stockItemId = item, quantity = 1, unitPrice = 60, serials = new[] { new { serialNumber = "SN-2" } } }));
        // SN-2 is still on stock, so receiving it again is refused with 409 at creation time, not
        // at posting.
        Assert.Equal(HttpStatusCode.Conflict, again.StatusCode);
    }

    /// <summary>
    /// Batches are made directly on the serials endpoint with no warehouse or movement. Issuing
    /// part of one splits off a new record and leaves the rest on the original.
    /// </summary>
    [Fact]
    public async Task ABatchIssuedInPartSplitsAndReturnsToStock()
    {
        var co = await NewCompanyAsync();
        var item = await co.Id("/api/stock/items", Item("B1"));
        var batch = await co.Id("/api/stock/serials", new { stockItemId = item, batchCode = "B-7", quantity = 5 });

        // Issuing 20 from a batch of 5 is rejected with 400 before any split happens.
        Assert.Equal(HttpStatusCode.BadRequest, (await co.Post($"/api/stock/serials/{batch}/issue", new { quantity = 20 })).StatusCode);
        var issued = await co.PostOk($"/api/stock/serials/{batch}/issue", new { quantity = 2 });
        // A different id proves the issued 2 became a separate record; the original keeps 5 − 2 =
        // 3.
        Assert.NotEqual(batch, issued.GetProperty("id").GetString());
        Assert.Equal(3m, (await co.Get($"/api/stock/serials/{batch}")).GetProperty("quantity").GetDecimal());
        var summary = await co.Get($"/api/stock/serials/summary?itemId={item}");
        Assert.Equal(1, summary.GetProperty("issued").GetInt32());

        await co.PostOk($"/api/stock/serials/{issued.GetProperty("id").GetString()}/return");
        // The summary counts records, not quantity. After the return, both the original (3) and
        // the returned split (2) are on stock, so the count is 2. The split stays separate rather
        // than merging back.
        Assert.Equal(2, (await co.Get($"/api/stock/serials/summary?itemId={item}")).GetProperty("onStock").GetInt32());
    }

    /// <summary>
    /// Inventory flow: the book quantity comes from posted stock (10 at 4 each). Counting 8 gives a
    /// shortage of 2, valued 2 × 4 = 8 and reported as −8.
    /// </summary>
    [Fact]
    public async Task AnInventoryWithAShortageClosesIntoAnAdjustment()
    {
        var co = await NewCompanyAsync();
        var wh = await WarehouseAsync(co);
        var item = await co.Id("/api/stock/items", Item("I1"));
        await PostedAsync(co, Move("Receipt", wh, new { stockItemId = item, quantity = 10, unitPrice = 4 }));

        var inv = await co.PostOk("/api/stock/inventories", new { asOf = Day, warehouseId = wh });
        var id = inv.GetProperty("id").GetString();
        var line = inv.GetProperty("lines")[0].GetProperty("id").GetString();
        // The inventory is created with its lines already filled from book stock, so the first
        // line is the single item received above.
        Assert.Equal(10m, inv.GetProperty("lines")[0].GetProperty("bookQuantity").GetDecimal());
        // Closing before any actual quantity is entered is rejected with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await co.Post($"/api/stock/inventories/{id}/close")).StatusCode);

        (await co.Http.PutAsJsonAsync($"/api/stock/inventories/{id}/lines/{line}", new { actualQuantity = 8 })).EnsureSuccessStatusCode();
        var closed = await co.PostOk($"/api/stock/inventories/{id}/close");
        Assert.True(closed.GetProperty("isClosed").GetBoolean());
        // Closing posts an adjustment movement, and stock drops from 10 to 8 to match the count.
        Assert.Equal(-8m, closed.GetProperty("differenceValue").GetDecimal());

        var adj = await co.Get($"/api/stock/movements/{closed.GetProperty("adjustmentMovementId").GetString()}");
        Assert.Equal("Posted", adj.GetProperty("status").GetString());
        Assert.Equal("InventoryShortage", adj.GetProperty("kind").GetString());
        Assert.Equal(8m, (await StateOf(co, item)).GetProperty("quantity").GetDecimal());
        // Zaúčtovaný rozdiel drží inventúru uzavretú.
        Assert.Equal(HttpStatusCode.Conflict, (await co.Post($"/api/stock/inventories/{id}/reopen")).StatusCode);
        // The kind query value is passed through as the API expects.
        await PdfAsync(co, $"/api/stock/inventories/{id}/pdf?kind=supis");
    }

    /// <summary>
    /// A closing through Day covers the receipt, so a new movement dated that day is refused with
    /// 409 until the closing is cancelled.
    /// </summary>
    [Fact]
    public async Task AStockClosingLocksItsDaysUntilItIsCancelled()
    {
        var co = await NewCompanyAsync();
        var wh = await WarehouseAsync(co);
        var item = await co.Id("/api/stock/items", Item("C1"));
        await PostedAsync(co, Move("Receipt", wh, new { stockItemId = item, quantity = 2, unitPrice = 5 }));

        var preview = await co.Get($"/api/stock/closings/preview?through={Day}");
        // The preview covers receipts through Day: 2 pieces at 5 give 10.
        Assert.Equal(10m, preview.GetProperty("receiptsValue").GetDecimal());
        // A closing date after today is rejected with 400, since Today plus one day is in the
        // future.
        Assert.Equal(HttpStatusCode.BadRequest,
            (await co.Post("/api/stock/closings", new { closedThrough = Today.AddDays(1).ToString("yyyy-MM-dd") })).StatusCode);
        var closing = await co.Id("/api/stock/closings", new { closedThrough = Day });

        // The lock applies at creation: the movement is never stored, so the later identical
        // request is new rather than a retry.
        var locked = await co.Post("/api/stock/movements", Move("Issue", wh, new { stockItemId = item, quantity = 1 }));
        Assert.Equal(HttpStatusCode.Conflict, locked.StatusCode);
        await co.PostOk($"/api/stock/closings/{closing}/cancel");
        await co.PostOk("/api/stock/movements", Move("Issue", wh, new { stockItemId = item, quantity = 1 }));
    }

    /// <summary>
    /// A default level with a 10% discount from price 1 turns the item's sale price of 20 into 18.
    /// It also becomes the effective level with no partner given.
    /// </summary>
    [Fact]
    public async Task APriceLevelDiscountsPriceOneForTheCompany()
    {
        var co = await NewCompanyAsync();
        var item = await co.Id("/api/stock/items", Item("P1", salePrice: 20));
        // A 150% discount is out of range and rejected with 400 before the valid level with the
        // same code is created.
        Assert.Equal(HttpStatusCode.BadRequest,
            (await co.Post("/api/price-levels", new { code = "VO", name = "Veľkoobchod", kind = "DiscountFromPrice1", percent = 150 })).StatusCode);
        var level = await co.Id("/api/price-levels", new { code = "VO", name = "Veľkoobchod", kind = "DiscountFromPrice1", percent = 10, isDefault = true });

        var prices = await co.Get($"/api/stock/items/{item}/prices");
        Assert.Equal(level, prices.GetProperty("effectivePriceLevelId").GetString());
        Assert.Equal(18m, prices.GetProperty("unitPrice").GetDecimal());
    }

    /// <summary>
    /// Valuables: 100 in and 40 out leave 60. The value of 360 works out to 6 per piece, a price
    /// taken from the "SL" type as set up for the company.
    /// </summary>
    [Fact]
    public async Task ValuablesKeepTheirStockAndPost()
    {
        var co = await NewCompanyAsync();
        // Looks up the type by code among the types the company already has; First throws if "SL"
        // is missing.
        var type = (await co.Get("/api/valuable-types")).EnumerateArray().First(t => t.GetProperty("code").GetString() == "SL")
            .GetProperty("id").GetString();
        // Passing post = true posts the movement as part of creation, with no separate post call.
        var @in = await co.PostOk("/api/valuables/movements", new { typeId = type, date = Day, direction = "In", quantity = 100, post = true });
        Assert.True(@in.GetProperty("isPosted").GetBoolean());
        // An outflow of 150 with only 100 on stock is rejected with 400 at creation.
        Assert.Equal(HttpStatusCode.BadRequest,
            (await co.Post("/api/valuables/movements", new { typeId = type, date = Day, direction = "Out", quantity = 150 })).StatusCode);
        var @out = await co.Id("/api/valuables/movements", new { typeId = type, date = Day, direction = "Out", quantity = 40 });
        Assert.Equal("527.000", (await co.PostOk($"/api/valuables/movements/{@out}/post")).GetProperty("counterAccount").GetString());

        var stock = (await co.Get("/api/valuables/stock")).EnumerateArray().First(t => t.GetProperty("typeId").GetString() == type);
        Assert.Equal(60m, stock.GetProperty("quantity").GetDecimal());
        Assert.Equal(360m, stock.GetProperty("value").GetDecimal());
    }

    /// <summary>
    /// Two delivery notes of 1 and 2 pieces at 10 are gathered into one goods list, then invoiced
    /// and issued in the same call.
    /// </summary>
    [Fact]
    public async Task AGoodsListOfTwoDeliveryNotesBecomesOneInvoice()
    {
        var co = await NewCompanyAsync();
        var partner = await PartnerAsync(co);
        var item = await co.Id("/api/stock/items", Item("G1"));
        await co.PostOk("/api/documents", Doc("DeliveryNote", partner, item, 1, 10));
        await co.PostOk("/api/documents", Doc("DeliveryNote", partner, item, 2, 10));

        // The list picks up the partner's delivery notes dated within from..to, here the single
        // day Day.
        var list = await co.PostOk("/api/goods-lists/from-delivery-notes", new { partnerId = partner, from = Day, to = Day });
        var id = list.GetProperty("id").GetString();
        Assert.Equal(2, list.GetProperty("lineCount").GetInt32());
        var invoiced = await co.PostOk($"/api/goods-lists/{id}/invoice", new { issue = true });
        Assert.Equal("Invoiced", invoiced.GetProperty("status").GetString());

        var invoice = await co.Get($"/api/documents/{invoiced.GetProperty("invoiceId").GetString()}");
        Assert.Equal("IssuedInvoice", invoice.GetProperty("type").GetString());
        // Net 30 plus 23% VAT of 6.9 gives 36.9. The invoice keeps one line per delivery-note
        // line, hence two items.
        Assert.Equal(36.9m, invoice.GetProperty("totalGross").GetDecimal());
        Assert.Equal(2, invoice.GetProperty("items").GetArrayLength());
        // Every delivery note of the partner must now show this list's number, marking it as
        // taken.
        Assert.All((await co.Get($"/api/goods-lists/delivery-notes?partnerId={partner}")).EnumerateArray(),
            n => Assert.Equal(list.GetProperty("number").GetString(), n.GetProperty("goodsListNumber").GetString()));
        // S vystavenou faktúrou sa súpiska neotvorí.
        Assert.Equal(HttpStatusCode.Conflict, (await co.Post($"/api/goods-lists/{id}/reopen")).StatusCode);
        await PdfAsync(co, $"/api/goods-lists/{id}/pdf");
    }

    /// <summary>
    /// A job order with a zero-quantity line is rejected with 400. The valid one is invoiced once,
    /// and both print sheets render.
    /// </summary>
    [Fact]
    public async Task AJobOrderIsInvoicedOnceAndPrintsBothSheets()
    {
        var co = await NewCompanyAsync();
        var partner = await PartnerAsync(co);
        var bad = await co.Post("/api/job-orders", new { receivedAt = Day, partnerId = partner, subjectDescription = "Kosačka", defect = "neštartuje",
            lines = new[] { new { kind = "Labour", description = "Oprava", quantity = 0, unit = "hod", unitPrice = 30, vatRateCode = "23" } } });
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        var id = await co.Id("/api/job-orders", new { receivedAt = Day, partnerId = partner, subjectDescription = "Kosačka", defect = "neštartuje",
            lines = new[] { new { kind = "Labour", description = "Oprava", quantity = 2, unit = "hod", unitPrice = 30, vatRateCode = "23" } } });

        // Invoicing with issue = true also completes the order.
        var order = await co.PostOk($"/api/job-orders/{id}/invoice", new { issue = true });
        Assert.Equal("Completed", order.GetProperty("status").GetString());
        var invoice = await co.Get($"/api/documents/{order.GetProperty("invoiceId").GetString()}");
        // Two hours at 30 give 60 net; with 23% VAT the total is 73.8.
        Assert.Equal(73.8m, invoice.GetProperty("totalGross").GetDecimal());
        // A second invoice call hits 409 because the order already has its invoice.
        Assert.Equal(HttpStatusCode.Conflict, (await co.Post($"/api/job-orders/{id}/invoice")).StatusCode);
        await PdfAsync(co, $"/api/job-orders/{id}/order.pdf");
        await PdfAsync(co, $"/api/job-orders/{id}/settlement.pdf");
    }

    /// <summary>
    /// A complaint tied to an issued invoice can be resolved only through a credit note, and only
    /// one credit note is allowed.
    /// </summary>
    [Fact]
    public async Task AComplaintGetsOneCreditNoteAndIsResolved()
    {
        var co = await NewCompanyAsync();
        var partner = await PartnerAsync(co);
        var item = await co.Id("/api/stock/items", Item("R1"));
        // The source invoice is created and then issued, so the complaint refers to an issued
        // document.
        var invoice = await co.Id("/api/documents", Doc("IssuedInvoice", partner, item, 1, 10));
        await co.PostOk($"/api/documents/{invoice}/issue");

        // Empty item description and reason make the complaint invalid (400).
        Assert.Equal(HttpStatusCode.BadRequest,
            (await co.Post("/api/complaints", new { receivedAt = Day, partnerId = partner, itemDescription = "", reason = "" })).StatusCode);
        var id = await co.Id("/api/complaints", new { receivedAt = Day, partnerId = partner, itemDescription = "Tovar", reason = "rozbité",
            sourceDocumentId = invoice, stockItemId = item });
        // Setting the status to Resolved directly is refused with 400 while no credit note exists.
        Assert.Equal(HttpStatusCode.BadRequest, (await co.Post($"/api/complaints/{id}/status", new { status = "Resolved" })).StatusCode);

        // One call creates the credit note and marks the complaint resolved with a refund, so no
        // separate status change is needed.
        var resolved = await co.PostOk($"/api/complaints/{id}/credit-note");
        Assert.Equal("Resolved", resolved.GetProperty("status").GetString());
        Assert.Equal("Refund", resolved.GetProperty("resolution").GetString());
        var credit = await co.Get($"/api/documents/{resolved.GetProperty("creditNoteId").GetString()}");
        Assert.Equal("CreditNote", credit.GetProperty("type").GetString());
        Assert.Equal(HttpStatusCode.Conflict, (await co.Post($"/api/complaints/{id}/credit-note")).StatusCode);
        await PdfAsync(co, $"/api/complaints/{id}/protocol.pdf");
    }

    /// <summary>
    /// Retail sale: two stock items plus one free-text line are paid in cash. The sale issues stock
    /// from 5 down to 3 and prints on an 80 mm roll.
    /// </summary>
    [Fact]
    public async Task ARetailSaleIssuesStockAndPrintsItsReceiptOnARoll()
    {
        var co = await NewCompanyAsync();
        var wh = await WarehouseAsync(co);
        var register = (await co.Get("/api/cash-registers"))[0].GetProperty("id").GetString();
        var item = await co.Id("/api/stock/items", Item("K1", salePrice: 20));
        await PostedAsync(co, Move("Receipt", wh, new { stockItemId = item, quantity = 5, unitPrice = 10 }));

        // The first line takes its price from the stock item. The second has no stockItemId, so it
        // needs its own description, price and VAT code.
        var lines = new object[] { new { stockItemId = item, quantity = 2 }, new { description = "Káva", quantity = 1, unitPrice = 1.5m, vatRateCode = "19" } };
        // Receiving 50 in cash is less than the 51 total, so the sale is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest,
            (await co.Post("/api/retail/sales", new { cashRegisterId = register, lines, payment = new { kind = "Cash", received = 50 } })).StatusCode);
        var sale = await co.PostOk("/api/retail/sales", new { cashRegisterId = register, lines, payment = new { kind = "Cash", received = 60 } });
        Assert.Equal(51m, sale.GetProperty("totalGross").GetDecimal());
        // Change is the amount received minus the total: 60 − 51 = 9.
        Assert.Equal(9m, sale.GetProperty("change").GetDecimal());
        Assert.Equal(3m, (await StateOf(co, item)).GetProperty("quantity").GetDecimal());

        var pdf = Encoding.Latin1.GetString(await PdfAsync(co, $"/api/retail/sales/{sale.GetProperty("id").GetString()}/pdf"));
        // 226.77 points is 80 mm at 72 points per inch (80 / 25.4 × 72), the page width of a
        // receipt roll.
        Assert.Contains("MediaBox[0 0 226.77", pdf); // 80 mm
        var day = await co.Get("/api/retail/daily-summary");
        Assert.Equal(1, day.GetProperty("count").GetInt32());
        Assert.Equal(51m, day.GetProperty("totalGross").GetDecimal());
    }

    /// <summary>
    /// A retail sale without an attached eKasa receipt counts as missing. Attaching one by hand
    /// moves it to the "with receipt id" count and into the export.
    /// </summary>
    [Fact]
    public async Task AnEkasaReceiptIsRecordedByHandAndExported()
    {
        var co = await NewCompanyAsync();
        var register = (await co.Get("/api/cash-registers"))[0].GetProperty("id").GetString();
        // This request has both a short code and no cashRegisterId, so the 400 does not pin down
        // which one fails.
        Assert.Equal(HttpStatusCode.BadRequest,
            (await co.Post("/api/ekasa/registers", new { code = "EK1", name = "Predajňa", kind = "Orp" })).StatusCode);
        var ekasa = await co.Id("/api/ekasa/registers", new { code = "88812345678900001", name = "Predajňa", kind = "Orp", cashRegisterId = register });
        // No payment is given here, and the sale is still accepted.
        var sale = await co.PostOk("/api/retail/sales", new { cashRegisterId = register,
            lines = new[] { new { description = "Káva", quantity = 1, unitPrice = 1.5m, vatRateCode = "19" } } });
        var doc = sale.GetProperty("documentId").GetString();

        // The sale's document has no eKasa receipt id yet, so it counts as missing.
        Assert.Equal(1, (await co.Get("/api/ekasa/receipts/summary")).GetProperty("missing").GetInt32());
        await co.PostOk($"/api/ekasa/receipts/{doc}", new { ekasaRegisterId = ekasa, ekasaReceiptId = "O-7D4A1B2C3D4E5F60718293A4B5C6D7E8", ekasaPaidBy = "Cash" });
        var summary = await co.Get("/api/ekasa/receipts/summary");
        Assert.Equal(1, summary.GetProperty("withReceiptId").GetInt32());
        Assert.Equal(0, summary.GetProperty("missing").GetInt32());
        // The export is read as plain text and only checked for containing the attached receipt
        // id.
        Assert.Contains("O-7D4A1B2C3D4E5F60718293A4B5C6D7E8", await co.Http.GetStringAsync("/api/ekasa/receipts/export"));
    }

    /// <summary>
    /// Receiving a received invoice into stock needs the invoice issued first and works once. Ten
    /// pieces at 11 give an average price of 11.
    /// </summary>
    [Fact]
    public async Task AReceivedInvoiceIsReceivedIntoStockOnce()
    {
        var co = await NewCompanyAsync();
        var partner = await PartnerAsync(co);
        var item = await co.Id("/api/stock/items", Item("D1"));
        var doc = await co.Id("/api/documents", Doc("ReceivedInvoice", partner, item, 10, 11));
        // A draft invoice cannot be received into stock, which gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await co.Post($"/api/documents/{doc}/stock-receipt")).StatusCode); // rozpracovaná
        await co.PostOk($"/api/documents/{doc}/issue");

        // The stock receipt comes back already posted, so stock changes without a separate post
        // call.
        var receipt = await co.PostOk($"/api/documents/{doc}/stock-receipt");
        Assert.Equal("Posted", receipt.GetProperty("status").GetString());
        // A second receipt from the same invoice is refused with 409.
        Assert.Equal(HttpStatusCode.Conflict, (await co.Post($"/api/documents/{doc}/stock-receipt")).StatusCode);
        var row = await StateOf(co, item);
        Assert.Equal(10m, row.GetProperty("quantity").GetDecimal());
        Assert.Equal(11m, row.GetProperty("avgPrice").GetDecimal());
    }
}
