/*
 * Drives the running API over HTTP. CompanyAsync logs in, creates a new VAT-paying company under
 * the ico it is given, and returns a client whose headers carry the bearer token and the company
 * id, so each test starts its own numbering at 0001. Builders shape the request bodies, and Ok and
 * Fails check the status and return the JSON body. PdfText and MailTo read the produced PDF and
 * e-mail from outside the API. All dates fall in the current year, which the expected numbers such
 * as FV{Y}0001 also embed.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Briremex.Tests.Api;

namespace Briremex.Tests.Documents;

/// <summary>Documents and what hangs on them — numbering, posting, payments, the PDF, e-mail, UBL, reminders,
/// payment orders, instalment plans, offsets — through the program as it starts, each test in a company of its own.</summary>
[Collection("api")]
public sealed class DocumentsTests(ApiFixture api)
{
    /// <summary>
    /// Read once per test run, so every date and every expected number uses the same year.
    /// </summary>
    private static readonly int Y = DateTime.Today.Year;
    private static string D(int month, int day) => new DateOnly(Y, month, day).ToString("yyyy-MM-dd");

    /// <summary>
    /// Each test passes a different ico, so its documents start from a clean numbering and do not
    /// meet those of other tests sharing the fixture.
    /// </summary>
    private async Task<HttpClient> CompanyAsync(string ico, string name = "Test Doklady s.r.o.")
    {
        var c = api.Factory.CreateClient();
        var login = await c.PostAsJsonAsync("/api/auth/login", new { email = "admin@briremex.example", password = "Admin123!" });
        var token = (await Ok(login)).GetProperty("token").GetString();
        c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var co = await Ok(await c.PostAsJsonAsync("/api/companies", new
        {
            name, ico, dic = "20" + ico, icDph = "SK20" + ico, street = "Nová 2", city = "Nitra", zip = "94901",
            country = "SK", iban = "SK3112000000198742637541", isVatPayer = true,
        }));
        // Every later request goes to this company through the header.
        c.DefaultRequestHeaders.Add("X-Company-Id", co.GetProperty("id").GetString());
        return c;
    }

    /// <summary>
    /// An empty body returns a default JsonElement; Clone lets the element outlive the parsed
    /// JsonDocument.
    /// </summary>
    private static async Task<JsonElement> Ok(HttpResponseMessage r)
    {
        var text = await r.Content.ReadAsStringAsync();
        Assert.True(r.IsSuccessStatusCode, $"{(int)r.StatusCode}: {text}");
        return text.Length == 0 ? default : JsonDocument.Parse(text).RootElement.Clone();
    }

    /// <summary>
    /// The status must match exactly, and the body must be JSON, since it is parsed to let callers
    /// read fields such as code or detail.
    /// </summary>
    private static async Task<JsonElement> Fails(HttpResponseMessage r, HttpStatusCode status)
    {
        var text = await r.Content.ReadAsStringAsync();
        Assert.True(r.StatusCode == status, $"{(int)r.StatusCode}: {text}");
        return JsonDocument.Parse(text).RootElement.Clone();
    }

    private static async Task<string> PartnerAsync(HttpClient c, string code, string ico, string iban, string email = "odb@example.sk") =>
        (await Ok(await c.PostAsJsonAsync("/api/partners", new
        {
            code, name = code == "D" ? "Dodávateľ Košice a.s." : "Odberateľ Žilina s.r.o.", ico, dic = "20" + ico,
            icDph = "SK20" + ico, street = "Hlavná 1", city = "Žilina", zip = "01001", country = "SK", email, phone = "",
            iban, defaultDueDays = 14, note = "", isActive = true,
        }))).GetProperty("id").GetString()!;

    /// <summary>
    /// Two lines net 2 × 100 + 1 × 50 = 250; with VAT codes 23 and 5 the tests expect VAT of 46 and
    /// 2.5, a gross of 298.5.
    /// </summary>
    private static object Invoice(string partnerId, string type = "IssuedInvoice", string? orderNumber = null, int day = 10) => new
    {
        type, number = "", partnerId, issueDate = D(1, day), dueDate = D(1, 24), taxDate = D(1, day), currency = "EUR",
        paymentMethod = "Transfer", orderNumber,
        items = new object[]
        {
            new { lineNo = 1, description = "Konzultácia – účtovníctvo", quantity = 2, unit = "hod", unitPrice = 100, vatRateCode = "23", discountPercent = 0, accountNumber = "602.000" },
            new { lineNo = 2, description = "Kniha Účtovníctvo ľahko", quantity = 1, unit = "ks", unitPrice = 50, vatRateCode = "5", discountPercent = 0, accountNumber = "604.000" },
        },
    };

    /// <summary>
    /// The variable symbol is 77000 followed by n, so n = 1 gives 770001, which the pain.001 export
    /// later names as /VS770001. Code 23 on a net of 100 is expected to give 123.
    /// </summary>
    private static object Received(string partnerId, int n, decimal net) => new
    {
        type = "ReceivedInvoice", number = "", externalNumber = $"DOD-{n}", variableSymbol = $"77000{n}", partnerId,
        issueDate = D(1, n), dueDate = D(1, 10 + n), taxDate = D(1, n), receivedDate = D(1, n), currency = "EUR",
        paymentMethod = "Transfer",
        items = new[] { new { lineNo = 1, description = $"Materiál {n}", quantity = 1, unit = "ks", unitPrice = net, vatRateCode = "23", discountPercent = 0, accountNumber = "501.000" } },
    };

    /// <summary>
    /// Documents are created issued by default; tests pass "?post=true" to also post them.
    /// </summary>
    private static async Task<JsonElement> CreateAsync(HttpClient c, object input, string query = "?issue=true") =>
        await Ok(await c.PostAsJsonAsync("/api/documents" + query, input));

    private static string Id(JsonElement e) => e.GetProperty("id").GetString()!;

    /// <summary>
    /// Reads up to 100 journal entries and needs exactly one entry tied to the document with that
    /// description prefix; Single throws on none or on several.
    /// </summary>
    private static async Task<JsonElement> EntryOfAsync(HttpClient c, string documentId)
    {
        var journal = await Ok(await c.GetAsync("/api/journal?pageSize=100"));
        return journal.GetProperty("items").EnumerateArray().Single(e => e.GetProperty("documentId").GetString() == documentId
            && e.GetProperty("description").GetString()!.StartsWith("Faktúra"));
    }

    [Fact]
    public async Task AnIssuedInvoiceWithTwoVatRatesIsNumberedAndPostsBalancedLinesByThePostingRules()
    {
        var c = await CompanyAsync("51000001");
        var doc = await CreateAsync(c, Invoice(await PartnerAsync(c, "P", "36123456", "")), "?post=true");

        // The first issued invoice of the year gets 0001 in this fresh company.
        Assert.Equal($"FV{Y}0001", doc.GetProperty("number").GetString());
        Assert.Equal("Posted", doc.GetProperty("status").GetString());
        var lines = (await EntryOfAsync(c, Id(doc))).GetProperty("lines").EnumerateArray()
            .Select(l => (l.GetProperty("accountNumber").GetString(), l.GetProperty("debit").GetDecimal(), l.GetProperty("credit").GetDecimal())).ToList();
        // The debit side is the gross 298.5, credited against the two VAT amounts and, per the
        // last assert, revenue lines that balance it.
        Assert.Contains(("311.000", 298.5m, 0m), lines);
        Assert.Contains(("343.000", 0m, 46m), lines);
        Assert.Contains(("343.000", 0m, 2.5m), lines);
        Assert.Equal(lines.Sum(l => l.Item2), lines.Sum(l => l.Item3));

        var next = await CreateAsync(c, Invoice(doc.GetProperty("partnerId").GetString()!));
        Assert.Equal($"FV{Y}0002", next.GetProperty("number").GetString());
    }

    [Fact]
    public async Task APartialPaymentLeavesTheOpenAmountAndTheRestPaysTheInvoice()
    {
        var c = await CompanyAsync("51000002");
        var doc = await CreateAsync(c, Invoice(await PartnerAsync(c, "P", "36123456", "")), "?post=true");
        var id = Id(doc);

        // A zero amount is refused before any payment is stored.
        await Fails(await c.PostAsJsonAsync($"/api/documents/{id}/payments", new { date = D(1, 20), amount = 0, method = "Transfer" }), HttpStatusCode.BadRequest);
        var part = await Ok(await c.PostAsJsonAsync($"/api/documents/{id}/payments", new { date = D(1, 20), amount = 100, method = "Transfer" }));
        Assert.Equal(100m, part.GetProperty("paidAmount").GetDecimal());
        Assert.Equal("Posted", part.GetProperty("status").GetString());

        // 298.5 − 100 already paid leaves 198.5, so this cash payment settles the invoice and
        // creates the first cash receipt.
        var cash = await Ok(await c.PostAsJsonAsync($"/api/documents/{id}/pay-by-cash", new { date = D(1, 21), amount = 198.5 }));
        Assert.Equal("Paid", cash.GetProperty("document").GetProperty("status").GetString());
        Assert.Equal($"BV{Y}0001", cash.GetProperty("cashDocument").GetProperty("number").GetString());

        // the cash payment reversed on a date of its own: the receipt's storno is dated then
        var paid = cash.GetProperty("document").GetProperty("payments").EnumerateArray().Single(p => p.GetProperty("method").GetString() == "Cash");
        // Removing the cash payment brings the paid amount back to 100 and the status back to
        // Posted, and its storno entry takes the date passed in the query.
        var reversed = await Ok(await c.DeleteAsync($"/api/documents/{id}/payments/{paid.GetProperty("id").GetString()}?date={D(1, 25)}"));
        Assert.Equal((100m, "Posted"), (reversed.GetProperty("paidAmount").GetDecimal(), reversed.GetProperty("status").GetString()));
        var journal = await Ok(await c.GetAsync("/api/journal?pageSize=100"));
        Assert.Equal(D(1, 25), journal.GetProperty("items").EnumerateArray()
            .Single(e => e.GetProperty("description").GetString() == $"Storno BV{Y}0001").GetProperty("date").GetString());
    }

    [Fact]
    public async Task ThePdfShowsTheNumberItemsTotalsAndThePayBySquareCode()
    {
        var c = await CompanyAsync("51000003");
        var doc = await CreateAsync(c, Invoice(await PartnerAsync(c, "P", "36123456", "")));

        var r = await c.GetAsync($"/api/documents/{Id(doc)}/pdf");
        Assert.Equal("application/pdf", r.Content.Headers.ContentType?.MediaType);
        // The PDF is checked through its extracted text, so amounts appear in the document's own
        // format, such as "298,50 €".
        var text = PdfText(await r.Content.ReadAsByteArrayAsync());
        Assert.Contains($"Číslo: FV{Y}0001", text);
        Assert.Contains("Konzultácia – účtovníctvo", text);
        Assert.Contains("Kniha Účtovníctvo ľahko", text);
        Assert.Contains("298,50 €", text);
        Assert.Contains("QR platba – PAY by square", text);
        // The variable symbol is expected to be the year followed by the four-digit sequence of
        // FV{Y}0001.
        Assert.Contains($"VS {Y}0001", text);
        Assert.Contains("strana 1 / 1", text);
    }

    /// <summary>
    /// Writes the bytes to a temporary file and runs the pdftotext tool on it, which must be on the
    /// PATH; "-" sends the text to standard output.
    /// </summary>
    internal static string PdfText(byte[] pdf)
    {
        var file = Path.GetTempFileName();
        File.WriteAllBytes(file, pdf);
        try
        {
            using var p = Process.Start(new ProcessStartInfo("pdftotext", ["-layout", file, "-"]) { RedirectStandardOutput = true })!;
            // Standard output is read to the end before WaitForExit, so the child never blocks on
            // a full pipe.
            var text = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return text;
        }
        finally { File.Delete(file); }
    }

    [Fact]
    public async Task ADocumentIsMailedWithItsPdfAndABadAddressIsRefused()
    {
        var c = await CompanyAsync("51000004");
        var doc = await CreateAsync(c, Invoice(await PartnerAsync(c, "P", "36123456", "", "faktury@odberatel.example")));
        var id = Id(doc);

        var draft = await Ok(await c.GetAsync($"/api/documents/{id}/email-draft"));
        Assert.Equal("faktury@odberatel.example", draft.GetProperty("to").GetString());
        // An address that is not an e-mail address is refused with 400 before any send is
        // attempted.
        await Fails(await c.PostAsJsonAsync($"/api/documents/{id}/email", new { to = "nie-je-adresa" }), HttpStatusCode.BadRequest);
        var log = await Ok(await c.PostAsJsonAsync($"/api/documents/{id}/email", new { to = "faktury@odberatel.example" }));
        Assert.Equal("Sent", log.GetProperty("status").GetString());

        var mail = MailTo("faktury@odberatel.example");
        Assert.Contains($"FV{Y}0001", mail.Subject);
        var pdf = Assert.Single(mail.Attachments.OfType<MimeKit.MimePart>());
        Assert.Equal($"FV{Y}0001.pdf", pdf.FileName);
        Assert.Single((await Ok(await c.GetAsync($"/api/documents/{id}/emails"))).EnumerateArray());
    }

    /// <summary>
    /// Polls the fixture's mail/new directory up to 50 times at 100 ms, about five seconds, loading
    /// each file as a MIME message and returning the first one addressed to the given recipient;
    /// otherwise it throws.
    /// </summary>
    private MimeKit.MimeMessage MailTo(string to)
    {
        for (var i = 0; i < 50; i++)
        {
            foreach (var file in new DirectoryInfo(Path.Combine(api.Dir, "mail", "new")).GetFiles())
            {
                var m = MimeKit.MimeMessage.Load(file.FullName);
                if (m.To.Mailboxes.Any(x => x.Address == to)) return m;
            }
            Thread.Sleep(100);
        }
        throw new InvalidOperationException("no mail to " + to);
    }

    [Fact]
    public async Task TheUblExportPassesItsRulesAndImportsBackAsAReceivedDraft()
    {
        var seller = await CompanyAsync("51000005", "Predajca s.r.o.");
        var partner = await PartnerAsync(seller, "P", "51000015", "");
        var without = await CreateAsync(seller, Invoice(partner));
        // Without an order number the export is refused with the einvoice_incomplete code,
        // although that invoice still took number 0001.
        var incomplete = await Fails(await seller.GetAsync($"/api/einvoice/documents/{Id(without)}/ubl"), HttpStatusCode.BadRequest);
        Assert.Equal("einvoice_incomplete", incomplete.GetProperty("code").GetString());

        // This second invoice is therefore numbered 0002, which the XML and the import both carry.
        var doc = await CreateAsync(seller, Invoice(partner, orderNumber: "OBJ-7"));
        var r = await seller.GetAsync($"/api/einvoice/documents/{Id(doc)}/ubl");
        var xml = await r.Content.ReadAsByteArrayAsync();
        Assert.True(r.IsSuccessStatusCode, System.Text.Encoding.UTF8.GetString(xml));
        Assert.Contains($"<cbc:ID>FV{Y}0002</cbc:ID>", System.Text.Encoding.UTF8.GetString(xml));

        // The buyer company is created with the partner's ico, so the imported invoice names this
        // company as its customer.
        var buyer = await CompanyAsync("51000015", "Odberateľ Žilina s.r.o.");
        var upload = new MultipartFormDataContent { { new ByteArrayContent(xml), "file", "faktura.xml" } };
        var imported = await Ok(await buyer.PostAsync("/api/einvoice/received", upload));
        Assert.Equal("ReceivedInvoice", imported.GetProperty("type").GetString());
        Assert.Equal($"FV{Y}0002", imported.GetProperty("supplierDocumentNumber").GetString());
        Assert.Equal(298.5m, imported.GetProperty("totalGross").GetDecimal());
        // The import reports no warnings, and the draft it makes keeps both lines.
        Assert.Empty(imported.GetProperty("warnings").EnumerateArray());
        var draft = await Ok(await buyer.GetAsync($"/api/documents/{imported.GetProperty("documentId").GetString()}"));
        Assert.Equal("Draft", draft.GetProperty("status").GetString());
        Assert.Equal(2, draft.GetProperty("items").GetArrayLength());

        var again = new MultipartFormDataContent { { new ByteArrayContent(xml), "file", "faktura.xml" } };
        // Importing the same file a second time is refused with 409.
        await Fails(await buyer.PostAsync("/api/einvoice/received", again), HttpStatusCode.Conflict);
    }

    [Fact]
    public async Task ARemindersNamesTheOverdueInvoiceAndOnlyTheThirdLevelGivesAPenaltyInvoice()
    {
        var c = await CompanyAsync("51000006");
        var partner = await PartnerAsync(c, "P", "36123456", "");
        var doc = await CreateAsync(c, Invoice(partner));
        // The last day of the year leaves the January invoice overdue, so it is a candidate with
        // outstanding 298.5 and positive interest.
        var asOf = D(12, 31);

        var candidates = await Ok(await c.GetAsync($"/api/reminders/candidates?asOf={asOf}"));
        var open = candidates.GetProperty("partners")[0].GetProperty("documents")[0];
        Assert.Equal(298.5m, open.GetProperty("outstanding").GetDecimal());
        Assert.True(open.GetProperty("interest").GetDecimal() > 0);

        var first = await Ok(await c.PostAsJsonAsync("/api/reminders", new { partnerId = partner, level = 1, asOf, documentIds = new[] { Id(doc) } }));
        Assert.Equal($"RE{Y}0001", first.GetProperty("number").GetString());
        // The reminder's due date is seven days after the asOf date.
        Assert.Equal(new DateOnly(Y, 12, 31).AddDays(7).ToString("yyyy-MM-dd"), first.GetProperty("dueDate").GetString());
        var pdf = PdfText(await (await c.GetAsync($"/api/reminders/{Id(first)}/pdf")).Content.ReadAsByteArrayAsync());
        Assert.Contains($"FV{Y}0001", pdf);
        // A penalty invoice is refused for a first-level reminder.
        await Fails(await c.PostAsync($"/api/reminders/{Id(first)}/penalty-invoice", null), HttpStatusCode.BadRequest);
        await Ok(await c.PostAsJsonAsync($"/api/reminders/{Id(first)}/email", new { to = "upomienky@odberatel.example" }));
        Assert.Equal($"RE{Y}0001.pdf", MailTo("upomienky@odberatel.example").Attachments.OfType<MimeKit.MimePart>().Single().FileName);

        var third = await Ok(await c.PostAsJsonAsync("/api/reminders", new { partnerId = partner, level = 3, asOf, documentIds = new[] { Id(doc) } }));
        var penalty = await Ok(await c.PostAsync($"/api/reminders/{Id(third)}/penalty-invoice", null));
        // The penalty invoice's gross equals the interest on the third-level reminder, and a
        // second request for the same reminder gives 409.
        Assert.Equal(third.GetProperty("interest").GetDecimal(), penalty.GetProperty("totalGross").GetDecimal());
        await Fails(await c.PostAsync($"/api/reminders/{Id(third)}/penalty-invoice", null), HttpStatusCode.Conflict);
    }

    [Fact]
    public async Task APaymentOrderForTwoOpenReceivedInvoicesExportsPain001NamingBoth()
    {
        var c = await CompanyAsync("51000007");
        var supplier = await PartnerAsync(c, "D", "31234567", "SK3302000000000000012351");
        await CreateAsync(c, Received(supplier, 1, 100), "?post=true");
        await CreateAsync(c, Received(supplier, 2, 200), "?post=true");
        var bank = (await Ok(await c.GetAsync("/api/bank/accounts")))[0].GetProperty("id").GetString();

        // With both invoices due in January, a suggestion as of February 1 lists both as open.
        var suggestion = await Ok(await c.GetAsync($"/api/payment-orders/suggest?asOf={D(2, 1)}"));
        var lines = suggestion.GetProperty("lines").EnumerateArray().Select(l => new
        {
            documentId = l.GetProperty("documentId").GetString(), partnerName = l.GetProperty("partnerName").GetString(),
            iban = l.GetProperty("iban").GetString(), bic = (string?)null, amount = l.GetProperty("amount").GetDecimal(),
            variableSymbol = l.GetProperty("variableSymbol").GetString(), message = l.GetProperty("message").GetString(),
        }).ToList();
        Assert.Equal(2, lines.Count);

        // The lines are copied with a changed IBAN; the order is refused with 400, so the IBAN is
        // validated when the order is stored.
        var bad = lines.Select(l => l with { iban = "SK3302000000000000012352" }).ToList();
        await Fails(await c.PostAsJsonAsync("/api/payment-orders", new { bankAccountId = bank, date = D(2, 1), dueDate = D(2, 2), note = "", lines = bad }), HttpStatusCode.BadRequest);
        var order = await Ok(await c.PostAsJsonAsync("/api/payment-orders", new { bankAccountId = bank, date = D(2, 1), dueDate = D(2, 2), note = "", lines }));
        var id = Id(order);

        var xml = await (await c.GetAsync($"/api/payment-orders/{id}/sepa")).Content.ReadAsStringAsync();
        var pain = System.Xml.Linq.XDocument.Parse(xml);
        System.Xml.Linq.XNamespace ns = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03";
        Assert.Equal("2", pain.Descendants(ns + "GrpHdr").Single().Element(ns + "NbOfTxs")!.Value);
        // 123 + 246 from the two received invoices gives the control sum 369.00.
        Assert.Equal("369.00", pain.Descendants(ns + "GrpHdr").Single().Element(ns + "CtrlSum")!.Value);
        Assert.Equal(["/VS770001", "/VS770002"], pain.Descendants(ns + "EndToEndId").Select(e => e.Value).ToArray());
        // Fetching the SEPA file marks the order Exported, after which an update is refused with
        // 409.
        Assert.Equal("Exported", (await Ok(await c.GetAsync($"/api/payment-orders/{id}"))).GetProperty("status").GetString());
        await Fails(await c.PutAsJsonAsync($"/api/payment-orders/{id}", new { bankAccountId = bank, date = D(2, 1), dueDate = D(2, 2), note = "", lines }), HttpStatusCode.Conflict);
    }

    [Fact]
    public async Task AnInstalmentIsPostedAndPaidAndAPaidOneCannotBeUnposted()
    {
        var c = await CompanyAsync("51000008");
        var supplier = await PartnerAsync(c, "D", "31234567", "");
        var plan = await Ok(await c.PostAsJsonAsync("/api/instalment-plans", new
        {
            number = "", name = "Leasing auta", partnerId = supplier, kind = "Leasing", contractNumber = "L-77",
            totalPrincipal = 1000, interestTotal = 60, vatTotal = 230, startDate = D(2, 15), count = 3,
        }));
        var id = Id(plan);
        // 1000 split three ways gives 333.33 twice, and the last instalment takes the remainder,
        // 333.34.
        Assert.Equal([333.33m, 333.33m, 333.34m], plan.GetProperty("instalments").EnumerateArray().Select(i => i.GetProperty("principal").GetDecimal()).ToArray());

        var posted = await Ok(await c.PostAsJsonAsync($"/api/instalment-plans/{id}/instalments/1/post", new { }));
        Assert.Equal(1, posted.GetProperty("postedCount").GetInt32());
        // The request with moneyAccount "22" is refused with 400, while the one without it is
        // accepted.
        await Fails(await c.PostAsJsonAsync($"/api/instalment-plans/{id}/instalments/1/pay", new { date = D(2, 16), book = true, moneyAccount = "22" }), HttpStatusCode.BadRequest);
        var paid = await Ok(await c.PostAsJsonAsync($"/api/instalment-plans/{id}/instalments/1/pay", new { date = D(2, 16), book = true }));
        // The whole plan is 1000 + 60 + 230 = 1290, a third of it is 430, so after paying the
        // first instalment 860 remains.
        Assert.Equal(860m, paid.GetProperty("remaining").GetDecimal());
        // Once paid, the instalment cannot be unposted, and the request is refused with 409.
        await Fails(await c.PostAsJsonAsync($"/api/instalment-plans/{id}/instalments/1/unpost", new { }), HttpStatusCode.Conflict);

        var journal = await Ok(await c.GetAsync("/api/journal?pageSize=100"));
        var entry = journal.GetProperty("items").EnumerateArray().Single(e => e.GetProperty("description").GetString()!.Contains("Splátka 1/3"));
        // The posted instalment's journal entry is 430 on each side.
        Assert.Equal(430m, entry.GetProperty("totalDebit").GetDecimal());
        Assert.Equal(430m, entry.GetProperty("totalCredit").GetDecimal());
    }

    [Fact]
    public async Task AnOffsetAgreementSettlesTheSmallerSideOnBothDocuments()
    {
        var c = await CompanyAsync("51000009");
        var partner = await PartnerAsync(c, "P", "36123456", "SK6807200002891987426353");
        var issued = await CreateAsync(c, Invoice(partner), "?post=true");
        var received = await CreateAsync(c, Received(partner, 1, 100), "?post=true");

        var offset = await Ok(await c.PostAsJsonAsync("/api/offset-agreements", new
        {
            date = D(3, 1), partnerId = partner, lines = new[] { new { documentId = Id(issued) }, new { documentId = Id(received) } },
        }));
        // The issued invoice is 298.5 and the received one 123, so the offset takes the smaller
        // amount, 123.
        Assert.Equal(123m, offset.GetProperty("total").GetDecimal());
        await Ok(await c.PostAsync($"/api/offset-agreements/{Id(offset)}/post", null));

        // The issued invoice is paid only by 123, while the received invoice is settled in full.
        Assert.Equal(123m, (await Ok(await c.GetAsync($"/api/documents/{Id(issued)}"))).GetProperty("paidAmount").GetDecimal());
        Assert.Equal("Paid", (await Ok(await c.GetAsync($"/api/documents/{Id(received)}"))).GetProperty("status").GetString());
        var pdf = PdfText(await (await c.GetAsync($"/api/offset-agreements/{Id(offset)}/pdf")).Content.ReadAsByteArrayAsync());
        Assert.Contains("Započítaná suma spolu: 123,00 €", pdf);
        // A posted offset agreement cannot be deleted; the request gives 409.
        await Fails(await c.DeleteAsync($"/api/offset-agreements/{Id(offset)}"), HttpStatusCode.Conflict);
    }

    [Fact]
    public async Task RenumberingPutsTheNumbersInDateOrderAndADryRunChangesNothing()
    {
        var c = await CompanyAsync("51000010");
        var partner = await PartnerAsync(c, "P", "36123456", "");
        var late = await CreateAsync(c, Invoice(partner));
        // Created second, the invoice dated the 5th takes 0002 although it is dated before the one
        // from the 10th.
        var early = await CreateAsync(c, Invoice(partner, day: 5));
        Assert.Equal($"FV{Y}0002", early.GetProperty("number").GetString());

        var dry = await Ok(await c.PostAsJsonAsync("/api/documents/renumber", new { documentType = "IssuedInvoice", year = Y, dryRun = true }));
        // The dry run reports both documents as changing, and the following read shows their
        // numbers untouched.
        Assert.Equal(2, dry.GetProperty("documentsChanged").GetInt32());
        Assert.Equal($"FV{Y}0002", (await Ok(await c.GetAsync($"/api/documents/{Id(early)}"))).GetProperty("number").GetString());

        await Ok(await c.PostAsJsonAsync("/api/documents/renumber", new { documentType = "IssuedInvoice", year = Y }));
        Assert.Equal($"FV{Y}0001", (await Ok(await c.GetAsync($"/api/documents/{Id(early)}"))).GetProperty("number").GetString());
        Assert.Equal($"FV{Y}0002", (await Ok(await c.GetAsync($"/api/documents/{Id(late)}"))).GetProperty("number").GetString());
    }

    [Fact]
    public async Task APaidProformaGivesATaxDocumentAndItsFinalInvoiceDeductsItOnce()
    {
        var c = await CompanyAsync("51000011");
        var partner = await PartnerAsync(c, "P", "36123456", "");
        var proforma = await CreateAsync(c, Invoice(partner, "IssuedProforma"));
        var id = Id(proforma);
        Assert.Equal($"PF{Y}0001", proforma.GetProperty("number").GetString());
        // Paying the proforma's full gross makes the payment a first tax document, numbered after
        // the proforma with /1.
        var paid = await Ok(await c.PostAsJsonAsync($"/api/documents/{id}/payments", new { date = D(1, 12), amount = 298.5, method = "Transfer" }));
        var payment = paid.GetProperty("payments")[0].GetProperty("id").GetString();

        var tax = PdfText(await (await c.GetAsync($"/api/documents/{id}/payments/{payment}/tax-document.pdf")).Content.ReadAsByteArrayAsync());
        Assert.Contains($"PF{Y}0001/1", tax);

        var final = await Ok(await c.PostAsync($"/api/documents/{id}/final-invoice", null));
        // The final invoice holds four lines against the proforma's two and a zero gross, so the
        // paid advance is deducted in full; a second final invoice gives 409.
        Assert.Equal(0m, final.GetProperty("totalGross").GetDecimal());
        Assert.Equal(4, final.GetProperty("items").GetArrayLength());
        await Fails(await c.PostAsync($"/api/documents/{id}/final-invoice", null), HttpStatusCode.Conflict);
        var again = new
        {
            type = "IssuedInvoice", number = "", partnerId = partner, issueDate = D(1, 20), dueDate = D(1, 24), taxDate = D(1, 20),
            currency = "EUR", paymentMethod = "Transfer",
            items = new object[] { new { lineNo = 1, description = "Odpočet", quantity = 1, unit = "ks", unitPrice = -100, vatRateCode = "23", discountPercent = 0, advanceDocumentId = id } },
        };
        // Once the advance is fully deducted, a further deduction of 100 against it is refused
        // with 400.
        Assert.Contains("presahuje", (await Fails(await c.PostAsJsonAsync("/api/documents", again), HttpStatusCode.BadRequest)).GetProperty("detail").GetString());
    }

    [Fact]
    public async Task CopyLastAndBulkPostWorkOnTheLatestInvoiceAndSkipWhatIsPosted()
    {
        var c = await CompanyAsync("51000012");
        var first = await CreateAsync(c, Invoice(await PartnerAsync(c, "P", "36123456", "")), "?post=true");

        // The copy of the latest invoice gets the next number, 0002, and starts as a draft that
        // must be issued before it can be posted.
        var copy = await Ok(await c.PostAsJsonAsync("/api/documents/copy-last", new { type = "IssuedInvoice" }));
        Assert.Equal($"FV{Y}0002", copy.GetProperty("number").GetString());
        Assert.Equal("Draft", copy.GetProperty("status").GetString());
        await Ok(await c.PostAsync($"/api/documents/{Id(copy)}/issue", null));

        // Bulk posting posts the newly issued copy and lists the already posted first invoice as
        // skipped.
        var bulk = await Ok(await c.PostAsJsonAsync("/api/documents/bulk-post", new { ids = new[] { Id(first), Id(copy) } }));
        Assert.Equal(Id(copy), bulk.GetProperty("posted")[0].GetProperty("id").GetString());
        Assert.Equal(Id(first), bulk.GetProperty("skipped")[0].GetProperty("id").GetString());

        var cancelled = await Ok(await c.PostAsJsonAsync($"/api/documents/{Id(copy)}/cancel", new { date = D(1, 31) }));
        Assert.Equal("Cancelled", cancelled.GetProperty("status").GetString());
    }
}
