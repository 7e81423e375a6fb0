/*
 * Fills in the document-wide parts of the generated OpenAPI description as a document transformer,
 * run with the document and its paths already built. It replaces the info block and server list,
 * adds the bearer and API-key security schemes, the company header parameter and the error schema
 * under components by fixed ids, and then derives the top-level tag list and the x-tagGroups
 * extension from the tags the operations actually use. Endpoints point at the schemes and the
 * parameter only through the public id constants, so those ids and these registrations must change
 * together.
 */
using Microsoft.AspNetCore.OpenApi;
using Microsoft.OpenApi;

namespace Briremex.Api.Infrastructure;

/// <summary>
/// Document-level metadata for the OpenAPI document produced in code: API info with contact and
/// terms of service, the operation-grouping catalogue (<see cref="OpenApiTags"/>: the used tags and
/// <c>x-tagGroups</c> pairing them with slovak group names for Scalar), JWT bearer and API key
/// security definitions, the reusable X-Company-Id header parameter, a shared ProblemDetails schema,
/// and the API description (auth, Problem JSON, rate limits, versioning, deprecation policy) with
/// links to the human-readable contract.
/// </summary>
public sealed class OpenApiDocumentation : IOpenApiDocumentTransformer
{
    /// <summary>
    /// Used as the document title in the info block.
    /// </summary>
    public const string Title = "briremex.si API";

    /// <summary>Security scheme id; endpoints reference it by name.</summary>
    public const string BearerScheme = "Bearer";

    /// <summary>Security scheme id for the API key (<c>usk_…</c> in the <c>X-Api-Key</c> header); endpoints reference it by name.</summary>
    public const string ApiKeyScheme = "ApiKey";

    /// <summary>Repository-relative path of the authoritative, human-readable contract.</summary>
    public const string IntegrationsContract = "src/API-CONTRACT-k17-integracie.md";

    /// <summary>Output-cache policy for the OpenAPI JSON document.</summary>
    public const string CachePolicy = "openapi";

    /// <summary>Active company of the current user/firm.</summary>
    public const string CompanyHeader = "X-Company-Id";

    /// <summary>Reusable header parameter id for <see cref="CompanyHeader"/> in components.parameters.</summary>
    public const string CompanyHeaderParameter = "CompanyId";

    /// <summary>Schema id for error responses (RFC 7807 / 9457 Problem Details).</summary>
    public const string ProblemSchema = "ProblemDetails";

    /// <summary>Terms of service – the public business terms page.</summary>
    public const string TermsOfService = "https://www.briremex.si/pravne/obchodne-podmienky/";

    /// <summary>
    /// Contact e-mail for the info block.
    /// </summary>
    public const string ContactEmail = "podpora@briremex.si";

    /// <summary>
    /// Must stay an absolute URI, because it is passed to new Uri(string), which throws on a
    /// relative string when the transformer runs.
    /// </summary>
    public const string ContactUrl = "https://www.briremex.si/";

