/*
 * Supplies the fixed template of the notes to the financial statements, chosen by the size of the
 * accounting unit. It holds a list of article headings and a list of template items, where each
 * item carries one article code and is either free text, a choice from options or a table with a
 * given column set. Micro units get their own article list and item list. Every other size shares
 * the POD lists, and items flagged LargeOnly are kept only for large units. Column sets are
 * private arrays reused across items, the two long default texts are constants shared by both item
 * lists, and all data is static, with no per-call state.
 */
namespace Briremex.Api.Features.Notes;

using Briremex.Api.Domain;

/// <summary>
/// Štruktúra Poznámok k účtovnej závierke podľa prílohy 1 Vyhl. 220/2025 (názvoslovie)
/// a podľa prílohy 2 (štruktúra a obsah).
/// </summary>
public static class NotesTemplate
{
    /// <summary>
    /// Returns the stored array instance itself, not a copy, so any change a caller makes to an
    /// element shows up for every later caller. The test is the same one Items uses, so every
    /// article code on the returned items appears in this list. The list is not filtered by size.
    /// For a small unit it still contains XI and XII, but Items yields nothing under them: their
    /// only items (cash_flow, organ_benefits, grants, audit) are LargeOnly.
    /// </summary>
    public static NotesArticle[] Articles(AccountingUnitType t) =>
        t == AccountingUnitType.Micro ? MicroArticles : PodArticles;

    /// <summary>Položky šablóny pre veľkosť JÚ (mikro: len Poznámky Úč MÚJ 3-01).</summary>
    public static IEnumerable<NotesTemplateItem> Items(AccountingUnitType t) =>
        t == AccountingUnitType.Micro
            ? MicroItems
            : PodItems.Where(i => !i.LargeOnly || t == AccountingUnitType.Large);

    /// <summary>
    /// Like Articles and Items, only Micro is tested, so small and large units get the same POD
    /// form code even though Items gives them different contents. A large unit gets all 42
    /// PodItems. A small unit gets the 38 that are not LargeOnly.
    /// </summary>
    public static string FormCode(AccountingUnitType t) =>
        t == AccountingUnitType.Micro ? "Poznámky Úč MÚJ 3-01" : "Poznámky Úč POD 3-01";

    /// <summary>
    /// Unlike the other selectors, this switch names Large explicitly. The discard arm labels every
    /// remaining value as a small unit, including an enum value cast from an undefined number, so
    /// the switch never throws.
    /// </summary>
    public static string UnitLabel(AccountingUnitType t) => t switch
    {
        AccountingUnitType.Micro => "Mikro účtovná jednotka",
        AccountingUnitType.Large => "Veľká účtovná jednotka",
        _ => "Malá účtovná jednotka",
    };

