/*
 * Integration tests for support tickets, inbound support mail, the admin and superadmin endpoints,
 * the demo sandbox and client error reports, all driven through in-memory HTTP clients. Each test
 * instance lazily builds one host from the shared fixture's factory, with an inbound-mail secret,
 * no undo window and a Sentry DSN aimed at the class fixture's HTTP server. Most tests sign in as
 * the seeded administrator and create a company with AdminAsync, then send that company's id on
 * every call. Ok checks and parses each response, Inbound builds signed inbound mail, and MailTo
 * reads outgoing mail from the fixture's mail folder. The demo-accounts test builds a separate
 * host with its own database file.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Briremex.Tests.Api;
using Briremex.Tests.Imports;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Briremex.Tests.Support;

/// <summary>Support tickets and inbound support mail, the superadmin, the demo sandbox and client errors (issue 17).</summary>
[Collection("api")]
public sealed class SupportTests(ApiFixture api, StandInFixture standIn) : IClassFixture<StandInFixture>
{
    /// <summary>
    /// Used both as the host setting and as the HMAC key in Inbound, so a test can sign with a
    /// changed copy of it and expect rejection.
    /// </summary>
    private const string Secret = "inbound-secret-of-the-tests-0123456789";
    /// <summary>
    /// Cached by App on first use; xUnit makes a new class instance per test, so each test gets its
    /// own host.
    /// </summary>
    private WebApplicationFactory<Briremex.Api.Program>? app;

    /// <summary>The program with the mail gateway's secret, no undo window and Sentry's DSN at the stand-in.</summary>
    private WebApplicationFactory<Briremex.Api.Program> App => app ??= api.Factory.WithWebHostBuilder(b =>
    {
        b.UseSetting("Support:InboundSecret", Secret);
        // Zero seconds makes a queued reply due at once, so the job's first run mails it.
        b.UseSetting("Support:UndoSeconds", "0");
        b.UseSetting("Sentry:Dsn", standIn.Url.Replace("http://", "http://publickey@") + "/sentry/42");
    });

    /// <summary>
    /// Order matters: the bearer token must be set before the company is created, and the company
    /// header is added last so later requests on this client are scoped to that company.
    /// </summary>
    private async Task<HttpClient> AdminAsync()
    {
        var c = App.CreateClient();
        var login = await Ok(await c.PostAsJsonAsync("/api/auth/login", new { email = "admin@briremex.example", password = "Admin123!" }));
        c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login.GetProperty("token").GetString());
        var co = await Ok(await c.PostAsJsonAsync("/api/companies", new
        {
            name = "Test Podpora s.r.o.", ico = "51000170", street = "Nová 2", city = "Nitra", zip = "94901", country = "SK",
        }));
        // The id comes from the create response, so every call to AdminAsync scopes its client to
        // the company it just made.
        c.DefaultRequestHeaders.Add("X-Company-Id", co.GetProperty("id").GetString());
        return c;
    }

    /// <summary>
    /// Fails the test with the status code and body in the message when the status is not a
    /// success; an empty body yields a default JsonElement with nothing to read, and Clone detaches
    /// the result from its JsonDocument.
    /// </summary>
    private static async Task<JsonElement> Ok(HttpResponseMessage r)
    {
        var text = await r.Content.ReadAsStringAsync();
        Assert.True(r.IsSuccessStatusCode, $"{(int)r.StatusCode}: {text}");
        return text.Length == 0 ? default : JsonDocument.Parse(text).RootElement.Clone();
    }

    /// <summary>
    /// Polls the mail/new folder under the fixture directory up to 50 times, 100 ms apart (about 5
    /// s), and returns the first message with the address among its To mailboxes that also passes
    /// the optional filter; when several match, directory order decides, and none after all rounds
    /// throws.
    /// </summary>
    private MimeKit.MimeMessage MailTo(string to, Func<MimeKit.MimeMessage, bool>? which = null)
    {
        for (var i = 0; i < 50; i++)
        {
            foreach (var file in new DirectoryInfo(Path.Combine(api.Dir, "mail", "new")).GetFiles())
            {
                var m = MimeKit.MimeMessage.Load(file.FullName);
                if (m.To.Mailboxes.Any(x => x.Address == to) && (which == null || which(m))) return m;
            }
            Thread.Sleep(100);
        }
        throw new InvalidOperationException("no mail to " + to);
    }

    /// <summary>What the mail gateway posts: the raw MIME and its HMAC-signed envelope.</summary>
    private static HttpRequestMessage Inbound(string mime, string from, string secret)
    {
        var raw = Encoding.UTF8.GetBytes(mime);
        // Unix seconds taken when the request is built, and signed together with the other
        // headers.
        var ts = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        // Lowercase hex SHA-256 of the exact bytes sent as the body; it goes out as a header and
        // into the signed text.
        var digest = Convert.ToHexStringLower(SHA256.HashData(raw));
        const string to = "podpora@briremex.example";
        // The signed text is the timestamp, sender, recipient, the literal "pass" sent as the Auth
        // header, and the digest, joined by newlines; the key is the secret's UTF-8 bytes, so any
        // change of casing gives a different signature.
        var signature = Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret),
            Encoding.UTF8.GetBytes($"{ts}\n{from}\n{to}\npass\n{digest}")));
        var r = new HttpRequestMessage(HttpMethod.Post, "/api/support/inbound") { Content = new ByteArrayContent(raw) };
        r.Content.Headers.ContentType = new MediaTypeHeaderValue("message/rfc822");
        // Six headers, all under one common prefix, carry each signed value plus the signature
        // itself.
        foreach (var (k, v) in new[] { ("Timestamp", ts), ("From", from), ("To", to), ("Auth", "pass"), ("Content-SHA256", digest), ("Signature", signature) })
            r.Headers.Add("X-Briremex-Mail-" + k, v);
        return r;
    }

    [Fact]
    public async Task AnInboundMailBecomesATicketWhoseReplyIsMailedAfterTheUndoWindow()
    {
        var admin = await AdminAsync();
        const string from = "klient@zakaznik.example";
        var mime = $"From: Ján Klient <{from}>\r\nTo: podpora@briremex.example\r\nSubject: Nejde export\r\nMessage-ID: <a1@zakaznik.example>\r\n"
                   + "Content-Type: text/plain; charset=utf-8\r\n\r\nDobrý deň, export DPH zlyhá.\r\n";
        var anon = App.CreateClient();
        // The upper-cased secret yields a wrong signature and 401; the Single below would also
        // fail if this rejected post had made a ticket.
        Assert.Equal(HttpStatusCode.Unauthorized, (await anon.SendAsync(Inbound(mime, from, Secret.ToUpperInvariant()))).StatusCode);
        Assert.Equal(HttpStatusCode.Created, (await anon.SendAsync(Inbound(mime, from, Secret))).StatusCode);

        // Exactly one ticket in the admin list must carry this sender's address.
        var ticket = (await Ok(await admin.GetAsync("/api/admin/support/tickets"))).EnumerateArray()
            .Single(t => t.GetProperty("email").GetString() == from);
        var id = ticket.GetProperty("id").GetString();
        var thread = await Ok(await admin.GetAsync($"/api/admin/support/tickets/{id}"));
        // The first thread message is the plain-text body without its trailing CRLF.
        Assert.Equal("Dobrý deň, export DPH zlyhá.", thread.GetProperty("messages")[0].GetProperty("body").GetString());

        var reply = await admin.PostAsJsonAsync($"/api/admin/support/tickets/{id}/reply", new { body = "Opravené, skúste znova." });
        // 202 rather than 200: the reply is only queued here and mailed by the job.
        Assert.Equal(HttpStatusCode.Accepted, reply.StatusCode);
        // The hosted SupportReplyJob's round, now rather than after its first 45 s.
        var sp = App.Services;
        // The round is awaited directly and must report 1, the one reply queued above.
        Assert.Equal(1, await Briremex.Api.Features.Support.SupportReplyJob.RunOnceAsync(sp.GetRequiredService<IServiceScopeFactory>(),
            sp.GetRequiredService<Briremex.Api.Features.Support.SupportOptions>(), NullLogger.Instance, default));
        var mail = MailTo(from);
        Assert.StartsWith("Opravené, skúste znova.", mail.TextBody);
        // Reply-To must be "t-", eight word characters, a dot and 32 lowercase hex digits at the
        // support domain.
        Assert.Matches(@"^t-\w{8}\.[0-9a-f]{32}@briremex\.example$", mail.ReplyTo.Mailboxes.Single().Address);
        // The ticket's status turns to answered once the reply is mailed.
        Assert.Equal("answered", (await Ok(await admin.GetAsync($"/api/admin/support/tickets/{id}"))).GetProperty("ticket").GetProperty("status").GetString());
    }

    [Fact]
    public async Task AUserWritesATicketAndAddsAMessage()
    {
        var c = await AdminAsync();
        // The create response nests the new ticket under "ticket".
        var created = await Ok(await c.PostAsJsonAsync("/api/support/tickets", new { subject = "Otázka k DPH", category = "otazka", body = "Ako podať kontrolný výkaz?" }));
        var id = created.GetProperty("ticket").GetProperty("id").GetString();
        await Ok(await c.PostAsJsonAsync($"/api/support/tickets/{id}/messages", new { body = "Ešte doplním: za október." }));
        Assert.Contains((await Ok(await c.GetAsync("/api/support/tickets"))).EnumerateArray(), t => t.GetProperty("id").GetString() == id);
        // Two messages: the body given at creation plus the one added above.
        Assert.Equal(2, (await Ok(await c.GetAsync($"/api/support/tickets/{id}"))).GetProperty("messages").GetArrayLength());
        // A one-letter subject with a short body is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await c.PostAsJsonAsync("/api/support/tickets", new { subject = "X", category = "otazka", body = "Krátko." })).StatusCode);
    }

    [Fact]
    public async Task DemoStartGivesATokenToTheSeededDemoCompany()
    {
        var anon = App.CreateClient();
        // Anonymous start; the response carries both a token and the demo company's id.
        var start = await Ok(await anon.PostAsync("/api/demo/start", null));
        var company = start.GetProperty("company_id").GetString();
        Assert.True((await Ok(await anon.GetAsync("/api/demo/status"))).GetProperty("enabled").GetBoolean());
        var demo = App.CreateClient();
        demo.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", start.GetProperty("token").GetString());
        demo.DefaultRequestHeaders.Add("X-Company-Id", company);
        // The demo company is seeded, so its document total is not zero.
        Assert.NotEqual(0, (await Ok(await demo.GetAsync("/api/documents"))).GetProperty("total").GetInt32());
        // The demo token may read but gets 403 when creating a user.
        Assert.Equal(HttpStatusCode.Forbidden, (await demo.PostAsJsonAsync("/api/users", new { email = "x@y.example" })).StatusCode);
    }

    /// <summary>The public demo accounts, built by the hosted DemoAccountsResetService on a database of their own.</summary>
    [Fact]
    public async Task ThePublicDemoAccountsAreBuiltAtTheStartSignInWithOneClickAndReset()
    {
        // Its own host with demo accounts on and a separate SQLite file, so the reset below works
        // on that file and not on the shared database; await using disposes the host at the end.
        await using var demo = api.Factory.WithWebHostBuilder(b =>
        {
            b.UseSetting("DemoAccounts:Enabled", "true");
            b.UseSetting("Database:ConnectionString", $"Data Source={Path.Combine(api.Dir, "demo-accounts.db")}");
        });
        var anon = demo.CreateClient();
        // Polls the status up to 600 times, 1 s apart (about 10 minutes), until nothing is running
        // and lastKind equals kind; the delay sits in the loop's step, so the first check is
        // immediate.
        async Task<JsonElement> Done(string kind)
        {
            for (var i = 0; i < 600; i++, await Task.Delay(1000))
                if ((await Ok(await anon.GetAsync("/api/demo/accounts"))).GetProperty("status") is var st
                    && !st.GetProperty("running").GetBoolean() && st.GetProperty("lastKind").GetString() == kind) return st;
            throw new TimeoutException(kind);
        }
        var accounts = await Ok(await anon.GetAsync("/api/demo/accounts"));
        // Ten accounts are listed even before the startup run has finished.
        Assert.Equal(10, accounts.GetProperty("accounts").GetArrayLength());
        // Waits for the startup "ensure" run and requires that it succeeded.
        Assert.True((await Done("ensure")).GetProperty("lastOk").GetBoolean());

        var login = await Ok(await anon.PostAsync("/api/demo/accounts/alfastav/login", null));
        Assert.Equal("Accountant", login.GetProperty("user").GetProperty("role").GetString());
        var c = demo.CreateClient();
        c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login.GetProperty("token").GetString());
        c.DefaultRequestHeaders.Add("X-Company-Id", login.GetProperty("companyId").GetString());
        Assert.NotEqual(0, (await Ok(await c.GetAsync("/api/documents"))).GetProperty("total").GetInt32());
        // Asking this account for company 1 gives 404, while the other account accepts company 2
        // after the reset.
        Assert.Equal(HttpStatusCode.NotFound, (await anon.PostAsync("/api/demo/accounts/alfastav/login?company=1", null)).StatusCode);

        var admin = demo.CreateClient();
        var token = (await Ok(await admin.PostAsJsonAsync("/api/auth/login", new { email = "admin@briremex.example", password = "Admin123!" }))).GetProperty("token").GetString();
        admin.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // The first reset is accepted with 202; an immediate second one gets 409 while the first
        // is still running.
        Assert.Equal(HttpStatusCode.Accepted, (await admin.PostAsync("/api/demo/accounts/reset", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await admin.PostAsync("/api/demo/accounts/reset", null)).StatusCode);
        Assert.True((await Done("reset")).GetProperty("lastOk").GetBoolean());
        Assert.Equal(HttpStatusCode.OK, (await anon.PostAsync("/api/demo/accounts/kancelaria/login?company=2", null)).StatusCode);
    }

    [Fact]
    public async Task AClientErrorWithConsentReachesSentry()
    {
        var anon = App.CreateClient();
        var error = new { message = "TypeError: x is undefined (jan@example.sk)", route = "/doklady", version = "1.2.3", stack = "at f (app.js:1:2)" };
        // Without the consent header the report is still accepted, yet the Single check below
        // shows it sent nothing to Sentry.
        Assert.Equal(HttpStatusCode.Accepted, (await anon.PostAsJsonAsync("/api/client-errors", error)).StatusCode);
        anon.DefaultRequestHeaders.Add("X-Briremex-Diagnostics-Consent", "1");
        // With consent, an empty message is refused with 400 and sends nothing.
        Assert.Equal(HttpStatusCode.BadRequest, (await anon.PostAsJsonAsync("/api/client-errors", error with { message = "" })).StatusCode);
        Assert.Equal(HttpStatusCode.Accepted, (await anon.PostAsJsonAsync("/api/client-errors", error)).StatusCode);
        // Flushes the hub so the event has reached the fixture server before it is read.
        await App.Services.GetRequiredService<Sentry.IHub>().FlushAsync(TimeSpan.FromSeconds(5));
        var events = await standIn.Http.GetFromJsonAsync<JsonElement>(standIn.Url + "/sentry/api/42/events");
        // Exactly one event: only the consented, valid report was forwarded.
        var text = Assert.Single(events.EnumerateArray()).ToString();
        Assert.Contains("TypeError: x is undefined", text);
        // The e-mail address inside the message must be removed before sending.
        Assert.DoesNotContain("jan@example.sk", text);
    }

    [Fact]
    public async Task TheSuperadminSeesTheOverviewAndMailsALoginLink()
    {
        var c = await AdminAsync();
        // AdminAsync has just created a company, so at least one exists.
        Assert.True((await Ok(await c.GetAsync("/api/superadmin/overview"))).GetProperty("companies").GetInt32() >= 1);
        var user = await Ok(await c.PostAsJsonAsync("/api/users", new { email = "ucto@podpora.example", name = "Účtovníčka", role = "Accountant", password = "" }));
        var listed = await Ok(await c.GetAsync("/api/superadmin/users?search=ucto@podpora.example"));
        // The new user is found by search and its createdAt falls within the last hour.
        Assert.True(listed.GetProperty("items")[0].GetProperty("createdAt").GetDateTime() > DateTime.UtcNow.AddHours(-1));
        var sent = await Ok(await c.PostAsync($"/api/superadmin/users/{user.GetProperty("id").GetString()}/login-link", null));
        Assert.True(sent.GetProperty("emailSent").GetBoolean());
        // The fixture must find a link token mailed to the new user.
        Assert.NotEmpty(api.LinkTokenFor("ucto@podpora.example"));
    }
}
