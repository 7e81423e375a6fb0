// issue 4: using Microsoft.AspNetCore.DataProtection;
// issue 4: using Microsoft.AspNetCore.OpenApi;
// issue 4: using Scalar.AspNetCore;
// issue 4: using Sentry.AspNetCore;
// issue 4: using System.IO.Compression;
// issue 4: using System.Text;
// issue 4: using System.Threading.RateLimiting;
using Briremex.Api.Data;
// issue 4: using Briremex.Api.Features;
// issue 4: using Briremex.Api.Features.Bank;
// issue 4: using Briremex.Api.Features.Control;
// issue 4: using Briremex.Api.Features.Demo;
// issue 4: using Briremex.Api.Features.Documents;
// issue 4: using Briremex.Api.Features.Integrations.Fakturuj;
// issue 4: using Briremex.Api.Features.Integrations.Vpds;
// issue 4: using Briremex.Api.Features.Notes;
// issue 4: using Briremex.Api.Features.Ops;
// issue 4: using Briremex.Api.Features.Import;
// issue 4: using Briremex.Api.Features.Replica;
// issue 4: using Briremex.Api.Features.Reports;
// issue 4: using Briremex.Api.Features.Reports.FinancialStatements;
// issue 4: using Briremex.Api.Features.Support;
// issue 4: using Briremex.Api.Infrastructure;
// issue 4: using Briremex.Api.Infrastructure.Hosting;
// issue 4: using Briremex.Api.Infrastructure.Monitoring;
// issue 4: using Microsoft.AspNetCore.ResponseCompression;
// issue 4: using Microsoft.AspNetCore.StaticFiles;
// issue 4: using Briremex.Api.Features.Sync;

namespace Briremex.Api;

