/*
 * Builds one GET endpoint that gathers summary counts and dates for a company's integrations and
 * returns them as a single IntegrationsStatusDto. The handler first resolves the company and the
 * current user. It then runs a series of separate database queries on the same context, one per
 * integration area. Finally it combines those results, the mail settings and some fixed values
 * into nested records. Map attaches all of this under the Prefix route of the secured group it is
 * given.
 */
using System.Security.Claims;
using System.Text.Json.Serialization;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.EInvoice;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// LastUsedAt is the latest use across all keys, and it stays null when there are no keys or none
/// has been used. CanView carries the caller's role check.
/// </summary>
public sealed record IntegrationApiKeys(int Active, int Total, DateTime? LastUsedAt, bool CanView);
public sealed record IntegrationDevices(int Active);
public sealed record IntegrationBank(int Accounts, int Statements, DateOnly? LastStatementDate);
public sealed record IntegrationExchangeRates(int Cached, DateOnly? LastImport, bool ManualEnabled);
public sealed record IntegrationEkasa(int Registers);
public sealed record IntegrationMail(string Mode, bool Configured);
public sealed record IntegrationLegacyImport(bool Enabled, bool CanRun);
public sealed record IntegrationRegisterLookup(bool Active, string Source);
/// <summary>
/// PeppolId holds the identifier returned by PeppolIds.Effective, which is not necessarily the
/// stored value.
/// </summary>
public sealed record IntegrationEInvoice(string PeppolId, bool PeppolSender, int Partners, int Files);

/// <summary>
/// Stav všetkých integrácií jednej firmy. Nie je to výpis zariadení ani
/// API kľúčov – iba súhrny, aby si ich vedel rýchlo skontrolovať admin.
/// </summary>
public sealed record IntegrationsStatusDto(
    [property: JsonPropertyName("apiKeys"), JsonPropertyOrder(0)] IntegrationApiKeys ApiKeys,
    [property: JsonPropertyName("devices"), JsonPropertyOrder(1)] IntegrationDevices Devices,
    [property: JsonPropertyName("bank"), JsonPropertyOrder(2)] IntegrationBank Bank,
    [property: JsonPropertyName("exchangeRates"), JsonPropertyOrder(3)] IntegrationExchangeRates ExchangeRates,
    [property: JsonPropertyName("ekasa"), JsonPropertyOrder(4)] IntegrationEkasa Ekasa,
    [property: JsonPropertyName("mail"), JsonPropertyOrder(5)] IntegrationMail Mail,
    [property: JsonPropertyName("legacyImport"), JsonPropertyOrder(6)] IntegrationLegacyImport LegacyImport,
    [property: JsonPropertyName("registerLookup"), JsonPropertyOrder(7)] IntegrationRegisterLookup RegisterLookup,
    [property: JsonPropertyName("eInvoice"), JsonPropertyOrder(8)] IntegrationEInvoice EInvoice);

public sealed class IntegrationsModule : IEndpointModule
{
    public string Prefix => "/integrations";
    public string PermissionModule => "nastavenia";

    public void Map(RouteGroupBuilder secured)
    {
        // Each query is awaited before the next one starts, because a single DbContext cannot run
        // queries in parallel. Order matters only where a count guards a Max call below.
        secured.MapGroup(Prefix).MapGet("", async (AppDbContext db, ICompanyContext cc, ClaimsPrincipal me, MailOptions mail) =>
        {
            // The company id returned here is used by the two Companies lookups further down.
            var companyId = cc.RequireCompany();
            var role = me.FindFirstValue(ClaimTypes.Role);
            var canViewKeys = LegacyImportEndpoints.ImportRoles.Contains(role);
            var now = DateTime.UtcNow;

            var current = await UserEndpoints.CurrentAsync(me, db);

            // API kľúče – všetky, nie sú viazané na konkrétnu firmu.
            var keys = await db.Set<ApiKey>()
                .Select(k => new { k.RevokedAt, k.ExpiresAt, k.LastUsedAt })
                .ToListAsync();

            // Zariadenia – naspárované obrazovky prihlásené na tvoj účet.
            var devices = current is null ? 0 : await db.Set<DeviceSession>()
                .CountAsync(s => s.UserId == current.Id && s.RevokedAt == null);

            // Banka – účty vo firme a uložené výpisy (najnovší dátum výpisu).
            var accounts = await db.BankAccounts.CountAsync();
            var statements = await db.BankStatements.CountAsync();
            // MaxAsync over an empty set of non-nullable dates throws, so a zero count returns
            // null instead of querying.
            DateOnly? lastStatement = statements == 0
                ? null : await db.BankStatements.MaxAsync(s => s.StatementDate);

            // Kurzy – uložené od ECB (najnovší dátum).
            var ratesCount = await db.ExchangeRates.CountAsync(r => r.Source == "ECB");
            // This uses the same guard as for statements but only for rows whose Source is ECB.
            // Rates from other sources are not counted and do not move the date.
            DateOnly? lastRates = ratesCount == 0 ? null
                : await db.ExchangeRates.Where(r => r.Source == "ECB").MaxAsync(r => r.Date);

            // eKasa – pokladnice.
            var registers = await db.EkasaRegisters.CountAsync();

            // Import – či má firma povolený import.
            var importEnabled = await db.Companies.Where(c => c.Id == companyId)
                .Select(c => c.ImportEnabled)
                .FirstOrDefaultAsync();

            // FirstAsync throws if the company row is missing. The ImportEnabled lookup above
            // yields false in that case instead.
            var company = await db.Companies.Where(c => c.Id == companyId)
                .Select(c => new { c.PeppolId, c.Country, c.Dic })
                .FirstAsync();

            // Only partners that are both active and accept e-invoices are counted.
            var partners = await db.Partners.CountAsync(p => p.AcceptsEInvoices && p.IsActive);

            // Súbory s e-faktúrou.
            var eInvoiceFiles = await db.Set<EInvoicePayload>().CountAsync();

            // A key is active when it is not revoked and has either no expiry or one strictly
            // after now. For example, a key whose ExpiresAt equals now counts in Total but not in
            // Active. Mail counts as configured when the API key is non-empty for Brevo, or when
            // the host is non-empty for any other provider. So Brevo with an empty ApiKey but a
            // Host set still reports false.
            return Results.Ok(new IntegrationsStatusDto(
                new IntegrationApiKeys(
                    keys.Count(k => k.RevokedAt == null && (k.ExpiresAt == null || k.ExpiresAt > now)),
                    keys.Count,
                    keys.Max(k => k.LastUsedAt),
                    canViewKeys),
                new IntegrationDevices(devices),
                new IntegrationBank(accounts, statements, lastStatement),
                new IntegrationExchangeRates(ratesCount, lastRates, true),
                new IntegrationEkasa(registers),
                new IntegrationMail(mail.Provider, mail.IsBrevo ? mail.ApiKey.Length > 0 : mail.Host.Length > 0),
                new IntegrationLegacyImport(importEnabled, canViewKeys),
                new IntegrationRegisterLookup(
                    true,
                    "RPO – api.statistics.sk"),
                new IntegrationEInvoice(
                    PeppolIds.Effective(company.PeppolId, company.Country, company.Dic),
                    PeppolIds.Parse(company.PeppolId) is null,
                    partners,
                    eInvoiceFiles)));
        }).Produces<IntegrationsStatusDto>()
          .WithSummary("Stav integrácií firmy (API kľúče, zariadenia, banka, kurzy ECB, eKasa, e-mail, import, RPO)");
    }
}
