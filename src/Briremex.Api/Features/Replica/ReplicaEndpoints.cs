/*
 * Runs a local, loopback-only copy of the API on the desktop that works against an encrypted
 * SQLite replica of one company leased from the cloud server. Startup runs in a fixed order:
 * Configure reads a bootstrap line from stdin and rewrites configuration, Protect and MapControls
 * add the shell checks and control endpoints, and StartAsync prepares the database and reports the
 * port. Guard lets reads through and turns each write into a numbered outbox entry, committed
 * together with the local change. Control replays those entries to the cloud in sequence order.
 * The single-slot gate keeps local writes, lease preparation and replay from overlapping.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Sync;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Replica;

internal sealed class ReplicaRuntime
{
    /// <summary>
    /// Lease terms as the cloud returns them; LastSeq seeds the local command counter when a
    /// checkout is created.
    /// </summary>
    internal sealed record Lease(Guid LeaseId, DateTime ExpiresAt, long LastSeq);
    /// <summary>
    /// Body posted by the shell to the control endpoints; Seq is read only by the discard
    /// operation, to name the conflict being dropped.
    /// </summary>
    internal sealed record NativeRequest(string CloudToken, Guid? UserId, Guid? CompanyId,
        Guid? DeviceId, long? Seq = null);

    /// <summary>
    /// Shared with the shell through the bootstrap line; it is both the expected value of the shell
    /// header and the HMAC key for the hello proof.
    /// </summary>
    byte[] shellSecret;
    /// <summary>
    /// Volatile because the pause operation sets it without holding the gate while Replay, running
    /// under the gate on another request, reads it before each entry.
    /// </summary>
    volatile bool pauseRequested;
    /// <summary>
    /// Allows one holder at a time; taken by Guard for every checked API request and by every
    /// control operation except status.
    /// </summary>
    readonly SemaphoreSlim gate;
    /// <summary>
    /// One client for all cloud calls; its base address is the validated cloud origin, so callers
    /// pass only relative paths.
    /// </summary>
    readonly HttpClient cloud;

    /// <summary>
    /// Allow-list for GET requests on the replica, matched on path segments. Leading and trailing
    /// slashes are trimmed, so "/api/documents/{id}/links" becomes four segments and matches the
    /// links pattern only if the id parses.
    /// </summary>
    static bool CanRead(string path)
    {
        // Accepts only the hyphenated 36-character GUID form; braces, parentheses or a bare
        // 32-digit form make the path unreadable.
        static bool Id(string s) => Guid.TryParseExact(s, "D", out _);
        var v = path.Trim('/').Split('/');
        return v switch
        {
            ["api", "companies" or "documents" or "vat-rates" or "employees"
                or "partners" or "accounts" or "services" or "projects"
                or "number-series" or "price-levels" or "cost-centers"
                or "cash-registers" or "activities" or "journal"] => true,
            ["api", "health"] => true,
            ["api", "companies" or "documents" or "partners" or "journal", var i] => Id(i),
            ["api", "settings", "posting-rules"] => true,
            ["api", "vat", "sum-types"] => true,
            ["api", "catalogs", "currencies"] => true,
            ["api", "companies", var i, "logo"] => Id(i),
            ["api", "documents", var i, "links"] => Id(i),
            ["api", "partners", var i, "documents-summary"] => Id(i),
            ["api", "stock", "items", var i, "prices"] => Id(i),
            ["api", "stock", "items"] => true,
            ["api", "exchange-rates", "latest"] => true,
            ["api", "reports", "intrastat", "codes"] => true,
            ["api", "auth", "me"] => true,
            ["api", "users", "me", "preferences"] => true,
            _ => false,
        };
    }

    /// <summary>
    /// Middleware for every /api request except the replica control routes and the health check. It
    /// requires an authenticated local user who matches the open checkout, lets allow-listed reads
    /// through, and runs permitted writes inside a transaction that also records the write in the
    /// outbox.
    /// </summary>
    public async Task Guard(HttpContext http, Func<Task> next)
    {
        var path = http.Request.Path;
        // Control routes are exempt here because Protect checks them with the shell header instead
        // of a user token.
        if (!path.StartsWithSegments("/api") || path.StartsWithSegments("/api/replica"))
        {
            await next();
            return;
        }
        if (http.Request.Method == HttpMethods.Get && path == "/api/health")
        {
            await next();
            return;
        }
        if (http.User.Identity?.IsAuthenticated != true)
        {
            http.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return;
        }
        var read = http.Request.Method == HttpMethods.Get;
        // Paths the replica cannot serve end with the same error for reads and writes.
        if (read ? !CanRead(path.Value!) : !DocumentCommand.Supports(http.Request))
            throw DocumentCommand.Unavailable();
        var ct = http.RequestAborted;
        var db = http.RequestServices.GetRequiredService<AppDbContext>();
        // Waiting here blocks behind any running replay, so no local write can slip in between
        // outbox entries being sent.
        await gate.WaitAsync(ct);
        try
        {
            // Reads need no transaction. For writes, disposing it without commit rolls back both
            // the document change and the outbox entry when the handler fails or returns a non-2xx
            // status.
            await using var tx = read ? null : await db.Database.BeginTransactionAsync(ct);
            await using var local = await ReplicaDatabase.Join(db, ct);
            var state = await local.Checkout.SingleOrDefaultAsync(ct);
            var claim = http.User.FindFirstValue(ClaimTypes.NameIdentifier);
            // A company header is checked only when sent; writes check the current company again
            // below regardless of the header.
            if (state is null || state.Released || !Guid.TryParse(claim, out var actor)
                || actor != state.UserId || http.Request.Headers.ContainsKey("X-Company-Id")
                && db.CurrentCompanyId != state.CompanyId)
                throw ApiException.Forbidden("Táto relácia nemá prístup k lokálnej firme.");
            if (read)
            {
                await next();
                return;
            }
            // Reads stay possible after the lease expires, but writes need a live lease.
            if (state.ExpiresAt <= DateTime.UtcNow || db.CurrentCompanyId != state.CompanyId)
                throw ApiException.Conflict("Výpožička firmy už nie je platná.", "lease_invalid");
            // While sync is enabled, or any entry is in conflict, the replica takes no new writes,
            // so replay never races new local changes.
            if (state.SyncEnabled || await local.Outbox.AnyAsync(x => x.Conflict != null, ct))
                throw ApiException.Conflict("Najprv dokončite synchronizáciu alebo vyriešte konflikt.", "replica_read_only");
            // The replay header and idempotency key are set only by Replay when forwarding to the
            // cloud; a client supplying them locally is refused.
            if (http.Request.Headers.ContainsKey(OfflineReplay.Header)
                || http.Request.Headers.ContainsKey("Idempotency-Key"))
                throw ApiException.BadRequest("Identifikátor offline operácie prideľuje lokálna aplikácia.");
            // The body is buffered before the handler runs, so the same bytes are both handled
            // locally and stored for replay.
            var bytes = await ReadRequest(http, ct);
            var baseline = await DocumentCommand.BaseVersionAsync(db,http.Request, state.LeaseId, ct);
            // The sequence number is taken from the checkout row; for example, LastSeq 7 gives
            // this command Seq 8, and the row is saved with the outbox entry.
            var command = new DocumentCommand(Guid.CreateVersion7(), state.LeaseId, state.DeviceId,
                ++state.LastSeq, DateTime.UtcNow, IsLocal: true, baseline);
            using var scope = DocumentCommand.Begin(command);
            db.OfflineActor = (state.DeviceId, command.Id, command.OccurredAt, "offline-local");
            // The response is held in memory so the client only sees success after the outbox
            // entry and the transaction have committed; if the commit throws, nothing is copied
            // out.
            var original = http.Response.Body;
            await using var buffered = new MemoryStream();
            try
            {
                http.Response.Body = buffered;
                await next();
                var status = http.Response.StatusCode;
                if (status is >= 200 and < 300)
                {
                    local.Outbox.Add(new OutgoingDocument
                    {
                        Seq = command.Seq, CommandId = command.Id,
                        Method = http.Request.Method,
                        Path = http.Request.Path + http.Request.QueryString,
                        Body = bytes, OccurredAt = command.OccurredAt,
                        BaseVersion = baseline
                    });
                    await local.SaveChangesAsync(ct);
                    await tx!.CommitAsync(ct);
                    // The command id in this header marks the result as still waiting to reach the
                    // cloud.
                    http.Response.Headers["X-Briremex-Pending"] = command.Id.ToString();
                }
            }
            finally
            {
                // Restored even when the handler throws, so the error response is written to the
                // real stream and the offline actor does not leak into later requests.
                http.Response.Body = original;
                db.OfflineActor = null;
            }
            buffered.Position = 0;
            await buffered.CopyToAsync(original, ct);
        }
        finally
        {
            gate.Release();
        }
    }
    /// <summary>
    /// Copies the request body into memory with a size limit, then swaps in a read-only stream over
    /// the same bytes so the endpoint can still read it.
    /// </summary>
    static async Task<byte[]> ReadRequest(HttpContext http, CancellationToken ct)
    {
        // A declared length over the limit is refused at once; the loop below also counts real
        // bytes, which catches bodies with no length or a wrong one.
        if (http.Request.ContentLength > OfflineReplay.MaxBytes)
            throw new ApiException(413, "Doklad je príliš veľký.");
        using var body = new MemoryStream();
        var buffer = new byte[8192];
        int n;
        while ((n = await http.Request.Body.ReadAsync(buffer, ct)) > 0)
        {
            if (body.Length + n > OfflineReplay.MaxBytes)
                throw new ApiException(413, "Doklad je príliš veľký.");
            body.Write(buffer, 0, n);
        }
        var data = body.ToArray();
        http.Request.Body = new MemoryStream(data, writable: false);
        return data;
    }

    /// <summary>
    /// Sends outbox entries to the cloud one at a time in Seq order, deleting each only after the
    /// cloud confirms it, then releases the lease once the outbox is empty. With retry set, only
    /// the first entry may be re-sent despite a recorded conflict.
    /// </summary>
    async Task<IResult> Replay(ReplicaDatabase local, Checkout state, string token, bool retry, CancellationToken ct)
    {
        // The query runs again each pass, so an entry removed below is never sent twice.
        while (await local.Outbox.OrderBy(x => x.Seq).FirstOrDefaultAsync(ct) is { } entry)
        {
            // Checked between entries, so a pause stops the replay before the next send rather
            // than in the middle of one.
            if (pauseRequested) throw ApiException.Conflict("Synchronizácia je pozastavená.");
            // An entry rejected for an invalid lease first gets the same lease back; a different
            // lease id from the server ends the replay.
            if (retry && entry.ConflictCode == "lease_invalid")
            {
                using var recovered = await Send(HttpMethod.Post,
                    $"/api/sync/lease/{state.LeaseId}/recover", token, state.CompanyId, ct);
                await RequireSuccess(recovered, ct);
                var lease = await recovered.Content.ReadFromJsonAsync<Lease>(ct);
                if (lease is null || lease.LeaseId != state.LeaseId)
                    throw ApiException.Conflict("Server nepotvrdil pôvodnú výpožičku.");
                state.ExpiresAt = lease.ExpiresAt;
                await local.SaveChangesAsync(ct);
            }
            if (entry.Conflict is not null && !retry)
                throw ApiException.Conflict(entry.Conflict, "offline_conflict_open");
            // Cleared after the first entry, so a later entry with a conflict stops the loop.
            retry = false;
            var request = BuildRequest(new HttpMethod(entry.Method), entry.Path, token, state.CompanyId);
            // The command id is the idempotency key, so resending an entry whose earlier response
            // was lost cannot apply it twice.
            request.Headers.Add("Idempotency-Key", entry.CommandId.ToString());
            if (entry.BaseVersion is not null) request.Headers.Add("X-Briremex-Base", entry.BaseVersion);
            request.Headers.Add(OfflineReplay.Header,
                FormattableString.Invariant($"seq={entry.Seq};lease={state.LeaseId};at={DateTime.SpecifyKind(entry.OccurredAt, DateTimeKind.Utc):O};schema=documents-v1"));
            if (entry.Body.Length > 0)
                request.Content = new ByteArrayContent(entry.Body)
                {
                    Headers = { ContentType = new MediaTypeHeaderValue("application/json") }
                };
            try
            {
                using var response = await SendAndDispose(request, ct);
                await RequireSuccess(response, ct);
                var document = await response.Content.ReadFromJsonAsync<JsonElement>(ct);
                // The server must echo the expected document id. A POST to "/api/documents"
                // creates a document whose id is the command id. Otherwise
                // "/api/documents/{id}/..." splits into "", "api", "documents", id, so index 3
                // holds the id.
                var expected = entry.Method == HttpMethod.Post.Method
                    && entry.Path.Split('?')[0] == "/api/documents"
                    ? entry.CommandId
                    : Guid.Parse(entry.Path.Split('/')[3]);
                if (!document.TryGetProperty("id", out var value)
                    || !value.TryGetGuid(out var id) || id != expected)
                    throw new ApiException(502, "Server nepotvrdil očakávaný doklad.");
            }
            catch (ApiException exception)
            {
                state.LastError = exception.Detail ?? exception.Title;
                // Client errors such as 400, 403 or 409 mark the entry as a conflict that needs
                // retry or discard. A 401, 408, 429, a 5xx, the 502 above or the 503 for an
                // unreachable server is stored only as LastError, so a later sync tries the entry
                // again.
                if (exception.Status is >= 400 and < 500 and not 401 and not 408 and not 429)
                {
                    entry.Conflict = state.LastError;
                    entry.ConflictCode = exception.Code;
                }
                await local.SaveChangesAsync(ct);
                throw;
            }
            state.LastError = null;
            local.Outbox.Remove(entry);
            await local.SaveChangesAsync(ct);
        }
        // Reached only when the outbox is empty; after release the status shows the checkout as
        // closed.
        using var released = await Send(HttpMethod.Delete, "/api/sync/lease/" + state.LeaseId, token,
            state.CompanyId, ct);
        await RequireSuccess(released, ct);
        state.Released = true;
        state.LastError = null;
        await local.SaveChangesAsync(ct);
        return Results.Ok(new { });
    }

    /// <summary>
    /// Drops the oldest entry, and only when it is the one in conflict and its Seq matches the one
    /// the shell saw. The cloud is told to discard the command first, and the local entry is
    /// removed only after the cloud accepts.
    /// </summary>
    async Task<IResult> Discard(ReplicaDatabase local, Checkout state, long? seq, string token, CancellationToken ct)
    {
        var first = await local.Outbox.OrderBy(x => x.Seq).FirstOrDefaultAsync(ct);
        if (first?.Conflict is null || first.Seq != seq) throw ApiException.Conflict("Konflikt sa zmenil. Obnovte zoznam.");
        using var response = await Send(HttpMethod.Post,
            $"/api/sync/lease/{state.LeaseId}/conflicts/{first.CommandId}/discard", token,
            state.CompanyId, ct);
        await RequireSuccess(response, ct);
        local.Outbox.Remove(first);
        state.LastError = null;
        await local.SaveChangesAsync(ct);
        return Results.Ok(new { });
    }

    /// <summary>
    /// The cloud client does not follow redirects or keep cookies, so the bearer token goes only to
    /// the configured origin. It gives up after 90 seconds and buffers at most 128 MiB of response.
    /// </summary>
    public ReplicaRuntime(byte[] secret, Uri origin)
    {
        shellSecret = secret;
        gate = new SemaphoreSlim(1, 1);
        cloud = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false, AutomaticDecompression = DecompressionMethods.All }) { BaseAddress = origin, Timeout = TimeSpan.FromSeconds(90), MaxResponseContentBufferSize = 128 * 1024 * 1024 };
    }

    /// <summary>
    /// Must run before the app is built. It validates the replica settings, reads the secret and
    /// database key from the first stdin line, and overwrites database, token and hosting settings
    /// so the replica listens only on loopback.
    /// </summary>
    public static ReplicaRuntime Configure(WebApplicationBuilder builder)
    {
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        var cfg = builder.Configuration;
        string Required(string key) => cfg["Replica:" + key] ?? throw new InvalidOperationException("Chýba nastavenie repliky " + key);
        var origin = new Uri(Required("CloudOrigin"));
        // HTTPS is required, except that a loopback HTTP origin is allowed in Development. The
        // origin must be bare, with no credentials, no path other than "/", no query and no
        // fragment.
        if (origin.Scheme != Uri.UriSchemeHttps
            && (!origin.IsLoopback || origin.Scheme != Uri.UriSchemeHttp
                || !builder.Environment.IsDevelopment())
            || origin.UserInfo != "" || origin.AbsolutePath != "/"
            || origin.Query != "" || origin.Fragment != "")
            throw new InvalidOperationException("Neplatný pôvod servera.");
        var path = Required("DatabasePath");
        if (!Path.IsPathFullyQualified(path)) throw new InvalidOperationException("Cesta k replike musí byť absolútna.");
        // The bootstrap is exactly one JSON line from the parent process; end of input before it
        // stops startup.
        using var bootstrap = JsonDocument.Parse(Console.ReadLine()
            ?? throw new EndOfStreamException());
        var secret = Convert.FromHexString(bootstrap.RootElement.GetProperty("secret").GetString()!);
        var key = Convert.FromHexString(bootstrap.RootElement
            .GetProperty("databaseKey").GetString()!);
        if (key.Length != 32 || secret.Length != 32)
            throw new InvalidDataException("Nesprávna dĺžka kľúča.");
        // The absolute path is turned into a file URI so the cipher options can be added to the
        // data source as a query.
        var file = new UriBuilder { Scheme = Uri.UriSchemeFile, Host = "", Path = path }.Uri.AbsoluteUri;
        cfg["Database:Provider"] = "Sqlite";
        cfg["Database:ConnectionString"] = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder
        {
            DataSource = file + "?cipher=sqlcipher&legacy=4",
            Password = Convert.ToHexString(key),
            ForeignKeys = true,
        }.ToString();
        // A new random signing key on every start means local tokens stop working when the process
        // restarts.
        cfg["Jwt:Key"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        cfg["Jwt:Issuer"] = "briremex.desktop";
        cfg["AllowedHosts"] = "127.0.0.1";
        cfg["Hosting:BehindProxy"] = "false";
        cfg["Hosting:CorsOrigins"] = "";
        cfg["Hosting:CanonicalHost"] = "";
        cfg["Hosting:AppPathBase"] = "";
        // Port 0 lets the OS pick a free port; StartAsync reads the port that was picked and
        // reports it.
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        return new ReplicaRuntime(secret, origin);
    }

    /// <summary>
    /// Adds middleware that takes only loopback connections addressed to the loopback host and
    /// refuses cross-origin browser requests. Replica control routes also need the shell header. It
    /// also maps the hello endpoint, where a caller can check the process holds the shell secret.
    /// </summary>
    public void Protect(WebApplication app)
    {
        app.Use(async (ctx, next) =>
        {
            if (ctx.Request.Host.Host != "127.0.0.1"
                || ctx.Connection.RemoteIpAddress is not { } ip
                || !IPAddress.IsLoopback(ip))
            {
                ctx.Response.StatusCode = 403;
                return;
            }
            // Requests without an Origin header pass; a browser request from any page not served
            // by this host gets 403.
            if (ctx.Request.Headers.Origin.Count != 0
                && ctx.Request.Headers.Origin.ToString() != $"http://{ctx.Request.Host}")
            {
                ctx.Response.StatusCode = 403;
                return;
            }
            if (ctx.Request.Path.StartsWithSegments("/api/replica")
                && ctx.Request.Path != "/api/replica/hello")
            {
                // Lower-casing lets the shell send the hex secret in either case. FixedTimeEquals
                // returns false on a length mismatch, so a missing header fails too.
                var supplied = Encoding.ASCII.GetBytes(
                    ctx.Request.Headers["X-Briremex-Shell"].ToString().ToLowerInvariant());
                var expected = Encoding.ASCII.GetBytes(Convert.ToHexStringLower(shellSecret));
                if (!CryptographicOperations.FixedTimeEquals(supplied, expected))
                {
                    ctx.Response.StatusCode = 403;
                    return;
                }
                ctx.Response.Headers.CacheControl = "no-store";
            }
            await next();
        });
        // Open without the shell header. It answers a 64-hex-digit nonce with its HMAC-SHA256
        // under the shell secret, so the shell can confirm it reached this process without the
        // secret being sent.
        app.MapGet("/api/replica/hello", (string nonce) =>
        {
            if (nonce.Length != 64 || !nonce.All(Uri.IsHexDigit))
                return Results.BadRequest();
            return Results.Ok(new { proof = Convert.ToHexStringLower(
                HMACSHA256.HashData(shellSecret, Encoding.ASCII.GetBytes(nonce))) });
        }).ExcludeFromDescription();
    }

    /// <summary>
    /// Prepares the replica database before the server starts taking requests, then reports the
    /// bound port on stdout once the host has started.
    /// </summary>
    public static async Task StartAsync(WebApplication app)
    {
        using var scope = app.Services.CreateScope();
        await ReplicaDatabase.InitializeAsync(
            scope.ServiceProvider.GetRequiredService<AppDbContext>());
        app.Lifetime.ApplicationStarted.Register(() =>
        {
            // Single() relies on the one URL set in Configure; more than one bound address would
            // throw here.
            var origin = app.Services.GetRequiredService<IServer>()
                .Features.Get<Microsoft.AspNetCore.Hosting.Server.Features
                    .IServerAddressesFeature>()!.Addresses.Single();
            // The parent reads this line to learn the port; for example, a bound port of 53211
            // prints "BRIREMEX_REPLICA 53211".
            Console.WriteLine("BRIREMEX_REPLICA " + new Uri(origin).Port);
            Console.Out.Flush();
            _ = Task.Run(() =>
            {
                // Stdin is drained until end of input, so the parent closing its pipe or exiting
                // stops the replica.
                while (Console.Read() != -1) { }
                app.Lifetime.StopApplication();
            });
        });
    }

    public void MapControls(WebApplication app)
    {
        // Each loop pass captures its own op value, so every route calls Control with its own
        // name.
        foreach (var op in new[] { "status", "prepare", "open", "pause", "resume",
            "sync", "retry", "discard" })
            app.MapPost("/api/replica/" + op, (HttpContext http, AppDbContext db,
                TokenService tokens, CancellationToken ct) => Control(op, http, db, tokens, ct))
                .ExcludeFromDescription();
    }

    /// <summary>
    /// Runs one shell command. Status reads without the gate. Prepare and open create or reuse the
    /// checkout and issue a local token. The other operations change the sync flag and may replay
    /// or discard outbox entries.
    /// </summary>
    async Task<IResult> Control(string op, HttpContext http, AppDbContext db,
        TokenService tokens, CancellationToken ct)
    {
        if (op == "status")
        {
            await using var view = await ReplicaDatabase.Join(db, ct);
            var current = await view.Checkout.AsNoTracking().SingleOrDefaultAsync(ct);
            var conflict = await view.Outbox.OrderBy(x => x.Seq).Where(x => x.Conflict != null)
                .Select(x => new { x.Seq, detail = x.Conflict }).FirstOrDefaultAsync(ct);
            return Results.Ok(new
            {
                open = current is not null && !current.Released,
                pending = await view.Outbox.CountAsync(ct),
                synchronizing = current?.SyncEnabled == true,
                conflict,
                detail = current?.LastError,
            });
        }
        // Set before waiting for the gate, because a running replay holds the gate and would
        // otherwise finish every entry before the pause took effect.
        if (op == "pause") pauseRequested = true;
        await gate.WaitAsync(ct);
        try
        {
            await using var local = await ReplicaDatabase.Join(db, ct);
            var state = await local.Checkout.SingleOrDefaultAsync(ct);
            if (op is "prepare" or "open")
            {
                var body = await http.Request.ReadFromJsonAsync<NativeRequest>(ct)
                    ?? throw ApiException.BadRequest("Chýba relácia.");
                if (body.UserId is null || body.DeviceId is null || body.CompanyId is null)
                    return Results.Forbid();
                // An existing checkout may only be opened again by the same user, company and
                // device.
                if (state is not null && (state.UserId != body.UserId
                    || state.CompanyId != body.CompanyId || state.DeviceId != body.DeviceId))
                    return Results.Forbid();
                // A cloud lease is fetched only when there is no live checkout; opening an
                // existing one works offline.
                if (op == "prepare" && (state is null || state.Released))
                {
                    if (string.IsNullOrWhiteSpace(body.CloudToken))
                        return Results.Unauthorized();
                    // Unsent entries from a released checkout would have no lease to replay under,
                    // so a new snapshot is refused until they are gone.
                    if (await local.Outbox.AnyAsync(ct))
                        throw ApiException.Conflict("Na zariadení čakajú neodoslané doklady.");
                    state = await Prepare(db, body, ct);
                }
                if (state is null || state.Released)
                    throw ApiException.Conflict("Firma ešte nebola pripravená na prácu offline.");
                var user = await db.Users.SingleAsync(x => x.Id == state.UserId, ct);
                var issued = DateTime.UtcNow;
                // The issue time is taken before the token is created, so the expiry reported to
                // the shell is not later than the token's own.
                var token = tokens.Create(user);
                return Results.Ok(new { token, user = await UserEndpoints.ToDtoAsync(db, user),
                    companyId = state.CompanyId, expiresAt = tokens.ExpiresAt(issued) });
            }
            if (state is null) throw ApiException.Conflict("Chýba lokálna firma.");
            // Sync and retry on a released checkout return success, so a repeated sync after a
            // finished replay does no harm.
            if (state.Released && (op == "sync" || op == "retry"))
                return Results.Ok(new { });
            if (state.Released) throw ApiException.Conflict("Výpožička už bola ukončená.");
            if (op is "resume" or "retry") pauseRequested = false;
            if (op == "sync" && pauseRequested) throw ApiException.Conflict("Synchronizácia je pozastavená.");
            // Every operation except pause turns sync on, which also blocks local writes in Guard
            // until the checkout is released.
            state.SyncEnabled = op != "pause";
            await local.SaveChangesAsync(ct);
            if (op is "pause" or "resume") return Results.Ok(new { });
            var request = await http.Request.ReadFromJsonAsync<NativeRequest>(ct);
            if (string.IsNullOrWhiteSpace(request?.CloudToken)) return Results.Unauthorized();
            if (op == "discard") return await Discard(local, state, request.Seq, request.CloudToken, ct);
            return await Replay(local, state, request.CloudToken, op == "retry", ct);
        }
        finally { gate.Release(); }
    }

    /// <summary>
    /// Leases the company from the cloud, downloads its snapshot, and installs it together with a
    /// new checkout row in one local transaction. If any step after the lease fails, the lease is
    /// handed back before the error is rethrown.
    /// </summary>
    async Task<Checkout> Prepare(AppDbContext db, NativeRequest body, CancellationToken ct)
    {
        var token = body.CloudToken;
        var companyId = body.CompanyId!.Value;
        using var acquired = await Send(HttpMethod.Post, "/api/sync/lease", token, companyId, ct);
        await RequireSuccess(acquired, ct);
        var lease = await acquired.Content.ReadFromJsonAsync<Lease>(ct) ?? throw new InvalidDataException();
        try
        {
            using var response = await Send(HttpMethod.Get,
                "/api/sync/snapshot?leaseId=" + lease.LeaseId, token, companyId, ct);
            await RequireSuccess(response, ct);
            var snapshot = await response.Content.ReadFromJsonAsync<DocumentSnapshot>(ct)
                ?? throw new InvalidDataException();
            // The snapshot must belong to the same device, user and company the shell asked for
            // before anything is written locally.
            if (snapshot.DeviceId != body.DeviceId || snapshot.User.Id != body.UserId
                || snapshot.CompanyId != companyId) throw new ApiException(403, "Snímka patrí do inej relácie.");
            await using var tx = await db.Database.BeginTransactionAsync(ct);
            await using var local = await ReplicaDatabase.Join(db, ct);
            await DocumentSnapshotModule.InstallAsync(db, snapshot, ct);
            // Old checkout rows are removed first so only the new one remains, which the
            // SingleOrDefault calls elsewhere depend on.
            await local.Checkout.ExecuteDeleteAsync(ct);
            var state = new Checkout
            {
                CompanyId = companyId, DeviceId = snapshot.DeviceId,
                UserId = snapshot.User.Id, LeaseId = lease.LeaseId,
                ExpiresAt = lease.ExpiresAt,
                LastSeq = lease.LastSeq,
            };
            local.Checkout.Add(state);
            await local.SaveChangesAsync(ct);
            await tx.CommitAsync(ct);
            return state;
        }
        catch
        {
            // The cleanup has its own five-second limit so it still runs when the request itself
            // was cancelled. Its failures are ignored so the original error is the one rethrown.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            try
            {
                using var cleanup = await Send(HttpMethod.Delete,
                    "/api/sync/lease/" + lease.LeaseId, token, companyId, timeout.Token);
            }
            catch (Exception exception) when (exception is ApiException or OperationCanceledException) { }
            throw;
        }
    }

    Task<HttpResponseMessage> Send(HttpMethod method, string path, string token,
        Guid company, CancellationToken ct) =>
        SendAndDispose(BuildRequest(method, path, token, company), ct);

    /// <summary>
    /// Every cloud call carries the cloud bearer token and the leased company in the company
    /// header.
    /// </summary>
    static HttpRequestMessage BuildRequest(HttpMethod method, string path,
        string token, Guid company)
    {
        var message = new HttpRequestMessage(method, path);
        message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        message.Headers.Add("X-Company-Id", company.ToString());
        return message;
    }

    /// <summary>
    /// The request is disposed once sent. Network failures and client timeouts become a 503 with
    /// code sync_unavailable, while cancellation by the caller's own token propagates unchanged.
    /// </summary>
    async Task<HttpResponseMessage> SendAndDispose(HttpRequestMessage request,
        CancellationToken ct)
    {
        using var _ = request;
        try { return await cloud.SendAsync(request, ct); }
        catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException && !ct.IsCancellationRequested)
        {
            throw new ApiException(503, "Server momentálne nie je dostupný.",
                errorCode: "sync_unavailable");
        }
    }

    /// <summary>
    /// Turns a failed cloud response into an ApiException with the same status. The problem body's
    /// detail is used if present, else its title, and its code, when present, lets Replay tell
    /// lease errors apart. A body that is not valid JSON keeps the default message.
    /// </summary>
    static async Task RequireSuccess(HttpResponseMessage response, CancellationToken ct)
    {
        if (response.IsSuccessStatusCode) return;
        var detail = "Server odmietol požiadavku na synchronizáciu.";
        string? code = null;
        try
        {
            var problem = await response.Content.ReadFromJsonAsync<JsonElement>(ct);
            if (problem.ValueKind == JsonValueKind.Object
                && (problem.TryGetProperty("detail", out var value)
                || problem.TryGetProperty("title", out value))
                && value.ValueKind == JsonValueKind.String) detail = value.GetString()!;
            if (problem.ValueKind == JsonValueKind.Object
                && problem.TryGetProperty("code", out value)
                && value.ValueKind == JsonValueKind.String) code = value.GetString();
        }
        catch (JsonException) { }
        throw new ApiException((int)response.StatusCode, "Synchronizácia", detail,
            errorCode: code);
    }
}