public partial class Program
{
    public static async Task<int> Main(string[] args)
    {
        // issue 4: // The replica outbox tools run without the host: nothing is configured
        // issue 4: // or served.
        // issue 4: if (args is [var tool] && (tool == "--inspect-outbox" || tool == "--export-outbox"))
            // issue 4: return ReplicaRecovery.Run(tool == "--export-outbox");

        // issue 4: // QuestPDF runs under its Community License.
        // issue 4: QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;

        // issue 4: // --replica starts the read-only replica node; it must be stripped
        // issue 4: // before the configuration system parses the command line.
        var replicaMode = args.Contains("--replica");
        var builder = WebApplication.CreateBuilder(args.Where(a => a != "--replica").ToArray());
        // issue 4: var replica = replicaMode ? ReplicaRuntime.Configure(builder) : null;
        // issue 4: var jwt = builder.Configuration.GetSection("Jwt").Get<JwtOptions>() ?? new JwtOptions();
        // issue 4: if (!builder.Environment.IsDevelopment() && !jwt.HasStrongKey && !args.Contains("--backup"))
        // issue 4: {
            // issue 4: Console.Error.WriteLine("FATAL: Jwt:Key is missing, shorter than 32 characters or the development default – set the Jwt__Key secret before starting outside Development.");
            // issue 4: return 1;
        // issue 4: }
        // issue 4: builder.Services.AddSingleton(jwt);
        // issue 4: builder.Services.AddSingleton<TokenService>();
        // issue 4: builder.Services.AddHttpContextAccessor();
        // issue 4: builder.Services.AddHttpClient("rpo", c =>
        // issue 4: {
            // issue 4: c.Timeout = TimeSpan.FromSeconds(10);
            // issue 4: c.DefaultRequestHeaders.UserAgent.ParseAdd("briremex.si/1.0");
        // issue 4: });
        // issue 4: builder.Services.AddHttpClient("kauzis", client =>
        // issue 4: {
            // issue 4: client.BaseAddress = new Uri("https://www.kauzis.sk/api/v1/firmy/");
            // issue 4: client.Timeout = TimeSpan.FromSeconds(8);
            // issue 4: // Cap the body we buffer instead of the .NET default of 2 GB.
            // issue 4: client.MaxResponseContentBufferSize = 6 << 20; // 6 MB
            // issue 4: client.DefaultRequestHeaders.UserAgent.ParseAdd("briremex.si/1.0");
        // issue 4: })
            // issue 4: // A redirect is never an API response, so it is not followed and
            // issue 4: // its status stays visible to the caller; no cookies are kept.
            // issue 4: .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            // issue 4: {
                // issue 4: AllowAutoRedirect = false,
                // issue 4: UseCookies = false
            // issue 4: });
        // issue 4: builder.Services.AddSingleton<KauzisClient>();
        // issue 4: builder.Services.AddSingleton<KauzisExposureFeed>();
        // issue 4: builder.Services.AddHttpClient();
        // issue 4: var fakturuj = builder.Configuration.GetSection("Fakturuj").Get<FakturujOptions>()
            // issue 4: ?? new FakturujOptions();
        // issue 4: builder.Services.AddSingleton(fakturuj);
        // issue 4: builder.Services.AddTransient<FakturujReadOnlyHandler>();
        // issue 4: builder.Services.AddHttpClient("fakturuj", c =>
            // issue 4: {
                // issue 4: c.Timeout = TimeSpan.FromSeconds(60);
                // issue 4: c.DefaultRequestHeaders.UserAgent.ParseAdd("briremex.si/1.0 (fakturuj-sync)");
            // issue 4: })
            // issue 4: .AddHttpMessageHandler<FakturujReadOnlyHandler>();
        // issue 4: builder.Services.AddSingleton<FakturujClient>();
        // issue 4: builder.Services.AddScoped<ICompanyContext, CompanyContext>();
        // issue 4: builder.Services.AddScoped<DocumentService>();

        // issue 4: var mail = builder.Configuration.GetSection("Mail").Get<MailOptions>() ?? new MailOptions();
        // issue 4: builder.Services.AddSingleton(mail);
        // issue 4: builder.Services.AddHttpClient("brevo", c => c.Timeout = TimeSpan.FromSeconds(30));
        // issue 4: if (mail.IsBrevo)
            // issue 4: builder.Services.AddScoped<BrevoMailSender>();
        // issue 4: else
            // issue 4: builder.Services.AddScoped<SmtpMailSender>();

        // issue 4: builder.Services.AddScoped<IMailSender>(sp =>
        // issue 4: {
            // issue 4: IMailSender s =
                // issue 4: !mail.IsBrevo ? sp.GetRequiredService<SmtpMailSender>()
                // issue 4: : sp.GetRequiredService<BrevoMailSender>();
            // issue 4: return new LoggingMailSender(s,
                // issue 4: sp.GetRequiredService<Microsoft.EntityFrameworkCore.DbContextOptions<AppDbContext>>(),
                // issue 4: mail,
                // issue 4: sp.GetRequiredService<ILogger<LoggingMailSender>>());
        // issue 4: });
        // issue 4: builder.Services.AddScoped<EmailService>();

        // issue 4: var import = builder.Configuration.GetSection("Import").Get<ImportOptions>() ?? new ImportOptions();
        // issue 4: builder.Services.AddSingleton(import);
        // issue 4: builder.Services.AddSingleton<ILegacySourceFactory, OleDbLegacySourceFactory>();

        // issue 4: var hosting = builder.Configuration.GetSection("Hosting").Get<HostingOptions>() ?? new HostingOptions();
        // issue 4: var demo = builder.Configuration.GetSection("Demo").Get<DemoOptions>() ?? new DemoOptions();
        // issue 4: // Client bundle defaults, bound at startup.
        // issue 4: ClientOptions clientOptions = builder.Configuration.GetSection("Client").Get<ClientOptions>() ?? new ClientOptions();
        // issue 4: builder.Services.AddSingleton(hosting);
        // issue 4: builder.Services.AddSingleton(demo);
        // issue 4: builder.Services.AddSingleton(clientOptions);
        // issue 4: // The Android release manifest is read through one bounded, shared
        // issue 4: // outbound client.
        // issue 4: builder.Services.AddHttpClient("shell-manifest", c =>
        // issue 4: {
            // issue 4: c.Timeout = ShellReleaseManifest.Timeout;
            // issue 4: c.MaxResponseContentBufferSize = 1 << 20;
            // issue 4: c.DefaultRequestHeaders.UserAgent.ParseAdd("briremex.si/1.0 (shell-manifest)");
        // issue 4: });
        // issue 4: builder.Services.AddSingleton(sp => new ShellReleaseManifest(
            // issue 4: clientOptions,
            // issue 4: sp.GetRequiredService<IHttpClientFactory>(),
            // issue 4: sp.GetRequiredService<ILogger<ShellReleaseManifest>>(),
            // issue 4: sp.GetRequiredService<TimeProvider>()));
        // issue 4: var vpds = builder.Configuration.GetSection("Vpds").Get<VpdsOptions>()
            // issue 4: ?? new VpdsOptions();
        // issue 4: // Switched off outright on a replica, a demo and on a hosting subpath.
        // issue 4: vpds.Enabled = vpds.Enabled && !replicaMode && !demo.Enabled && hosting.PathBase.Length == 0;
        // issue 4: builder.Services.AddSingleton(vpds);
        // issue 4: builder.Services.AddSingleton<VpdsQuarantineQuota>();
        // issue 4: builder.Services.AddHttpClient("vpds-relay")
            // issue 4: .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            // issue 4: {
                // issue 4: AllowAutoRedirect = false,
                // issue 4: UseCookies = false,
            // issue 4: })
            // issue 4: .RemoveAllLoggers();
        // issue 4: if (vpds.Enabled)
            // issue 4: builder.Services.AddHostedService<VpdsRelay>();
        // issue 4: if (!replicaMode && demo.Enabled)
            // issue 4: builder.Services.AddHostedService<DemoResetService>();
        // issue 4: var demoAccounts = builder.Configuration.GetSection("DemoAccounts").Get<DemoAccountsOptions>()
            // issue 4: ?? new DemoAccountsOptions();
        // issue 4: builder.Services.AddSingleton(demoAccounts);
        // issue 4: if (!replicaMode && demoAccounts.Enabled)
            // issue 4: builder.Services.AddHostedService<DemoAccountsResetService>();
        // issue 4: if (!replicaMode)
        // issue 4: {
            // issue 4: if (FakturujSyncJob.DailyTime(fakturuj) is not null || fakturuj.SyncEveryMinutes > 0)
                // issue 4: builder.Services.AddHostedService<FakturujSyncJob>();
        // issue 4: }
        // issue 4: var support = builder.Configuration.GetSection("Support").Get<SupportOptions>()
            // issue 4: ?? new SupportOptions();
        // issue 4: builder.Services.AddSingleton(support);
        // issue 4: if (!replicaMode)
            // issue 4: builder.Services.AddHostedService<SupportReplyJob>();
        // issue 4: var sentry = replicaMode
            // issue 4: ? new SentryMonitoringOptions()
            // issue 4: : builder.Configuration.GetSection("Sentry").Get<SentryMonitoringOptions>() ?? new SentryMonitoringOptions();
        // issue 4: builder.Services.AddSingleton(sentry);
        // issue 4: if (sentry.IsEnabled)
        // issue 4: {
            // issue 4: var sentryEnvironment = sentry.ResolveEnvironment(builder.Environment.EnvironmentName, demo.Enabled);
            // issue 4: var sentryRelease = sentry.ResolveRelease();
            // issue 4: // The processor below adds the request context Sentry cannot infer.
            // issue 4: builder.WebHost.UseSentry((_, o) => SentryMonitoring.Configure(o, sentry, sentryEnvironment, sentryRelease));
            // issue 4: builder.Services.AddOptions<SentryAspNetCoreOptions>()
                // issue 4: .Configure<IHttpContextAccessor>((o, accessor) => o.AddEventProcessor(new SentryRequestContextProcessor(accessor)));
            // issue 4: builder.Services.AddSingleton(sp =>
                // issue 4: new ClientErrorForwardingLimiter(sentry.ClientErrorsPerMinute, sp.GetRequiredService<TimeProvider>()));
        // issue 4: }
        // issue 4: else if (!string.IsNullOrWhiteSpace(sentry.Dsn))
        // issue 4: {
            // issue 4: // Surface a misconfigured DSN so the boot log explains the absence.
            // issue 4: Console.Error.WriteLine($"WARNING: Sentry:Dsn is not a valid DSN ({SentryMonitoringOptions.DsnProblem(sentry.Dsn)}) – error monitoring stays off.");
        // issue 4: }
        // issue 4: if (!replicaMode)
            // issue 4: builder.Services.AddHostedService<EcbRateJob>();
        // issue 4: if (!replicaMode)
            // issue 4: builder.Services.AddHostedService<CompanyPurgeJob>();

        // issue 4: var backup = builder.Configuration.GetSection("Backup").Get<BackupOptions>() ?? new BackupOptions();
        // issue 4: builder.Services.AddSingleton(backup);
        // issue 4: builder.Services.AddSingleton(TimeProvider.System);
        // issue 4: builder.Services.AddSingleton<SignInGuard>();
        // issue 4: builder.Services.AddSingleton<DatabaseHealthProbe>();
        // issue 4: builder.Services.AddSingleton<BackupState>();
        // issue 4: builder.Services.AddHttpClient("spaces", c => c.Timeout = TimeSpan.FromMinutes(30)); // pre-signed object transfers
        // issue 4: builder.Services.AddSingleton<IBackupStore>(sp => new SpacesStore(backup.Spaces,
            // issue 4: sp.GetRequiredService<IHttpClientFactory>(), sp.GetRequiredService<TimeProvider>()));
        // issue 4: builder.Services.AddSingleton<IDumpProducer>(sp => new PgDumpProducer(backup,
            // issue 4: builder.Configuration["Database:Provider"], builder.Configuration["Database:ConnectionString"] ?? "",
            // issue 4: sp.GetRequiredService<ILogger<PgDumpProducer>>()));
        // issue 4: builder.Services.AddSingleton<BackupRunner>();
        // issue 4: if (!replicaMode)
            // issue 4: builder.Services.AddHostedService<BackupScheduleJob>();
        // issue 4: if (!replicaMode)
            // issue 4: builder.Services.AddHostedService<BackupCheckJob>();

        // issue 4: builder.Services.AddResponseCompression(o =>
        // issue 4: {
            // issue 4: o.EnableForHttps = true;
            // issue 4: o.Providers.Add<BrotliCompressionProvider>();
            // issue 4: o.Providers.Add<GzipCompressionProvider>();
        // issue 4: });
        // issue 4: builder.Services.Configure<BrotliCompressionProviderOptions>(o => o.Level = CompressionLevel.Fastest);
        // issue 4: builder.Services.AddRateLimiter(o =>
        // issue 4: {
            // issue 4: o.RejectionStatusCode = StatusCodes.Status429TooManyRequests;
            // issue 4: o.OnRejected = async (ctx, ct) =>
            // issue 4: {
                // issue 4: var loginPath = ctx.HttpContext.Request.Path.StartsWithSegments("/api/auth", StringComparison.OrdinalIgnoreCase);
                // issue 4: var apiKeyRequest = ApiKeySecrets.Presented(ctx.HttpContext.Request) is not null;
                // issue 4: SecurityEvents.RateLimited(ctx.HttpContext, apiKeyRequest ? "api_key"
                    // issue 4: : loginPath ? "login"
                    // issue 4: : ctx.HttpContext.Request.Path.StartsWithSegments("/api/client-errors", StringComparison.OrdinalIgnoreCase) ? "client_errors"
                    // issue 4: : "ip");
                // issue 4: RequestLogging.SetCode(ctx.HttpContext, "rate_limited");
                // issue 4: await ctx.HttpContext.Response.WriteAsJsonAsync(new ApiError("Príliš veľa pokusov", 429, "rate_limited",
                    // issue 4: ctx.HttpContext.TraceIdentifier,
                    // issue 4: apiKeyRequest ? $"Príliš veľa požiadaviek s týmto API kľúčom – limit je {hosting.ApiKeyRequestsPerMinute} za minútu, skúste to o chvíľu."
                    // issue 4: : loginPath ? "Príliš veľa pokusov o prihlásenie z tejto adresy, skúste to o minútu."
                    // issue 4: : "Príliš veľa požiadaviek z tejto adresy, skúste to o minútu."), ct);
            // issue 4: };
            // issue 4: // Sliding windows: the per-minute limit is counted in 6 ten-second
            // issue 4: // segments. API-key requests are limited per key and, with ten times
            // issue 4: // the budget, per client.
            // issue 4: o.GlobalLimiter = PartitionedRateLimiter.CreateChained(
                // issue 4: PartitionedRateLimiter.Create<HttpContext, string>(ctx =>
                // issue 4: {
                    // issue 4: if (hosting.ApiKeyRequestsPerMinute > 0 &&
                        // issue 4: ApiKeySecrets.RateLimitPartition(ctx.Request) is { } partition)
                        // issue 4: return RateLimitPartition.GetSlidingWindowLimiter(partition, _ => new SlidingWindowRateLimiterOptions
                        // issue 4: {
                            // issue 4: PermitLimit = hosting.ApiKeyRequestsPerMinute,
                            // issue 4: Window = TimeSpan.FromMinutes(1),
                            // issue 4: SegmentsPerWindow = 6,
                            // issue 4: QueueLimit = 0
                        // issue 4: });
                    // issue 4: return RateLimitPartition.GetNoLimiter("none");
                // issue 4: }),
                // issue 4: PartitionedRateLimiter.Create<HttpContext, string>(ctx =>
                // issue 4: {
                    // issue 4: if (hosting.ApiKeyRequestsPerMinute > 0 &&
                        // issue 4: ApiKeySecrets.ClientPartition(ctx.Request) is { } clientPartition)
                        // issue 4: return RateLimitPartition.GetSlidingWindowLimiter(clientPartition, _ => new SlidingWindowRateLimiterOptions
                        // issue 4: {
                            // issue 4: PermitLimit = hosting.ApiKeyRequestsPerMinute * 10,
                            // issue 4: Window = TimeSpan.FromMinutes(1),
                            // issue 4: SegmentsPerWindow = 6,
                            // issue 4: QueueLimit = 0
                        // issue 4: });
                    // issue 4: return RateLimitPartition.GetNoLimiter("none");
                // issue 4: }));
            // issue 4: o.AddPolicy("login", ctx => hosting.LoginAttemptsPerMinute > 0
                // issue 4: ? RateLimitPartition.GetSlidingWindowLimiter(Briremex.Api.Infrastructure.Hosting.ClientAddress.Key(ctx.Connection.RemoteIpAddress), _ => new SlidingWindowRateLimiterOptions
                // issue 4: {
                    // issue 4: PermitLimit = hosting.LoginAttemptsPerMinute,
                    // issue 4: Window = TimeSpan.FromMinutes(1),
                    // issue 4: SegmentsPerWindow = 6,
                    // issue 4: QueueLimit = 0
                // issue 4: })
                // issue 4: : RateLimitPartition.GetNoLimiter("all"));
            // issue 4: // Device pairing is keyed per address like login, with ten times
            // issue 4: // the login budget.
            // issue 4: o.AddPolicy("device-token", ctx => hosting.LoginAttemptsPerMinute > 0
                // issue 4: ? RateLimitPartition.GetSlidingWindowLimiter(Briremex.Api.Infrastructure.Hosting.ClientAddress.Key(ctx.Connection.RemoteIpAddress), _ => new SlidingWindowRateLimiterOptions
                // issue 4: {
                    // issue 4: PermitLimit = hosting.LoginAttemptsPerMinute * 10,
                    // issue 4: Window = TimeSpan.FromMinutes(1),
                    // issue 4: SegmentsPerWindow = 6,
                    // issue 4: QueueLimit = 0
                // issue 4: })
                // issue 4: : RateLimitPartition.GetNoLimiter("all"));
            // issue 4: // The anonymous crash beacon is keyed per address like login, but
            // issue 4: // on a fixed window.
            // issue 4: o.AddPolicy("client-errors", ctx => hosting.ClientErrorsPerMinute > 0
                // issue 4: ? RateLimitPartition.GetFixedWindowLimiter(Briremex.Api.Infrastructure.Hosting.ClientAddress.Key(ctx.Connection.RemoteIpAddress), _ => new FixedWindowRateLimiterOptions
                // issue 4: {
                    // issue 4: PermitLimit = hosting.ClientErrorsPerMinute,
                    // issue 4: Window = TimeSpan.FromMinutes(1),
                    // issue 4: QueueLimit = 0
                // issue 4: })
                // issue 4: : RateLimitPartition.GetNoLimiter("all"));
        // issue 4: });
        // issue 4: builder.Services.AddExceptionHandler<ApiExceptionHandler>();
        // issue 4: builder.Services.AddProblemDetails();
        // issue 4: builder.Services.AddOutputCache(o => o.AddPolicy("openapi", p => p.Expire(TimeSpan.FromHours(12)).Tag("openapi")));
        // issue 4: builder.Services.AddOpenApi(o =>
        // issue 4: {
            // issue 4: o.AddDocumentTransformer<OpenApiDocumentation>();
            // issue 4: o.AddOperationTransformer<OpenApiOperationConventions>();
        // issue 4: });
        // issue 4: builder.Services.ConfigureHttpJsonOptions(o =>
        // issue 4: {
            // issue 4: // Enums are written and read as text.
            // issue 4: o.SerializerOptions.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter());
            // issue 4: // Placed at the head of the resolver chain so the UTC timestamp
            // issue 4: // modifier applies at any depth.
            // issue 4: o.SerializerOptions.TypeInfoResolverChain.Insert(0,
                // issue 4: new System.Text.Json.Serialization.Metadata.DefaultJsonTypeInfoResolver
                // issue 4: { Modifiers = { UtcTimestamps.Modify } });
            // issue 4: o.SerializerOptions.PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase;
        // issue 4: });
        // issue 4: builder.Services.AddSingleton<Data.ICashJournalSourceGuard, Features.SingleEntry.JournalSourceProtection>();
        var provider = builder.Configuration["Database:Provider"] ?? "Sqlite";
        var cs = builder.Configuration["Database:ConnectionString"] ?? "Data Source=briremex.db";
        // issue 4: if (!replicaMode && builder.Configuration.GetValue<bool>("Replica:WriteEnabled"))
            // issue 4: builder.Services.AddSingleton<Data.IAccountingWriteGuard, Briremex.Api.Features.Sync.AccountingWriteGuard>();
        builder.Services.AddDbContext<AppDbContext>(o => DbProviders.Configure(o, provider, cs, replicaMode,
            builder.Configuration.GetValue<int?>("Database:MaxPoolSize")));

        // issue 4: // Data protection keys are persisted in the database.
        // issue 4: builder.Services.AddDataProtection()
            // issue 4: .PersistKeysToDbContext<AppDbContext>();

        // issue 4: builder.Services
            // issue 4: .AddAuthentication("BearerOrApiKey")
            // issue 4: .AddPolicyScheme("BearerOrApiKey", "JWT alebo API kľúč", o =>
                // issue 4: o.ForwardDefaultSelector = ApiKeyAuthenticationHandler.Select)
            // issue 4: .AddScheme<Microsoft.AspNetCore.Authentication.AuthenticationSchemeOptions, ApiKeyAuthenticationHandler>(
                // issue 4: "ApiKey", "API kľúč", _ => { })
            // issue 4: .AddJwtBearer(o => o.TokenValidationParameters = new Microsoft.IdentityModel.Tokens.TokenValidationParameters
            // issue 4: {
                // issue 4: ValidateIssuer = true,
                // issue 4: ValidIssuer = jwt.Issuer,
                // issue 4: ValidateAudience = true,
                // issue 4: ValidAudience = jwt.Issuer,
                // issue 4: ValidateIssuerSigningKey = true,
                // issue 4: IssuerSigningKey = new Microsoft.IdentityModel.Tokens.SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt.Key)),
                // issue 4: ValidateLifetime = true,
                // issue 4: ClockSkew = TimeSpan.FromMinutes(1)
            // issue 4: });
        // issue 4: builder.Services.AddAuthorization();

        // issue 4: var corsOrigins = (builder.Configuration["Hosting:CorsOrigins"] ?? "")
            // issue 4: .Split(new[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // issue 4: if (corsOrigins.Length > 0)
            // issue 4: builder.Services.AddCors(o => o.AddDefaultPolicy(p =>
                // issue 4: p.WithOrigins(corsOrigins).AllowAnyHeader().AllowAnyMethod()));

        var app = builder.Build();

        // issue 4: app.Logger.LogInformation(
            // issue 4: "briremex.si {Version} starting as {Mode}: environment {Environment}, database {DatabaseProvider}, demo {Demo}, demo accounts {DemoAccounts}, mail {Mail}, error monitoring {ErrorMonitoring}, backup to Spaces {Backup}",
            // issue 4: AppVersion.Value, args.Contains("--backup") ? "backup job" : args.Contains("--migrate") ? "migration job" : "web",
            // issue 4: builder.Environment.EnvironmentName, provider, demo.Enabled ? "on" : "off", demoAccounts.Enabled ? "on" : "off",
            // issue 4: mail.IsConfigured ? (mail.IsBrevo ? "brevo" : "smtp") : "not configured",
            // issue 4: sentry.IsEnabled ? "sentry" : "off",
            // issue 4: backup.Enabled ? "on" : "off");

        // issue 4: if (args.Contains("--backup"))
            // issue 4: return await app.Services.GetRequiredService<BackupRunner>().RunCliAsync(CancellationToken.None) ? 0 : 1;

        // issue 4: var migrateOnly = args.Contains("--migrate");
        // issue 4: if (replica is not null)
        // issue 4: {
            // issue 4: await ReplicaRuntime.StartAsync(app);
        // issue 4: }
        // issue 4: else if (migrateOnly || (builder.Configuration.GetValue<bool?>("Database:AutoMigrate") ?? true))
        // issue 4: {
            // issue 4: using var scope = app.Services.CreateScope();
            // issue 4: try
            // issue 4: {
                // issue 4: await Seed.RunAsync(scope.ServiceProvider.GetRequiredService<AppDbContext>(), builder.Configuration["Seed:AdminPassword"],
                    // issue 4: !builder.Environment.IsDevelopment());
            // issue 4: }
            // issue 4: catch (InvalidOperationException ex) when (ex.Message.StartsWith("Seed:AdminPassword", StringComparison.Ordinal))
            // issue 4: {
                // issue 4: Console.Error.WriteLine($"FATAL: {ex.Message}");
                // issue 4: return 1;
            // issue 4: }
            // issue 4: if (migrateOnly)
            // issue 4: {
                // issue 4: app.Logger.LogInformation("Database migrated and seeded (--migrate), exiting");
                // issue 4: return 0;
            // issue 4: }
        // issue 4: }

        // issue 4: replica?.Protect(app);

        // issue 4: // Request logging sits in front of exception handling so a crashing
        // issue 4: // request is still logged.
        // issue 4: RequestLogging.UseRequestLogging(app, hosting);

        // issue 4: // Echo the request id on every response.
        // issue 4: app.Use(async (ctx, next) =>
        // issue 4: {
            // issue 4: ctx.Response.OnStarting(() =>
            // issue 4: {
                // issue 4: ctx.Response.Headers["X-Request-Id"] = ctx.TraceIdentifier;
                // issue 4: return Task.CompletedTask;
            // issue 4: });
            // issue 4: await next();
        // issue 4: });

        // issue 4: // Any exception that escapes a handler becomes a 500 problem body.
        // issue 4: app.UseExceptionHandler();

        // issue 4: SiteHosting.UseSiteHosting(app, hosting, demo, clientOptions);

        // issue 4: app.UseRouting();
        // issue 4: RequestLogging.UseRouteCapture(app);
        // issue 4: app.UseRateLimiter();
        // issue 4: if (corsOrigins.Length > 0) app.UseCors();

        // issue 4: app.UseOutputCache();
        // issue 4: app.MapOpenApi("/openapi/{documentName}.json")
            // issue 4: .CacheOutput("openapi");

        // issue 4: app.MapScalarApiReference("/api/docs", o =>
        // issue 4: {
            // issue 4: // The head script carries the site's stored theme over to the
            // issue 4: // reference page.
            // issue 4: o.WithTitle("briremex.si API")
                // issue 4: .AddPreferredSecuritySchemes("Bearer")
                // issue 4: .WithDefaultHttpClient(ScalarTarget.Http, ScalarClient.HttpClient)
                // issue 4: .AddHeadContent("<script>try{var t=localStorage.getItem('briremex.theme');if(t==='light'||t==='dark'){localStorage.setItem('colorMode',t);}}catch(e){}</script>");
        // issue 4: });

        // issue 4: app.UseAuthentication();
        // issue 4: app.UseAuthorization();

        // issue 4: app.Use(DemoEndpoints.DemoGuard);
        // issue 4: app.Use(DemoAccounts.Guard);
        // issue 4: if (replica is not null) app.Use(replica.Guard);
        // issue 4: // Server-enforced permissions.
        // issue 4: app.Use(Permissions.Guard);
        // issue 4: app.Use(OfflineReplay.Guard);
        // issue 4: replica?.MapControls(app);

        // issue 4: var api = app.MapGroup("/api");
        // issue 4: api.MapAuth();
        // issue 4: if (demo.Enabled)
            // issue 4: DemoEndpoints.MapDemo(api);
        // issue 4: DemoAccounts.MapDemoAccounts(api);
        // issue 4: var secured = api.MapGroup("").RequireAuthorization();
        // issue 4: SupportEndpoints.MapSupport(secured);
        // issue 4: SupportEndpoints.MapAdminSupport(secured);
        // issue 4: Features.Superadmin.SuperadminEndpoints.MapSuperadmin(secured);
        // issue 4: secured.MapCompanies();
        // issue 4: secured.MapPartners();
        // issue 4: secured.MapCatalog();
        // issue 4: secured.MapDocuments();
        // issue 4: secured.MapDocumentFunctions();
        // issue 4: secured.MapJournal();
        // issue 4: secured.MapRenumber();
        // issue 4: secured.MapReports();
        // issue 4: secured.MapImport();
        // issue 4: secured.MapTextImport();
        // issue 4: secured.MapUsers();
        // issue 4: secured.MapUserGroups();
        // issue 4: secured.MapRegisterLookup();
        // issue 4: secured.MapKauzis();
        // issue 4: secured.MapBank();
        // issue 4: secured.MapCash();
        // issue 4: secured.MapCashRegisters();
        // issue 4: secured.MapStock();
        // issue 4: secured.MapAssets();
        // issue 4: secured.MapVatReturn();
        // issue 4: secured.MapStatements();
        // issue 4: secured.MapFinancialStatements();
        // issue 4: secured.MapOverviewReports();
        // issue 4: secured.MapPaymentOrders();
        // issue 4: secured.MapReminders();
        // issue 4: secured.MapSmallAssets();
        // issue 4: secured.MapMoreReports();
        // issue 4: secured.MapExchangeRates();
        // issue 4: secured.MapNumberSeries();
        // issue 4: secured.MapVatClosings();
        // issue 4: secured.MapYearEnd();
        // issue 4: secured.MapBankRules();
        // issue 4: secured.MapFxDifferences();
        // issue 4: secured.MapVatSummaryStatement();
        // issue 4: secured.MapInventories();
        // issue 4: secured.MapNotes();
        // issue 4: secured.MapControl();
        // issue 4: secured.MapEmail();
        // issue 4: secured.MapValuables();
        // issue 4: secured.MapInstalmentPlans();
        // issue 4: secured.MapOffsetAgreements();
        // issue 4: secured.MapSzcp();
        // issue 4: secured.MapSzcpTemplates();
        // issue 4: secured.MapAccruals();
        // issue 4: secured.MapArchive();
        // issue 4: secured.MapFxCash();
        // issue 4: secured.MapAssetClosings();
        // issue 4: secured.MapServices();
        // issue 4: secured.MapStockInventories();
        // issue 4: secured.MapStockClosings();
        // issue 4: secured.MapTripClosings();
        // issue 4: secured.MapVatSummaryClosings();
        // issue 4: secured.MapVehicleTax();
        // issue 4: secured.MapIncomeTax();
        // issue 4: secured.MapAudit();
        // issue 4: secured.MapProperties();
        // issue 4: secured.MapCatalogs();
        // issue 4: // Travel reimbursement rates come from configuration.
        // issue 4: TravelRates.Configure(builder.Configuration.GetSection("TravelRates"));
        // issue 4: secured.MapTravel();
        // issue 4: secured.MapEndpointModules();

        // issue 4: app.MapGet("/api/health", HealthAsync)
            // issue 4: .Produces<HealthDto>().Produces<HealthDto>(StatusCodes.Status503ServiceUnavailable);

        app.Run();
        return 0;
    }
}
