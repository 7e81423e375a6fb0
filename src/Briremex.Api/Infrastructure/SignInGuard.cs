using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using Briremex.Api.Infrastructure.Hosting;

namespace Briremex.Api.Infrastructure;

/// <summary>
/// The sign-in brakes. Failed attempts are counted per declared address (e-mail or phone): after
/// <see cref="HostingOptions.SignInFailuresPerAddress"/> failures there, the next attempts are refused without hashing.
/// Unknown addresses count in the same way - otherwise the brake itself would tell them apart from known ones. Failures
/// are also counted per client address, which catches many declared addresses tried from one place. Sign-in and OTP
/// mails are rationed per address and per client address too.
/// Concurrent password checks are capped - a burst of full-cost hashes on its own exhausts small hosts.
/// Single-node state: with more API instances each one counts its own share, so the effective limit multiplies.
/// </summary>
public sealed class SignInGuard
{
    /// <summary>Window of the per-client-address sign-in brake - one minute.</summary>
    public static readonly TimeSpan IpWindow = TimeSpan.FromMinutes(1);
    /// <summary>Window of the per-client-address brake on access-code and OTP mails - one hour.</summary>
    public static readonly TimeSpan LinkIpWindow = TimeSpan.FromHours(1);

    readonly HostingOptions options;
    readonly TimeProvider clock;
    const int PruneAbove = 10_000;
    readonly ConcurrentDictionary<string, Failures> _byAddress = new(StringComparer.Ordinal);
    readonly ConcurrentDictionary<string, Failures> _byIp = new(StringComparer.Ordinal);
    readonly ConcurrentDictionary<string, Failures> _linksByAddress = new(StringComparer.Ordinal);
    readonly ConcurrentDictionary<string, Failures> _linksByIp = new(StringComparer.Ordinal);
    /// <summary>
    /// The key is random per process, so tags for one address differ after a restart and between
    /// instances.
    /// </summary>
    readonly byte[] _tagKey = RandomNumberGenerator.GetBytes(32);
    readonly SemaphoreSlim _work;
    /// <summary>
    /// How long a request waits for a password-work slot before giving up with 503 and Retry-After. 10 s by default,
    /// comfortably longer than one honest hash.
    /// </summary>
    readonly TimeSpan _workWait;

    /// <param name="passwordWorkSlots">
    /// Slot count override (tests only) - 0 means ProcessorCount, the production default.
    /// </param>
    /// <param name="clock">Clock override (tests only).</param>
    /// <param name="passwordWorkWait">Override (tests only) - <see cref="_workWait"/>'s production default.</param>
    public SignInGuard(HostingOptions options, TimeProvider clock, int passwordWorkSlots = 0, TimeSpan? passwordWorkWait = null)
    {
        this.options = options;
        this.clock = clock;
        // Initial and maximum counts are equal, so SemaphoreSlim throws on a release beyond the
        // cap instead of silently adding a slot.
        _work = new SemaphoreSlim(Slots(passwordWorkSlots), Slots(passwordWorkSlots));
        _workWait = passwordWorkWait ?? TimeSpan.FromSeconds(10);
    }

    /// <summary>
    /// Zero or a negative request falls back to the processor count, and never below one slot.
    /// </summary>
    static int Slots(int requested) => requested > 0 ? requested : Math.Max(1, Environment.ProcessorCount);

    int Limit => options.SignInFailuresPerAddress;
    /// <summary>
    /// A LoginAttemptsPerMinute of 0 or less turns this brake off. A limit of 0 makes both
    /// RetryAfter and Record no-ops.
    /// </summary>
    int IpLimit => options.LoginAttemptsPerMinute > 0 ? options.SignInFailuresPerIpPerMinute : 0; // 0 = off
    /// <summary>
    /// The window is at least one minute, so a configured 0 behaves as 1.
    /// </summary>
    public TimeSpan Window => TimeSpan.FromMinutes(Math.Max(1, options.SignInFailureWindowMinutes));

    /// <summary>Time until the address stops being refused; null when it is not over the limit right now.</summary>
    public TimeSpan? RetryAfter(string address) => RetryAfter(_byAddress, address, Limit, Window);

    /// <summary>Counts a failure; true when the address is at its limit after this failure.</summary>
    public bool Failed(string address) => Record(_byAddress, address, Limit, Window);

    /// <summary>A successful sign-in clears the address - someone who remembered the code is not locked out by old failures.</summary>
    public void Succeeded(string address) => _byAddress.TryRemove(address, out _);

