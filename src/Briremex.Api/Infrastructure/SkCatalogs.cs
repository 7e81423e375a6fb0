/*
 * Defines reference records and read-only lists of countries, currencies and Slovak tax offices,
 * with names in Slovak. The lists are built once and kept in the order written here, so anything
 * that shows them unsorted shows this order. Only countries have a lookup helper, which trims the
 * code and ignores case. A country names its currency by code, but that code may have no entry in
 * the currency list, so code that joins the two must handle a miss.
 */
namespace Briremex.Api.Infrastructure;

/// <summary>
/// Code is the two-letter key that Country matches case-insensitively. Currency is a currency code,
/// and Eu is true only for countries marked as members below.
/// </summary>
public record CountryRef(string Code, string Name, string Currency, bool Eu);
/// <summary>
/// Minor is the number of decimal places the currency uses, following ISO 4217 minor units. With
/// EUR at 2, an amount of 1.50 is 150 minor units. JPY, KRW and ISK are at 0, so their amounts have
/// no fraction.
/// </summary>
public record CurrencyRef(string Code, string Name, int Minor);
/// <summary>
/// All four values are display text. The last tax office's Region holds a description instead of a
/// region name, so Region cannot be parsed as a region.
/// </summary>
public record TaxOfficeRef(string Name, string Street, string City, string Region);

/// <summary>Compact Slovak-name catalogs — countries, currencies, Slovak tax offices.</summary>
public static class SkCatalogs
{
    /// <summary>
    /// Slovakia and its neighbours come first, then the rest. Several currency codes used here
    /// (AMD, AZN, KZT, MAD, ARS, CLP, VND, MYR, IDR, PHP) have no entry in Currencies.
    /// </summary>
    public static readonly IReadOnlyList<CountryRef> Countries =
    [
        new CountryRef("SK","Slovensko","EUR",true), new CountryRef("CZ","Česko","CZK",true),
        new CountryRef("AT","Rakúsko","EUR",true), new CountryRef("HU","Maďarsko","HUF",true),
        new CountryRef("PL","Poľsko","PLN",true), new CountryRef("DE","Nemecko","EUR",true),
        new CountryRef("UA","Ukrajina","UAH",false), new CountryRef("BE","Belgicko","EUR",true),
        new CountryRef("BG","Bulharsko","BGN",true), new CountryRef("HR","Chorvátsko","EUR",true),
        new CountryRef("CY","Cyprus","EUR",true), new CountryRef("DK","Dánsko","DKK",true),
        new CountryRef("EE","Estónsko","EUR",true), new CountryRef("FI","Fínsko","EUR",true),
        new CountryRef("FR","Francúzsko","EUR",true), new CountryRef("GR","Grécko","EUR",true),
        new CountryRef("IE","Írsko","EUR",true), new CountryRef("IT","Taliansko","EUR",true),
        new CountryRef("LV","Lotyšsko","EUR",true), new CountryRef("LT","Litva","EUR",true),
        new CountryRef("LU","Luxembursko","EUR",true), new CountryRef("MT","Malta","EUR",true),
        new CountryRef("NL","Holandsko","EUR",true), new CountryRef("PT","Portugalsko","EUR",true),
        new CountryRef("RO","Rumunsko","RON",true), new CountryRef("SI","Slovinsko","EUR",true),
        new CountryRef("ES","Španielsko","EUR",true), new CountryRef("SE","Švédsko","SEK",true),
        new CountryRef("GB","Spojené kráľovstvo","GBP",false), new CountryRef("CH","Švajčiarsko","CHF",false),
        new CountryRef("NO","Nórsko","NOK",false), new CountryRef("IS","Island","ISK",false),
        new CountryRef("LI","Lichtenštajnsko","CHF",false), new CountryRef("RS","Srbsko","RSD",false),
        new CountryRef("BA","Bosna a Hercegovina","BAM",false), new CountryRef("ME","Čierna Hora","EUR",false),
        new CountryRef("MK","Severné Macedónsko","MKD",false), new CountryRef("AL","Albánsko","ALL",false),
        new CountryRef("XK","Kosovo","EUR",false), new CountryRef("MD","Moldavsko","MDL",false),
        new CountryRef("BY","Bielorusko","BYN",false), new CountryRef("RU","Rusko","RUB",false),
        new CountryRef("TR","Turecko","TRY",false), new CountryRef("GE","Gruzínsko","GEL",false),
        new CountryRef("AM","Arménsko","AMD",false), new CountryRef("AZ","Azerbajdžan","AZN",false),
        new CountryRef("KZ","Kazachstan","KZT",false), new CountryRef("IL","Izrael","ILS",false),
        new CountryRef("AE","Spojené arabské emiráty","AED",false), new CountryRef("SA","Saudská Arábia","SAR",false),
        new CountryRef("EG","Egypt","EGP",false), new CountryRef("ZA","Južná Afrika","ZAR",false),
        new CountryRef("MA","Maroko","MAD",false), new CountryRef("US","Spojené štáty americké","USD",false),
        new CountryRef("CA","Kanada","CAD",false), new CountryRef("MX","Mexiko","MXN",false),
        new CountryRef("BR","Brazília","BRL",false), new CountryRef("AR","Argentína","ARS",false),
        new CountryRef("CL","Čile","CLP",false), new CountryRef("CN","Čína","CNY",false),
        new CountryRef("JP","Japonsko","JPY",false), new CountryRef("KR","Južná Kórea","KRW",false),
        new CountryRef("IN","India","INR",false), new CountryRef("SG","Singapur","SGD",false),
        new CountryRef("HK","Hongkong","HKD",false), new CountryRef("TW","Taiwan","TWD",false),
        new CountryRef("TH","Thajsko","THB",false), new CountryRef("VN","Vietnam","VND",false),
        new CountryRef("MY","Malajzia","MYR",false), new CountryRef("ID","Indonézia","IDR",false),
        new CountryRef("PH","Filipíny","PHP",false), new CountryRef("AU","Austrália","AUD",false),
        new CountryRef("NZ","Nový Zéland","NZD",false),
    ];

