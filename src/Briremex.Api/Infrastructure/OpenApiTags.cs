/*
 * Assigns each documented API path an OpenAPI tag, describes the tags, groups them, and tells
 * whether a path needs a selected company. For looks up the first path segment in a
 * case-insensitive table and falls back to a default tag for unknown segments. Every tag that
 * table can return, the fallback included, has a described entry in Catalogue, and each Catalogue
 * name appears in exactly one entry of Groups. IsCompanyScoped expects paths with a leading slash.
 * A path under /sync/ is always company-scoped. Otherwise a path is company-scoped only if
 * Permissions.ModuleOf returns a module for it and it does not equal or sit under a company-free
 * prefix, so /users/3 is free but /users-x is not.
 */
namespace Briremex.Api.Infrastructure;

/// <summary>
/// Katalóg dokumentačných značiek pre Swagger/Scalar.
/// </summary>
public static class OpenApiTags
{
    /// <summary>Značka pre operácie, ktorých prvý segment cesty nie je v katalógu.</summary>
    public const string Fallback = "Ostatné";

    /// <summary>
    /// Prvý segment cesty (case-insensitive) → značka.
    /// Ak segment tu nie je, operácia dostane <see cref="Fallback"/>.
    /// </summary>
    private static readonly Dictionary<string, string> BySegment = new(StringComparer.OrdinalIgnoreCase)
    {
        ["auth"] = "Prihlásenie",
        ["payroll"] = "Personalistika",
        ["companies"] = "Firmy",
        ["settings"] = "Nastavenia",
        ["calendar"] = "Kalendár",
        ["users"] = "Používatelia",
        ["user-groups"] = "Používatelia",
        ["audit"] = "Audit",
        ["sync"] = "Synchronizácia",
        ["api-keys"] = "Integrácie",
        ["integrations"] = "Integrácie",
        ["support"] = "Podpora",
        ["admin"] = "Správa platformy",
        ["superadmin"] = "Správa platformy",
        ["import"] = "Import",
        ["documents"] = "Doklady",
        ["goods-lists"] = "Doklady",
        ["job-orders"] = "Doklady",
        ["retail"] = "Doklady",
        ["einvoice"] = "Doklady",
        ["partners"] = "Partneri",
        ["register"] = "Partneri",
        ["reminders"] = "Upomienky",
        ["journal"] = "Denník",
        ["single-entry"] = "Denník",
        ["accounts"] = "Účtová osnova",
        ["vat"] = "DPH",
        ["vat-rates"] = "DPH",
        ["vat-closings"] = "DPH",
        ["vat-summary-closings"] = "DPH",
        ["filing"] = "Podania",
        ["bank"] = "Banka",
        ["payment-orders"] = "Banka",
        ["cash"] = "Pokladňa",
        ["cash-registers"] = "Pokladňa",
        ["fx-cash"] = "Pokladňa",
        ["exchange-rates"] = "Kurzy",
        ["fx-differences"] = "Kurzy",
        ["control"] = "Kontroly",
        ["year-end"] = "Uzávierka",
        ["income-tax"] = "Uzávierka",
        ["inventories"] = "Uzávierka",
        ["notes"] = "Uzávierka",
        ["travel-orders"] = "Cestovné príkazy",
        ["trips"] = "Cestovné príkazy",
        ["vehicles"] = "Cestovné príkazy",
        ["vehicle-tax"] = "Daň z vozidiel",
        ["instalment-plans"] = "Evidencie",
        ["offset-agreements"] = "Evidencie",
        ["valuables"] = "Evidencie",
        ["valuable-types"] = "Evidencie",
        ["szcp"] = "Evidencie",
        ["szcp-templates"] = "Evidencie",
        ["properties"] = "Evidencie",
        ["registry"] = "Evidencie",
        ["complaints"] = "Doklady",
        ["stock"] = "Sklad",
        ["price-levels"] = "Sklad",
        ["ekasa"] = "Sklad",
        ["assets"] = "Majetok",
        ["small-assets"] = "Majetok",
        ["asset-movements"] = "Majetok",
        ["activities"] = "Číselníky",
        ["cost-centers"] = "Číselníky",
        ["projects"] = "Číselníky",
        ["employees"] = "Číselníky",
        ["services"] = "Číselníky",
        ["number-series"] = "Číselníky",
        ["catalogs"] = "Číselníky",
        ["posting-rules"] = "Číselníky",
        ["reports"] = "Prehľady",
        ["print"] = "Prehľady",
        ["demo"] = "Demo",
        ["health"] = "Zdravie",
        ["client-errors"] = "Zdravie",
    };