    /// <summary>
    /// Time until a sign-in from this client address stops being refused; null while the address is not over the limit.
    /// </summary>
    public TimeSpan? RetryAfterIp(string clientIp) =>
        RetryAfter(_byIp, ClientAddress.Key(clientIp), IpLimit, IpWindow);

    public bool FailedIp(string clientIp) =>
        Record(_byIp, ClientAddress.Key(clientIp), IpLimit, IpWindow);

    // Access codes and OTPs - mail-sending, so rationed separately: without a ration one address is a mail cannon.
    int LinkLimit => options.LinkMailsPerAddress;
    int LinkIpLimit => options.LoginAttemptsPerMinute > 0 ? options.LinkMailsPerIpPerHour : 0;
    public TimeSpan LinkWindow => TimeSpan.FromMinutes(Math.Max(1, options.LinkMailWindowMinutes));

    /// <summary>Time until access-code or OTP mail is sent to this address again; null while within the limit.</summary>
    public TimeSpan? LinkRetryAfter(string address) => RetryAfter(_linksByAddress, address, LinkLimit, LinkWindow);

    /// <summary>Time until access-code or OTP mail is sent from this client address again; null while within the limit.</summary>
    public TimeSpan? LinkRetryAfterIp(string clientIp) =>
        RetryAfter(_linksByIp, ClientAddress.Key(clientIp), LinkIpLimit, LinkIpWindow);

    /// <summary>
    /// Counts an access code or OTP mail; true while either count is at its limit.
    /// Both counters always move, so neither can be reset by naming another target.
    /// </summary>
    public bool LinkRequested(string address, string clientIp)
    {
        // Both calls run before the results are combined. A plain || would skip the client-address
        // count whenever the address count was already full.
        var overAddress = Record(_linksByAddress, address, LinkLimit, LinkWindow);
        var overIp = Record(_linksByIp, ClientAddress.Key(clientIp), LinkIpLimit, LinkIpWindow);
        return overAddress || overIp;
    }

    /// <summary>
    /// Holds one password-work slot for the request; throws 503 (a service-level answer, not the generic 401/403 - this
    /// wait is about the server's moment, not the code) when none frees within <see cref="_workWait"/>. Use in a using
    /// statement around everything that hashes.
    /// </summary>
    public async Task<IDisposable> PasswordWorkAsync(HttpContext ctx, CancellationToken ct = default)
    {
        // A cancelled token throws OperationCanceledException here instead of returning false, so
        // only a timeout reaches the 503 path.
        if (!await _work.WaitAsync(_workWait, ct))
        {
            SecurityEvents.RateLimited(ctx, "password_busy");
            // A full queue drains in seconds.
            ctx.Response.OnStarting(() =>
            {
                ctx.Response.Headers.RetryAfter = "5";
                return Task.CompletedTask;
            });
            throw new ApiException(503, "Prihlásenie je dočasne preťažené", "Server práve overuje veľa prihlásení naraz. Skúste to o niekoľko sekúnd.", errorCode: "sign_in_busy");
        }
        return new Slot(_work);
    }

    /// Returns the time to wait, or null - before <see cref="Failed(string)"/> counts the current attempt.
    TimeSpan? RetryAfter(ConcurrentDictionary<string, Failures> counts, string key, int limit, TimeSpan window)
    {
        // Reading never creates a record, so checking an address adds nothing to the dictionary.
        if (limit <= 0 || !counts.TryGetValue(key, out var f))
        {
            return null;
        }
        var now = clock.GetUtcNow();
        lock (f)
        {
            Expire(f, now, window);
            if (f.At.Count < limit)
            {
                return null;
            }
            // The oldest kept failure decides the wait. For example, with a 15 min window, the
            // oldest at 10:00 and now 10:05, the wait is 10 min.
            return f.At.Peek() + window - now;
        }
    }

    /// Returns true when the key is at the configured limit after this failure - see <see cref="Failed(string)"/>.
    bool Record(ConcurrentDictionary<string, Failures> counts, string key, int limit, TimeSpan window)
    {
        if (limit <= 0)
        {
            return false;
        }
        var now = clock.GetUtcNow();
        // Expire leaves empty records behind; once the dictionary grows past the bound they are evicted here.
        if (counts.Count > PruneAbove)
        {
            Prune(counts, now, window);
        }
        var f = counts.GetOrAdd(key, _ => new Failures());
        lock (f)
        {
            Expire(f, now, window);
            f.At.Enqueue(now);
            // The queue never holds more than limit entries, so memory per key stays bounded.
            // Count equals limit on every failure from the limit-th one on. With limit 3, the
            // third and fourth failures both return true.
            while (f.At.Count > limit)
            {
                f.At.Dequeue();
            }
            return f.At.Count == limit;
        }
    }