    // ---- spoločné stĺpce tabuliek ----
    private static readonly NotesColumn[] Periods =
    [
        new("label", "Položka", false, false, 4),
        new("current", "Bežné obdobie", true, true, 0),
        new("previous", "Bezprostredne predchádzajúce obdobie", true, true, 0),
    ];
    /// <summary>
    /// Columns for fixed-asset movement tables, used by the dnm and dhm items in both lists. The
    /// label column passes both flags false with a nonzero last argument, and each amount column
    /// passes true, true, 0. One array instance is shared by every item that references it, so
    /// editing an element here alters all of those tables at once.
    /// </summary>
    private static readonly NotesColumn[] Movement =
    [
        new("label", "Položka", false, false, 3),
        new("opening", "Stav na začiatku", true, true, 0),
        new("additions", "Prírastky", true, true, 0),
        new("disposals", "Úbytky", true, true, 0),
        new("closing", "Stav na konci", true, true, 0),
        new("depreciation", "Oprávky / opravné položky", true, true, 0),
        new("net", "Zostatková hodnota", true, true, 0),
    ];
    /// <summary>
    /// Five columns for provision movements: opening balance, creation, use, release and closing.
    /// The reserves item uses this array in both lists, and so does social_fund in PodItems.
    /// Changing a column here therefore reshapes the social fund table as well.
    /// </summary>
    private static readonly NotesColumn[] Reserve =
    [
        new("label", "Položka", false, false, 3),
        new("opening", "Stav na začiatku", true, true, 0),
        new("created", "Tvorba", true, true, 0),
        new("used", "Použitie", true, true, 0),
        new("released", "Zrušenie", true, true, 0),
        new("closing", "Stav na konci", true, true, 0),
    ];
    /// <summary>
    /// Holds the first five columns of Movement, without the depreciation and net value columns. It
    /// is used only by equity_changes, which exists only in PodItems, so micro units never get this
    /// table.
    /// </summary>
    private static readonly NotesColumn[] Equity =
    [
        new("label", "Položka", false, false, 3),
        new("opening", "Stav na začiatku", true, true, 0),
        new("additions", "Prírastky", true, true, 0),
        new("disposals", "Úbytky", true, true, 0),
        new("closing", "Stav na konci", true, true, 0),
    ];
    /// <summary>
    /// Headcount columns with the same keys and headers as Periods, except that the label column
    /// has its own header. Each period column also passes false as its second flag, where Periods
    /// passes true. The employees item in both lists references this array.
    /// </summary>
    private static readonly NotesColumn[] Employees =
    [
        new("label", "Ukazovateľ", false, false, 4),
        new("current", "Bežné obdobie", true, false, 0),
        new("previous", "Bezprostredne predchádzajúce obdobie", true, false, 0),
    ];
    /// <summary>
    /// Three text columns with no amount column, unlike the other sets. Only the organs item in
    /// PodItems uses it, so micro units get no table of organ members.
    /// </summary>
    private static readonly NotesColumn[] Organs =
    [
        new("name", "Meno a priezvisko", false, false, 3), new("organ", "Orgán", false, false, 2),
        new("function", "Funkcia", false, false, 2),
    ];
    /// <summary>
    /// Three text columns followed by one amount column. The array is shared by related (article
    /// VIII) and by organ_benefits (article XII, LargeOnly), so both tables use the same person,
    /// relation, transaction and amount keys. A large unit therefore gets two tables built from
    /// this one array.
    /// </summary>
    private static readonly NotesColumn[] Related =
    [
        new("person", "Spriaznená osoba", false, false, 3), new("relation", "Vzťah", false, false, 2),
        new("transaction", "Druh obchodu", false, false, 2), new("amount", "Hodnota", true, true, 0),
    ];
    /// <summary>
    /// Provider and purpose text columns followed by a single amount column. Only the grants item
    /// uses it, and that item is LargeOnly, so Items returns this table only for large units.
    /// </summary>
    private static readonly NotesColumn[] Grants =
    [
        new("provider", "Poskytovateľ", false, false, 3), new("purpose", "Účel", false, false, 3),
        new("amount", "Suma", true, true, 0),
    ];

    // ---- názvoslovie ----
    // Mikro: prvá vetva Prílohy 1.
    public static readonly NotesArticle[] MicroArticles =
    [
        new("I", "Všeobecné informácie o účtovnej jednotke"),
        new("II", "Informácie o prijatých postupoch"),
        new("III", "Informácie, ktoré vysvetľujú a dopĺňajú súvahu a výkaz ziskov a strát"),
        new("IV", "Informácie o iných aktívach a iných pasívach"),
        new("V", "Udalosti po dni, ku ktorému sa zostavuje účtovná závierka"),
    ];

    // Malá / veľká účtovná jednotka.
    public static readonly NotesArticle[] PodArticles =
    [
        new("I", "Všeobecné informácie o účtovnej jednotke"),
        new("II", "Informácie o členoch orgánov účtovnej jednotky"),
        new("III", "Informácie o prijatých postupoch"),
        new("IV", "Informácie k údajom na strane aktív súvahy"),
        new("V", "Informácie k údajom na strane pasív súvahy"),
        new("VI", "Informácie k údajom vo výkaze ziskov a strát"),
        new("VII", "Informácie o iných aktívach a iných pasívach"),
        new("VIII", "Informácie o spriaznených osobách"),
        new("IX", "Udalosti po dni, ku ktorému sa zostavuje účtovná závierka"),
        new("X", "Prehľad zmien vlastného imania"),
        new("XI", "Prehľad o peňažných tokoch"),
        new("XII", "Ostatné informácie"),
    ];