    /// Prefixy ciest, ktoré fungujú BEZ vybranej firmy.
    private static readonly string[] CompanyFreePrefixes =
        ["/companies", "/users", "/user-groups", "/register", "/catalogs"];

    /// <summary>Značka pre dokumentačnú cestu podľa jej prvého segmentu.</summary>
    public static string For(string rel)
    {
        // Trimming slashes from both ends and splitting into at most two parts isolates the first
        // segment whatever the depth. For example, "/vat-rates/2024/" becomes "vat-rates/2024",
        // which splits into "vat-rates" and "2024", so "vat-rates" is looked up. An empty path or
        // a bare "/" trims to "", and Split returns a single empty string. That string is not a
        // key, so such paths get the fallback tag instead of failing.
        var first = rel.Trim('/').Split('/', 2)[0];
        // The table ignores case, so "/VAT/x" and "/vat/x" both give "DPH". Many segments share
        // one tag, such as "bank" and "payment-orders". Any segment missing from the table, for
        // example "/foo/bar", gets "Ostatné". Catalogue describes that tag too, and Groups places
        // it under "Interné". Adding a segment here only needs a value that already appears among
        // the Catalogue names.
        return BySegment.TryGetValue(first, out var tag) ? tag : Fallback;
    }

    /// <summary>Zhoda s názvom značky v <see cref="Catalogue"/>.</summary>
    public static bool Contains(string name) => Catalogue.Any(t => t.Name == name);

    /// <summary>
    /// Platí volanie na danej ceste len v kontexte vybranej firmy?
    /// Cesty pod <c>/sync/</c> áno vždy; ostatné, ak patria do modulu a nezačínajú prefixom bez firmy.
    /// </summary>
    public static bool IsCompanyScoped(string rel)
        => rel.StartsWith("/sync/", StringComparison.OrdinalIgnoreCase)
           || (Permissions.ModuleOf(rel) != null
               && !CompanyFreePrefixes.Any(p => rel.Equals(p, StringComparison.OrdinalIgnoreCase)
                                                || rel.StartsWith(p + "/", StringComparison.OrdinalIgnoreCase)));

