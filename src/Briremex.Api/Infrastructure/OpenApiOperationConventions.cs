/*
 * Fills in each endpoint's OpenAPI operation from the endpoint's own metadata and route.
 * TransformAsync derives the route with and without its /api prefix and sets the operation ID, tag
 * and catalogue summary. It then chooses security: anonymous operations drop it, and all others
 * get bearer (plus API key where allowed), extra headers for company-scoped, offline-document and
 * idempotent endpoints, and ProblemDetails responses for the usual error statuses. Login-specific
 * responses and the rate-limit 429 are applied to every operation afterwards. All error responses
 * go through AddProblem, which keeps the first description for a status, so call order decides
 * which text wins.
 */
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Sync;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Infrastructure;
using Microsoft.AspNetCore.Http.Metadata;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.OpenApi;

namespace Briremex.Api.Infrastructure;

// Popis odpovedí OpenAPI na jednom mieste. Konvencia berie údaje zo
// samotnej definície: autorizácia (IAuthorizeData aj politika s rolami) určí
// status 401/403 a role v popise, firemné cesty dostanú hlavičku X-Company-Id,
// anonymné operácie s telom status 400.
public sealed class OpenApiOperationConventions : IOpenApiOperationTransformer
{
    /// <summary>
    /// Mutates the operation in place and returns no value of its own.
    /// </summary>
    public Task TransformAsync(
        OpenApiOperation operation, OpenApiOperationTransformerContext context, CancellationToken cancellationToken)
    {
        var description = context.Description;
        // With no metadata, the empty list makes every OfType check below find nothing, so the
        // operation is treated as having no tags, roles or markers.
        var metadata = description.ActionDescriptor.EndpointMetadata ?? new List<object>();
        // A relative path such as "api/companies/{id}" becomes "/api/companies/{id}", and
        // shortTemplate drops the first four characters to give "/companies/{id}". A null path
        // yields "/".
        var template = "/" + (description.RelativePath ?? "").TrimStart('/');
        var shortTemplate = template.StartsWith("/api/", StringComparison.OrdinalIgnoreCase)
            ? template[4..] : template;

        // The document is needed to build the scheme, parameter and schema references below and is
        // assumed to be set.
        var document = context.Document!;

        // Stabilné ID operácií z metódy a cesty; ID zadané autorom sa nemení.
        operation.OperationId ??= OpenApiConventions.OperationId(description.HttpMethod, description.RelativePath);

        // Bez explicitnej sekcie (tagu) sa sekcia určí podľa cesty.
        if (!metadata.OfType<ITagsMetadata>().Any())
            operation.Tags = new HashSet<OpenApiTagReference> { new(OpenApiTags.For(shortTemplate), document) };

        // Prázdne summary doplní katalóg podľa ID operácie; zadané autorom zostáva.
        if (string.IsNullOrWhiteSpace(operation.Summary)
            && OpenApiSummaries.For(operation.OperationId) is { } catalogueSummary)
            operation.Summary = catalogueSummary;

        // Anonymity is judged on the full template, while tags, API-key access and company scope
        // use the shortened one.
        var anonymous = Permissions.IsAnonymousEndpoint(metadata, template);
        // Created here so that AddProblem can index Responses without a null check.
        operation.Responses ??= new OpenApiResponses();

        if (anonymous)
        {
            // anonymná operácia nevyžaduje token ani API kľúč; status 400 len pri operácii s telom
            operation.Security = null;
            // Only operations with a request body can fail validation, so bodiless anonymous
            // operations get no 400 here.
            if (operation.RequestBody is not null)
                AddProblem(operation, document, 400,
                    "Neplatná požiadavka alebo chyba validácie (`code`: `validation`, `bad_request`).");
        }
        else
        {
        // API kľúč len tam, kde ho ApiKeyAccess povolí
        var apiKeyCallable = ApiKeyAccess.MayCall(shortTemplate);

        // Under OpenAPI each entry of the Security list is an alternative. Bearer is listed for
        // every non-anonymous operation, and API-key operations accept either bearer or key.
        operation.Security =
        [
            new OpenApiSecurityRequirement
            {
                [new OpenApiSecuritySchemeReference(OpenApiDocumentation.BearerScheme, document)] = new List<string>()
            }
        ];
        if (apiKeyCallable)
            operation.Security.Add(new OpenApiSecurityRequirement
            {
                [new OpenApiSecuritySchemeReference(OpenApiDocumentation.ApiKeyScheme, document)] = new List<string>()
            });

        var idempotent = metadata.OfType<IdempotentMetadata>().Any();

        // The shared company header parameter is added only if no parameter with that name exists,
        // compared case-insensitively, so an endpoint that declares it itself is not duplicated.
        if (OpenApiTags.IsCompanyScoped(shortTemplate))
        {
            operation.Parameters ??= [];
            if (!operation.Parameters.Any(p => string.Equals(p.Name, OpenApiDocumentation.CompanyHeader, StringComparison.OrdinalIgnoreCase)))
                operation.Parameters.Add(new OpenApiParameterReference(OpenApiDocumentation.CompanyHeaderParameter, document));
        }

        // Offline-capable document endpoints get the replay header, the snapshot base header and,
        // when needed, the idempotency header.
        if (metadata.OfType<OfflineDocumentEndpoint>().Any())
        {
            operation.Parameters ??= [];
            operation.Parameters.Add(new OpenApiParameter
            {
                Name = OfflineReplay.Header, In = ParameterLocation.Header,
                Description = "K19: iba pri prehratí z desktopu s device JWT. Tvar seq=<n>;lease=<guid>;at=<UTC>;schema=documents-v1. "
                    + "Vyžaduje aj Idempotency-Key.",
                Schema = new OpenApiSchema { Type = JsonSchemaType.String }
            });
            // The base header is documented as a string of exactly 64 characters.
            operation.Parameters.Add(new OpenApiParameter
            {
                Name = DocumentCommand.BaseHeader, In = ParameterLocation.Header,
                Description = "K19: odtlačok snímky pri prvej zmene existujúceho dokladu vo výpožičke "
                    + "(vrátane položiek a úhrad).",
                Schema = new OpenApiSchema
                {
                    Type = JsonSchemaType.String, MinLength = 64,
                    MaxLength = 64
                }
            });
            // Added here only without IdempotentMetadata, because the idempotent branch below adds
            // its own Idempotency-Key and the header would otherwise appear twice.
            if (!idempotent)
                operation.Parameters.Add(new OpenApiParameter
                {
                    Name = IdempotencyFilter.Header, In = ParameterLocation.Header,
                    Description = "Identifikátor príkazu desktopu pri použití X-Briremex-Offline.",
                    Schema = new OpenApiSchema { Type = JsonSchemaType.String, Format = "uuid" }
                });
        }
        // Offline document endpoints and any route under /sync/ can be rejected by the lease
        // check, so both get 423.
        if (metadata.OfType<OfflineDocumentEndpoint>().Any() || shortTemplate.StartsWith("/sync/", StringComparison.OrdinalIgnoreCase))
            AddProblem(operation, document, 423,
                "Výpožička nie je platná alebo firma má iného zapisovateľa (`lease_invalid`, `company_checked_out`).");

        // Idempotent endpoints advertise an optional key whose maximum length comes from
        // IdempotencyFilter.
        if (idempotent)
        {
            operation.Parameters ??= [];
            operation.Parameters.Add(new OpenApiParameter
            {
                Name = IdempotencyFilter.Header, In = ParameterLocation.Header, Required = false,
                Description = "K17: voliteľný kľúč idempotencie (najviac 128 znakov, jedinečný v rámci firmy, napr. UUID). "
                    + "Opakovanie s tým istým kľúčom a rovnakým telom "
                    + "do 24 h vráti uloženú odpoveď (hlavička `Idempotent-Replayed: true`) bez ďalšieho účinku; "
                    + "iné telo pod tým istým kľúčom → 409 `idempotency_key_reused`.",
                Schema = new OpenApiSchema { Type = JsonSchemaType.String, MaxLength = IdempotencyFilter.MaxKeyLength }
            });
        }

        // Roles come from comma-separated IAuthorizeData strings and from role requirements in
        // attached policies, deduplicated case-sensitively. For example, "Admin, Accountant" plus
        // a policy allowing "Admin" gives ["Admin", "Accountant"], shown as "Admin alebo
        // Accountant".
        var roles = metadata.OfType<IAuthorizeData>()
            .Select(a => a.Roles)
            .Where(r => !string.IsNullOrWhiteSpace(r))
            .SelectMany(r => r!.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            .Concat(metadata.OfType<AuthorizationPolicy>()
                .SelectMany(p => p.Requirements.OfType<RolesAuthorizationRequirement>())
                .SelectMany(r => r.AllowedRoles))
            .Distinct(StringComparer.Ordinal)
            .ToList();

        // AddProblem skips any status already present, so an earlier 423 or a response the
        // endpoint declared itself keeps its text.
        AddProblem(operation, document, 400,
            "Neplatná požiadavka alebo chyba validácie (`code`: `validation`, `bad_request`, `company_required`; `errors` po poliach).");
        // The 401 text names the API-key failure only when the route accepts keys.
        AddProblem(operation, document, 401,
            "Chýbajúci, neplatný alebo expirovaný token → 401 bez tela (výzva JwtBearer); platný token zrušeného alebo zmeneného účtu → ProblemDetails (`code`: `user_not_found`, `user_deactivated`, `token_stale`)."
            + (apiKeyCallable ? " Neznámy, zneplatnený alebo expirovaný API kľúč → ProblemDetails (`code`: `api_key_invalid`)." : " API kľúč túto operáciu nevolá."));
        // The role sentence appears only when at least one role was found.
        AddProblem(operation, document, 403, (roles.Count > 0
                ? $"Vyžaduje rolu {string.Join(" alebo ", roles)} (`code`: `forbidden`). " : "")
            + "Nedostatočné právo v matici modulov alebo firma mimo dosahu (`code`: `forbidden`, `permission_module_missing`, `company_deleted`, `company_not_assigned`, `company_other_organisation`)."
            + (apiKeyCallable ? " API kľúč mimo rozsahu alebo firmy (`code`: `api_key_scope`, `api_key_read_only`, `api_key_company_mismatch`)." : " API kľúč (`code`: `api_key_scope`)."));
        AddProblem(operation, document, 404,
            "Záznam neexistuje alebo nepatrí otvorenej firme (`code`: `not_found`).");
        // The idempotency conflict is mentioned only for endpoints carrying IdempotentMetadata.
        AddProblem(operation, document, 409,
            "Konflikt so stavom účtovníctva – uzavreté obdobie, zaúčtovaný alebo zamknutý doklad, duplicita, závislé záznamy (`code` podľa katalógu, `db_conflict`)."
            + (idempotent ? " Rovnaký `Idempotency-Key` s iným telom (`code`: `idempotency_key_reused`)." : ""));
        // Registered before the rate-limit check at the end, so API-key operations keep this 429
        // wording.
        if (apiKeyCallable)
            AddProblem(operation, document, 429,
                "Príliš veľa požiadaviek s API kľúčom za minútu (`code`: `rate_limited`).");
        }

        // Špecifické popisy odpovedí pre jednotlivé operácie prihlásenia.
        switch (operation.OperationId)
        {
            // The switch runs for anonymous and secured operations alike. Because AddProblem never
            // overwrites, these texts apply only to statuses not described earlier. For an
            // anonymous operation with a body, the 400 from the anonymous branch stays.
            case "post_auth_login":
                AddProblem(operation, document, 401, "Nesprávny e-mail alebo heslo.");
                break;
            case "post_auth_confirm":
                AddProblem(operation, document, 410,
                    "Odkaz už bol použitý, vypršal alebo účet bol zrušený (`code`: `user_deactivated`).");
                break;
            case "post_auth_device_login":
                AddProblem(operation, document, 400, "Chyba validácie (`code`: `validation`, `errors` po poliach).");
                AddProblem(operation, document, 401,
                    "Nesprávny e-mail alebo heslo, neexistujúci, deaktivovaný alebo účet bez hesla – bez rozlíšenia (`code`: `invalid_credentials`).");
                AddProblem(operation, document, 403,
                    "Ukážkový účet (so správnym heslom) sa v aplikácii neprihlasuje (`code`: `sync_demo`).");
                break;
            case "post_auth_device_token":
                AddProblem(operation, document, 400,
                    "Neplatná požiadavka (`code`: `validation`, `bad_request`).");
                AddProblem(operation, document, 401,
                    "Neznámy device token (`code`: `device_token_invalid`), odvolaná relácia (`device_revoked` – telo nesie `wipeRequested`), expirovaná relácia (`device_expired`), účet neexistuje alebo je deaktivovaný (`user_not_found`, `user_deactivated`).");
                break;
        }

        // Any operation with a rate-limiting attribute gets a 429 unless one was already added for
        // API keys.
        if (metadata.OfType<EnableRateLimitingAttribute>().Any())
            AddProblem(operation, document, 429, "Príliš veľa pokusov z tejto adresy za minútu (`code`: `rate_limited`).");

        return Task.CompletedTask;
    }

    // Pridá odpoveď ProblemDetails, ak status ešte nie je popísaný.
    private static void AddProblem(OpenApiOperation operation, OpenApiDocument document, int status, string description)
    {
        // The response key is the status as text, for example 423 becomes "423".
        var key = status.ToString();
        // Responses is non-null here because TransformAsync initialises it before any call, and
        // the early return keeps the first description set for a status.
        if (operation.Responses!.ContainsKey(key))
            return;

        operation.Responses[key] = new OpenApiResponse
        {
            Description = description,
            Content = new Dictionary<string, OpenApiMediaType>
            {
                ["application/json"] = new()
                {
                    Schema = new OpenApiSchemaReference(OpenApiDocumentation.ProblemSchema, document)
                }
            }
        };
    }
}