    /// <summary>
    /// Markdown rendered as the API description: blank-line paragraph break, then bullet items. It
    /// repeats figures also written into the security scheme texts below (12 h token life, 600
    /// requests per minute per key), so edit both places together.
    /// </summary>
    public const string Description =
        "REST API podvojného účtovníctva briremex.si: doklady, partneri, účtovný denník, DPH a podania pre finančnú správu, banka, pokladňa, "
        + "sklad, majetok, prehľady a uzávierky. Všetky cesty začínajú `/api`, telá sú JSON (camelCase), dátumy ISO `YYYY-MM-DD`, sumy "
        + "desatinné čísla na 2 miesta v EUR, ak `currency` nehovorí inak. Zoznamy prijímajú `?search=&page=1&pageSize=50&sort=&dir=asc|desc` "
        + "a vracajú `{ items, total, page, pageSize }`.\n\n"
        + "- **Interaktívna dokumentácia:** [/api/docs](/api/docs) (Scalar); tento dokument: [/openapi/v1.json](/openapi/v1.json).\n"
        + "- **Kontrakt a podrobnosti modulov:** `src/API-CONTRACT.md` a `src/API-CONTRACT-*.md` v repozitári (konvencie: `API-CONTRACT-konvencie.md`).\n"
        + "- **Prihlásenie:** `POST /api/auth/login` (e-mail + heslo) alebo odkaz z e-mailu (`/api/auth/login-link` → `/api/auth/confirm`) vráti JWT; každé ďalšie volanie posiela "
        + "`Authorization: Bearer <token>` (platnosť 12 h, token prestáva platiť aj pri zmene hesla, roly či skupiny práv). Operácie viazané na firmu posielajú hlavičku "
        + "`X-Company-Id` s id otvorenej firmy.\n"
        + "- **API kľúče (integrácie, K17):** externý systém (e-shop, fakturačný či skladový systém, banka, automatizácia) volá API bez používateľa s hlavičkou "
        + "`X-Api-Key: usk_…` (alebo `Authorization: ApiKey usk_…`). Kľúč vytvorí vlastník alebo správca vo Firma → Integrácie / API kľúče (`POST /api/api-keys`), patrí jednej firme "
        + "(`X-Company-Id` netreba) a má rozsah Read (iba GET), Bookkeeper (doklady, partneri, úhrady, banka, denník) alebo Full; `POST /api/documents?post=true` vytvorí, vystaví a zaúčtuje "
        + "doklad jedným volaním a hlavička `Idempotency-Key` chráni pred duplicitami pri opakovaní. Postup a príklady curl: `src/API-CONTRACT-k17-integracie.md`.\n"
        + "- **Chyby:** ProblemDetails (`title`, `status`, `detail`, voliteľne `errors` po poliach, `requestId` pre podporu) a strojovo čitateľný kód `code` v snake_case "
        + "(napr. `validation`, `not_found`, `period_closed`, `company_required`); katalóg kódov je v `API-CONTRACT-konvencie.md`. Hlavička `X-Request-Id` každej odpovede nesie "
        + "identifikátor požiadavky.\n"
        + "- **Limity:** `POST /api/auth/*` a `POST /api/client-errors` sú obmedzené na počet pokusov za minútu z jednej adresy; požiadavky s API kľúčom na 600 za minútu "
        + "na kľúč (429 `rate_limited`).\n"
        + "- **Verziovanie:** v1 – kompatibilné zmeny (nové cesty, polia, voliteľné parametre) bez zmeny verzie; nekompatibilné zmeny len s novou verziou cesty (`…/v2`) "
        + "a sekciou *Deprecated* v kontrakte. Dodržiavanie stráži snímka OpenAPI v testoch a kontrola `oasdiff` v CI.";

