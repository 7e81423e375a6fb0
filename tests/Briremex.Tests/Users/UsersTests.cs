/*
 * Exercises sign-in and access control over HTTP against the running program. Most tests log in as
 * the seeded administrator through AdminAsync, act in the first company returned, and create their
 * own users, groups and keys with unique e-mail addresses, because they all work in that same
 * company. Client and KeyClient build clients authenticated by a bearer token or an API key,
 * optionally against a derived factory. Two tests derive such a factory, one with a lower per-key
 * request limit and one with a movable clock. Code reads the error code the API puts in failure
 * bodies, and most assertions compare that code.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Briremex.Tests.Api;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace Briremex.Tests.Users;

/// <summary>Users, permission groups, API keys, device sign-in and the audit log, through the program as it starts.</summary>
[Collection("api")]
public sealed class UsersTests(ApiFixture api)
{
    /// <summary>
    /// Shared by every test. It is incremented with Interlocked, so concurrent calls never receive
    /// the same number.
    /// </summary>
    private static int next;
    /// <summary>
    /// The name, counter and GUID are cut to 24 characters before the domain is added. For "sam"
    /// with counter 3, that keeps "sam-3-" followed by the first 18 hex digits of the GUID.
    /// </summary>
    private static string Unique(string name) => $"{name}-{Interlocked.Increment(ref next)}-{Guid.NewGuid():N}"[..24] + "@users.example";

    /// <summary>
    /// Every argument is optional. With no token the client is anonymous, companyId sets
    /// X-Company-Id, and factory lets a test use a reconfigured host instead of the shared one.
    /// </summary>
    private HttpClient Client(string? token = null, string? companyId = null, WebApplicationFactory<Briremex.Api.Program>? factory = null)
    {
        var c = (factory ?? api.Factory).CreateClient();
        if (token != null) c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (companyId != null) c.DefaultRequestHeaders.Add("X-Company-Id", companyId);
        return c;
    }

    /// <summary>
    /// Authenticates by X-Api-Key alone and sets no company header, since the key acts for the
    /// company it was created in and a different company header is refused.
    /// </summary>
    private HttpClient KeyClient(string key, WebApplicationFactory<Briremex.Api.Program>? factory = null)
    {
        var c = (factory ?? api.Factory).CreateClient();
        c.DefaultRequestHeaders.Add("X-Api-Key", key);
        return c;
    }

    /// <summary>
    /// Uses a fresh anonymous client on the same factory and fails the test on any non-success
    /// status.
    /// </summary>
    private async Task<string> LoginAsync(string email, string password, WebApplicationFactory<Briremex.Api.Program>? factory = null)
    {
        var r = await Client(factory: factory).PostAsJsonAsync("/api/auth/login", new { email, password });
        r.EnsureSuccessStatusCode();
        return (await r.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("token").GetString()!;
    }

    /// <summary>The administrator's token and the seeded company's id.</summary>
    private async Task<(string Token, string Company)> AdminAsync(WebApplicationFactory<Briremex.Api.Program>? factory = null)
    {
        // Takes the first company the administrator sees, so every test using this helper works in
        // that same company.
        var token = await LoginAsync("admin@briremex.example", "Admin123!", factory);
        var companies = await Client(token, factory: factory).GetFromJsonAsync<JsonElement>("/api/companies");
        return (token, companies[0].GetProperty("id").GetString()!);
    }

    /// <summary>
    /// Parses the body as JSON without checking the status; callers assert the status themselves.
    /// </summary>
    private static async Task<JsonElement> Json(HttpResponseMessage r) => await r.Content.ReadFromJsonAsync<JsonElement>();

    /// <summary>
    /// Returns the body's code property, or null when the body has none.
    /// </summary>
    private static async Task<string?> Code(HttpResponseMessage r) =>
        (await Json(r)).TryGetProperty("code", out var c) ? c.GetString() : null;

    /// <summary>
    /// Creates a user and returns its id. Passing null for password sends an empty one.
    /// </summary>
    private async Task<string> UserAsync(HttpClient admin, string email, string role, string? password = "Heslo1234")
    {
        var r = await admin.PostAsJsonAsync("/api/users", new { email, name = "Test " + role, role, password = password ?? "" });
        Assert.Equal(HttpStatusCode.Created, r.StatusCode);
        return (await Json(r)).GetProperty("id").GetString()!;
    }

    /// <summary>
    /// Returns the full key string, which only this creation response carries; the key list shows
    /// just a prefix.
    /// </summary>
    private async Task<string> KeyAsync(HttpClient admin, string scope)
    {
        var r = await admin.PostAsJsonAsync("/api/api-keys", new { name = "Kľúč " + scope, scope });
        Assert.Equal(HttpStatusCode.Created, r.StatusCode);
        return (await Json(r)).GetProperty("key").GetString()!;
    }

    [Fact]
    public async Task AUserInvitedIntoAReadOnlyGroupReadsButCannotWrite()
    {
        var (token, company) = await AdminAsync();
        var admin = Client(token, company);
        // Level 1 under fakturacia is the only permission this group grants.
        var g = await admin.PostAsJsonAsync("/api/user-groups", new { name = "Čítanie faktúr " + Guid.NewGuid(), permissions = new { fakturacia = 1 } });
        Assert.Equal(HttpStatusCode.Created, g.StatusCode);
        var group = await Json(g);
        // A year after 2000 shows that createdAt was really set and not left at its default.
        Assert.True(group.GetProperty("createdAt").GetDateTime().Year > 2000);

        var email = Unique("pozvany");
        var invite = await admin.PostAsJsonAsync("/api/users",
            new { email, name = "Pozvaný", role = "Accountant", password = "", groupId = group.GetProperty("id").GetString() });
        Assert.Equal(HttpStatusCode.Created, invite.StatusCode);
        var confirm = await Client().PostAsJsonAsync("/api/auth/confirm", new { token = api.LinkTokenFor(email) });
        confirm.EnsureSuccessStatusCode();
        // The confirm response carries a session token, which is used together with the seeded
        // company's id.
        var user = Client((await Json(confirm)).GetProperty("token").GetString(), company);

        // Reading partners is allowed, but creating one is forbidden with the code forbidden.
        // Stock items and user management lie outside the group and are forbidden even for
        // reading.
        Assert.Equal(HttpStatusCode.OK, (await user.GetAsync("/api/partners")).StatusCode);
        var write = await user.PostAsJsonAsync("/api/partners", new { name = "Nesmie vzniknúť s.r.o." });
        Assert.Equal(HttpStatusCode.Forbidden, write.StatusCode);
        Assert.Equal("forbidden", await Code(write));
        Assert.Equal(HttpStatusCode.Forbidden, (await user.GetAsync("/api/stock/items")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await user.GetAsync("/api/users")).StatusCode);
    }

    [Fact]
    public async Task EditingAUserEndsTheirTokenAndDeletingEndsTheAccount()
    {
        var (token, company) = await AdminAsync();
        var admin = Client(token, company);
        var email = Unique("upraveny");
        var id = await UserAsync(admin, email, "Accountant");
        // A token issued before the edit, shown to work first so that the later 401 is caused by
        // the edit.
        var before = Client(await LoginAsync(email, "Heslo1234"), company);
        Assert.Equal(HttpStatusCode.OK, (await before.GetAsync("/api/partners")).StatusCode);

        var edit = await admin.PutAsJsonAsync($"/api/users/{id}", new { email, name = "Upravený", role = "User", password = "" });
        Assert.Equal("User", (await Json(edit)).GetProperty("role").GetString());
        // After the role change, the token issued earlier is rejected as stale.
        var stale = await before.GetAsync("/api/partners");
        Assert.Equal(HttpStatusCode.Unauthorized, stale.StatusCode);
        Assert.Equal("token_stale", await Code(stale));

        // A user not assigned to the company does not reach it.
        var unassigned = await Client(await LoginAsync(email, "Heslo1234"), company).GetAsync("/api/partners");
        Assert.Equal("company_not_assigned", await Code(unassigned));

        // Deleting the user removes their login and hides them from the user list.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"/api/users/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized,
            (await Client().PostAsJsonAsync("/api/auth/login", new { email, password = "Heslo1234" })).StatusCode);
        Assert.DoesNotContain((await admin.GetFromJsonAsync<JsonElement>("/api/users")).EnumerateArray(),
            u => u.GetProperty("id").GetString() == id);
    }

    [Fact]
    public async Task UserRulesRefuseWhatTheyMust()
    {
        var (token, company) = await AdminAsync();
        var admin = Client(token, company);
        // Three faults at once: an address without @, an empty name and a short password. The role
        // is valid, so exactly three error keys come back, compared in sorted order.
        var bad = await admin.PostAsJsonAsync("/api/users", new { email = "bez-zavinaca", name = "", role = "User", password = "kratke" });
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        Assert.Equal(["email", "name", "password"], (await Json(bad)).GetProperty("errors").EnumerateObject().Select(p => p.Name).Order());

        var ownerEmail = Unique("vlastnik");
        await UserAsync(admin, ownerEmail, "Owner");
        // The duplicate check ignores case: the upper-cased address of an existing user conflicts.
        Assert.Equal(HttpStatusCode.Conflict,
            (await admin.PostAsJsonAsync("/api/users", new { email = ownerEmail.ToUpperInvariant(), name = "Znova", role = "User", password = "" })).StatusCode);

        // An Owner may not create an Admin and does not see any Admin users in the list.
        var owner = Client(await LoginAsync(ownerEmail, "Heslo1234"), company);
        Assert.Equal(HttpStatusCode.Forbidden,
            (await owner.PostAsJsonAsync("/api/users", new { email = Unique("spravca"), name = "Správca", role = "Admin", password = "Heslo1234" })).StatusCode);
        var seen = await owner.GetFromJsonAsync<JsonElement>("/api/users");
        Assert.DoesNotContain(seen.EnumerateArray(), u => u.GetProperty("role").GetString() == "Admin");

        // The administrator cannot delete their own account.
        var me = (await admin.GetFromJsonAsync<JsonElement>("/api/auth/me")).GetProperty("id").GetString();
        Assert.Equal(HttpStatusCode.Conflict, (await admin.DeleteAsync($"/api/users/{me}")).StatusCode);
    }

    [Fact]
    public async Task AUserChangesTheirNamePreferencesAndPassword()
    {
        var (token, company) = await AdminAsync();
        var email = Unique("sam");
        await UserAsync(Client(token, company), email, "Accountant");
        // No company header is set; the /users/me endpoints work without one.
        var me = Client(await LoginAsync(email, "Heslo1234"));

        // The name is trimmed before it is stored, and a blank name is refused.
        Assert.Equal("Nové meno", (await Json(await me.PutAsJsonAsync("/api/users/me", new { name = "  Nové meno " }))).GetProperty("name").GetString());
        Assert.Equal(HttpStatusCode.BadRequest, (await me.PutAsJsonAsync("/api/users/me", new { name = " " })).StatusCode);

        // Only known themes are accepted, and the stored theme is read back.
        Assert.Equal(HttpStatusCode.OK, (await me.PutAsJsonAsync("/api/users/me/preferences", new { theme = "dark" })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await me.PutAsJsonAsync("/api/users/me/preferences", new { theme = "fialová" })).StatusCode);
        Assert.Equal("dark", (await me.GetFromJsonAsync<JsonElement>("/api/users/me/preferences")).GetProperty("theme").GetString());

        // A wrong current password is refused with its own error code.
        var wrong = await me.PostAsJsonAsync("/api/users/me/password", new { currentPassword = "zle", newPassword = "NoveHeslo1" });
        Assert.Equal("wrong_current_password", await Code(wrong));
        var changed = await me.PostAsJsonAsync("/api/users/me/password", new { currentPassword = "Heslo1234", newPassword = "NoveHeslo1" });
        changed.EnsureSuccessStatusCode();
        // Changing the password ends the old token. The response carries a new token that works,
        // and the new password signs in.
        Assert.Equal(HttpStatusCode.Unauthorized, (await me.GetAsync("/api/users/me/preferences")).StatusCode);
        Assert.Equal(HttpStatusCode.OK,
            (await Client((await Json(changed)).GetProperty("token").GetString()).GetAsync("/api/users/me/preferences")).StatusCode);
        await LoginAsync(email, "NoveHeslo1");
    }

    [Fact]
    public async Task AGroupInUseCannotBeDeletedAndItsNameIsUnique()
    {
        var (token, company) = await AdminAsync();
        var admin = Client(token, company);
        var name = "Skupina " + Guid.NewGuid();
        // An unknown permission key is dropped from the stored group instead of causing the
        // request to be refused.
        var group = await Json(await admin.PostAsJsonAsync("/api/user-groups", new { name, permissions = new { sklad = 2, neznamy = 3 } }));
        Assert.False(group.GetProperty("permissions").TryGetProperty("neznamy", out _));
        // Group names are unique: a second group with the same name conflicts.
        Assert.Equal(HttpStatusCode.Conflict, (await admin.PostAsJsonAsync("/api/user-groups", new { name, permissions = new { } })).StatusCode);

        var gid = group.GetProperty("id").GetString();
        var r = await admin.PostAsJsonAsync("/api/users", new { email = Unique("clen"), name = "Člen", role = "Accountant", password = "Heslo1234", groupId = gid });
        var uid = (await Json(r)).GetProperty("id").GetString();
        // A group that still has a member cannot be deleted; once that member is deleted, the
        // group can be.
        Assert.Equal(HttpStatusCode.Conflict, (await admin.DeleteAsync($"/api/user-groups/{gid}")).StatusCode);
        await admin.DeleteAsync($"/api/users/{uid}");
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"/api/user-groups/{gid}")).StatusCode);
    }

    [Fact]
    public async Task AReadKeyCanGetAndNotPost()
    {
        var (token, company) = await AdminAsync();
        var admin = Client(token, company);
        var key = await KeyAsync(admin, "Read");
        var listed = await admin.GetFromJsonAsync<JsonElement>("/api/api-keys");
        // The list identifies keys by prefix only, and the full key appears nowhere in the
        // listing.
        Assert.Contains(listed.EnumerateArray(), k => key.StartsWith(k.GetProperty("prefix").GetString()!));
        Assert.DoesNotContain(key, listed.GetRawText());

        // A Read key works both in X-Api-Key and as an Authorization header with the ApiKey
        // scheme.
        Assert.Equal(HttpStatusCode.OK, (await KeyClient(key).GetAsync("/api/partners")).StatusCode);
        var viaAuthorization = Client();
        viaAuthorization.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("ApiKey", key);
        Assert.Equal(HttpStatusCode.OK, (await viaAuthorization.GetAsync("/api/partners")).StatusCode);
        // Any write made with a Read key is forbidden with the code api_key_read_only.
        var post = await KeyClient(key).PostAsJsonAsync("/api/partners", new { name = "Cez kľúč" });
        Assert.Equal(HttpStatusCode.Forbidden, post.StatusCode);
        Assert.Equal("api_key_read_only", await Code(post));
    }

    [Fact]
    public async Task AKeyActsForItsCompanyOnlyWithinItsScopeUntilRevoked()
    {
        var (token, company) = await AdminAsync();
        var admin = Client(token, company);
        // A blank name and an expiry date already in the past are both reported.
        var bad = await admin.PostAsJsonAsync("/api/api-keys", new { name = " ", scope = "Full", expiresAt = DateTime.UtcNow.AddDays(-1) });
        Assert.Equal(["expiresAt", "name"], (await Json(bad)).GetProperty("errors").EnumerateObject().Select(p => p.Name).Order());

        // A Bookkeeper key may create partners but not delete them (api_key_scope), and it cannot
        // reach user management.
        var key = await KeyAsync(admin, "Bookkeeper");
        var created = await KeyClient(key).PostAsJsonAsync("/api/partners", new { name = "Partner z e-shopu" });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        var partner = (await Json(created)).GetProperty("id").GetString();
        Assert.Equal("api_key_scope", await Code(await KeyClient(key).DeleteAsync($"/api/partners/{partner}")));
        Assert.Equal(HttpStatusCode.Forbidden, (await KeyClient(key).GetAsync("/api/users")).StatusCode);

        // An X-Company-Id naming a company other than the key's is refused with
        // api_key_company_mismatch.
        var other = KeyClient(key);
        other.DefaultRequestHeaders.Add("X-Company-Id", Guid.NewGuid().ToString());
        Assert.Equal("api_key_company_mismatch", await Code(await other.GetAsync("/api/partners")));

        // Changes made through a key are recorded in the audit log under the key's name.
        var audit = await admin.GetFromJsonAsync<JsonElement>($"/api/audit?entityId={partner}");
        Assert.StartsWith("API kľúč Kľúč Bookkeeper", audit.GetProperty("items")[0].GetProperty("user").GetString());

        // The key's id is found by matching its prefix, because the list does not carry the full
        // key.
        var id = (await admin.GetFromJsonAsync<JsonElement>("/api/api-keys")).EnumerateArray()
            .First(k => key.StartsWith(k.GetProperty("prefix").GetString()!)).GetProperty("id").GetString();
        // After revocation the key is unknown, and the next request gets 401 with api_key_invalid.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"/api/api-keys/{id}")).StatusCode);
        var revoked = await KeyClient(key).GetAsync("/api/partners");
        Assert.Equal(HttpStatusCode.Unauthorized, revoked.StatusCode);
        Assert.Equal("api_key_invalid", await Code(revoked));
    }

    [Fact]
    public async Task RequestsAreLimitedPerKey()
    {
        // A derived host with the per-key limit set to two requests per minute; the using
        // declaration disposes it when the test ends.
        using var limited = api.Factory.WithWebHostBuilder(b => b.UseSetting("Hosting:ApiKeyRequestsPerMinute", "2"));
        var (token, company) = await AdminAsync(limited);
        var admin = Client(token, company, limited);
        var (first, second) = (await KeyAsync(admin, "Read"), await KeyAsync(admin, "Read"));

        // Two requests pass and the third within the minute gets 429. The second key keeps its own
        // count, and bearer-token requests are not affected by either key's limit.
        Assert.Equal(HttpStatusCode.OK, (await KeyClient(first, limited).GetAsync("/api/partners")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await KeyClient(first, limited).GetAsync("/api/partners")).StatusCode);
        Assert.Equal(HttpStatusCode.TooManyRequests, (await KeyClient(first, limited).GetAsync("/api/partners")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await KeyClient(second, limited).GetAsync("/api/partners")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/api/partners")).StatusCode);
    }

    /// <summary>
    /// A TimeProvider whose current UTC time is the real time plus Offset. It is registered as the
    /// server's TimeProvider, so setting Offset moves the server's clock forward.
    /// </summary>
    private sealed class MovableClock : TimeProvider
    {
        public TimeSpan Offset;
        public override DateTimeOffset GetUtcNow() => base.GetUtcNow() + Offset;
    }

    /// <summary>
    /// Builds a device-login body. The platform must be a recognised value, which the test breaks
    /// by sending an unknown one.
    /// </summary>
    private static object Device(string email, string password = "Heslo1234", string platform = "linux") =>
        new { email, password, deviceName = "Notebook", platform, shellVersion = "1.0" };

    [Fact]
    public async Task ADeviceSignsInAndItsRotatedTokenWorksOnlyInTheGraceWindow()
    {
        // Starts with a zero offset, so the server's clock matches the real time until the test
        // moves it.
        var clock = new MovableClock();
        // A derived host using the movable clock. Every client in this test passes app so that it
        // reaches this host.
        using var app = api.Factory.WithWebHostBuilder(b => b.ConfigureTestServices(s => s.AddSingleton<TimeProvider>(clock)));
        var (token, company) = await AdminAsync(app);
        var email = Unique("zariadenie");
        await UserAsync(Client(token, company, app), email, "Accountant");

        // An unknown platform is a validation error (400), while a wrong password is refused with
        // invalid_credentials.
        var invalid = await Client(factory: app).PostAsJsonAsync("/api/auth/device/login", Device(email, platform: "amiga"));
        Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
        Assert.Equal("invalid_credentials", await Code(await Client(factory: app).PostAsJsonAsync("/api/auth/device/login", Device(email, "zle"))));

        // A device login returns a device token and an access token that works for ordinary
        // requests.
        var login = await Json(await Client(factory: app).PostAsJsonAsync("/api/auth/device/login", Device(email)));
        var first = login.GetProperty("deviceToken").GetString()!;
        Assert.Equal(HttpStatusCode.OK, (await Client(login.GetProperty("accessToken").GetString(), company, app).GetAsync("/api/partners")).StatusCode);

        // Exchanging the device token returns a new, different one.
        var rotated = await Client(factory: app).PostAsJsonAsync("/api/auth/device/token", new { deviceToken = first });
        var second = (await Json(rotated)).GetProperty("deviceToken").GetString()!;
        Assert.NotEqual(first, second);

        // Past the grace window the old token is a reuse: the session is revoked, the new token too.
        clock.Offset = TimeSpan.FromMinutes(6);
        var reuse = await Client(factory: app).PostAsJsonAsync("/api/auth/device/token", new { deviceToken = first });
        Assert.Equal(HttpStatusCode.Unauthorized, reuse.StatusCode);
        Assert.Equal("device_revoked", await Code(reuse));
        Assert.Equal("device_revoked", await Code(await Client(factory: app).PostAsJsonAsync("/api/auth/device/token", new { deviceToken = second })));
    }

    [Fact]
    public async Task DevicesAreListedAndRevokedOneOrAll()
    {
        var (token, company) = await AdminAsync();
        var email = Unique("odvolane");
        await UserAsync(Client(token, company), email, "Accountant");
        // Two device sessions for the same user, plus an ordinary web login.
        var one = await Json(await Client().PostAsJsonAsync("/api/auth/device/login", Device(email)));
        var two = await Json(await Client().PostAsJsonAsync("/api/auth/device/login", Device(email, platform: "android")));
        var web = Client(await LoginAsync(email, "Heslo1234"), company);

        var list = await web.GetFromJsonAsync<JsonElement>("/api/auth/devices");
        // Only the device sessions are listed: there are two, and the web login is not among them.
        Assert.Equal(2, list.GetArrayLength());
        // An unknown device id gives 404.
        Assert.Equal(HttpStatusCode.NotFound, (await web.DeleteAsync($"/api/auth/devices/{Guid.NewGuid()}")).StatusCode);

        // Revoking one device makes its access token fail with device_revoked, while the other
        // device keeps working.
        Assert.Equal(HttpStatusCode.NoContent, (await web.DeleteAsync($"/api/auth/devices/{one.GetProperty("device").GetProperty("id")}")).StatusCode);
        var gone = await Client(one.GetProperty("accessToken").GetString(), company).GetAsync("/api/partners");
        Assert.Equal("device_revoked", await Code(gone));
        Assert.Equal(HttpStatusCode.OK, (await Client(two.GetProperty("accessToken").GetString(), company).GetAsync("/api/partners")).StatusCode);

        // Revoke-all reports one session, the only device left after the first revocation, and
        // returns a new token that works. The remaining device token can no longer be exchanged.
        var all = await Json(await web.PostAsync("/api/auth/devices/revoke-all", null));
        Assert.Equal(1, all.GetProperty("revoked").GetInt32());
        Assert.Equal("device_revoked", await Code(await Client().PostAsJsonAsync("/api/auth/device/token", new { deviceToken = two.GetProperty("deviceToken").GetString() })));
        Assert.Equal(HttpStatusCode.OK, (await Client(all.GetProperty("token").GetString(), company).GetAsync("/api/partners")).StatusCode);
    }

    [Fact]
    public async Task TheAuditLogAndItsExportHoldTheChangesMade()
    {
        var (token, company) = await AdminAsync();
        var admin = Client(token, company);
        var name = "Auditovaný " + Guid.NewGuid().ToString("N")[..8];
        // Creating a partner and then renaming it produces two audit entries.
        var partner = (await Json(await admin.PostAsJsonAsync("/api/partners", new { name }))).GetProperty("id").GetString();
        (await admin.PutAsJsonAsync($"/api/partners/{partner}", new { name = name + " s.r.o." })).EnsureSuccessStatusCode();

        // With pageSize=1 only one item is returned, but total still counts both. The first item
        // is the rename, so the newest entry comes first.
        var page = await admin.GetFromJsonAsync<JsonElement>($"/api/audit?entity=Partner&entityId={partner}&pageSize=1");
        Assert.Equal(2, page.GetProperty("total").GetInt32());
        var latest = page.GetProperty("items")[0];
        Assert.Equal("Modified", latest.GetProperty("action").GetString());
        // changes maps each changed field to its old and new value.
        Assert.Equal([name, name + " s.r.o."], latest.GetProperty("changes").GetProperty("Name").EnumerateArray().Select(v => v.GetString()));
        // An upper date bound earlier than any entry yields no entries.
        Assert.Equal(0, (await admin.GetFromJsonAsync<JsonElement>($"/api/audit?entityId={partner}&to=2000-01-01")).GetProperty("total").GetInt32());

        // The CSV export separates fields with semicolons and renders each change as field: old →
        // new.
        var csv = await admin.GetAsync($"/api/audit/export?entityId={partner}");
        Assert.Equal("text/csv", csv.Content.Headers.ContentType?.MediaType);
        var text = await csv.Content.ReadAsStringAsync();
        Assert.Contains($"Partner;{partner};{name} s.r.o.;Modified;", text);
        Assert.Contains($"Name: {name} → {name} s.r.o.", text);
        // Splitting on CRLF and subtracting the header line leaves one row per audit entry, which
        // is two.
        Assert.Equal(2, text.Split("\r\n", StringSplitOptions.RemoveEmptyEntries).Length - 1);

        // The export is itself recorded in the audit log, with the number of exported rows in
        // changes.Rows.
        var exported = await admin.GetFromJsonAsync<JsonElement>("/api/audit?action=Export&pageSize=1");
        Assert.Equal("2", exported.GetProperty("items")[0].GetProperty("changes").GetProperty("Rows")[0].GetString());
        // Without X-Company-Id, the audit log request is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await Client(token).GetAsync("/api/audit")).StatusCode);
    }
}