    /// <summary>
    /// Default text for the valuation item. As a const it is shared by MicroItems and PodItems, so
    /// one edit changes both templates. The fx item's default text is not built from this constant:
    /// it is written out separately in each list, and editing it means changing both copies.
    /// </summary>
    private const string ValuationText =
        "Dlhodobý hmotný a nehmotný majetok sa oceňuje obstarávacou cenou vrátane nákladov " +
        "súvisiacich s obstaraním; majetok vytvorený vlastnou činnosťou vlastnými nákladmi. " +
        "Zásoby nakupované sa oceňujú obstarávacou cenou, úbytky metódou váženého " +
        "aritmetického priemeru. Pohľadávky a záväzky sa oceňujú menovitou hodnotou, pri " +
        "nadobudnutí postúpením obstarávacou cenou. Peňažné prostriedky a ceniny menovitou " +
        "hodnotou. Majetok a záväzky v cudzej mene sa prepočítavajú kurzom ECB platným v deň " +
        "uskutočnenia účtovného prípadu a ku dňu, ku ktorému sa zostavuje účtovná závierka.";

    /// <summary>
    /// Default text for the depreciation item in both lists, shared the same way as ValuationText.
    /// Only items that set DefaultText come with prefilled content. The other text items, such as
    /// company and activity, pass only a Hint, and approval passes neither.
    /// </summary>
    private const string DepreciationText =
        "Účtovné odpisy dlhodobého majetku sa účtujú mesačne podľa odpisového plánu " +
        "rovnomerne počas predpokladanej doby používania; daňové odpisy podľa § 26 až § 28 " +
        "zákona o dani z príjmov. Drobný dlhodobý majetok s obstarávacou cenou do limitu sa " +
        "účtuje do nákladov pri zaradení.";