    /// <summary>Zoznam značiek OpenAPI v logickom poradí (nie abecednom).</summary>
    public static readonly IReadOnlyList<Tag> Catalogue =
    [
        new("Prihlásenie", "Prihlásenie heslom alebo odkazom z e-mailu, registrácia a profil prihláseného používateľa."),
        new("Firmy", "Účtovné jednotky – založenie, nastavenia firmy, účtovné roky, logo, archív, označenie na zmazanie a obnova."),
        new("Kalendár", "Kalendár termínov firmy – daňové termíny podľa nastavenia firmy, splatnosti neuhradených faktúr, splátky kalendárov a vlastné udalosti (K24)."),
        new("Používatelia", "Používatelia, roly a skupiny práv (matica modulov → úroveň Žiadne / Čítanie / Zápis / Všetko)."),
        new("Nastavenia", "Nastavenia účtovania firmy – predkontácie."),
        new("Audit", "Auditný záznam zmien vo firme a jeho export CSV."),
        new("Synchronizácia", "Výpožička firmy, prenos snímky a potvrdenie offline dokladov z prihláseného zariadenia."),
        new("Integrácie", "API kľúče pre externé systémy (e-shop, fakturačný a skladový systém, banka, automatizácia) – vytvorenie, zoznam a zneplatnenie; volania s hlavičkou X-Api-Key (K17)."),
        new("Podpora", "Tickety podpory prihláseného používateľa (Help → Podpora): založenie, moje tickety, vlákno a odpoveď."),
        new("Správa platformy", "Superadmin portál (rola Admin, /superadmin): prehľad platformy, organizácie, firmy, používatelia (rola, prihlasovací odkaz, prihlásenie ako), denník e-mailov, auditný log, integrácie, úlohy; tickety podpory všetkých používateľov – návrh odpovede, naplánované odoslanie, poznámky, stav; používa ho aj Claude Code (/ticket)."),
        new("Import", "Import údajov z referenčného programu – databáza .mdb z povoleného adresára servera alebo textový export EUD."),
        new("Doklady", "Faktúry, dobropisy, preddavkové, pokladničné a interné doklady – vystavenie, zaúčtovanie, úhrady, PDF, e-mail a funkcie nad dokladmi."),
        new("Partneri", "Odberatelia a dodávatelia, prehľad dokladov partnera a vyhľadanie v registri právnických osôb."),
        new("Upomienky", "Upomienky k neuhradeným pohľadávkam a ich odoslanie e-mailom."),
        new("Denník", "Účtovný denník – zápisy, opravy so stopou, storná, časové rozlíšenie a hromadné zmeny."),
        new("Účtová osnova", "Účtový rozvrh – účty, zostatky, počiatočné stavy a výpisy účtov."),
        new("DPH", "Sadzby a typy súm DPH, režim DPH firmy, uzávierky DPH a súhrnného výkazu."),
        new("Podania", "Výkazy pre finančnú správu podľa XSD – priznanie k DPH, kontrolný a súhrnný výkaz (XML, PDF, validácia)."),
        new("Banka", "Bankové účty, výpisy a ich import (CSV, camt.053), párovanie, pravidlá zaúčtovania a príkazy na úhradu (SEPA pain.001)."),
        new("Pokladňa", "Pokladničné knihy a doklady, valutové pokladnice a inventúra pokladnice."),
        new("Kurzy", "Kurzový lístok (ECB, ručné kurzy) a kurzové rozdiely."),
        new("Kontroly", "Kontroly správnosti účtovníctva (saldokonto, DPH, nezaúčtované doklady) a ich opravy."),
        new("Uzávierka", "Ročná uzávierka, prevod zostatkov, daň z príjmov, inventarizácia a poznámky k účtovnej závierke."),
        new("Cestovné príkazy", "Cestovné príkazy, jazdy, vozidlá so sadzbami náhrad a uzávierka jázd."),
        new("Daň z vozidiel", "Daň z motorových vozidiel – výpočet a zaúčtovanie."),
        new("Evidencie", "Ďalšie evidencie – splátkové kalendáre, dohody o zápočte, ceniny, šablóny SZČP, vlastnosti partnerov a účtov."),
        new("Sklad", "Skladové karty, pohyby, prevodky, inventúry a uzávierky skladu."),
        new("Majetok", "Dlhodobý a drobný majetok – karty, odpisové plány, pohyby, vyradenie, protokoly a uzávierka majetku."),
        new("Personalistika", "Pracovné pomery, história dohodnutých podmienok a evidenčné karty pracovníkov vo firme so zapnutým modulom Mzdy."),
        new("Číselníky", "Číselníky – strediská, zákazky, činnosti, zamestnanci, služby, číselné rady, katalógy krajín, mien a daňových úradov."),
        new("Prehľady", "Prehľady a tlačové zostavy – súvaha, výkaz ziskov a strát, saldokonto, obraty, DPH, SZČP, inventarizácia."),
        new("Demo", "Ukážková firma na www.ukazka.example – štart, reset a stav (len s Demo:Enabled)."),
        new("Zdravie", "Stav služby pre monitoring (databáza, zálohy, verzia) a hlásenia chýb z prehliadača."),
        new("Ostatné", "Operácie bez zaradenia do modulu (nový prvý segment cesty – doplňte katalóg OpenApiTags)."),
    ];

    /// <summary>
    /// Logické skupiny značiek pre dokumentáciu.
    /// Tag má len Name a Description, preto sú skupiny vedené tu.
    /// </summary>
    public static readonly IReadOnlyList<Group> Groups =
    [
        new("Správa a prístup", ["Prihlásenie", "Firmy", "Kalendár", "Používatelia", "Nastavenia", "Audit", "Integrácie", "Synchronizácia", "Import", "Podpora", "Správa platformy"]),
        new("Fakturácia", ["Doklady", "Partneri", "Upomienky"]),
        new("Účtovníctvo", ["Denník", "Účtová osnova", "DPH", "Podania", "Banka", "Pokladňa", "Kurzy", "Kontroly", "Uzávierka", "Cestovné príkazy", "Daň z vozidiel", "Evidencie"]),
        new("Sklad a majetok", ["Sklad", "Majetok"]),
        new("Mzdy a personalistika", ["Personalistika"]),
        new("Číselníky a prehľady", ["Číselníky", "Prehľady"]),
        new("Interné", ["Demo", "Zdravie", "Ostatné"]),
    ];

    /// <summary>
    /// Name is the key that ties a tag to the values in BySegment, to the Groups lists and to
    /// Contains. Contains compares it with plain string equality, which is ordinal and
    /// case-sensitive, so a tag spelled or cased differently would not match. Description is the
    /// text shown for the tag in the generated documentation.
    /// </summary>
    public sealed record Tag(string Name, string Description);

    /// <summary>
    /// Tags holds tag names as strings, not Tag instances, so each name must be spelled exactly as
    /// in Catalogue to be linked to its description. The order of Groups and of names inside each
    /// group is the order in which they are listed. This can differ from Catalogue order:
    /// "Integrácie" comes before "Synchronizácia" here, but after it in Catalogue.
    /// </summary>
    public sealed record Group(string Name, IReadOnlyList<string> Tags);
}