    /// <summary>First 8 hex characters of HMAC-SHA256 over the declared address (process-random key) - the signal shows repeats of one address without writing the address itself to the log.</summary>
    public string Tag(string address) =>
        Convert.ToHexStringLower(HMACSHA256.HashData(_tagKey, Encoding.UTF8.GetBytes(address)))[..8];

    /// <summary>The refusal itself: 429 with the known body plus the standard header so every client knows how long to back off.</summary>
    public static ApiException TooManyAttempts(HttpContext ctx, TimeSpan wait, bool fromNetwork = false)
    {
        // A zero or negative wait still sends "1". The minutes round up, so 61 s becomes 2 min and
        // 30 s becomes 1 min.
        var seconds = (int)Math.Ceiling(Math.Max(1, wait.TotalSeconds));
        ctx.Response.OnStarting(() =>
        {
            ctx.Response.Headers.RetryAfter = seconds.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return Task.CompletedTask;
        });
        var minutes = (int)Math.Ceiling(seconds / 60d);
        return new ApiException(429,
            "Priveľa pokusov o prihlásenie",
            $"Priveľa neúspešných pokusov o prihlásenie {(fromNetwork ? "z tejto siete" : "s touto adresou")}. Skúste to znova o {minutes} min alebo sa prihláste odkazom v e-maile.",
            errorCode: "too_many_attempts");
    }

    static void Expire(Failures f, DateTimeOffset now, TimeSpan window)
    {
        // An entry exactly one window old counts as expired, matching RetryAfter reaching zero at
        // that moment.
        while (f.At.Count > 0 && f.At.Peek() + window <= now)
        {
            f.At.Dequeue();
        }
    }

    /// Each record is checked under its lock, so one found empty is idle and safe to remove; a newcomer on the same key just gets a fresh record.
    static void Prune(ConcurrentDictionary<string, Failures> counts, DateTimeOffset now, TimeSpan window)
    {
        // ConcurrentDictionary allows removal while it is being enumerated. The enumeration may or
        // may not see keys added meanwhile.
        foreach (var (key, f) in counts)
        {
            lock (f)
            {
                Expire(f, now, window);
                if (f.At.Count == 0)
                {
                    counts.TryRemove(key, out _);
                }
            }
        }
    }

    /// <summary>The refusal for link requests - the same 429 plus Retry-After as sign-in's, in the unified error shape; wording distinguishes "this address" from "this network" the same way.</summary>
    public static ApiException TooManyLinks(HttpContext ctx, TimeSpan wait, bool fromNetwork = false)
    {
        var seconds = (int)Math.Ceiling(Math.Max(1, wait.TotalSeconds));
        ctx.Response.OnStarting(() =>
        {
            ctx.Response.Headers.RetryAfter = seconds.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return Task.CompletedTask;
        });
        var minutes = (int)Math.Ceiling(seconds / 60d);
        return new ApiException(429,
            "Priveľa žiadostí o odkaz",
            fromNetwork
                ? $"Z tejto siete prišlo priveľa žiadostí o odkaz. Skúste to znova o {minutes} min."
                : $"Na túto adresu sme odkaz už poslali. Skontrolujte doručenú poštu aj priečinok s nevyžiadanou poštou; ďalší si vyžiadate o {minutes} min.",
            errorCode: "too_many_links");
    }

    /// <summary>
    /// Releases the password-work slot exactly once, even when disposed more than once - a second release would add a
    /// phantom slot and widen the parallel-hash cap.
    /// </summary>
    sealed class Slot(SemaphoreSlim work) : IDisposable
    {
        int _released;

        public void Dispose()
        {
            // Only the first Dispose flips the flag from 0. Every later call, even one running
            // concurrently, skips the release.
            if (Interlocked.Exchange(ref _released, 1) == 0)
            {
                work.Release();
            }
        }
    }

    sealed class Failures
    {
        /// <summary>
        /// Timestamps are kept oldest first, in the order they were recorded.
        /// </summary>
        public readonly Queue<DateTimeOffset> At = new();
    }
}