    /// <summary>Mikro štruktúra (Príloha 2, časť 1).</summary>
    public static readonly NotesTemplateItem[] MicroItems =
    [
        new("company", "I", "Obchodné meno a sídlo, IČO, dátum založenia a vzniku", NotesKind.Text, null, null, true,
            Hint: "Načítaj z účt. doplní údaje z nastavenia firmy."),
        new("activity", "I", "Opis hospodárskej činnosti", NotesKind.Text, null, null, true,
            Hint: "Predmet činnosti podľa SK NACE."),
        new("employees", "I", "Priemerný prepočítaný počet zamestnancov", NotesKind.Table, Employees, null, true),
        new("unlimited", "I", "Neobmedzené ručenie v iných účtovných jednotkách", NotesKind.Text, null, null, false,
            DefaultText: "Účtovná jednotka nie je neobmedzene ručiacim spoločníkom v iných účtovných jednotkách."),
        new("reason", "I", "Právny dôvod zostavenia účtovnej závierky", NotesKind.Options, null,
            ["Riadna účtovná závierka", "Mimoriadna účtovná závierka", "Priebežná účtovná závierka"], false),
        new("approval", "I", "Dátum schválenia účtovnej závierky za bezprostredne predchádzajúce účtovné obdobie",
            NotesKind.Text, null, null, false),
        new("going_concern", "II", "Nepretržité pokračovanie v činnosti", NotesKind.Options, null,
        [
            "Účtovná závierka je zostavená za predpokladu nepretržitého pokračovania v činnosti",
            "Existujú skutočnosti, ktoré spochybňujú nepretržité pokračovanie v činnosti",
        ], false),
        new("changes", "II", "Zmeny účtovných zásad a účtovných metód", NotesKind.Text, null, null, false,
            DefaultText: "V účtovnom období nedošlo k zmenám účtovných zásad ani účtovných metód."),
        new("valuation", "II", "Spôsob oceňovania majetku a záväzkov", NotesKind.Text, null, null, false,
            DefaultText: ValuationText),
        new("depreciation", "II", "Odpisové plány dlhodobého majetku", NotesKind.Text, null, null, false,
            DefaultText: DepreciationText),
        new("fx", "II", "Prepočet údajov v cudzej mene", NotesKind.Text, null, null, false,
            DefaultText: "Majetok a záväzky vyjadrené v cudzej mene sa prepočítavajú na eurá " +
                      "referenčným výmenným kurzom určeným a vyhláseným ECB v deň predchádzajúci " +
                      "dňu uskutočnenia účtovného prípadu."),
        new("dnm", "III", "Dlhodobý nehmotný majetok – pohyb", NotesKind.Table, Movement, null, true,
            Hint: "Účty 01x, 041, 051; oprávky 07x."),
        new("dhm", "III", "Dlhodobý hmotný majetok – pohyb", NotesKind.Table, Movement, null, true,
            Hint: "Účty 02x, 03x, 042, 052; oprávky 08x."),
        new("dfm", "III", "Dlhodobý finančný majetok", NotesKind.Table, Periods, null, true,
            Hint: "Účty 06x, 043."),
        new("stock", "III", "Zásoby", NotesKind.Table, Periods, null, true, Hint: "Účty 11x, 12x, 13x."),
        new("receivables", "III", "Pohľadávky – do lehoty a po lehote splatnosti", NotesKind.Table, Periods, null, true,
            Hint: "Z neuhradených odoslaných faktúr v saldokonte a z účtov triedy 3."),
        new("cash", "III", "Finančné účty – peniaze a účty v bankách", NotesKind.Table, Periods, null, true,
            Hint: "Účty 211, 213, 221, 261, 25x."),
        new("equity", "III", "Vlastné imanie", NotesKind.Table, Periods, null, true,
            Hint: "Účty 41x, 42x, 431 a výsledok hospodárenia bežného obdobia."),
        new("reserves", "III", "Rezervy", NotesKind.Table, Reserve, null, true, Hint: "Účty 323, 451, 459."),
        new("payables", "III", "Záväzky – do lehoty a po lehote splatnosti, bankové úvery", NotesKind.Table,
            Periods, null, true,
            Hint: "Z neuhradených došlých faktúr v saldokonte, z účtov 32x–37x, 46x, 47x a úverov 231, 461."),
        new("revenue", "III", "Výnosy – tržby podľa druhov", NotesKind.Table, Periods, null, true,
            Hint: "Účty 60x, 61x, 62x, 64x, 66x."),
        new("costs", "III", "Náklady podľa druhov", NotesKind.Table, Periods, null, true,
            Hint: "Účtové skupiny 50 až 56."),
        new("tax", "III", "Daň z príjmov", NotesKind.Table, Periods, null, true,
            Hint: "Účty 591 (splatná), 592 (odložená)."),
        new("contingent", "IV", "Podmienené záväzky a podmienený majetok", NotesKind.Text, null, null, false,
            DefaultText: "Účtovná jednotka neeviduje podmienené záväzky ani podmienený majetok."),
        new("events", "V", "Udalosti po dni, ku ktorému sa zostavuje účtovná závierka", NotesKind.Text, null, null, false,
            DefaultText: "Po dni, ku ktorému sa zostavuje účtovná závierka, nenastali udalosti, ktoré by mali " +
                      "významný vplyv na účtovnú závierku."),
    ];