    /// <summary>
    /// All the work is synchronous, so the method returns a completed task and never observes the
    /// cancellation token.
    /// </summary>
    public Task TransformAsync(OpenApiDocument document, OpenApiDocumentTransformerContext context, CancellationToken cancellationToken)
    {
        // Replaces any info block produced earlier wholesale. The version comes from
        // Hosting.AppVersion.Value, and TermsOfService and ContactUrl must be absolute URLs or
        // these Uri constructors throw.
        document.Info = new OpenApiInfo
        {
            Title = Title,
            Version = Hosting.AppVersion.Value,
            Description = Description,
            TermsOfService = new Uri(TermsOfService),
            Contact = new OpenApiContact { Name = "briremex.si – podpora", Email = ContactEmail, Url = new Uri(ContactUrl) }
        };

        // A single relative server "/" makes clients resolve paths against the host the document
        // was fetched from, and any earlier server list is discarded.
        document.Servers = new List<OpenApiServer>
        {
            new() { Url = "/", Description = "Server, z ktorého bol dokument načítaný (aplikácia alebo demo)" }
        };

        // The ??= guards here and below keep entries other transformers or the generator already
        // placed in components; only the keys written here are overwritten.
        document.Components ??= new OpenApiComponents();

        // Stored under BearerScheme, the id endpoints name in their security requirements.
        document.Components.SecuritySchemes ??= new Dictionary<string, IOpenApiSecurityScheme>();
        // HTTP bearer scheme with a JWT hint; its text repeats the token rules from Description.
        document.Components.SecuritySchemes[BearerScheme] = new OpenApiSecurityScheme
        {
            Type = SecuritySchemeType.Http,
            Scheme = "bearer",
            BearerFormat = "JWT",
            Description = "JWT z `POST /api/auth/login` (alebo `POST /api/auth/confirm` pri prihlásení odkazom) v hlavičke `Authorization: Bearer <token>`. "
                + "Platnosť 12 hodín; token prestáva platiť okamžite po zmene hesla, roly alebo skupiny práv a po deaktivácii účtu (401 `token_stale`, `user_deactivated`)."
        };
        // API key scheme read from a request header whose name is taken from ApiKeySecrets.Header,
        // so the documented header follows that constant rather than a literal here.
        document.Components.SecuritySchemes[ApiKeyScheme] = new OpenApiSecurityScheme
        {
            Type = SecuritySchemeType.ApiKey,
            In = ParameterLocation.Header,
            Name = ApiKeySecrets.Header,
            Description = "API kľúč firmy (K17) `usk_…` z Firma → Integrácie / API kľúče (`POST /api/api-keys`; tajomstvo sa zobrazí iba raz) v hlavičke `X-Api-Key` (alternatíva `Authorization: ApiKey usk_…`). Kľúč patrí jednej firme – `X-Company-Id` netreba "
                + "(pri nezhode 403 `api_key_company_mismatch`) – a má rozsah Read (iba GET, inak 403 `api_key_read_only`), Bookkeeper alebo Full "
                + "(mimo rozsahu 403 `api_key_scope`). Zneplatnený, expirovaný alebo neznámy kľúč = 401 `api_key_invalid`; limit 600 požiadaviek za minútu na kľúč (429 `rate_limited`). "
                + "Správa používateľov, firiem a kľúčov je len pre JWT."
        };

        // The header is declared once in components.parameters, so operations that reference it by
        // CompanyHeaderParameter share one definition.
        document.Components.Parameters ??= new Dictionary<string, IOpenApiParameter>();
        // Registered under the id CompanyHeaderParameter while the on-the-wire header name is
        // CompanyHeader; marked required and typed as a uuid string.
        document.Components.Parameters[CompanyHeaderParameter] = new OpenApiParameter
        {
            Name = CompanyHeader,
            In = ParameterLocation.Header,
            Required = true,
            Description = "Id otvorenej firmy (GUID z `GET /api/companies`). Číta ju `CompanyContext` – bez nej operácia odpovie 400 `company_required` alebo vráti prázdny výsledok; `Permissions.Guard` navyše odmietne firmu označenú na zmazanie (403 `company_deleted`), firmu inej organizácie (403 `company_other_organisation`) a firmu nepriradenú Používateľovi (403 `company_not_assigned`).",
            Schema = new OpenApiSchema { Type = JsonSchemaType.String, Format = "uuid" }
        };

        // Assignment by key replaces any schema already registered as ProblemDetails with the
        // shape built below.
        document.Components.Schemas ??= new Dictionary<string, IOpenApiSchema>();
        // Built fresh on each call, so no schema instance is shared between documents.
        document.Components.Schemas[ProblemSchema] = ProblemDetailsSchema();

        // Top-level "tags" with catalogue descriptions, limited to tags actually used by operations
        // (catalogue order first, unknown tags sorted at the end), plus the x-tagGroups catalogue
        // with empty groups omitted.
        var used = document.Paths.Values
            .SelectMany(p => p.Operations?.Values ?? Enumerable.Empty<OpenApiOperation>())
            .SelectMany(o => o.Tags ?? Enumerable.Empty<OpenApiTagReference>())
            .Select(t => t.Reference.Id)
            .Where(n => !string.IsNullOrEmpty(n))
            .Cast<string>()
            .ToHashSet(StringComparer.Ordinal);
        // Catalogue tags are added first, in catalogue order, and only when some operation uses
        // them. Names are matched ordinally, so a tag differing only in letter case counts as a
        // separate, unknown tag.
        var tags = new HashSet<OpenApiTag>();
        // Filtering by used drops catalogue entries no operation carries, so they never appear in
        // the output.
        foreach (var defined in OpenApiTags.Catalogue.Where(t => used.Contains(t.Name)))
        {
            // The name and description are copied into a new OpenApiTag rather than handed over as
            // the catalogue objects.
            tags.Add(new OpenApiTag { Name = defined.Name, Description = defined.Description });
        }

        // Tags used by operations but absent from the catalogue follow, without a description,
        // sorted ordinally. For example, "Zoznam" sorts before "adresy" because uppercase letters
        // come first.
        foreach (var name in used.Where(n => !OpenApiTags.Contains(n)).Order(StringComparer.Ordinal))
        {
            // Only the name is known for these tags, so the description stays unset.
            tags.Add(new OpenApiTag { Name = name });
        }

        // Replaces any top-level tags set earlier with the filtered and ordered set.
        document.Tags = tags;

        // x-tagGroups is a vendor extension with no typed model, so it is built as raw JSON nodes.
        var groups = new System.Text.Json.Nodes.JsonArray();
        // Groups keep catalogue order, and each group lists its tags in the group's own order.
        foreach (var group in OpenApiTags.Groups)
        {
            // Keeps only the group's tags that operations use. A group of [A, B] with only B used
            // becomes [B].
            var names = group.Tags.Where(used.Contains).ToList();
            // A group with no used tags is left out entirely rather than emitted with an empty
            // tags array.
            if (names.Count > 0)
            {
                // Each entry is { name, tags }. The string-to-JsonNode cast relies on the implicit
                // conversion so the names can fill the JsonArray.
                groups.Add(new System.Text.Json.Nodes.JsonObject
                {
                    ["name"] = group.Name,
                    ["tags"] = new System.Text.Json.Nodes.JsonArray(names.Select(n => (System.Text.Json.Nodes.JsonNode)n).ToArray())
                });
            }
        }

        // Existing extensions are kept; only the x-tagGroups key is set.
        document.Extensions ??= new Dictionary<string, IOpenApiExtension>();
        // JsonNodeExtension writes the node tree into the document as-is.
        document.Extensions["x-tagGroups"] = new JsonNodeExtension(groups);

        // The document has been changed in place, so there is nothing to return.
        return Task.CompletedTask;
    }

