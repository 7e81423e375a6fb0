/*
 * Builds, configures and runs the API host, with a few one-shot command-line modes that exit
 * early. Options objects are bound from configuration once and registered as singletons; many of
 * them also decide which hosted jobs, HTTP clients and services get registered at all. Replica
 * mode (`--replica`) skips every background job and hands startup to ReplicaRuntime. After the
 * host is built, `--backup` and `--migrate` return an exit code, while a normal run migrates and
 * seeds the database. It then assembles the middleware pipeline in a fixed order, maps the public
 * and authorized endpoint groups and blocks in Run.
 */
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.OpenApi;
using Scalar.AspNetCore;
using Sentry.AspNetCore;
using System.IO.Compression;
using System.Text;
using System.Threading.RateLimiting;
using Briremex.Api.Data;
using Briremex.Api.Features;
using Briremex.Api.Features.Bank;
using Briremex.Api.Features.Control;
using Briremex.Api.Features.Demo;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Integrations.Fakturuj;
using Briremex.Api.Features.Integrations.Vpds;
using Briremex.Api.Features.Notes;
using Briremex.Api.Features.Ops;
using Briremex.Api.Features.Import;
using Briremex.Api.Features.Replica;
using Briremex.Api.Features.Reports;
using Briremex.Api.Features.Reports.FinancialStatements;
using Briremex.Api.Features.Support;
using Briremex.Api.Infrastructure;
using Briremex.Api.Infrastructure.Hosting;
using Briremex.Api.Infrastructure.Monitoring;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.AspNetCore.StaticFiles;
using Briremex.Api.Features.Sync;

namespace Briremex.Api;