    /// <summary>Malá / veľká štruktúra (Príloha 2, časť 2).</summary>
    public static readonly NotesTemplateItem[] PodItems =
    [
        new("company", "I", "Obchodné meno a sídlo, IČO, dátum založenia a vzniku", NotesKind.Text, null, null, true,
            Hint: "Načítaj z účt. doplní údaje z nastavenia firmy."),
        new("activity", "I", "Opis hospodárskej činnosti", NotesKind.Text, null, null, true,
            Hint: "Predmet činnosti podľa SK NACE."),
        new("employees", "I", "Priemerný prepočítaný počet zamestnancov", NotesKind.Table, Employees, null, true),
        new("reason", "I", "Právny dôvod zostavenia účtovnej závierky", NotesKind.Options, null,
            ["Riadna účtovná závierka", "Mimoriadna účtovná závierka", "Priebežná účtovná závierka"], false),
        new("approval", "I", "Dátum schválenia účtovnej závierky za bezprostredne predchádzajúce účtovné obdobie",
            NotesKind.Text, null, null, false),
        new("consolidation", "I", "Údaje o konsolidovanom celku", NotesKind.Text, null, null, false,
            DefaultText: "Účtovná jednotka nie je súčasťou konsolidovaného celku."),
        new("organs", "II", "Členovia štatutárnych, dozorných a iných orgánov", NotesKind.Table, Organs, null, false),
        new("going_concern", "III", "Nepretržité pokračovanie v činnosti", NotesKind.Options, null,
        [
            "Účtovná závierka je zostavená za predpokladu nepretržitého pokračovania v činnosti",
            "Existujú skutočnosti, ktoré spochybňujú nepretržité pokračovanie v činnosti",
        ], false),
        new("changes", "III", "Zmeny účtovných zásad a účtovných metód", NotesKind.Text, null, null, false,
            DefaultText: "V účtovnom období nedošlo k zmenám účtovných zásad ani účtovných metód."),
        new("valuation", "III", "Spôsob oceňovania majetku a záväzkov", NotesKind.Text, null, null, false,
            DefaultText: ValuationText),
        new("depreciation", "III", "Odpisové plány dlhodobého majetku", NotesKind.Text, null, null, false,
            DefaultText: DepreciationText),
        new("fx", "III", "Prepočet údajov v cudzej mene", NotesKind.Text, null, null, false,
            DefaultText: "Majetok a záväzky vyjadrené v cudzej mene sa prepočítavajú na eurá " +
                      "referenčným výmenným kurzom určeným a vyhláseným ECB v deň predchádzajúci " +
                      "dňu uskutočnenia účtovného prípadu."),
        new("dnm", "IV", "Dlhodobý nehmotný majetok – pohyb", NotesKind.Table, Movement, null, true,
            Hint: "Účty 01x, 041, 051; oprávky 07x."),
        new("dhm", "IV", "Dlhodobý hmotný majetok – pohyb", NotesKind.Table, Movement, null, true,
            Hint: "Účty 02x, 03x, 042, 052; oprávky 08x."),
        new("dfm", "IV", "Dlhodobý finančný majetok", NotesKind.Table, Periods, null, true,
            Hint: "Účty 06x, 043."),
        new("stock", "IV", "Zásoby", NotesKind.Table, Periods, null, true, Hint: "Účty 11x, 12x, 13x."),
        new("receivables", "IV", "Pohľadávky – do lehoty a po lehote splatnosti", NotesKind.Table, Periods, null, true,
            Hint: "Z neuhradených odoslaných faktúr v saldokonte a z účtov triedy 3."),
        new("deferred_tax_asset", "IV", "Odložená daňová pohľadávka", NotesKind.Table, Periods, null, true,
            Hint: "Účet 481 na strane MD."),
        new("cash", "IV", "Finančné účty – peniaze a účty v bankách", NotesKind.Table, Periods, null, true,
            Hint: "Účty 211, 213, 221, 261, 25x."),
        new("accruals_assets", "IV", "Časové rozlíšenie na strane aktív", NotesKind.Table, Periods, null, true,
            Hint: "Účty 381, 382, 385."),
        new("equity", "V", "Vlastné imanie", NotesKind.Table, Periods, null, true,
            Hint: "Účty 41x, 42x, 431 a výsledok hospodárenia bežného obdobia."),
        new("profit_distribution", "V", "Rozdelenie výsledku hospodárenia predchádzajúceho obdobia",
            NotesKind.Table, Periods, null, false,
            Hint: "Prídel do fondov, dividendy, úhrada straty, prevod na nerozdelený zisk."),
        new("reserves", "V", "Rezervy", NotesKind.Table, Reserve, null, true, Hint: "Účty 323, 451, 459."),
        new("payables", "V", "Záväzky – do lehoty a po lehote splatnosti", NotesKind.Table, Periods, null, true,
            Hint: "Z neuhradených došlých faktúr v saldokonte a z účtov 32x–37x, 47x."),
        new("deferred_tax_liability", "V", "Odložený daňový záväzok", NotesKind.Table, Periods, null, true,
            Hint: "Účet 481 na strane D."),
        new("social_fund", "V", "Sociálny fond", NotesKind.Table, Reserve, null, true,
            Hint: "Účet 472: tvorba a čerpanie."),
        new("loans", "V", "Bankové úvery a pôžičky", NotesKind.Table, Periods, null, true,
            Hint: "Účty 231, 232, 461, 249, 479."),
        new("accruals_liabilities", "V", "Časové rozlíšenie na strane pasív", NotesKind.Table, Periods, null, true,
            Hint: "Účty 383, 384."),
        new("revenue", "VI", "Tržby za vlastné výkony a tovar podľa druhov činnosti", NotesKind.Table, Periods, null, true,
            Hint: "Účty 601, 602, 604, 606, 607."),
        new("other_revenue", "VI", "Ostatné výnosy – zmena stavu zásob, aktivácia, iné výnosy z hospodárskej činnosti",
            NotesKind.Table, Periods, null, true, Hint: "Účty 61x, 62x, 64x."),
        new("fin_revenue", "VI", "Finančné výnosy", NotesKind.Table, Periods, null, true, Hint: "Účty 66x."),
        new("costs", "VI", "Náklady podľa druhov", NotesKind.Table, Periods, null, true,
            Hint: "Účtové skupiny 50 až 55."),
        new("fin_costs", "VI", "Finančné náklady", NotesKind.Table, Periods, null, true, Hint: "Účty 56x."),
        new("tax", "VI", "Daň z príjmov", NotesKind.Table, Periods, null, true,
            Hint: "Účty 591 (splatná), 592 (odložená)."),
        new("contingent", "VII", "Podmienené záväzky a podmienený majetok, iné aktíva a pasíva", NotesKind.Text,
            null, null, false,
            DefaultText: "Účtovná jednotka neeviduje podmienené záväzky ani podmienený majetok."),
        new("related", "VIII", "Obchody so spriaznenými osobami", NotesKind.Table, Related, null, false),
        new("events", "IX", "Udalosti po dni, ku ktorému sa zostavuje účtovná závierka", NotesKind.Text, null, null, false,
            DefaultText: "Po dni, ku ktorému sa zostavuje účtovná závierka, nenastali udalosti, ktoré by mali " +
                      "významný vplyv na účtovnú závierku."),
        new("equity_changes", "X", "Prehľad zmien vlastného imania", NotesKind.Table, Equity, null, true,
            Hint: "Účty 41x, 42x, 431 – stav na začiatku, prírastky, úbytky, stav na konci."),
        new("cash_flow", "XI", "Prehľad o peňažných tokoch", NotesKind.Text, null, null, false,
            DefaultText: "Prehľad o peňažných tokoch je zostavený nepriamou metódou – viď Prehľady → Cash flow.",
            LargeOnly: true),
        new("organ_benefits", "XII", "Príjmy a výhody členov štatutárnych, dozorných a iných orgánov",
            NotesKind.Table, Related, null, false, LargeOnly: true),
        new("grants", "XII", "Dotácie a príspevky zo štátneho rozpočtu a fondov EÚ", NotesKind.Table, Grants, null, false,
            LargeOnly: true),
        new("audit", "XII", "Náklady na overenie účtovnej závierky audítorom a iné uisťovacie služby",
            NotesKind.Table, Periods, null, false, LargeOnly: true),
    ];
}
