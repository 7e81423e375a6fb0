/*
 * Tests the offline sync API against a cloud host with replica writes on, listening on a real
 * Kestrel port; each test instance starts one such host and disposes it. OwnerDeviceAsync
 * registers a fresh owner through the mailed link, sets a password, signs in as a device and
 * creates a company, returning a client that acts as that device in that company. Tests take a
 * lease, post offline commands that Offline builds with an idempotency key and a header carrying
 * seq, lease, time and schema, and check how leases are released, conflicts discarded and a
 * revoked device's lease recovered. The last test also starts the program as a separate process in
 * replica mode and as command-line tools, reads the replica's port from its output, and syncs a
 * document it wrote back to the cloud.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Mvc.Testing;
using Briremex.Tests.Api;

namespace Briremex.Tests.Sync;

/// <summary>The cloud side of offline work, with <c>Replica:WriteEnabled</c>: an owner signed in from a device leases
/// a company of his, takes its snapshot, and replays commands written offline. The cloud listens on a port of this
/// machine, where the local replica (the program started with <c>--replica</c>) reaches it.</summary>
[Collection("api")]
public sealed class SyncTests(ApiFixture api) : IDisposable
{
    /// <summary>
    /// Runs once per test instance, so each test has its own listening cloud.
    /// </summary>
    private readonly WebApplicationFactory<Briremex.Api.Program> cloud =
        Listening(api.Factory.WithWebHostBuilder(b => b.UseSetting("Replica:WriteEnabled", "true")));

    private static WebApplicationFactory<Briremex.Api.Program> Listening(WebApplicationFactory<Briremex.Api.Program> f)
    {
        // Port 0 lets the system pick a free port; starting the server makes its address known and
        // lets a separate replica process reach it over the network.
        f.UseKestrel(0);
        f.StartServer();
        return f;
    }

    public void Dispose() => cloud.Dispose();

    /// <summary>
    /// Local date taken once in yyyy-MM-dd form and used for every date in the bodies below.
    /// </summary>
    private static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

    /// <summary>
    /// Unlike a plain success check, this requires exactly the expected status; an empty body
    /// yields a default element with nothing to read.
    /// </summary>
    private static async Task<JsonElement> Json(HttpResponseMessage r, HttpStatusCode expected = HttpStatusCode.OK)
    {
        var body = await r.Content.ReadAsStringAsync();
        Assert.True(r.StatusCode == expected, $"{(int)r.StatusCode}: {body}");
        return body.Length == 0 ? default : JsonDocument.Parse(body).RootElement;
    }

    /// <summary>A new owner, signed in from a device, in a company of his own; with the device's sign-in.</summary>
    private async Task<(HttpClient, JsonElement)> OwnerDeviceAsync()
    {
        // Eight hex characters of a new Guid make the address unique, so each call gets an owner
        // with no prior state.
        var email = $"offline-{Guid.NewGuid().ToString("N")[..8]}@firma.example";
        var c = cloud.CreateClient();
        (await c.PostAsJsonAsync("/api/auth/register", new { email, presentedTermsVersion = "1.0" })).EnsureSuccessStatusCode();
        // The confirmation token is the one the fixture read from the registration mail.
        var web = (await Json(await c.PostAsJsonAsync("/api/auth/confirm", new { token = api.LinkTokenFor(email), acceptedTermsVersion = "1.0" }))).GetProperty("token").GetString();
        c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", web);
        // Sets a first password with an empty current one; the device sign-in below needs it.
        await Json(await c.PostAsJsonAsync("/api/users/me/password", new { currentPassword = "", newPassword = "Offline123!" }));
        var device = await Json(await c.PostAsJsonAsync("/api/auth/device/login",
            new { email, password = "Offline123!", deviceName = "Notebook", platform = "linux", shellVersion = "1.0.0" }));
        // From here the client acts as the device, whose response also gives the device and user
        // ids used later.
        c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", device.GetProperty("accessToken").GetString());
        var co = await Json(await c.PostAsJsonAsync("/api/companies", new
        {
            name = "Offline s.r.o.", ico = "", dic = "", icDph = "", street = "", city = "", zip = "", country = "SK", iban = "", isVatPayer = false,
        }), HttpStatusCode.Created);
        c.DefaultRequestHeaders.Add("X-Company-Id", co.GetProperty("id").GetString());
        return (c, device);
    }

    /// <summary>
    /// A balanced entry: 100 debited to 211.000 and 100 credited to 411.000; a new object is built
    /// on each read.
    /// </summary>
    private static object JournalEntry => new
    {
        date = Today, description = "Vklad do pokladne",
        lines = new[]
        {
            new { accountNumber = "211.000", debit = 100m, credit = 0m, text = "Vklad" },
            new { accountNumber = "411.000", debit = 0m, credit = 100m, text = "Vklad" },
        },
    };

    /// <summary>
    /// One line of 2 h at 50 with VAT code "0", an empty number and no partner; a new object is
    /// built on each read.
    /// </summary>
    private static object Invoice => new
    {
        type = "IssuedInvoice", number = "", partnerId = (Guid?)null, issueDate = Today, dueDate = Today, taxDate = Today,
        deliveryDate = Today, currency = "EUR", exchangeRate = 1m, note = "Offline faktúra", paymentMethod = "Transfer",
        items = new[]
        {
            new { id = (Guid?)null, lineNo = 1, description = "Konzultácia", quantity = 2m, unit = "h", unitPrice = 50m, vatRateCode = "0",
                  discountPercent = 0m, accountNumber = "602.000", net = (decimal?)null, vat = (decimal?)null, gross = (decimal?)null },
        },
    };

    /// <summary>
    /// Builds a document POST whose Idempotency-Key is the command id and whose offline header
    /// reads, for example, seq=1;lease=&lt;id&gt;;at=&lt;UTC round-trip
    /// time&gt;;schema=documents-v1; passing header replaces it entirely, and body replaces the
    /// invoice.
    /// </summary>
    private static HttpRequestMessage Offline(Guid command, Guid lease, long seq, string? header = null, object? body = null)
    {
        var m = new HttpRequestMessage(HttpMethod.Post, "/api/documents") { Content = JsonContent.Create(body ?? Invoice) };
        m.Headers.Add("Idempotency-Key", command.ToString());
        m.Headers.Add("X-Briremex-Offline", header ?? $"seq={seq};lease={lease};at={DateTime.UtcNow:O};schema=documents-v1");
        return m;
    }

    [Fact]
    public async Task ALeasedCompanyRefusesOnlineAccountingUntilTheLeaseIsReleased()
    {
        var (c, _) = await OwnerDeviceAsync();
        var lease = (await Json(await c.PostAsync("/api/sync/lease", null))).GetProperty("leaseId").GetGuid();
        // The current lease is the one just taken.
        Assert.Equal(lease, (await Json(await c.GetAsync("/api/sync/lease/current"))).GetProperty("leaseId").GetGuid());

        var snapshot = await Json(await c.GetAsync($"/api/sync/snapshot?leaseId={lease}"));
        Assert.Equal("documents-v1", snapshot.GetProperty("schema").GetString());
        // The snapshot holds the chart of accounts, including 211.000.
        Assert.Contains(snapshot.GetProperty("tables").GetProperty("Account").EnumerateArray(), a => a.GetProperty("number").GetString() == "211.000");
        // A lease id that is not the company's gets 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await c.GetAsync($"/api/sync/snapshot?leaseId={Guid.NewGuid()}")).StatusCode);

        // While leased, an online journal post is refused with 423 and the code
        // company_checked_out.
        var refused = await Json(await c.PostAsJsonAsync("/api/journal", JournalEntry), (HttpStatusCode)423);
        Assert.Equal("company_checked_out", refused.GetProperty("code").GetString());

        Assert.Equal(HttpStatusCode.NoContent, (await c.DeleteAsync($"/api/sync/lease/{lease}")).StatusCode);
        // After release there is no current lease (204) and the journal accepts posts again.
        Assert.Equal(HttpStatusCode.NoContent, (await c.GetAsync("/api/sync/lease/current")).StatusCode);
        await Json(await c.PostAsJsonAsync("/api/journal", JournalEntry), HttpStatusCode.Created);
    }

    [Fact]
    public async Task AnOfflineCommandCreatesItsDocumentUnderItsOwnIdOnceThoughReplayedTwice()
    {
        var (c, _) = await OwnerDeviceAsync();
        var lease = (await Json(await c.PostAsync("/api/sync/lease", null))).GetProperty("leaseId").GetGuid();
        // The command id becomes the document's id, as the asserts below check.
        var command = Guid.CreateVersion7();

        var first = await Json(await c.SendAsync(Offline(command, lease, 1)), HttpStatusCode.Created);
        Assert.Equal(command, first.GetProperty("id").GetGuid());
        // Replaying the same key and seq returns 201 with the same id, and the total stays 1.
        var again = await Json(await c.SendAsync(Offline(command, lease, 1)), HttpStatusCode.Created);
        Assert.Equal(command, again.GetProperty("id").GetGuid());
        var list = await Json(await c.GetAsync("/api/documents"));
        Assert.Equal(1, list.GetProperty("total").GetInt32());

        // A header lacking the at= part is refused with 400 and offline_header_invalid.
        var bad = await Json(await c.SendAsync(Offline(Guid.CreateVersion7(), lease, 2, $"seq=2;lease={lease};schema=documents-v1")), HttpStatusCode.BadRequest);
        Assert.Equal("offline_header_invalid", bad.GetProperty("code").GetString());
    }

    [Fact]
    public async Task ACommandRefusedByAThrownErrorIsDiscardedAndTheNextLeaseOfTheDeviceCountsFromOneAgain()
    {
        var (c, _) = await OwnerDeviceAsync();
        var lease = (await Json(await c.PostAsync("/api/sync/lease", null))).GetProperty("leaseId").GetGuid();
        await Json(await c.SendAsync(Offline(Guid.CreateVersion7(), lease, 1)), HttpStatusCode.Created);
        // an invoice of a partner the cloud does not have: its 404 is the command's receipt, replayed as it was
        var refused = Guid.CreateVersion7();
        // A copy of the invoice pointing at a random partner the cloud does not have.
        var gone = JsonSerializer.SerializeToNode(Invoice)!;
        gone["partnerId"] = Guid.NewGuid().ToString();
        Assert.Equal("not_found", (await Json(await c.SendAsync(Offline(refused, lease, 2, body: gone)), HttpStatusCode.NotFound)).GetProperty("code").GetString());
        // The replay returns the same 404 and code as the first try.
        Assert.Equal("not_found", (await Json(await c.SendAsync(Offline(refused, lease, 2, body: gone)), HttpStatusCode.NotFound)).GetProperty("code").GetString());
        // The lease cannot be released while the refused command stays open as a conflict.
        Assert.Equal("offline_conflict_open", (await Json(await c.DeleteAsync($"/api/sync/lease/{lease}"), HttpStatusCode.Conflict)).GetProperty("code").GetString());
        // Discarding that command's conflict lets the release below succeed.
        Assert.Equal(HttpStatusCode.NoContent, (await c.PostAsync($"/api/sync/lease/{lease}/conflicts/{refused}/discard", null)).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await c.DeleteAsync($"/api/sync/lease/{lease}")).StatusCode);

        var next = await Json(await c.PostAsync("/api/sync/lease", null));
        // The new lease starts at lastSeq 0, so its first command is seq 1 again.
        Assert.Equal(0, next.GetProperty("lastSeq").GetInt64());
        await Json(await c.SendAsync(Offline(Guid.CreateVersion7(), next.GetProperty("leaseId").GetGuid(), 1)), HttpStatusCode.Created);
        // Two documents: the first lease's invoice and this one; the refused command made none.
        Assert.Equal(2, (await Json(await c.GetAsync("/api/documents"))).GetProperty("total").GetInt32());
    }

    [Fact]
    public async Task AnotherDeviceOfTheOwnerTakesOverTheLeaseOfARevokedDeviceAndIsAuthorizedForItsBackup()
    {
        var (c, device) = await OwnerDeviceAsync();
        // Id of the first device, which holds the lease taken next.
        var old = device.GetProperty("device").GetProperty("id").GetGuid();
        var lease = (await Json(await c.PostAsync("/api/sync/lease", null))).GetProperty("leaseId").GetGuid();
        var second = await Json(await c.PostAsJsonAsync("/api/auth/device/login", new
        {
            email = device.GetProperty("user").GetProperty("email").GetString(), password = "Offline123!",
            deviceName = "Druhý", platform = "linux", shellVersion = "1.0.0",
        }));
        using var c2 = cloud.CreateClient();
        c2.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", second.GetProperty("accessToken").GetString());
        // The second client works in the same company as the first.
        c2.DefaultRequestHeaders.Add("X-Company-Id", c.DefaultRequestHeaders.GetValues("X-Company-Id"));

        // While the first device holds the lease, the second gets 423.
        await Json(await c2.PostAsync("/api/sync/lease", null), (HttpStatusCode)423);
        // Recovery for a device that is still active is refused with 403.
        var live = await Json(await c2.PostAsJsonAsync("/api/sync/recovery/authorize", new { deviceId = old }), HttpStatusCode.Forbidden);
        Assert.Equal("offline_recovery_forbidden", live.GetProperty("code").GetString());

        // Revoking the old device is what makes the recovery grant below possible.
        Assert.Equal(HttpStatusCode.NoContent, (await c2.DeleteAsync($"/api/auth/devices/{old}")).StatusCode);
        var grant = await Json(await c2.PostAsJsonAsync("/api/sync/recovery/authorize", new { deviceId = old }));
        Assert.Equal(old, grant.GetProperty("deviceId").GetGuid());
        // The revoked device's lease is force-released before the second device takes one.
        Assert.Equal(HttpStatusCode.NoContent, (await c2.PostAsync($"/api/sync/lease/{lease}/force-release", null)).StatusCode);
        var taken = (await Json(await c2.PostAsync("/api/sync/lease", null))).GetProperty("leaseId").GetGuid();
        // Recovering the lease just taken returns its own id.
        Assert.Equal(taken, (await Json(await c2.PostAsync($"/api/sync/lease/{taken}/recover", null))).GetProperty("leaseId").GetGuid());
        // Discarding a command unknown to the lease gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await c2.PostAsync($"/api/sync/lease/{taken}/conflicts/{Guid.NewGuid()}/discard", null)).StatusCode);
    }

    /// <summary>The program started with <paramref name="args"/>, a line written to its standard input.</summary>
    private static Process Start(string line, string[] args, Dictionary<string, string>? settings = null)
    {
        // Runs the built program's dll with dotnet from the test output folder, with args appended
        // after it.
        var start = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "Briremex.Api.dll"), .. args])
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            WorkingDirectory = AppContext.BaseDirectory,
        };
        // Settings become environment variables; a double underscore in a name maps to a
        // configuration section separator.
        foreach (var (k, v) in settings ?? []) start.Environment[k] = v;
        var p = Process.Start(start)!;
        // The line is written and flushed, and standard input stays open; the replica test closes
        // it and then waits for exit.
        p.StandardInput.WriteLine(line);
        p.StandardInput.Flush();
        return p;
    }

    private static async Task<(int, string)> ToolAsync(string tool, object input)
    {
        // The input goes in as one JSON line and the tool name is the only argument.
        using var p = Start(JsonSerializer.Serialize(input), [tool]);
        // Standard output is read to the end before waiting for exit, so a full pipe cannot block
        // the tool.
        var output = await p.StandardOutput.ReadToEndAsync();
        await p.WaitForExitAsync();
        return (p.ExitCode, output.Trim());
    }

    [Fact]
    public async Task AReplicaServesItsLeasedCompanyAndSyncsADocumentWrittenOnItBackToTheCloud()
    {
        var (c, device) = await OwnerDeviceAsync();
        var company = Guid.Parse(c.DefaultRequestHeaders.GetValues("X-Company-Id").Single());
        // The single address the cloud listens on, reached below by the replica process.
        var origin = cloud.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.Single();
        // The secret is sent back as the shell header that the replica requires.
        var secret = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
        var key = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        var file = Path.Combine(api.Dir, $"replika-{company:N}.db");
        using var replica = Start(JsonSerializer.Serialize(new { secret, databaseKey = key }), ["--replica"],
            new() { ["Replica__CloudOrigin"] = origin.Replace("localhost", "127.0.0.1") + "/", ["Replica__DatabasePath"] = file });
        var started = new TaskCompletionSource<string>();
        // Takes the text after the 17-character marker prefix (trailing space included) as the
        // replica's port; TrySetResult ignores any later lines.
        replica.OutputDataReceived += (_, e) => { if (e.Data?.StartsWith("BRIREMEX_REPLICA ") == true) started.TrySetResult(e.Data[17..]); };
        replica.BeginOutputReadLine();
        replica.BeginErrorReadLine();
        // Waits up to two minutes for the replica to report its port.
        using var r = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{await started.Task.WaitAsync(TimeSpan.FromMinutes(2))}") };
        try
        {
            var session = new
            {
                cloudToken = c.DefaultRequestHeaders.Authorization!.Parameter, userId = device.GetProperty("user").GetProperty("id").GetGuid(),
                companyId = company, deviceId = device.GetProperty("device").GetProperty("id").GetGuid(),
            };
            // Without the shell header, prepare is refused with 403.
            Assert.Equal(HttpStatusCode.Forbidden, (await r.PostAsJsonAsync("/api/replica/prepare", session)).StatusCode);
            r.DefaultRequestHeaders.Add("X-Briremex-Shell", secret);
            var local = (await Json(await r.PostAsJsonAsync("/api/replica/prepare", session))).GetProperty("token").GetString();
            r.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", local);
            r.DefaultRequestHeaders.Add("X-Company-Id", company.ToString());
            Assert.Contains((await Json(await r.GetAsync("/api/accounts"))).EnumerateArray(), a => a.GetProperty("number").GetString() == "211.000");
            // The balance report is refused offline with 409 and offline_not_allowed.
            Assert.Equal("offline_not_allowed", (await Json(await r.GetAsync("/api/reports/balance"), HttpStatusCode.Conflict)).GetProperty("code").GetString());

            // The cloud now refuses online accounting with 423, since the replica holds the
            // company.
            await Json(await c.PostAsJsonAsync("/api/journal", JournalEntry), (HttpStatusCode)423);
            var written = await r.PostAsJsonAsync("/api/documents", Invoice);
            var id = (await Json(written, HttpStatusCode.Created)).GetProperty("id").GetGuid();
            // The pending header names the new document's id.
            Assert.Equal(id.ToString(), written.Headers.GetValues("X-Briremex-Pending").Single());
            Assert.Equal(1, (await Json(await r.PostAsync("/api/replica/status", null))).GetProperty("pending").GetInt32());
            await Json(await r.PostAsync("/api/replica/pause", null));
            // While paused, sync is refused with 409; resume lifts that.
            await Json(await r.PostAsJsonAsync("/api/replica/sync", session), HttpStatusCode.Conflict);
            await Json(await r.PostAsync("/api/replica/resume", null));
            Assert.False(string.IsNullOrEmpty((await Json(await r.PostAsJsonAsync("/api/replica/open", session))).GetProperty("token").GetString()));

            var export = Path.Combine(api.Dir, $"export-{company:N}.db");
            var password = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            var input = new { databasePath = file, databaseKey = key, session.userId, session.deviceId, companyId = company, destination = export, exportPassword = password };
            // With the right key, the tool exits 0 and reports one outstanding command.
            Assert.Equal((0, "BRIREMEX_OUTBOX 1"), await ToolAsync("--inspect-outbox", input));
            // The export password is not the database key, so the tool exits 1.
            Assert.Equal(1, (await ToolAsync("--inspect-outbox", input with { databaseKey = password })).Item1);
            Assert.Equal((0, "BRIREMEX_OUTBOX 1"), await ToolAsync("--export-outbox", input));
            // Opens the exported file with the export password as its key; pooling is off, so the
            // file is released when the connection is disposed.
            using (var exported = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source=file:{export}?cipher=sqlcipher&legacy=4;Password={password};Pooling=False"))
            {
                exported.Open();
                using var q = exported.CreateCommand();
                q.CommandText = "SELECT CommandId FROM OutstandingCommands";
                // The one outstanding command is the invoice written on the replica.
                Assert.Equal(id, Guid.Parse((string)q.ExecuteScalar()!));
            }

            await Json(await r.PostAsJsonAsync("/api/replica/sync", session));
            // After sync the cloud holds the invoice under the same id, with its note.
            Assert.Equal("Offline faktúra", (await Json(await c.GetAsync($"/api/documents/{id}"))).GetProperty("note").GetString());
            // The sync also released the lease, so there is no current lease (204).
            Assert.Equal(HttpStatusCode.NoContent, (await c.GetAsync("/api/sync/lease/current")).StatusCode);
        }
        finally
        {
            // Closing standard input ends the replica; its exit is awaited for up to 30 s.
            replica.StandardInput.Close();
            await replica.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(30));
        }
    }
}