    /// <summary>
    /// <c>ProblemDetails</c> shape: the standard RFC 7807/9457 members plus the optional <c>code</c>
    /// (snake_case, see <c>API-CONTRACT-konvencie.md</c>), per-field <c>errors</c> and <c>requestId</c> members.
    /// </summary>
    private static OpenApiSchema ProblemDetailsSchema() => new()
    {
        Type = JsonSchemaType.Object,
        Description = "Chybová odpoveď (RFC 9457 Problem Details). `code` je strojovo čitateľný dôvod v snake_case – katalóg v "
            + "`src/API-CONTRACT-konvencie.md`; `errors` nesie chyby validácie po poliach; `requestId` uveďte pri hlásení problému podpore.",
        Properties = new Dictionary<string, IOpenApiSchema>
        {
            ["type"] = new OpenApiSchema { Type = JsonSchemaType.String | JsonSchemaType.Null, Description = "URI typu problému (nepoužíva sa, vynechané)." },
            ["title"] = new OpenApiSchema { Type = JsonSchemaType.String, Description = "Krátky slovenský názov chyby, napr. „Chyba validácie“, „Nenájdené“, „Konflikt“." },
            ["status"] = new OpenApiSchema { Type = JsonSchemaType.Integer, Format = "int32", Description = "HTTP stav zhodný so stavom odpovede." },
            ["detail"] = new OpenApiSchema { Type = JsonSchemaType.String | JsonSchemaType.Null, Description = "Vysvetlenie pre používateľa (slovensky)." },
            ["instance"] = new OpenApiSchema { Type = JsonSchemaType.String | JsonSchemaType.Null, Description = "URI inštancie problému (nepoužíva sa, vynechané)." },
            ["code"] = new OpenApiSchema
            {
                Type = JsonSchemaType.String | JsonSchemaType.Null,
                Description = "Dôvod v snake_case: `validation`, `bad_request`, `not_found`, `forbidden`, `company_required`, `period_closed`, `rate_limited`, … "
                    + "(katalóg: API-CONTRACT-konvencie.md).",
                Pattern = "^[a-z0-9]+(_[a-z0-9]+)*$"
            },
            ["errors"] = new OpenApiSchema
            {
                Type = JsonSchemaType.Object | JsonSchemaType.Null,
                Description = "Chyby validácie: názov poľa (camelCase) → zoznam správ.",
                AdditionalProperties = new OpenApiSchema { Type = JsonSchemaType.Array, Items = new OpenApiSchema { Type = JsonSchemaType.String } }
            },
            ["requestId"] = new OpenApiSchema { Type = JsonSchemaType.String, Description = "Identifikátor požiadavky (rovnaký ako hlavička `X-Request-Id`)." }
        },
        Required = new HashSet<string> { "title", "status" }
    };
}