public partial class Program
{
    /// <summary>
    /// Returns the process exit code: 1 for fatal configuration errors, the result of a one-shot
    /// tool or job, or 0 after a normal host shutdown.
    /// </summary>
    public static async Task<int> Main(string[] args)
    {
        // The replica outbox tools run without the host: nothing is configured
        // or served.
        if (args is [var tool] && (tool == "--inspect-outbox" || tool == "--export-outbox"))
            return ReplicaRecovery.Run(tool == "--export-outbox");

        // QuestPDF runs under its Community License.
        QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;

        // --replica starts the read-only replica node; it must be stripped
        // before the configuration system parses the command line.
        var replicaMode = args.Contains("--replica");
        var builder = WebApplication.CreateBuilder(args.Where(a => a != "--replica").ToArray());
        // replica stays null outside replica mode. The later null checks on it choose replica
        // startup over migration, and decide whether Protect, the replica guard and its control
        // endpoints are added.
        var replica = replicaMode ? ReplicaRuntime.Configure(builder) : null;
        // A missing Jwt section yields a default JwtOptions, whose HasStrongKey then decides
        // whether the host may start.
        var jwt = builder.Configuration.GetSection("Jwt").Get<JwtOptions>() ?? new JwtOptions();
        // The key check is skipped in Development and for a `--backup` run, so a backup job can
        // start without a JWT key; everywhere else it exits with 1 before any service is
        // registered.
        if (!builder.Environment.IsDevelopment() && !jwt.HasStrongKey && !args.Contains("--backup"))
        {
            Console.Error.WriteLine("FATAL: Jwt:Key is missing, shorter than 32 characters or the development default – set the Jwt__Key secret before starting outside Development.");
            return 1;
        }
        // This same JwtOptions instance is captured by the JWT bearer validation set up further
        // down, so token issuing and validation share one issuer and key.
        builder.Services.AddSingleton(jwt);
        builder.Services.AddSingleton<TokenService>();
        builder.Services.AddHttpContextAccessor();
        // The "rpo" client has a configurable base URL with a built-in fallback and a 10-second
        // timeout.
        builder.Services.AddHttpClient("rpo", c =>
        {
            c.BaseAddress = new Uri(builder.Configuration["Rpo:BaseUrl"] ?? "https://api.statistics.sk/rpo/v1/");
            c.Timeout = TimeSpan.FromSeconds(10);
            c.DefaultRequestHeaders.UserAgent.ParseAdd("briremex.si/1.0");
        });
        builder.Services.AddHttpClient(KauzisClient.HttpClientName, client =>
        {
            client.BaseAddress = new Uri(builder.Configuration["Kauzis:BaseUrl"] ?? KauzisClient.BaseUrl);
            client.Timeout = TimeSpan.FromSeconds(8);
            // Cap the body we buffer instead of the .NET default of 2 GB.
            client.MaxResponseContentBufferSize = 6 << 20; // 6 MB
            client.DefaultRequestHeaders.UserAgent.ParseAdd("briremex.si/1.0");
        })
            // A redirect is never an API response, so it is not followed and
            // its status stays visible to the caller; no cookies are kept.
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                AllowAutoRedirect = false,
                UseCookies = false
            });
        builder.Services.AddSingleton<KauzisClient>();
        builder.Services.AddSingleton<KauzisExposureFeed>();
        // Registers IHttpClientFactory's default unnamed client for services that ask for a plain
        // HttpClient.
        builder.Services.AddHttpClient();
        // The bound FakturujOptions is shared by the client, the read-only handler and the
        // decision below on whether to register the sync job.
        var fakturuj = builder.Configuration.GetSection("Fakturuj").Get<FakturujOptions>()
            ?? new FakturujOptions();
        builder.Services.AddSingleton(fakturuj);
        // Delegating handlers must be transient, because the HTTP client factory builds a fresh
        // handler chain for each pipeline and cannot reuse one handler instance across chains.
        builder.Services.AddTransient<FakturujReadOnlyHandler>();
        builder.Services.AddHttpClient(FakturujClient.HttpClientName, c =>
            {
                c.Timeout = TimeSpan.FromSeconds(60);
                c.DefaultRequestHeaders.UserAgent.ParseAdd("briremex.si/1.0 (fakturuj-sync)");
            })
            .AddHttpMessageHandler<FakturujReadOnlyHandler>();
        builder.Services.AddSingleton<FakturujClient>();
        builder.Services.AddScoped<ICompanyContext, CompanyContext>();
        builder.Services.AddScoped<DocumentService>();

        var mail = builder.Configuration.GetSection("Mail").Get<MailOptions>() ?? new MailOptions();
        builder.Services.AddSingleton(mail);
        builder.Services.AddHttpClient(BrevoMailSender.HttpClientName, c => c.Timeout = TimeSpan.FromSeconds(30));
        // Only one concrete sender is registered, chosen by mail.IsBrevo. The IMailSender factory
        // below tests the same flag, so the two must stay in step or GetRequiredService will
        // throw.
        if (mail.IsBrevo)
            builder.Services.AddScoped<BrevoMailSender>();
        else
            builder.Services.AddScoped<SmtpMailSender>();

        builder.Services.AddScoped<IMailSender>(sp =>
        {
            IMailSender s =
                !mail.IsBrevo ? sp.GetRequiredService<SmtpMailSender>()
                : sp.GetRequiredService<BrevoMailSender>();
            // Every IMailSender consumer gets the chosen sender wrapped in LoggingMailSender. The
            // wrapper receives DbContextOptions<AppDbContext>, which AddDbContext registers
            // further down.
            return new LoggingMailSender(s,
                sp.GetRequiredService<Microsoft.EntityFrameworkCore.DbContextOptions<AppDbContext>>(),
                mail,
                sp.GetRequiredService<ILogger<LoggingMailSender>>());
        });
        builder.Services.AddScoped<EmailService>();

        var import = builder.Configuration.GetSection("Import").Get<ImportOptions>() ?? new ImportOptions();
        builder.Services.AddSingleton(import);
        builder.Services.AddSingleton<ILegacySourceFactory, OleDbLegacySourceFactory>();

        // Hosting, demo and client options are read once here; the rate limiter and site hosting
        // below capture these instances, so later configuration changes are not seen.
        var hosting = builder.Configuration.GetSection("Hosting").Get<HostingOptions>() ?? new HostingOptions();
        var demo = builder.Configuration.GetSection("Demo").Get<DemoOptions>() ?? new DemoOptions();
        // Client bundle defaults, bound at startup.
        ClientOptions clientOptions = builder.Configuration.GetSection("Client").Get<ClientOptions>() ?? new ClientOptions();
        builder.Services.AddSingleton(hosting);
        builder.Services.AddSingleton(demo);
        builder.Services.AddSingleton(clientOptions);
        // The Android release manifest is read through one bounded, shared
        // outbound client.
        builder.Services.AddHttpClient(ShellReleaseManifest.HttpClientName, c =>
        {
            c.Timeout = ShellReleaseManifest.Timeout;
            // 1 << 20 caps the buffered manifest at 1,048,576 bytes.
            c.MaxResponseContentBufferSize = 1 << 20;
            c.DefaultRequestHeaders.UserAgent.ParseAdd("briremex.si/1.0 (shell-manifest)");
        });
        // The factory passes in the clientOptions instance bound above. TimeProvider is resolved
        // lazily at first use, so registering it further down still works.
        builder.Services.AddSingleton(sp => new ShellReleaseManifest(
            clientOptions,
            sp.GetRequiredService<IHttpClientFactory>(),
            sp.GetRequiredService<ILogger<ShellReleaseManifest>>(),
            sp.GetRequiredService<TimeProvider>()));
        var vpds = builder.Configuration.GetSection("Vpds").Get<VpdsOptions>()
            ?? new VpdsOptions();
        // Switched off outright on a replica, a demo and on a hosting subpath.
        vpds.Enabled = vpds.Enabled && !replicaMode && !demo.Enabled && hosting.PathBase.Length == 0;
        builder.Services.AddSingleton(vpds);
        builder.Services.AddSingleton<VpdsQuarantineQuota>();
        // The "vpds-relay" client is registered whether or not the relay runs. It does not follow
        // redirects, keeps no cookies, and RemoveAllLoggers drops the factory's default request
        // logging for it.
        builder.Services.AddHttpClient("vpds-relay")
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                AllowAutoRedirect = false,
                UseCookies = false,
            })
            .RemoveAllLoggers();
        if (vpds.Enabled)
            builder.Services.AddHostedService<VpdsRelay>();
        // Each background job below is skipped in replica mode, so scheduled work runs only on the
        // primary node.
        if (!replicaMode && demo.Enabled)
            builder.Services.AddHostedService<DemoResetService>();
        var demoAccounts = builder.Configuration.GetSection("DemoAccounts").Get<DemoAccountsOptions>()
            ?? new DemoAccountsOptions();
        builder.Services.AddSingleton(demoAccounts);
        if (!replicaMode && demoAccounts.Enabled)
            builder.Services.AddHostedService<DemoAccountsResetService>();
        if (!replicaMode)
        {
            // The sync job is added when a daily time is configured or the interval is positive;
            // with SyncEveryMinutes 0 and no daily time, no job is registered.
            if (FakturujSyncJob.DailyTime(fakturuj) is not null || fakturuj.SyncEveryMinutes > 0)
                builder.Services.AddHostedService<FakturujSyncJob>();
        }
        var support = builder.Configuration.GetSection("Support").Get<SupportOptions>()
            ?? new SupportOptions();
        builder.Services.AddSingleton(support);
        if (!replicaMode)
            builder.Services.AddHostedService<SupportReplyJob>();
        // In replica mode the Sentry section is ignored and a default-constructed options object
        // is registered instead.
        var sentry = replicaMode
            ? new SentryMonitoringOptions()
            : builder.Configuration.GetSection("Sentry").Get<SentryMonitoringOptions>() ?? new SentryMonitoringOptions();
        builder.Services.AddSingleton(sentry);
        if (sentry.IsEnabled)
        {
            // The reported environment is derived from the host environment name and the demo
            // flag.
            var sentryEnvironment = sentry.ResolveEnvironment(builder.Environment.EnvironmentName, demo.Enabled);
            var sentryRelease = sentry.ResolveRelease();
            // The processor below adds the request context Sentry cannot infer.
            builder.WebHost.UseSentry((_, o) => SentryMonitoring.Configure(o, sentry, sentryEnvironment, sentryRelease));
            // The processor is attached through the options pipeline so that it can be built with
            // the IHttpContextAccessor from the container.
            builder.Services.AddOptions<SentryAspNetCoreOptions>()
                .Configure<IHttpContextAccessor>((o, accessor) => o.AddEventProcessor(new SentryRequestContextProcessor(accessor)));
            // ClientErrorForwardingLimiter is registered only in this branch, with the per-minute
            // budget from the Sentry options.
            builder.Services.AddSingleton(sp =>
                new ClientErrorForwardingLimiter(sentry.ClientErrorsPerMinute, sp.GetRequiredService<TimeProvider>()));
        }
        else if (!string.IsNullOrWhiteSpace(sentry.Dsn))
        {
            // Surface a misconfigured DSN so the boot log explains the absence.
            Console.Error.WriteLine($"WARNING: Sentry:Dsn is not a valid DSN ({SentryMonitoringOptions.DsnProblem(sentry.Dsn)}) – error monitoring stays off.");
        }
        if (!replicaMode)
            builder.Services.AddHostedService<EcbRateJob>();
        if (!replicaMode)
            builder.Services.AddHostedService<CompanyPurgeJob>();

        // The backup services are registered in every mode, because the `--backup` run resolves
        // BackupRunner right after Build.
        var backup = builder.Configuration.GetSection("Backup").Get<BackupOptions>() ?? new BackupOptions();
        builder.Services.AddSingleton(backup);
        // The single system TimeProvider feeds the factories above and below that take a
        // TimeProvider.
        builder.Services.AddSingleton(TimeProvider.System);
        builder.Services.AddSingleton<SignInGuard>();
        builder.Services.AddSingleton<DatabaseHealthProbe>();
        builder.Services.AddSingleton<BackupState>();
        builder.Services.AddHttpClient(SpacesStore.HttpClientName, c => c.Timeout = TimeSpan.FromMinutes(30)); // pre-signed object transfers
        builder.Services.AddSingleton<IBackupStore>(sp => new SpacesStore(backup.Spaces,
            sp.GetRequiredService<IHttpClientFactory>(), sp.GetRequiredService<TimeProvider>()));
        // The dump producer gets the database provider and connection string straight from
        // configuration, not from the Database defaults applied further down.
        builder.Services.AddSingleton<IDumpProducer>(sp => new PgDumpProducer(backup,
            builder.Configuration["Database:Provider"], builder.Configuration["Database:ConnectionString"] ?? "",
            sp.GetRequiredService<ILogger<PgDumpProducer>>()));
        builder.Services.AddSingleton<BackupRunner>();
        if (!replicaMode)
            builder.Services.AddHostedService<BackupScheduleJob>();
        if (!replicaMode)
            builder.Services.AddHostedService<BackupCheckJob>();

        // EnableForHttps turns compression on for HTTPS responses. Brotli is registered before
        // gzip, so it is chosen when a client accepts both with equal quality.
        builder.Services.AddResponseCompression(o =>
        {
            o.EnableForHttps = true;
            o.Providers.Add<BrotliCompressionProvider>();
            o.Providers.Add<GzipCompressionProvider>();
        });
        // Brotli uses its fastest level, trading compression ratio for CPU time per response.
        builder.Services.Configure<BrotliCompressionProviderOptions>(o => o.Level = CompressionLevel.Fastest);
        builder.Services.AddRateLimiter(o =>
        {
            o.RejectionStatusCode = StatusCodes.Status429TooManyRequests;
            // The rejection reason is checked in order: API key first, then the /api/auth path,
            // then the client-errors path, then plain IP. A keyed request to /api/auth/login is
            // therefore logged as "api_key". The response text follows the same order but has no
            // separate client-errors case, so those callers get the generic per-address message.
            o.OnRejected = async (ctx, ct) =>
            {
                // StartsWithSegments matches "/api/auth" and "/api/auth/…" but not "/api/authx".
                var loginPath = ctx.HttpContext.Request.Path.StartsWithSegments("/api/auth", StringComparison.OrdinalIgnoreCase);
                var apiKeyRequest = ApiKeySecrets.Presented(ctx.HttpContext.Request) is not null;
                SecurityEvents.RateLimited(ctx.HttpContext, apiKeyRequest ? "api_key"
                    : loginPath ? "login"
                    : ctx.HttpContext.Request.Path.StartsWithSegments("/api/client-errors", StringComparison.OrdinalIgnoreCase) ? "client_errors"
                    : "ip");
                RequestLogging.SetCode(ctx.HttpContext, "rate_limited");
                await ctx.HttpContext.Response.WriteAsJsonAsync(new ApiError("Príliš veľa pokusov", StatusCodes.Status429TooManyRequests, "rate_limited",
                    ctx.HttpContext.TraceIdentifier,
                    apiKeyRequest ? $"Príliš veľa požiadaviek s týmto API kľúčom – limit je {hosting.ApiKeyRequestsPerMinute} za minútu, skúste to o chvíľu."
                    : loginPath ? "Príliš veľa pokusov o prihlásenie z tejto adresy, skúste to o minútu."
                    : "Príliš veľa požiadaviek z tejto adresy, skúste to o minútu."), ct);
            };
            // Sliding windows: the per-minute limit is counted in 6 ten-second
            // segments. API-key requests are limited per key and, with ten times
            // the budget, per client.
            o.GlobalLimiter = PartitionedRateLimiter.CreateChained(
                PartitionedRateLimiter.Create<HttpContext, string>(ctx =>
                {
                    if (hosting.ApiKeyRequestsPerMinute > 0 &&
                        ApiKeySecrets.RateLimitPartition(ctx.Request) is { } partition)
                        return RateLimitPartition.GetSlidingWindowLimiter(partition, _ => new SlidingWindowRateLimiterOptions
                        {
                            PermitLimit = hosting.ApiKeyRequestsPerMinute,
                            Window = TimeSpan.FromMinutes(1),
                            SegmentsPerWindow = 6,
                            QueueLimit = 0
                        });
                    // Requests without a key partition, or with the API-key limit set to 0, share
                    // the unlimited "none" partition, so this stage does not restrict them.
                    return RateLimitPartition.GetNoLimiter("none");
                }),
                PartitionedRateLimiter.Create<HttpContext, string>(ctx =>
                {
                    if (hosting.ApiKeyRequestsPerMinute > 0 &&
                        ApiKeySecrets.ClientPartition(ctx.Request) is { } clientPartition)
                        return RateLimitPartition.GetSlidingWindowLimiter(clientPartition, _ => new SlidingWindowRateLimiterOptions
                        {
                            PermitLimit = hosting.ApiKeyRequestsPerMinute * 10,
                            Window = TimeSpan.FromMinutes(1),
                            SegmentsPerWindow = 6,
                            QueueLimit = 0
                        });
                    return RateLimitPartition.GetNoLimiter("none");
                }));
            // Named policies apply only to endpoints that ask for them by name. Login attempts are
            // limited per client address key, and a limit of 0 switches the policy off.
            o.AddPolicy("login", ctx => hosting.LoginAttemptsPerMinute > 0
                ? RateLimitPartition.GetSlidingWindowLimiter(Briremex.Api.Infrastructure.Hosting.ClientAddress.Key(ctx.Connection.RemoteIpAddress), _ => new SlidingWindowRateLimiterOptions
                {
                    PermitLimit = hosting.LoginAttemptsPerMinute,
                    Window = TimeSpan.FromMinutes(1),
                    SegmentsPerWindow = 6,
                    QueueLimit = 0
                })
                : RateLimitPartition.GetNoLimiter("all"));
            // Device pairing is keyed per address like login, with ten times
            // the login budget.
            o.AddPolicy("device-token", ctx => hosting.LoginAttemptsPerMinute > 0
                ? RateLimitPartition.GetSlidingWindowLimiter(Briremex.Api.Infrastructure.Hosting.ClientAddress.Key(ctx.Connection.RemoteIpAddress), _ => new SlidingWindowRateLimiterOptions
                {
                    PermitLimit = hosting.LoginAttemptsPerMinute * 10,
                    Window = TimeSpan.FromMinutes(1),
                    SegmentsPerWindow = 6,
                    QueueLimit = 0
                })
                : RateLimitPartition.GetNoLimiter("all"));
            // The anonymous crash beacon is keyed per address like login, but
            // on a fixed window.
            o.AddPolicy("client-errors", ctx => hosting.ClientErrorsPerMinute > 0
                ? RateLimitPartition.GetFixedWindowLimiter(Briremex.Api.Infrastructure.Hosting.ClientAddress.Key(ctx.Connection.RemoteIpAddress), _ => new FixedWindowRateLimiterOptions
                {
                    PermitLimit = hosting.ClientErrorsPerMinute,
                    Window = TimeSpan.FromMinutes(1),
                    QueueLimit = 0
                })
                : RateLimitPartition.GetNoLimiter("all"));
        });
        // Exceptions go to ApiExceptionHandler, and AddProblemDetails supplies the problem-details
        // writer that UseExceptionHandler falls back on.
        builder.Services.AddExceptionHandler<ApiExceptionHandler>();
        builder.Services.AddProblemDetails();
        // Cached OpenAPI documents live for 12 hours. The "openapi" tag lets them be evicted
        // together by tag.
        builder.Services.AddOutputCache(o => o.AddPolicy(OpenApiDocumentation.CachePolicy, p => p.Expire(TimeSpan.FromHours(12)).Tag("openapi")));
        builder.Services.AddOpenApi(o =>
        {
            o.AddDocumentTransformer<OpenApiDocumentation>();
            o.AddOperationTransformer<OpenApiOperationConventions>();
        });
        // These settings apply to minimal-API request binding and results, not to JsonSerializer
        // calls made elsewhere with their own options.
        builder.Services.ConfigureHttpJsonOptions(o =>
        {
            // Enums are written and read as text.
            o.SerializerOptions.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter());
            // Placed at the head of the resolver chain so the UTC timestamp
            // modifier applies at any depth.
            o.SerializerOptions.TypeInfoResolverChain.Insert(0,
                new System.Text.Json.Serialization.Metadata.DefaultJsonTypeInfoResolver
                { Modifiers = { UtcTimestamps.Modify } });
            // camelCase property names, e.g. CompanyId is written as "companyId".
            o.SerializerOptions.PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase;
        });
        builder.Services.AddSingleton<Data.ICashJournalSourceGuard, Features.SingleEntry.JournalSourceProtection>();
        // Without configuration the app uses SQLite with a briremex.db file relative to the
        // working directory.
        var provider = builder.Configuration["Database:Provider"] ?? "Sqlite";
        var cs = builder.Configuration["Database:ConnectionString"] ?? "Data Source=briremex.db";
        // GetValue<bool> yields false when the key is missing, so the write guard is registered
        // only on a non-replica node that explicitly enables Replica:WriteEnabled.
        if (!replicaMode && builder.Configuration.GetValue<bool>("Replica:WriteEnabled"))
            builder.Services.AddSingleton<Data.IAccountingWriteGuard, Briremex.Api.Features.Sync.AccountingWriteGuard>();
        // DbProviders.Configure also receives the replica flag and an optional pool size, which is
        // null when Database:MaxPoolSize is unset.
        builder.Services.AddDbContext<AppDbContext>(o => DbProviders.Configure(o, provider, cs, replicaMode,
            builder.Configuration.GetValue<int?>("Database:MaxPoolSize")));

        // Data protection keys are persisted in the database.
        builder.Services.AddDataProtection()
            .PersistKeysToDbContext<AppDbContext>();

        // The default scheme is a policy scheme whose ForwardDefaultSelector sends each request
        // either to the API-key handler or to JWT bearer.
        builder.Services
            .AddAuthentication(ApiKeyAuthenticationHandler.PolicyScheme)
            .AddPolicyScheme(ApiKeyAuthenticationHandler.PolicyScheme, "JWT alebo API kľúč", o =>
                o.ForwardDefaultSelector = ApiKeyAuthenticationHandler.Select)
            .AddScheme<Microsoft.AspNetCore.Authentication.AuthenticationSchemeOptions, ApiKeyAuthenticationHandler>(
                ApiKeyAuthenticationHandler.Scheme, "API kľúč", _ => { })
            .AddJwtBearer(o => o.TokenValidationParameters = new Microsoft.IdentityModel.Tokens.TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidIssuer = jwt.Issuer,
                ValidateAudience = true,
                ValidAudience = jwt.Issuer,
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = new Microsoft.IdentityModel.Tokens.SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt.Key)),
                ValidateLifetime = true,
                ClockSkew = TimeSpan.FromMinutes(1)
            });
        builder.Services.AddAuthorization();

        var corsOrigins = (builder.Configuration["Hosting:CorsOrigins"] ?? "")
            .Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (corsOrigins.Length > 0)
            builder.Services.AddCors(o => o.AddDefaultPolicy(p =>
                p.WithOrigins(corsOrigins).AllowAnyHeader().AllowAnyMethod()));

        var app = builder.Build();

        // Logs the run mode, with `--backup` winning over `--migrate`, and a summary of which
        // optional subsystems are on.
        app.Logger.LogInformation(
            "briremex.si {Version} starting as {Mode}: environment {Environment}, database {DatabaseProvider}, demo {Demo}, demo accounts {DemoAccounts}, mail {Mail}, error monitoring {ErrorMonitoring}, backup to Spaces {Backup}",
            AppVersion.Value, args.Contains("--backup") ? "backup job" : args.Contains("--migrate") ? "migration job" : "web",
            builder.Environment.EnvironmentName, provider, demo.Enabled ? "on" : "off", demoAccounts.Enabled ? "on" : "off",
            mail.IsConfigured ? (mail.IsBrevo ? "brevo" : "smtp") : "not configured",
            sentry.IsEnabled ? "sentry" : "off",
            backup.Enabled ? "on" : "off");

        // The backup job runs on the built container without migrating the database or starting
        // the web pipeline, exiting 0 when RunCliAsync returns true and 1 otherwise.
        if (args.Contains("--backup"))
            return await app.Services.GetRequiredService<BackupRunner>().RunCliAsync(CancellationToken.None) ? 0 : 1;

        // A missing Database:AutoMigrate counts as true. `--migrate` forces migration and seeding
        // even when it is set to false.
        var migrateOnly = args.Contains("--migrate");
        if (replica is not null)
        {
            await ReplicaRuntime.StartAsync(app);
        }
        else if (migrateOnly || (builder.Configuration.GetValue<bool?>("Database:AutoMigrate") ?? true))
        {
            using var scope = app.Services.CreateScope();
            try
            {
                // Seeding gets the configured admin password and a flag that is true outside
                // Development.
                await Seed.RunAsync(scope.ServiceProvider.GetRequiredService<AppDbContext>(), builder.Configuration["Seed:AdminPassword"],
                    !builder.Environment.IsDevelopment());
            }
            catch (InvalidOperationException ex) when (ex.Message.StartsWith("Seed:AdminPassword", StringComparison.Ordinal))
            {
                Console.Error.WriteLine($"FATAL: {ex.Message}");
                return 1;
            }
            if (migrateOnly)
            {
                app.Logger.LogInformation("Database migrated and seeded (--migrate), exiting");
                return 0;
            }
        }

        // Protect is applied before any middleware is added, so it precedes the whole pipeline
        // built below.
        replica?.Protect(app);

        // Request logging sits in front of exception handling so a crashing
        // request is still logged.
        RequestLogging.UseRequestLogging(app, hosting);

        // Echo the request id on every response.
        app.Use(async (ctx, next) =>
        {
            // OnStarting sets the header just before the response headers are sent, so error
            // responses produced further down the pipeline carry it too.
            ctx.Response.OnStarting(() =>
            {
                ctx.Response.Headers["X-Request-Id"] = ctx.TraceIdentifier;
                return Task.CompletedTask;
            });
            await next();
        });

        // Any exception that escapes a handler becomes a 500 problem body.
        app.UseExceptionHandler();

        // Site hosting is added before routing, ahead of endpoint selection.
        SiteHosting.UseSiteHosting(app, hosting, demo, clientOptions);

        app.UseRouting();
        // Route capture must follow UseRouting, because only then is the matched endpoint known.
        RequestLogging.UseRouteCapture(app);
        // The rate limiter follows routing so it can find the named policy an endpoint asks for;
        // the global chained limiter applies to every request that reaches it.
        app.UseRateLimiter();
        // CORS sits between routing and authentication, where ASP.NET Core expects it.
        if (corsOrigins.Length > 0) app.UseCors();

        app.UseOutputCache();
        app.MapOpenApi("/openapi/{documentName}.json")
            .CacheOutput(OpenApiDocumentation.CachePolicy);

        app.MapScalarApiReference("/api/docs", o =>
        {
            // The head script carries the site's stored theme over to the
            // reference page.
            o.WithTitle("briremex.si API")
                .AddPreferredSecuritySchemes(OpenApiDocumentation.BearerScheme)
                .WithDefaultHttpClient(ScalarTarget.Http, ScalarClient.HttpClient)
                .AddHeadContent("<script>try{var t=localStorage.getItem('briremex.theme');if(t==='light'||t==='dark'){localStorage.setItem('colorMode',t);}}catch(e){}</script>");
        });

        // Authentication runs before the guards below, so each guard sees the resolved
        // HttpContext.User.
        app.UseAuthentication();
        app.UseAuthorization();

        // The guards run in this order, after authentication and before any endpoint: demo, demo
        // accounts, replica, permissions, offline replay.
        app.Use(DemoEndpoints.DemoGuard);
        app.Use(DemoAccounts.Guard);
        if (replica is not null) app.Use(replica.Guard);
        // Server-enforced permissions.
        app.Use(Permissions.Guard);
        app.Use(OfflineReplay.Guard);
        // Replica control endpoints are mapped directly on the app, outside the /api group.
        replica?.MapControls(app);

        // Auth and demo endpoints are mapped on the /api group itself, outside the group that
        // requires authorization.
        var api = app.MapGroup("/api");
        api.MapAuth();
        if (demo.Enabled)
            DemoEndpoints.MapDemo(api);
        DemoAccounts.MapDemoAccounts(api);
        // An empty-prefix subgroup of /api: every endpoint mapped on it requires an authenticated
        // user under the default authorization policy.
        var secured = api.MapGroup("").RequireAuthorization();
        SupportEndpoints.MapSupport(secured);
        SupportEndpoints.MapAdminSupport(secured);
        Features.Superadmin.SuperadminEndpoints.MapSuperadmin(secured);
        secured.MapCompanies();
        secured.MapPartners();
        secured.MapCatalog();
        secured.MapDocuments();
        secured.MapDocumentFunctions();
        secured.MapJournal();
        secured.MapRenumber();
        secured.MapReports();
        secured.MapImport();
        secured.MapTextImport();
        secured.MapUsers();
        secured.MapUserGroups();
        secured.MapRegisterLookup();
        secured.MapKauzis();
        secured.MapBank();
        secured.MapCash();
        secured.MapCashRegisters();
        secured.MapStock();
        secured.MapAssets();
        secured.MapVatReturn();
        secured.MapStatements();
        secured.MapFinancialStatements();
        secured.MapOverviewReports();
        secured.MapPaymentOrders();
        secured.MapReminders();
        secured.MapSmallAssets();
        secured.MapMoreReports();
        secured.MapExchangeRates();
        secured.MapNumberSeries();
        secured.MapVatClosings();
        secured.MapYearEnd();
        secured.MapBankRules();
        secured.MapFxDifferences();
        secured.MapVatSummaryStatement();
        secured.MapInventories();
        secured.MapNotes();
        secured.MapControl();
        secured.MapEmail();
        secured.MapValuables();
        secured.MapInstalmentPlans();
        secured.MapOffsetAgreements();
        secured.MapSzcp();
        secured.MapSzcpTemplates();
        secured.MapAccruals();
        secured.MapArchive();
        secured.MapFxCash();
        secured.MapAssetClosings();
        secured.MapServices();
        secured.MapStockInventories();
        secured.MapStockClosings();
        secured.MapTripClosings();
        secured.MapVatSummaryClosings();
        secured.MapVehicleTax();
        secured.MapIncomeTax();
        secured.MapAudit();
        secured.MapProperties();
        secured.MapCatalogs();
        // Travel reimbursement rates come from configuration.
        TravelRates.Configure(builder.Configuration.GetSection("TravelRates"));
        // MapTravel is called only after TravelRates.Configure has read its section.
        secured.MapTravel();
        secured.MapEndpointModules();

        // Health is mapped on the app, not on the secured group, so it needs no authentication; it
        // can answer 503 with the same HealthDto shape.
        app.MapGet("/api/health", HealthAsync)
            .Produces<HealthDto>().Produces<HealthDto>(StatusCodes.Status503ServiceUnavailable);

        // Run blocks until host shutdown; the normal web path then returns 0.
        app.Run();
        return 0;
    }
}