    /// <summary>
    /// There is no lookup helper for this list, so callers search it by Code themselves. Codes are
    /// uppercase here, so an exact comparison misses lowercase input.
    /// </summary>
    public static readonly IReadOnlyList<CurrencyRef> Currencies =
    [
        new CurrencyRef("EUR","euro",2), new CurrencyRef("CZK","česká koruna",2),
        new CurrencyRef("PLN","poľský zlotý",2), new CurrencyRef("HUF","maďarský forint",2),
        new CurrencyRef("GBP","britská libra",2), new CurrencyRef("USD","americký dolár",2),
        new CurrencyRef("CHF","švajčiarsky frank",2), new CurrencyRef("DKK","dánska koruna",2),
        new CurrencyRef("SEK","švédska koruna",2), new CurrencyRef("NOK","nórska koruna",2),
        new CurrencyRef("ISK","islandská koruna",0), new CurrencyRef("RON","rumunský lei",2),
        new CurrencyRef("BGN","bulharský lev",2), new CurrencyRef("UAH","ukrajinská hrivna",2),
        new CurrencyRef("TRY","turecká líra",2), new CurrencyRef("RSD","srbský dinár",2),
        new CurrencyRef("BAM","konvertibilná marka",2), new CurrencyRef("MKD","macedónsky denár",2),
        new CurrencyRef("ALL","albánsky lek",2), new CurrencyRef("MDL","moldavský lei",2),
        new CurrencyRef("BYN","bieloruský rubeľ",2), new CurrencyRef("RUB","ruský rubeľ",2),
        new CurrencyRef("GEL","gruzínske lari",2), new CurrencyRef("ILS","izraelský šekel",2),
        new CurrencyRef("AED","dirham SAE",2), new CurrencyRef("SAR","saudský rial",2),
        new CurrencyRef("EGP","egyptská libra",2), new CurrencyRef("ZAR","juhoafrický rand",2),
        new CurrencyRef("CAD","kanadský dolár",2), new CurrencyRef("MXN","mexické peso",2),
        new CurrencyRef("BRL","brazílsky real",2), new CurrencyRef("CNY","čínsky jüan",2),
        new CurrencyRef("JPY","japonský jen",0), new CurrencyRef("KRW","juhokórejský won",0),
        new CurrencyRef("INR","indická rupia",2), new CurrencyRef("SGD","singapurský dolár",2),
        new CurrencyRef("HKD","hongkonský dolár",2), new CurrencyRef("TWD","nový taiwanský dolár",2),
        new CurrencyRef("THB","thajský baht",2), new CurrencyRef("AUD","austrálsky dolár",2),
        new CurrencyRef("NZD","novozélandský dolár",2),
    ];

    /// <summary>
    /// There is one office per region plus one nationwide office for selected taxpayers. City
    /// repeats (Bratislava twice), so neither City nor Region identifies an office uniquely, and
    /// only Name differs for each entry.
    /// </summary>
    public static readonly IReadOnlyList<TaxOfficeRef> TaxOffices =
    [
        new TaxOfficeRef("Daňový úrad Bratislava", "Ševčenkova 32", "Bratislava", "Bratislavský kraj"),
        new TaxOfficeRef("Daňový úrad Trnava", "Hlboká 8/1", "Trnava", "Trnavský kraj"),
        new TaxOfficeRef("Daňový úrad Trenčín", "K dolnej stanici 22", "Trenčín", "Trenčiansky kraj"),
        new TaxOfficeRef("Daňový úrad Nitra", "Damborského 5", "Nitra", "Nitriansky kraj"),
        new TaxOfficeRef("Daňový úrad Žilina", "Janka Kráľa 2", "Žilina", "Žilinský kraj"),
        new TaxOfficeRef("Daňový úrad Banská Bystrica", "Nová 13", "Banská Bystrica", "Banskobystrický kraj"),
        new TaxOfficeRef("Daňový úrad Prešov", "Hviezdoslavova 7", "Prešov", "Prešovský kraj"),
        new TaxOfficeRef("Daňový úrad Košice", "Rozvojová 2", "Košice", "Košický kraj"),
        new TaxOfficeRef("Úrad pre vybrané daňové subjekty", "Radlinského 37", "Bratislava", "celá SR (vybrané daňové subjekty)"),
    ];

    /// <summary>
    /// Blank input gives null. Otherwise the code is trimmed and compared ignoring case, so " sk "
    /// finds Slovensko. Unlike SkBanks.Find, case does not matter here. An unknown code gives null.
    /// </summary>
    public static CountryRef? Country(string? code)
        => string.IsNullOrWhiteSpace(code) ? null
            : Countries.FirstOrDefault(c => c.Code.Equals(code.Trim(), StringComparison.OrdinalIgnoreCase));
}
