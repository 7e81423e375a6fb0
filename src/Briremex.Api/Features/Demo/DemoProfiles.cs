/*
 * Builds ready-made demo company profiles. For picks a builder from the key's last path segment,
 * and each builder fills a new DemoProfile with partners, costs, revenue lines and opening
 * balances, plus stock, assets or staff where the company has them. Partners come from small
 * factory helpers that produce DemoPartnerDef records with formatted identifiers, so a profile
 * only supplies names, addresses, a number and terms. Several integers are positions in sibling
 * lists: a DemoSupplyDef's first argument and AssetSupplier point into Suppliers, a
 * DemoRevenueDef's nullable number into Stock, and each project's number into Customers.
 * Reordering those lists breaks the pairing.
 */
namespace Briremex.Api.Features.Demo;

// ════════════════════════════════════════════════════════════════
// Šablóny demo spoločností — dodávatelia, odberatelia,
// vlastné dodávky a príjmy, tovar, majetok, kasa…
// ════════════════════════════════════════════════════════════════

public static class DemoProfiles
{
    /// <summary>
    /// Maps a demo company definition to its template, building a fresh DemoProfile on every call.
    /// Every builder below is an expression-bodied method that runs new() and collection
    /// expressions each time, so a caller can change the returned profile without affecting later
    /// calls. Only def.Key is read. The result is never null, because unmatched keys still fall
    /// through to a profile.
    /// </summary>
    public static DemoProfile For(DemoCompanyDef def)
    {
        // Keeps only the text after the first slash, so a key with any prefix segment resolves the
        // same as the bare name. For example "acme/alfastav" becomes "alfastav", and a key with no
        // slash is used unchanged. Only the first slash is cut: "a/b/alfastav" becomes
        // "b/alfastav", which matches no case below. A trailing slash leaves an empty string,
        // which also matches nothing.
        var key = def.Key.Contains('/') ? def.Key[(def.Key.IndexOf('/') + 1)..] : def.Key;
        // The match is an exact, case-sensitive string comparison, so "AlfaStav" or "alfastav "
        // takes the default arm and yields the GamaServis profile. There are twelve named keys but
        // eleven builders. "zetagastro" and "gastro-duo" share Gastro, which is parameterised by
        // city, seed and tag. Gastro derives its supplier numbers from seed % 100: 1181 gives 81
        // and 1113 gives 13. The tag "ZETA" switches the staff list, Extras and the vehicle plate.
        // The default arm means a new or misspelled key silently produces a valid profile, not an
        // error.
        return key switch
        {
            "alfastav" => AlfaStav(),
            "media-plus" => MediaPlus(),
            "epsilon" => Epsilon(),
            "deltalogistik" => DeltaLogistik(),
            "zetagastro" => Gastro("Poprad", 1181, "ZETA"),
            "gastro-duo" => Gastro("Nitra", 1113, "DUO"),
            "gamaservis" => GamaServis(),
            "centrumpomoci" => CentrumPomoci(),
            "novak" => Novak(),
            "kadernictvo" => Kadernictvo(),
            "elektro" => Elektro(),
            "autodoprava" => Autodoprava(),
            _ => GamaServis(),
        };
    }

    /// <summary>
    /// Landlord partner, parameterised by city so one helper serves every profile. The name carries
    /// the city, but the postcode is the fixed "000 00". With n formatted to four digits,
    /// Rent("Trnava", 1) yields the identifier "99200001" and the tax-style number "SK2099200010".
    /// The trailing digit 0 and the 9920 prefix separate it from the other generic suppliers that
    /// receive the same n. An n of 10000 or more produces a longer, unpadded number.
    /// </summary>
    private static DemoPartnerDef Rent(string city, int n) =>
        new($"Reality {city}, s. r. o.", "Hlavná 22", city, "000 00",
            $"9920{n:0000}", $"SK20992{n:0000}0", "SK", false, 14, DemoPayStyle.OnTime);

    /// <summary>
    /// Utility supplier with a fixed Bratislava address; only n varies between profiles. Energy(1)
    /// gives "99210001" and "SK2099200011". Against Rent, both the prefix (9921 versus 9920) and
    /// the final digit (1 versus 0) change, so the two records stay distinct for the same n.
    /// </summary>
    private static DemoPartnerDef Energy(int n) =>
        new("Energia Plus, a. s.", "Mlynské nivy 44", "Bratislava", "821 09",
            $"9921{n:0000}", $"SK20992{n:0000}1", "SK", false, 14, DemoPayStyle.OnTime);

    /// <summary>
    /// Telecom supplier with a fixed address. It follows the same numbering scheme with prefix 9922
    /// and final digit 2, so Telecom(5) yields "99220005" and "SK2099200052". Like all generic
    /// suppliers it is built with false for the boolean flag, a due value of 14 and
    /// DemoPayStyle.OnTime.
    /// </summary>
    private static DemoPartnerDef Telecom(int n) =>
        new("Telekom Net, a. s.", "Bajkalská 28", "Bratislava", "817 62",
            $"9922{n:0000}", $"SK20992{n:0000}2", "SK", false, 14, DemoPayStyle.OnTime);

    /// <summary>
    /// Software licence supplier with a fixed address, numbered with prefix 9923 and final digit 3.
    /// Software(3) produces "99230003" and "SK2099200033". Profiles pass their own n (1 to 10, or
    /// 81 and 13 for the two gastro variants), so the same company gets a different identifier in
    /// each profile.
    /// </summary>
    private static DemoPartnerDef Software(int n) =>
        new("Softvérové riešenia SK, s. r. o.", "Einsteinova 24", "Bratislava", "851 01",
            $"9923{n:0000}", $"SK20992{n:0000}3", "SK", false, 14, DemoPayStyle.OnTime);

    /// <summary>
    /// Foreign cloud supplier. It differs from the Slovak helpers in three places: the country is
    /// "DE", the due value is 30 rather than 14, and the tax-style number uses a "DE8112" prefix
    /// with no trailing check digit. CloudDe(2) gives "99240002" and "DE81120002". The address is a
    /// fixed Munich one.
    /// </summary>
    private static DemoPartnerDef CloudDe(int n) =>
        new("Cloud Dienste GmbH", "Hauptstraße 12", "München", "80331",
            $"9924{n:0000}", $"DE8112{n:0000}", "DE", false, 30, DemoPayStyle.OnTime);

    /// <summary>
    /// Czech advertising supplier with country "CZ", a "CZ2712" tax-style prefix and a due value of
    /// 14. AdsCz(2) gives "99250002" and "CZ27120002". In this class it is called only by
    /// MediaPlus, where it takes the tenth slot (position 9) instead of CarService. That matches
    /// MediaPlus's supply entry 9 for online advertising credit.
    /// </summary>
    private static DemoPartnerDef AdsCz(int n) =>
        new("Online Reklama s.r.o.", "Vinohradská 184", "Praha", "130 00",
            $"9925{n:0000}", $"CZ2712{n:0000}", "CZ", false, 14, DemoPayStyle.OnTime);

    /// <summary>
    /// Fuel station supplier whose name embeds the city, while the street and "000 00" postcode
    /// stay fixed. Fuel("Košice", 4) yields "Čerpacia stanica Košice, s. r. o.", "99260004" and
    /// "SK2099200046". The city argument only affects the name and the city field, never the
    /// identifiers, which depend on n alone.
    /// </summary>
    private static DemoPartnerDef Fuel(string city, int n) =>
        new($"Čerpacia stanica {city}, s. r. o.", "Nitrianska 5", city, "000 00",
            $"9926{n:0000}", $"SK20992{n:0000}6", "SK", false, 14, DemoPayStyle.OnTime);

    /// <summary>
    /// Stationery supplier. Here the city goes only into the address field, and the company name
    /// stays the same for every profile. Office("Prešov", 8) gives "99270008" and "SK2099200087".
    /// Identifiers use prefix 9927 and final digit 7.
    /// </summary>
    private static DemoPartnerDef Office(string city, int n) =>
        new("Papiernictvo Centrum, s. r. o.", "Hviezdoslavova 3", city, "000 00",
            $"9927{n:0000}", $"SK20992{n:0000}7", "SK", false, 14, DemoPayStyle.OnTime);

    /// <summary>
    /// Insurer with a fixed Bratislava address and no city parameter. Insurance(6) gives "99280006"
    /// and "SK2099200068". It uses prefix 9928 and final digit 8, the last free digit in the
    /// SK20992 block before Lawyer takes 9.
    /// </summary>
    private static DemoPartnerDef Insurance(int n) =>
        new("Poisťovňa Slovensko, a. s.", "Dostojevského rad 4", "Bratislava", "815 74",
            $"9928{n:0000}", $"SK20992{n:0000}8", "SK", false, 14, DemoPayStyle.OnTime);

    /// <summary>
    /// Law firm supplier whose name is fixed; the city is used only as the address city with the
    /// placeholder postcode. Lawyer("Trnava", 1) yields "99290001" and "SK2099200019". The final
    /// digit 9 exhausts the single-digit suffixes in the SK20992 block, which is why CarService
    /// below moves to a new block.
    /// </summary>
    private static DemoPartnerDef Lawyer(string city, int n) =>
        new("Advokátska kancelária Horák & partneri, s. r. o.", "Štefánikova 9", city, "000 00",
            $"9929{n:0000}", $"SK20992{n:0000}9", "SK", false, 14, DemoPayStyle.OnTime);

    /// <summary>
    /// Car service supplier named after the city. Its tax-style number moves to the SK20993 block
    /// with final digit 0, because digits 0 to 9 of the SK20992 block are already used.
    /// CarService("Martin", 3) gives "99300003" and "SK2099300030". Rent("Martin", 3) gives
    /// "SK2099200030", so the two stay distinct.
    /// </summary>
    private static DemoPartnerDef CarService(string city, int n) =>
        new($"Autoservis Kováč {city}, s. r. o.", "Priemyselná 2", city, "000 00",
            $"9930{n:0000}", $"SK20993{n:0000}0", "SK", false, 14, DemoPayStyle.OnTime);

    /// <summary>
    /// General Slovak company partner used for both customers and profile-specific suppliers. The
    /// caller chooses the number, and within each profile the numbers are distinct. Co(..., 21)
    /// yields "99100021" and "SK2099100210". The optional pay and due parameters default to OnTime
    /// and 14, but most calls here pass both explicitly. Because prefix 9910 differs from the
    /// generic suppliers' 9920 to 9930, a Co number may reuse one of their n values without
    /// clashing.
    /// </summary>
    private static DemoPartnerDef Co(string name, string street, string city, string zip, int n,
        DemoPayStyle pay = DemoPayStyle.OnTime, int due = 14) =>
        new(name, street, city, zip, $"9910{n:0000}", $"SK20991{n:0000}0", "SK",
            false, due, pay);

    /// <summary>
    /// Same shape as Co, but it always passes null where Co passes an SK tax-style number, and it
    /// uses the 9911 prefix. NonPayer(..., 3) yields "99110003" with no second identifier. Pay and
    /// due default to OnTime and 14 but are usually given, as with the 30-day municipal customers.
    /// </summary>
    private static DemoPartnerDef NonPayer(string name, string street, string city, string zip, int n,
        DemoPayStyle pay = DemoPayStyle.OnTime, int due = 14) =>
        new(name, street, city, zip, $"9911{n:0000}", null, "SK",
            false, due, pay);

    /// <summary>
    /// Private person partner. It is the only helper that passes true for the boolean flag, and it
    /// fixes the due value at 7, which the caller cannot override. Like NonPayer it passes null for
    /// the tax-style number. The pay style defaults to Cash. Person(..., 5) yields "99120005".
    /// Profiles use it for individual customers and for single-person suppliers such as a
    /// copywriter or supervisor.
    /// </summary>
    private static DemoPartnerDef Person(string name, string street, string city, string zip, int n,
        DemoPayStyle pay = DemoPayStyle.Cash) =>
        new(name, street, city, zip, $"9912{n:0000}", null, "SK",
            true, 7, pay);

    /// <summary>
    /// Partner from another EU country. The caller supplies the country code and a complete VAT
    /// identifier, which are passed through unchanged; only the first identifier is generated, e.g.
    /// n = 4 gives "99130004". The due value defaults to 30 and can be shortened, as with the
    /// 21-day Czech and Polish customers. The pay style is always OnTime, with no parameter to
    /// change it.
    /// </summary>
    private static DemoPartnerDef Eu(string name, string street, string city, string zip, string country,
        string vatId, int n, int due = 30) =>
        new(name, street, city, zip, $"9913{n:0000}", vatId, country,
            false, due, DemoPayStyle.OnTime);

    // ══════════════════════════════════
    //  ALFA STAV, s. r. o. — stavebná firma
    // ══════════════════════════════════
    private static DemoProfile AlfaStav() => new()
    {
        Seed = 1121,
        Customers =
        [
            Co("Developer Trnava, s. r. o.", "Paulínska 20", "Trnava", "917 01", 1, DemoPayStyle.OnTime, 30),
            Co("Bytové družstvo Hlohovec", "Nám. sv. Michala 3", "Hlohovec", "920 01", 2, DemoPayStyle.Late, 30),
            NonPayer("Obec Dolná Streda", "Hlavná 1", "Dolná Streda", "925 63", 3, DemoPayStyle.OnTime, 30),
            Co("Logistické centrum Sereď, a. s.", "Priemyselná 1", "Sereď", "926 01", 4, DemoPayStyle.OnTime, 21),
            Person("Ing. Marek Horváth", "Lipová 14", "Sereď", "926 01", 5, DemoPayStyle.OnTime),
            Co("Hotel Empire Trnava, s. r. o.", "Rybníková 14", "Trnava", "917 01", 6, DemoPayStyle.Bad, 14),
            Person("Katarína Mikulová", "Jesenského 4", "Piešťany", "921 01", 7, DemoPayStyle.Cash),
            Co("ŠK Slávia Trnava, o. z.", "Športová 1", "Trnava", "917 01", 8, DemoPayStyle.Late, 14)
        ],
        Suppliers =
        [
            Rent("Trnava", 1), Energy(1), Telecom(1), Software(1), CloudDe(1), Fuel("Trnava", 1), Office("Trnava", 1),
            Insurance(1), Lawyer("Trnava", 1), CarService("Trnava", 1),
            Co("Stavebniny Kováč, s. r. o.", "Nitrianska 5", "Trnava", "917 01", 21, DemoPayStyle.OnTime, 14),
            Co("Požičovňa lešenia a strojov, s. r. o.", "Skladová 7", "Trnava", "917 01", 22, DemoPayStyle.OnTime, 14),
            Co("Betonáreň Sereď, s. r. o.", "Priemyselná 4", "Sereď", "926 01", 23, DemoPayStyle.OnTime, 14),
            Co("Elektromontáže Rybár, s. r. o.", "Bratislavská 55", "Trnava", "917 02", 24, DemoPayStyle.OnTime, 14)
        ],
        Supplies =
        [
            new DemoSupplyDef(0, "Nájom skladu a kancelárie {MM}/{YYYY}", 850, 850, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(1, "Elektrina a plyn – vyúčtovanie {MM}/{YYYY}", 180, 420, "23", "502.000", DemoSupplyKind.Monthly, 1, true),
            new DemoSupplyDef(2, "Telekomunikačné služby {MM}/{YYYY}", 68.90m, 68.90m, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(3, "Licencia – rozpočtový softvér {MM}/{YYYY}", 49, 49, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(4, "Cloud storage & backup {MM}/{YYYY}", 59, 59, "0", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(5, "Pohonné hmoty – nafta", 60, 140, "23", "501.000", DemoSupplyKind.Cash, 0.9),
            new DemoSupplyDef(6, "Kancelárske potreby", 18, 65, "23", "501.000", DemoSupplyKind.Cash, 0.5),
            new DemoSupplyDef(7, "Poistenie zodpovednosti a majetku – štvrťrok", 312, 312, "0", "548.000", DemoSupplyKind.Quarterly, SumType: "V"),
            new DemoSupplyDef(8, "Právne služby – zmluvy", 240, 480, "23", "518.000", DemoSupplyKind.Random, 0.3),
            new DemoSupplyDef(9, "Servis vozidla a pneumatiky", 120, 620, "23", "511.000", DemoSupplyKind.Random, 0.4, SplitPayment: true),
            new DemoSupplyDef(10, "Stavebný materiál", 0, 0, "23", "131.000", DemoSupplyKind.Monthly, 1, false, true),
            new DemoSupplyDef(11, "Prenájom lešenia a strojov", 280, 1450, "23", "518.000", DemoSupplyKind.Random, 0.7),
            new DemoSupplyDef(12, "Betón C25/30 – dodávka na stavbu", 640, 2900, "23", "501.000", DemoSupplyKind.Random, 0.6),
            new DemoSupplyDef(13, "Elektroinštalačné práce – subdodávka", 1200, 4800, "0", "518.000", DemoSupplyKind.Random, 0.5, SumType: "09b")
        ],
        Revenues =
        [
            new DemoRevenueDef("Murárske a betonárske práce", "hod", 28, 34, 24, 160, "23", "602.000", null, false, true, true),
            new DemoRevenueDef("Zateplenie fasády vrátane materiálu", "m2", 38, 46, 40, 220, "23", "602.000", null, false, true, true),
            new DemoRevenueDef("Obklady a dlažby – práca", "m2", 24, 32, 12, 90, "23", "602.000", null, false, true, true),
            new DemoRevenueDef("Rekonštrukcia kúpeľne na kľúč", "ks", 2800, 6500, 1, 1, "23", "602.000", null, false, false, true),
            new DemoRevenueDef("Doprava materiálu na stavbu", "ks", 45, 95, 1, 4, "23", "602.000", null, false, false, true),
            new DemoRevenueDef("Lepidlo na obklady 25 kg", "ks", 9.90m, 9.90m, 5, 30, "23", "604.000", 0, false, false, true),
            new DemoRevenueDef("Omietka vápenno-cementová 25 kg", "ks", 7.50m, 7.50m, 10, 40, "23", "604.000", 1, false, false, true),
            new DemoRevenueDef("Polystyrén EPS 100 mm", "m2", 9.80m, 9.80m, 10, 60, "23", "604.000", 2, false, false, true),
            new DemoRevenueDef("Sadrokartónová doska 12,5 mm", "ks", 6.40m, 6.40m, 10, 40, "23", "604.000", 3, false, false, true)
        ],
        Stock =
        [
            new DemoStockDef("000001", "Lepidlo na obklady 25 kg", "ks", 6.40m, 9.90m, "23", false),
            new DemoStockDef("000002", "Omietka vápenno-cementová 25 kg", "ks", 4.95m, 7.50m, "23", false),
            new DemoStockDef("000003", "Polystyrén EPS 100 mm", "m2", 6.20m, 9.80m, "23", false),
            new DemoStockDef("000004", "Sadrokartónová doska 12,5 mm", "ks", 4.10m, 6.40m, "23", false),
            new DemoStockDef("000005", "Penetračný náter 10 l", "ks", 14.80m, 22.90m, "23", false),
            new DemoStockDef("000006", "Dlažba exteriér 60×60", "m2", 17.50m, 26.90m, "23", false)
        ],
        Assets =
        [
            new DemoAssetDef("0001", "Dodávka úžitková 3,5 t", 1, 28500, 2, 3, "023.000", "083.000"),
            new DemoAssetDef("0002", "Miešačka stavebná 250 l", 1, 1890, 1, 5, "022.000", "082.000"),
            new DemoAssetDef("0003", "Lešenie fasádne 400 m2", 2, 9600, 3, 4, "022.000", "082.000"),
            new DemoAssetDef("0004", "Minibager pásový", 2, 24900, 0, 3, "022.000", "082.000"),
            new DemoAssetDef("0005", "Notebook – projektová kancelária", 1, 1490, 0, 6, "022.000", "082.000")
        ],
        AssetSupplier = 10,
        IssuedPerMonth = (7, 12),
        CashSalesPerMonth = (1, 2),
        CashSales = [new DemoCashSaleDef("Predaj stavebného materiálu v hotovosti", 45, 320, "23", "604.000")],
        OpeningBank = 18400m,
        OpeningCash = 620m,
        ShareCapital = 6640m,
        CostCenters = ["Stavby", "Predaj materiálu", "Správa"],
        Projects = [("Bytový dom Paulínska – hrubá stavba", 0), ("Zateplenie BD Hlohovec", 1), ("Rekonštrukcia MŠ Dolná Streda", 2)],
        Extras = true,
        TextBelow = "Záručná doba na stavebné práce je 60 mesiacov.",
        VehiclePlate = "TT 482 CK",
        VehicleName = "Dodávka úžitková 3,5 t",
    };

    // ══════════════════════════════════
    //  MEDIA PLUS, s. r. o. — marketingová agentúra
    // ══════════════════════════════════
    private static DemoProfile MediaPlus() => new()
    {
        Seed = 1111,
        Customers =
        [
            Co("Nábytok Domov, s. r. o.", "Vajnorská 100", "Bratislava", "831 04", 1, DemoPayStyle.OnTime, 14),
            Co("Fitnes centrum Energy, s. r. o.", "Tomášikova 12", "Bratislava", "821 03", 2, DemoPayStyle.Late, 14),
            Co("Vinárstvo Pezinok, s. r. o.", "Holubyho 2", "Pezinok", "902 01", 3, DemoPayStyle.OnTime, 30),
            Eu("Brněnská pekárna s.r.o.", "Křenová 52", "Brno", "602 00", "CZ", "CZ26245617", 4),
            Co("Realitná kancelária Domus, s. r. o.", "Dunajská 8", "Bratislava", "811 08", 5, DemoPayStyle.Bad, 14),
            NonPayer("Mestská časť Ružinov – kultúra", "Mierová 21", "Bratislava", "827 05", 6, DemoPayStyle.OnTime, 30),
            Co("Zubná klinika Smile, s. r. o.", "Ružová dolina 6", "Bratislava", "821 08", 7, DemoPayStyle.OnTime, 14),
            Eu("Wiener Kaffeehaus GmbH", "Graben 14", "Wien", "1010", "AT", "ATU62193418", 8)
        ],
        Suppliers =
        [
            Rent("Bratislava", 2), Energy(2), Telecom(2), Software(2), CloudDe(2), Fuel("Bratislava", 2), Office("Bratislava", 2),
            Insurance(2), Lawyer("Bratislava", 2), AdsCz(2),
            Co("Tlačiareň Polygraf, s. r. o.", "Kopčianska 15", "Bratislava", "851 01", 31, DemoPayStyle.OnTime, 14),
            Co("Fotoštúdio Lumen, s. r. o.", "Obchodná 40", "Bratislava", "811 06", 32, DemoPayStyle.OnTime, 14),
            Person("Mgr. Lucia Dobrovodská – copywriting", "Záhradnícka 9", "Bratislava", "821 08", 33, DemoPayStyle.Cash)
        ],
        Supplies =
        [
            new DemoSupplyDef(0, "Nájom kancelárie Panenská {MM}/{YYYY}", 1150, 1150, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(1, "Elektrina {MM}/{YYYY}", 95, 190, "23", "502.000", DemoSupplyKind.Monthly, 1, true),
            new DemoSupplyDef(2, "Mobilné a internetové služby {MM}/{YYYY}", 124.50m, 124.50m, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(3, "Licencie – grafický balík {MM}/{YYYY}", 189, 189, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(4, "Hosting a cloudové služby {MM}/{YYYY}", 149, 149, "0", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(9, "Online reklama – kredit kampaní {MM}/{YYYY}", 800, 3200, "0", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(5, "Pohonné hmoty", 55, 95, "23", "501.000", DemoSupplyKind.Cash, 0.7),
            new DemoSupplyDef(6, "Kancelárske potreby a tonery", 25, 120, "23", "501.000", DemoSupplyKind.Cash, 0.6),
            new DemoSupplyDef(7, "Poistenie kancelárie – štvrťrok", 96, 96, "0", "548.000", DemoSupplyKind.Quarterly, SumType: "V"),
            new DemoSupplyDef(8, "Právne služby – licenčné zmluvy", 180, 360, "23", "518.000", DemoSupplyKind.Random, 0.25),
            new DemoSupplyDef(10, "Tlač letákov a vizitiek", 140, 980, "23", "518.000", DemoSupplyKind.Random, 0.8),
            new DemoSupplyDef(11, "Prenájom fotoštúdia a produkcia", 250, 900, "23", "518.000", DemoSupplyKind.Random, 0.5, SplitPayment: true),
            new DemoSupplyDef(12, "Copywriting – texty kampane", 300, 750, "0", "518.000", DemoSupplyKind.Random, 0.6, SumType: "V")
        ],
        Revenues =
        [
            new DemoRevenueDef("Správa sociálnych sietí {MM}/{YYYY}", "mes", 450, 950, 1, 1, "23", "602.000", null, false, false, true),
            new DemoRevenueDef("Grafický návrh a DTP", "hod", 42, 55, 4, 40, "23", "602.000", null, false, false, true),
            new DemoRevenueDef("Tvorba webovej stránky", "ks", 1500, 4800, 1, 1, "23", "602.000", null, false, false, true),
            new DemoRevenueDef("Online kampaň – správa a optimalizácia", "mes", 300, 1200, 1, 1, "23", "602.000", null, false, false, true),
            new DemoRevenueDef("Tlač letákov A5 (dodávka)", "ks", 0.09m, 0.15m, 1000, 10000, "23", "604.000", null, false, false, true),
            new DemoRevenueDef("Fotografické práce", "hod", 60, 80, 2, 10, "23", "602.000", null, false, false, true),
            new DemoRevenueDef("Konzultácie – marketingová stratégia", "hod", 75, 95, 2, 16, "23", "602.000", null, false, false, true)
        ],
        Assets =
        [
            new DemoAssetDef("0001", "Grafická pracovná stanica", 1, 3650, 1, 2, "022.000", "082.000"),
            new DemoAssetDef("0002", "Fotoaparát s objektívmi", 1, 4120, 2, 6, "022.000", "082.000"),
            new DemoAssetDef("0003", "Osobný automobil", 1, 21500, 1, 9, "023.000", "083.000"),
            new DemoAssetDef("0004", "Veľkoformátová tlačiareň", 2, 5980, 0, 4, "022.000", "082.000")
        ],
        AssetSupplier = 3,
        IssuedPerMonth = (8, 13),
        LinesPerInvoice = (1, 2),
        OpeningBank = 14200m,
        OpeningCash = 310m,
        ShareCapital = 5000m,
        CostCenters = ["Kreatíva", "Online", "Správa"],
        Projects = [("Rebranding – Nábytok Domov", 0), ("Kampaň – Vinárstvo Pezinok", 2)],
        Extras = true,
        TextBelow = "Autorské práva k dielu prechádzajú na objednávateľa úhradou faktúry.",
        VehiclePlate = "BA 741 MP",
        VehicleName = "Osobný automobil",
    };

    // ══════════════════════════════════
    //  EPSILON SERVIS, s. r. o. — strojová výroba
    // ══════════════════════════════════
    private static DemoProfile Epsilon() => new()
    {
        Seed = 1201,
        Customers =
        [
            Co("Strojárne Považie, a. s.", "Trenčianska 17", "Dubnica nad Váhom", "018 41", 1, DemoPayStyle.OnTime, 30),
            Co("Automotive Components SK, s. r. o.", "Priemyselný park 3", "Žilina", "010 01", 2, DemoPayStyle.OnTime, 45),
            Eu("Maschinenbau Richter GmbH", "Industriestraße 8", "Regensburg", "93055", "DE", "DE214356789", 3),
            Eu("Kovovýroba Zlín s.r.o.", "Tovární 15", "Zlín", "760 01", "CZ", "CZ60714235", 4, 21),
            Co("Turčianske vodárne, a. s.", "Kuzmányho 25", "Martin", "036 80", 5, DemoPayStyle.Late, 30),
            Co("Vzduchotechnika Kolár, s. r. o.", "Robotnícka 2", "Martin", "036 01", 6, DemoPayStyle.Bad, 14),
            Co("Poľnohospodárske družstvo Sučany", "Hlavná 115", "Sučany", "038 52", 7, DemoPayStyle.OnTime, 14),
            Eu("Metalltechnik Wagner AG", "Werkstraße 3", "Linz", "4020", "AT", "ATU41234508", 8)
        ],
        Suppliers =
        [
            Rent("Martin", 3), Energy(3), Telecom(3), Software(3), CloudDe(3), Fuel("Martin", 3), Office("Martin", 3),
            Insurance(3), Lawyer("Martin", 3), CarService("Martin", 3),
            Co("Hutný materiál Košice, a. s.", "Južná trieda 70", "Košice", "040 01", 41, DemoPayStyle.OnTime, 14),
            Co("Nástroje a náradie Turiec, s. r. o.", "Priemyselná 11", "Martin", "036 01", 42, DemoPayStyle.OnTime, 14),
            Co("Plyny Technické SK, s. r. o.", "Kollárova 73", "Martin", "036 01", 43, DemoPayStyle.OnTime, 14),
            Co("Kalibračné laboratórium, s. r. o.", "Vajanského 1", "Žilina", "010 01", 44, DemoPayStyle.OnTime, 14)
        ],
        Supplies =
        [
            new DemoSupplyDef(0, "Nájom výrobnej haly {MM}/{YYYY}", 3200, 3200, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(1, "Elektrina – výroba {MM}/{YYYY}", 1650, 2900, "23", "502.000", DemoSupplyKind.Monthly, 1, true),
            new DemoSupplyDef(2, "Telekomunikačné služby {MM}/{YYYY}", 142, 142, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(3, "CAD/CAM licencie {MM}/{YYYY}", 420, 420, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(4, "ERP cloud – prenájom {MM}/{YYYY}", 390, 390, "0", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(5, "Pohonné hmoty – vysokozdvižný vozík", 70, 160, "23", "501.000", DemoSupplyKind.Cash, 0.8),
            new DemoSupplyDef(6, "Kancelárske potreby", 20, 90, "23", "501.000", DemoSupplyKind.Cash, 0.4),
            new DemoSupplyDef(7, "Poistenie strojov a haly – štvrťrok", 1080, 1080, "0", "548.000", DemoSupplyKind.Quarterly, SumType: "V"),
            new DemoSupplyDef(9, "Servis a STK vozidla", 90, 480, "23", "511.000", DemoSupplyKind.Random, 0.3),
            new DemoSupplyDef(10, "Hutný materiál", 0, 0, "23", "131.000", DemoSupplyKind.Monthly, 1, false, true),
            new DemoSupplyDef(11, "Rezné nástroje a spotrebný materiál", 380, 1900, "23", "501.000", DemoSupplyKind.Random, 0.8),
            new DemoSupplyDef(12, "Technické plyny – argón, CO2", 210, 560, "23", "501.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(13, "Kalibrácia meradiel", 180, 420, "23", "518.000", DemoSupplyKind.Random, 0.25, SplitPayment: true)
        ],
        Revenues =
        [
            new DemoRevenueDef("CNC obrábanie – príruba DN80", "ks", 18.50m, 42, 50, 400, "23", "601.000", null, false, false, true),
            new DemoRevenueDef("Zváraná oceľová konštrukcia", "ks", 650, 2400, 1, 4, "23", "601.000", null, false, false, true),
            new DemoRevenueDef("Sústružené diely podľa výkresu", "ks", 6.20m, 15.80m, 100, 800, "23", "601.000", null, false, false, true),
            new DemoRevenueDef("Laserové rezanie plechu", "hod", 85, 110, 4, 40, "23", "601.000", null, false, false, true),
            new DemoRevenueDef("Povrchová úprava – práškové lakovanie", "m2", 14, 22, 10, 120, "23", "602.000", null, false, false, true),
            new DemoRevenueDef("Konštrukčné práce – výkresová dokumentácia", "hod", 48, 62, 4, 30, "23", "602.000", null, true, false, true)
        ],
        Stock =
        [
            new DemoStockDef("M00001", "Oceľová tyč kruhová Ø 40 mm", "m", 9.80m, 0, "23", true),
            new DemoStockDef("M00002", "Plech S235 hr. 3 mm", "kg", 1.42m, 0, "23", true),
            new DemoStockDef("M00003", "Hliníkový profil 40×40", "m", 7.60m, 0, "23", true),
            new DemoStockDef("M00004", "Oceľový profil U 100", "m", 12.30m, 0, "23", true),
            new DemoStockDef("M00005", "Zvárací drôt 1,0 mm 15 kg", "ks", 38.50m, 0, "23", true)
        ],
        Assets =
        [
            new DemoAssetDef("0001", "CNC obrábacie centrum", 2, 86000, 2, 1, "022.000", "082.000"),
            new DemoAssetDef("0002", "Zváracie pracovisko MIG/MAG", 2, 12400, 1, 1, "022.000", "082.000"),
            new DemoAssetDef("0003", "Vysokozdvižný vozík", 1, 18900, 1, 1, "022.000", "082.000"),
            new DemoAssetDef("0004", "Laserový rezací stroj", 2, 64500, 0, 2, "022.000", "082.000"),
            new DemoAssetDef("0005", "Osobný automobil", 1, 19800, 2, 1, "023.000", "083.000")
        ],
        Employees =
        [
            new DemoEmployeeDef("Richard Lacko", "konateľ – výrobný riaditeľ", 2650),
            new DemoEmployeeDef("Jozef Hanzel", "CNC operátor", 1720),
            new DemoEmployeeDef("Milan Kubík", "CNC operátor", 1680),
            new DemoEmployeeDef("Peter Záborský", "zvárač", 1590),
            new DemoEmployeeDef("Ivan Mráz", "zvárač", 1540),
            new DemoEmployeeDef("Anna Lackova", "účtovníčka", 1480),
            new DemoEmployeeDef("Dušan Repa", "skladník – vodič VZV", 1210),
            new DemoEmployeeDef("Tomáš Oravec", "konštruktér", 2050)
        ],
        AssetSupplier = 11,
        IssuedPerMonth = (8, 14),
        CashSalesPerMonth = (0, 1),
        CashSales = [new DemoCashSaleDef("Predaj odrezkov a šrotu v hotovosti", 60, 240, "23", "642.000")],
        OpeningBank = 46800m,
        OpeningCash = 740m,
        ShareCapital = 25000m,
        CostCenters = ["Výroba", "Obchod", "Správa"],
        Projects = [("Séria prírub – Strojárne Považie", 0), ("Konštrukcia linky – Automotive Components", 1)],
        Extras = true,
        TextBelow = "Výrobky sú dodávané s osvedčením o kvalite 3.1 podľa EN 10204.",
        VehiclePlate = "MT 905 EV",
        VehicleName = "Osobný automobil",
    };

    // ══════════════════════════════════
    //  DELTA LOGISTIK, s. r. o. — preprava
    // ══════════════════════════════════
    private static DemoProfile DeltaLogistik() => new()
    {
        Seed = 1141,
        Customers =
        [
            Co("U. S. Steel Partners, s. r. o.", "Vstupný areál 1", "Košice", "044 54", 1, DemoPayStyle.OnTime, 45),
            Co("Potraviny Východ, a. s.", "Rozvojová 2", "Košice", "040 11", 2, DemoPayStyle.OnTime, 30),
            Eu("Logistika Ostrava s.r.o.", "Nádražní 120", "Ostrava", "702 00", "CZ", "CZ25843021", 3),
            Eu("Trans-Carpathia Kft.", "Váci út 33", "Budapest", "1134", "HU", "HU12345678", 4),
            Co("Nábytok Humenné, s. r. o.", "Chemlonská 1", "Humenné", "066 01", 5, DemoPayStyle.Late, 30),
            Co("Stavebniny Prešov, s. r. o.", "Košická 12", "Prešov", "080 01", 6, DemoPayStyle.OnTime, 14),
            Co("E-shop Domácnosť, s. r. o.", "Južná trieda 5", "Košice", "040 01", 7, DemoPayStyle.Bad, 14),
            Eu("Polska Spedycja Sp. z o.o.", "ul. Lwowska 10", "Rzeszów", "35-301", "PL", "PL8131234567", 8, 21),
            Co("Mäsokombinát Michalovce, a. s.", "Priemyselná 9", "Michalovce", "071 01", 9, DemoPayStyle.OnTime, 30)
        ],
        Suppliers =
        [
            Rent("Košice", 4), Energy(4), Telecom(4), Software(4), CloudDe(4), Fuel("Košice", 4), Office("Košice", 4),
            Insurance(4), Lawyer("Košice", 4), CarService("Košice", 4),
            Co("Palivová karta SK, a. s.", "Einsteinova 11", "Bratislava", "851 01", 51, DemoPayStyle.OnTime, 14),
            NonPayer("Národná diaľničná spoločnosť – mýto", "Dúbravská cesta 14", "Bratislava", "841 04", 52, DemoPayStyle.OnTime, 14),
            Co("Pneuservis Východ, s. r. o.", "Rastislavova 100", "Košice", "040 01", 53, DemoPayStyle.OnTime, 14),
            Co("GPS Monitoring Fleet, s. r. o.", "Hlavná 60", "Košice", "040 01", 54, DemoPayStyle.OnTime, 14),
            Co("Školenia vodičov ADR, s. r. o.", "Alejová 2", "Košice", "040 11", 55, DemoPayStyle.OnTime, 14)
        ],
        Supplies =
        [
            new DemoSupplyDef(0, "Nájom logistického areálu {MM}/{YYYY}", 6400, 6400, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(1, "Elektrina a plyn – sklad {MM}/{YYYY}", 980, 2100, "23", "502.000", DemoSupplyKind.Monthly, 1, true),
            new DemoSupplyDef(2, "Telekomunikačné služby {MM}/{YYYY}", 286, 286, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(3, "Dopravný informačný systém {MM}/{YYYY}", 520, 520, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(4, "Cloud – dátové úložisko {MM}/{YYYY}", 240, 240, "0", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(10, "Pohonné hmoty – palivové karty {MM}/{YYYY}", 7800, 13500, "23", "501.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(11, "Elektronické mýto {MM}/{YYYY}", 1900, 3400, "0", "538.000", DemoSupplyKind.Monthly, SumType: "V"),
            new DemoSupplyDef(12, "Pneumatiky a servis návesov", 400, 2600, "23", "511.000", DemoSupplyKind.Random, 0.8),
            new DemoSupplyDef(13, "GPS monitoring vozidiel {MM}/{YYYY}", 168, 168, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(14, "Školenie vodičov – ADR, tachografy", 320, 780, "23", "518.000", DemoSupplyKind.Random, 0.3),
            new DemoSupplyDef(9, "Servis ťahačov – pravidelná prehliadka", 650, 3200, "23", "511.000", DemoSupplyKind.Random, 0.7, SplitPayment: true),
            new DemoSupplyDef(5, "Pohonné hmoty – služobné vozidlo", 60, 120, "23", "501.000", DemoSupplyKind.Cash, 0.8),
            new DemoSupplyDef(6, "Kancelárske potreby", 30, 110, "23", "501.000", DemoSupplyKind.Cash, 0.5),
            new DemoSupplyDef(7, "Poistenie vozového parku – štvrťrok", 4350, 4350, "0", "548.000", DemoSupplyKind.Quarterly, SumType: "V"),
            new DemoSupplyDef(8, "Právne služby – prepravné zmluvy", 300, 900, "23", "518.000", DemoSupplyKind.Random, 0.3)
        ],
        Revenues =
        [
            new DemoRevenueDef("Preprava tovaru Košice – Bratislava", "ks", 480, 640, 1, 6, "23", "602.000", null, false, false, true),
            new DemoRevenueDef("Preprava tovaru Košice – Žilina", "ks", 320, 420, 1, 8, "23", "602.000", null, false, false, true),
            new DemoRevenueDef("Medzinárodná preprava – export", "ks", 890, 1650, 1, 5, "23", "602.000", null, false, false, true),
            new DemoRevenueDef("Skladovanie paliet", "pal/deň", 1.10m, 1.35m, 200, 2400, "23", "602.000", null, false, false, true),
            new DemoRevenueDef("Manipulácia a prekládka tovaru", "hod", 32, 38, 4, 60, "23", "602.000", null, false, false, true),
            new DemoRevenueDef("Expresná preprava do 24 h", "ks", 260, 540, 1, 3, "23", "602.000", null, false, false, true)
        ],
        Assets =
        [
            new DemoAssetDef("0001", "Ťahač návesov – 1", 1, 98000, 2, 1, "023.000", "083.000"),
            new DemoAssetDef("0002", "Ťahač návesov – 2", 1, 102500, 1, 1, "023.000", "083.000"),
            new DemoAssetDef("0003", "Náves plachtový", 1, 32000, 2, 1, "023.000", "083.000"),
            new DemoAssetDef("0004", "Vysokozdvižný vozík elektrický", 1, 24800, 1, 1, "022.000", "082.000"),
            new DemoAssetDef("0005", "Regálový systém skladu", 2, 41600, 3, 1, "022.000", "082.000"),
            new DemoAssetDef("0006", "Ťahač návesov – 3", 1, 108900, 0, 2, "023.000", "083.000")
        ],
        Employees =
        [
            new DemoEmployeeDef("Zuzana Tóthová", "generálna riaditeľka", 3400),
            new DemoEmployeeDef("Marek Dancák", "vodič MKD", 1890),
            new DemoEmployeeDef("Ľubomír Varga", "vodič MKD", 1850),
            new DemoEmployeeDef("Štefan Bodnár", "vodič MKD", 1820),
            new DemoEmployeeDef("Ján Palenčár", "vodič vnútroštátny", 1560),
            new DemoEmployeeDef("Pavol Kučera", "vodič vnútroštátny", 1520),
            new DemoEmployeeDef("Erik Lengyel", "dispečer", 1740),
            new DemoEmployeeDef("Michaela Sabolová", "dispečerka", 1710),
            new DemoEmployeeDef("Andrea Gajdošová", "účtovníčka", 1650),
            new DemoEmployeeDef("Róbert Hudák", "skladník", 1280),
            new DemoEmployeeDef("Vladimír Šoltés", "skladník", 1250),
            new DemoEmployeeDef("Katarína Nagyová", "administratíva", 1190)
        ],
        AssetSupplier = 9,
        IssuedPerMonth = (12, 15),
        LinesPerInvoice = (1, 3),
        OpeningBank = 128500m,
        OpeningCash = 1150m,
        ShareCapital = 50000m,
        CashDepositAbove = 2500m,
        CostCenters = ["Doprava", "Sklad", "Správa"],
        Projects = [("Rámcová zmluva – U. S. Steel Partners", 0), ("Distribúcia – Potraviny Východ", 1)],
        Extras = true,
        TextBelow = "Prepravné podmienky podľa Dohovoru CMR.",
        VehiclePlate = "KE 318 DL",
        VehicleName = "Ťahač návesov – 1",
    };

    // ══════════════════════════════════
    //  ZETA GASTRO / GASTRO DUO — reštaurácia
    // ══════════════════════════════════
    private static DemoProfile Gastro(string city, int seed, string tag) => new()
    {
        Seed = seed,
        Customers =
        [
            Co($"IT Solutions {city}, s. r. o.", "Námestie slobody 4", city, "000 00", 1, DemoPayStyle.OnTime, 14),
            NonPayer($"Mesto {city} – kancelária primátora", "Mestský úrad 1", city, "000 00", 2, DemoPayStyle.OnTime, 30),
            Co($"Hotel Panoráma {city}, s. r. o.", "Hviezdoslavova 11", city, "000 00", 3, DemoPayStyle.Late, 14),
            Co("Cestovná agentúra Tatra Tour, s. r. o.", "Štefánikova 7", city, "000 00", 4, DemoPayStyle.OnTime, 14),
            Person("Jana Bartošová", "Tajovského 6", city, "000 00", 5, DemoPayStyle.Cash),
            Co($"Farmácia {city}, s. r. o.", "Dlhé hony 2", city, "000 00", 6, DemoPayStyle.Bad, 14)
        ],
        Suppliers =
        [
            Rent(city, seed % 100), Energy(seed % 100), Telecom(seed % 100), Software(seed % 100), CloudDe(seed % 100),
            Fuel(city, seed % 100), Office(city, seed % 100), Insurance(seed % 100), Lawyer(city, seed % 100),
            CarService(city, seed % 100),
            Co($"Mäso {tag} Regional, s. r. o.", "Priemyselná 3", city, "000 00", 61, DemoPayStyle.OnTime, 14),
            Co("Pekáreň Tatranská, s. r. o.", "Mlynská 8", city, "000 00", 62, DemoPayStyle.OnTime, 14),
            Co("Nápoje Veľkoobchod SK, a. s.", "Skladová 19", city, "000 00", 63, DemoPayStyle.OnTime, 14),
            Co("Zelenina a ovocie Farma Fresh, s. r. o.", "Poľná 4", city, "000 00", 64, DemoPayStyle.OnTime, 14),
            Co("Odpady a služby mesta, a. s.", "Komunálna 1", city, "000 00", 65, DemoPayStyle.OnTime, 14),
            Co("Mliekareň Liptov, a. s.", "Družstevná 2", "Liptovský Mikuláš", "031 01", 66, DemoPayStyle.OnTime, 14)
        ],
        Supplies =
        [
            new DemoSupplyDef(0, "Nájom prevádzky reštaurácie {MM}/{YYYY}", 1650, 1650, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(1, "Elektrina a plyn – kuchyňa {MM}/{YYYY}", 640, 1180, "23", "502.000", DemoSupplyKind.Monthly, 1, true),
            new DemoSupplyDef(2, "Telefón a internet {MM}/{YYYY}", 54.90m, 54.90m, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(3, "Pokladničný systém a rezervácie {MM}/{YYYY}", 69, 69, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(4, "Provízia za online rezervácie {MM}/{YYYY}", 110, 390, "0", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(10, "Mäso a mäsové výrobky", 480, 1250, "5", "501.000"),
            new DemoSupplyDef(10, "Mäso a mäsové výrobky – 2. dodávka", 420, 980, "5", "501.000", DemoSupplyKind.Random, 0.8),
            new DemoSupplyDef(11, "Pečivo a pekárenské výrobky", 180, 360, "5", "501.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(15, "Mliečne výrobky a syry", 220, 460, "5", "501.000", DemoSupplyKind.Random, 0.9),
            new DemoSupplyDef(12, "Nealkoholické nápoje", 310, 690, "19", "501.000"),
            new DemoSupplyDef(12, "Alkoholické nápoje – víno, pivo, destiláty", 420, 1150, "23", "501.000", DemoSupplyKind.Random, 0.9),
            new DemoSupplyDef(13, "Zelenina a ovocie", 260, 540, "19", "501.000"),
            new DemoSupplyDef(14, "Odvoz odpadu a použitého oleja {MM}/{YYYY}", 86, 86, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(5, "Pohonné hmoty – zásobovanie", 50, 95, "23", "501.000", DemoSupplyKind.Cash, 0.7),
            new DemoSupplyDef(6, "Drobný inventár a čistiace prostriedky", 35, 140, "23", "501.000", DemoSupplyKind.Cash, 0.9),
            new DemoSupplyDef(7, "Poistenie prevádzky – štvrťrok", 168, 168, "0", "548.000", DemoSupplyKind.Quarterly, SumType: "V"),
            new DemoSupplyDef(9, "Servis vozidla", 80, 390, "23", "511.000", DemoSupplyKind.Random, 0.25, SplitPayment: true)
        ],
        Revenues =
        [
            new DemoRevenueDef("Firemný obed – menu", "os", 12.50m, 16.90m, 8, 40, "19", "602.000", null, false, false, true),
            new DemoRevenueDef("Catering – firemná akcia (jedlo)", "os", 24, 38, 15, 120, "19", "602.000", null, false, false, true),
            new DemoRevenueDef("Catering – nápoje", "ks", 2.20m, 4.80m, 20, 200, "23", "602.000", null, false, false, true),
            new DemoRevenueDef("Prenájom salónika", "hod", 35, 45, 2, 8, "23", "602.000", null, false, false, true),
            new DemoRevenueDef("Svadobná hostina – stravovacie služby", "os", 42, 58, 40, 110, "19", "602.000", null, false, false, true)
        ],
        Assets =
        [
            new DemoAssetDef("0001", "Konvektomat 10 GN", 2, 9800, 2, 1, "022.000", "082.000"),
            new DemoAssetDef("0002", "Chladiaci box a mrazničky", 2, 7400, 1, 1, "022.000", "082.000"),
            new DemoAssetDef("0003", "Vybavenie kuchyne – sporáky a digestor", 2, 11200, 3, 1, "022.000", "082.000"),
            new DemoAssetDef("0004", "Úžitkové vozidlo – zásobovanie", 1, 16900, 1, 1, "023.000", "083.000"),
            new DemoAssetDef("0005", "Kávovar profesionálny", 2, 4650, 0, 3, "022.000", "082.000")
        ],
        Employees = tag == "ZETA"
            ?
            [
                new DemoEmployeeDef("Tomáš Ďurica", "konateľ – šéfkuchár", 1950),
                new DemoEmployeeDef("Martin Hudec", "kuchár", 1420),
                new DemoEmployeeDef("Lenka Krajčová", "čašníčka", 1080),
                new DemoEmployeeDef("Dominika Oravcová", "čašníčka", 1060),
                new DemoEmployeeDef("Peter Mlynár", "pomocný kuchár", 980)
            ]
            :
            [
                new DemoEmployeeDef("Andrej Dvorský", "šéfkuchár", 1780),
                new DemoEmployeeDef("Simona Hollá", "čašníčka", 1050),
                new DemoEmployeeDef("Marek Lipták", "kuchár", 1360),
                new DemoEmployeeDef("Veronika Tóthová", "barmanka", 1020)
            ],
        AssetSupplier = 12,
        IssuedPerMonth = (6, 9),
        LinesPerInvoice = (1, 2),
        CashSalesPerMonth = (9, 11),
        EkasaCashSales = true,
        CashSales =
        [
            new DemoCashSaleDef("Denná uzávierka eKasa – jedlá a nealko", 480, 1650, "19", "602.000"),
            new DemoCashSaleDef("Denná uzávierka eKasa – alkoholické nápoje", 90, 420, "23", "602.000")
        ],
        OpeningBank = 9800m,
        OpeningCash = 850m,
        ShareCapital = 5000m,
        CashDepositAbove = 2000m,
        ProformaMonth = 4,
        CreditNoteMonths = [5, 9],
        Extras = tag == "ZETA",
        TextBelow = "Ďakujeme za Vašu návštevu.",
        VehiclePlate = tag == "ZETA" ? "PP 652 ZG" : "NR 118 GD",
        VehicleName = "Úžitkové vozidlo – zásobovanie",
    };

    // ══════════════════════════════════
    //  GAMA SERVIS, s. r. o. — drobná (IT) firma
    // ══════════════════════════════════
    private static DemoProfile GamaServis() => new()
    {
        Seed = 1131,
        Customers =
        [
            Co("Účtovná kancelária Žilina, s. r. o.", "Národná 10", "Žilina", "010 01", 1, DemoPayStyle.OnTime, 14),
            NonPayer("Základná škola Hliny", "Hlinská 5", "Žilina", "010 01", 2, DemoPayStyle.OnTime, 30),
            Person("Ing. Peter Sekerka", "Oravská 12", "Žilina", "010 01", 3, DemoPayStyle.Cash),
            Person("Mária Hrivíková", "Jarná 3", "Rajec", "015 01", 4, DemoPayStyle.Cash),
            Co("Lekáreň Pri nemocnici, s. r. o.", "V. Spanyola 43", "Žilina", "012 07", 5, DemoPayStyle.Late, 14),
            NonPayer("Kvetinárstvo Lúka – Anna Dubová", "Bôrická 8", "Žilina", "010 01", 6, DemoPayStyle.Cash, 14),
            Co("Autoškola Jazdec, s. r. o.", "Kysucká 20", "Žilina", "010 01", 7, DemoPayStyle.Bad, 14)
        ],
        Suppliers =
        [
            Rent("Žilina", 5), Energy(5), Telecom(5), Software(5), CloudDe(5), Fuel("Žilina", 5), Office("Žilina", 5),
            Insurance(5), Lawyer("Žilina", 5), CarService("Žilina", 5),
            Co("IT Komponenty Distribúcia, s. r. o.", "Vajnorská 137", "Bratislava", "831 04", 71, DemoPayStyle.OnTime, 14)
        ],
        Supplies =
        [
            new DemoSupplyDef(0, "Nájom servisu {MM}/{YYYY}", 420, 420, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(1, "Elektrina {MM}/{YYYY}", 55, 110, "23", "502.000", DemoSupplyKind.Monthly, 1, true),
            new DemoSupplyDef(2, "Telefón a internet {MM}/{YYYY}", 39.90m, 39.90m, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(3, "Servisný softvér – licencia {MM}/{YYYY}", 19, 19, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(10, "Náhradné diely – disky, pamäte", 0, 0, "23", "131.000", DemoSupplyKind.Monthly, 1, false, true),
            new DemoSupplyDef(5, "Pohonné hmoty", 40, 70, "23", "501.000", DemoSupplyKind.Cash, 0.6),
            new DemoSupplyDef(6, "Kancelárske potreby", 12, 40, "23", "501.000", DemoSupplyKind.Cash, 0.4),
            new DemoSupplyDef(7, "Poistenie prevádzky – štvrťrok", 54, 54, "0", "548.000", DemoSupplyKind.Quarterly, SumType: "V")
        ],
        Revenues =
        [
            new DemoRevenueDef("Oprava notebooku – práca", "hod", 25, 30, 1, 4, "0", "602.000", null, false, false, true),
            new DemoRevenueDef("Servisná prehliadka a čistenie PC", "ks", 35, 35, 1, 3, "0", "602.000", null, false, false, true),
            new DemoRevenueDef("Inštalácia operačného systému a programov", "ks", 40, 40, 1, 2, "0", "602.000", null, false, false, true),
            new DemoRevenueDef("Správa IT – paušál {MM}/{YYYY}", "mes", 120, 260, 1, 1, "0", "602.000", null, false, false, true),
            new DemoRevenueDef("SSD disk 500 GB", "ks", 58, 58, 1, 3, "0", "604.000", 0, false, false, true),
            new DemoRevenueDef("Pamäť RAM 16 GB", "ks", 46, 46, 1, 2, "0", "604.000", 1, false, false, true),
            new DemoRevenueDef("Napájací adaptér notebook", "ks", 34, 34, 1, 2, "0", "604.000", 2, false, false, true)
        ],
        Stock =
        [
            new DemoStockDef("000001", "SSD disk 500 GB", "ks", 39.50m, 58, "0", false),
            new DemoStockDef("000002", "Pamäť RAM 16 GB", "ks", 31.20m, 46, "0", false),
            new DemoStockDef("000003", "Napájací adaptér notebook", "ks", 21.80m, 34, "0", false),
            new DemoStockDef("000004", "Klávesnica USB", "ks", 9.90m, 16.50m, "0", false)
        ],
        Assets =
        [
            new DemoAssetDef("0001", "Diagnostické zariadenie", 1, 2450, 1, 1, "022.000", "082.000"),
            new DemoAssetDef("0002", "Osobný automobil (ojazdený)", 1, 9800, 2, 1, "023.000", "083.000")
        ],
        AssetSupplier = 10,
        IssuedPerMonth = (5, 8),
        LinesPerInvoice = (1, 2),
        CashSalesPerMonth = (2, 4),
        CashSales = [new DemoCashSaleDef("Drobný servis v hotovosti", 20, 95, "0", "602.000")],
        OpeningBank = 4300m,
        OpeningCash = 280m,
        ShareCapital = 5000m,
        CashDepositAbove = 900m,
        ProformaMonth = 0,
        CreditNoteMonths = [6],
        TextBelow = "Nie sme platiteľom DPH.",
    };

    // ══════════════════════════════════
    //  CENTRUM POMOCI, n. f. — nezisková organizácia
    // ══════════════════════════════════
    private static DemoProfile CentrumPomoci() => new()
    {
        Seed = 1191,
        Customers =
        [
            NonPayer("Mesto Zvolen", "Námestie slobody 22", "Zvolen", "960 01", 1, DemoPayStyle.OnTime, 30),
            NonPayer("Obec Sliač", "Letecká 1", "Sliač", "962 31", 2, DemoPayStyle.OnTime, 30),
            NonPayer("Banskobystrický samosprávny kraj", "Nám. SNP 23", "Banská Bystrica", "974 01", 3, DemoPayStyle.Bad, 30),
            Co("Nadácia Spolu, n. f.", "Lazovná 5", "Banská Bystrica", "974 01", 4, DemoPayStyle.OnTime, 14),
            NonPayer("Základná škola P. Jilemnického", "Jilemnického 2", "Zvolen", "960 01", 5, DemoPayStyle.OnTime, 21)
        ],
        Suppliers =
        [
            Rent("Zvolen", 6), Energy(6), Telecom(6), Software(6), CloudDe(6), Fuel("Zvolen", 6), Office("Zvolen", 6),
            Insurance(6), Lawyer("Zvolen", 6), CarService("Zvolen", 6),
            Person("PhDr. Ivana Majerová – supervízia", "Tulská 8", "Zvolen", "960 01", 81, DemoPayStyle.Cash),
            Co("Potraviny Jednota, s. d.", "Trhová 1", "Zvolen", "960 01", 82, DemoPayStyle.OnTime, 14)
        ],
        Supplies =
        [
            new DemoSupplyDef(0, "Nájom priestorov poradne {MM}/{YYYY}", 380, 380, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(1, "Elektrina a teplo {MM}/{YYYY}", 90, 210, "23", "502.000", DemoSupplyKind.Monthly, 1, true),
            new DemoSupplyDef(2, "Telefón a internet {MM}/{YYYY}", 44.90m, 44.90m, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(10, "Supervízia pracovníkov", 150, 300, "0", "518.000", DemoSupplyKind.Random, 0.6, SumType: "V"),
            new DemoSupplyDef(11, "Potraviny pre rodiny v núdzi", 120, 420, "19", "501.000", DemoSupplyKind.Random, 0.9),
            new DemoSupplyDef(6, "Kancelárske a výtvarné potreby", 15, 70, "23", "501.000", DemoSupplyKind.Cash, 0.7),
            new DemoSupplyDef(5, "Pohonné hmoty – terénna práca", 45, 80, "23", "501.000", DemoSupplyKind.Cash, 0.8),
            new DemoSupplyDef(7, "Poistenie – štvrťrok", 72, 72, "0", "548.000", DemoSupplyKind.Quarterly, SumType: "V"),
            new DemoSupplyDef(9, "Servis vozidla", 60, 310, "23", "511.000", DemoSupplyKind.Random, 0.25)
        ],
        Revenues =
        [
            new DemoRevenueDef("Vzdelávací seminár pre pedagógov", "ks", 350, 650, 1, 1, "0", "602.000", null, false, false, true),
            new DemoRevenueDef("Poradenské služby pre rodiny – paušál {MM}/{YYYY}", "mes", 400, 900, 1, 1, "0", "602.000", null, false, false, true),
            new DemoRevenueDef("Preventívny program v škole", "hod", 30, 40, 4, 16, "0", "602.000", null, false, false, true)
        ],
        BankIncomes =
        [
            new DemoBankIncomeDef("Dar – fyzická osoba", 10, 150, "648.000", 1.0, 3),
            new DemoBankIncomeDef("Dar – firemný darca", 200, 1500, "648.000", 0.5),
            new DemoBankIncomeDef("Dotácia z rozpočtu mesta – {Q}. štvrťrok", 3000, 3000, "648.000"),
            new DemoBankIncomeDef("Podiel zaplatenej dane (2 %)", 1850, 4200, "648.000")
        ],
        CashSales = [new DemoCashSaleDef("Členský príspevok", 20, 20, "0", "648.000")],
        CashSalesPerMonth = (3, 6),
        Assets =
        [
            new DemoAssetDef("0001", "Osobný automobil (darovaný)", 1, 14500, 1, 1, "023.000", "083.000"),
            new DemoAssetDef("0002", "Vybavenie poradne – nábytok a technika", 2, 6200, 2, 1, "022.000", "082.000")
        ],
        Employees =
        [
            new DemoEmployeeDef("Jana Sabová", "riaditeľka", 1580),
            new DemoEmployeeDef("Mgr. Petra Kollárová", "sociálna pracovníčka", 1320),
            new DemoEmployeeDef("Mgr. Ondrej Bystrý", "psychológ", 1460)
        ],
        AssetSupplier = 9,
        IssuedPerMonth = (2, 4),
        LinesPerInvoice = (1, 1),
        OpeningBank = 7900m,
        OpeningCash = 210m,
        ShareCapital = 0m,
        CashDepositAbove = 600m,
        ProformaMonth = 0,
        CreditNoteMonths = [],
        BankFee = 4.90m,
        TextBelow = "Nezisková organizácia nie je platiteľom DPH.",
        VehiclePlate = "ZV 203 CP",
        VehicleName = "Osobný automobil (darovaný)",
    };

    // ══════════════════════════════════
    //  NOVÁK — stolárstvo, jednoosobová
    // ══════════════════════════════════
    private static DemoProfile Novak() => new()
    {
        Seed = 1112,
        Customers =
        [
            Person("Ing. Dušan Kráľ", "Rudlovská cesta 12", "Banská Bystrica", "974 01", 1, DemoPayStyle.OnTime),
            Person("Monika Šebestová", "Tatranská 45", "Banská Bystrica", "974 11", 2, DemoPayStyle.Cash),
            Co("Interiéry Studio BB, s. r. o.", "Horná 54", "Banská Bystrica", "974 01", 3, DemoPayStyle.OnTime, 14),
            NonPayer("Materská škola Sásová", "Sásovská 11", "Banská Bystrica", "974 11", 4, DemoPayStyle.OnTime, 30),
            Person("Roman Gálik", "Zvolenská cesta 7", "Banská Bystrica", "974 05", 5, DemoPayStyle.Cash),
            Co("Penzión Pod Urpínom, s. r. o.", "Urpínska 3", "Banská Bystrica", "974 01", 6, DemoPayStyle.Late, 14)
        ],
        Suppliers =
        [
            Rent("Banská Bystrica", 7), Energy(7), Telecom(7), Software(7), CloudDe(7), Fuel("Banská Bystrica", 7),
            Office("Banská Bystrica", 7), Insurance(7), Lawyer("Banská Bystrica", 7), CarService("Banská Bystrica", 7),
            Co("Drevo Horehronie, s. r. o.", "Píla 1", "Brezno", "977 01", 91, DemoPayStyle.OnTime, 14),
            Co("Kovania a spojovací materiál, s. r. o.", "Zvolenská cesta 28", "Banská Bystrica", "974 05", 92, DemoPayStyle.OnTime, 14)
        ],
        Supplies =
        [
            new DemoSupplyDef(0, "Nájom dielne {MM}/{YYYY}", 260, 260, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(1, "Elektrina dielňa {MM}/{YYYY}", 60, 140, "23", "502.000", DemoSupplyKind.Monthly, 1, true),
            new DemoSupplyDef(2, "Mobil a internet {MM}/{YYYY}", 29.90m, 29.90m, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(10, "Rezivo a nábytkárske dosky", 380, 1650, "23", "501.000"),
            new DemoSupplyDef(11, "Kovania, pánty, spojovací materiál", 90, 420, "23", "501.000", DemoSupplyKind.Random, 0.8),
            new DemoSupplyDef(5, "Pohonné hmoty", 50, 90, "23", "501.000", DemoSupplyKind.Cash, 0.9),
            new DemoSupplyDef(6, "Brúsne papiere, lepidlá, laky", 20, 85, "23", "501.000", DemoSupplyKind.Cash, 0.8),
            new DemoSupplyDef(7, "Poistenie dielne – štvrťrok", 48, 48, "0", "548.000", DemoSupplyKind.Quarterly, SumType: "V")
        ],
        Revenues =
        [
            new DemoRevenueDef("Kuchynská linka na mieru vrátane montáže", "ks", 2400, 6800, 1, 1, "0", "602.000", null, false, false, true),
            new DemoRevenueDef("Vstavaná skriňa na mieru", "ks", 900, 2200, 1, 1, "0", "602.000", null, false, false, true),
            new DemoRevenueDef("Oprava a renovácia nábytku", "hod", 22, 26, 2, 8, "0", "602.000", null, false, false, true),
            new DemoRevenueDef("Drevené police a regály", "ks", 85, 240, 1, 4, "0", "602.000", null, false, false, true),
            new DemoRevenueDef("Montáž dverí a zárubní", "ks", 60, 90, 1, 6, "0", "602.000", null, false, false, true)
        ],
        AssetSupplier = 10,
        IssuedPerMonth = (3, 6),
        LinesPerInvoice = (1, 2),
        CashSalesPerMonth = (1, 2),
        CashSales = [new DemoCashSaleDef("Drobné stolárske práce v hotovosti", 30, 160, "0", "602.000")],
        OpeningBank = 2650m,
        OpeningCash = 340m,
        ShareCapital = 0m,
        CashDepositAbove = 1200m,
        ProformaMonth = 0,
        CreditNoteMonths = [],
        BankFee = 3.90m,
        TextBelow = "Nie som platiteľom DPH.",
    };

    // ══════════════════════════════════
    //  KADERNÍCTVO — jednoosobová
    // ══════════════════════════════════
    private static DemoProfile Kadernictvo() => new()
    {
        Seed = 1151,
        Customers =
        [
            Co("Svadobný salón Bella, s. r. o.", "Hlavná 48", "Prešov", "080 01", 1, DemoPayStyle.OnTime, 14),
            Co("Divadlo Jarková, s. r. o.", "Jarková 77", "Prešov", "080 01", 2, DemoPayStyle.Bad, 14),
            Person("Zuzana Lehocká", "Sabinovská 10", "Prešov", "080 01", 3, DemoPayStyle.Cash),
            Co("Modelingová agentúra Exclusive, s. r. o.", "Masarykova 16", "Prešov", "080 01", 4, DemoPayStyle.OnTime, 14)
        ],
        Suppliers =
        [
            Rent("Prešov", 8), Energy(8), Telecom(8), Software(8), CloudDe(8), Fuel("Prešov", 8), Office("Prešov", 8),
            Insurance(8), Lawyer("Prešov", 8), CarService("Prešov", 8),
            Co("Kozmetika Professional, s. r. o.", "Vajanského 7", "Prešov", "080 01", 101, DemoPayStyle.OnTime, 14),
            Co("Vodárne a kanalizácie Prešov, a. s.", "Kúpeľná 12", "Prešov", "080 01", 102, DemoPayStyle.OnTime, 14)
        ],
        Supplies =
        [
            new DemoSupplyDef(0, "Nájom salóna {MM}/{YYYY}", 390, 390, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(1, "Elektrina {MM}/{YYYY}", 70, 150, "23", "502.000", DemoSupplyKind.Monthly, 1, true),
            new DemoSupplyDef(11, "Vodné a stočné – štvrťrok", 84, 84, "23", "502.000", DemoSupplyKind.Quarterly),
            new DemoSupplyDef(2, "Mobil a internet {MM}/{YYYY}", 24.90m, 24.90m, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(3, "Rezervačný systém {MM}/{YYYY}", 14.90m, 14.90m, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(10, "Farby, šampóny a kozmetika", 180, 520, "23", "501.000"),
            new DemoSupplyDef(6, "Uteráky, čistiace prostriedky", 15, 60, "23", "501.000", DemoSupplyKind.Cash, 0.7),
            new DemoSupplyDef(7, "Poistenie prevádzky – štvrťrok", 36, 36, "0", "548.000", DemoSupplyKind.Quarterly, SumType: "V")
        ],
        Revenues =
        [
            new DemoRevenueDef("Svadobné účesy – nevesta a družičky", "os", 45, 70, 1, 5, "0", "602.000", null, false, false, true),
            new DemoRevenueDef("Účesy pre predstavenie / fotenie", "os", 28, 35, 2, 12, "0", "602.000", null, false, false, true),
            new DemoRevenueDef("Školenie – farbenie vlasov", "ks", 150, 220, 1, 1, "0", "602.000", null, false, false, true)
        ],
        AssetSupplier = 10,
        IssuedPerMonth = (1, 3),
        LinesPerInvoice = (1, 1),
        CashSalesPerMonth = (9, 11),
        EkasaCashSales = true,
        CashSales = [new DemoCashSaleDef("Denná uzávierka eKasa – kadernícke služby", 120, 390, "0", "602.000")],
        OpeningBank = 1480m,
        OpeningCash = 260m,
        ShareCapital = 0m,
        CashDepositAbove = 900m,
        ProformaMonth = 0,
        CreditNoteMonths = [],
        BankFee = 3.90m,
        TextBelow = "Nie som platiteľom DPH.",
    };

    // ══════════════════════════════════
    //  ELEKTRO — elektroinštalácie
    // ══════════════════════════════════
    private static DemoProfile Elektro() => new()
    {
        Seed = 1161,
        Customers =
        [
            Co("Stavebná firma Horák, s. r. o.", "Žilinská 5", "Piešťany", "921 01", 1, DemoPayStyle.OnTime, 30),
            Person("Ing. Milan Varga", "Sládkovičova 2", "Piešťany", "921 01", 2, DemoPayStyle.OnTime),
            NonPayer("Obec Moravany nad Váhom", "Kostolecká 175", "Moravany nad Váhom", "922 21", 3, DemoPayStyle.OnTime, 30),
            Co("Kúpele Thermal, a. s.", "Kúpeľný ostrov 1", "Piešťany", "921 29", 4, DemoPayStyle.Late, 30),
            Person("Alena Balážová", "Hurbanova 9", "Vrbové", "922 03", 5, DemoPayStyle.Cash),
            Co("Správa bytov Piešťany, s. r. o.", "Nálepkova 3", "Piešťany", "921 01", 6, DemoPayStyle.Bad, 14)
        ],
        Suppliers =
        [
            Rent("Piešťany", 9), Energy(9), Telecom(9), Software(9), CloudDe(9), Fuel("Piešťany", 9), Office("Piešťany", 9),
            Insurance(9), Lawyer("Piešťany", 9), CarService("Piešťany", 9),
            Co("Elektro Veľkoobchod Západ, s. r. o.", "Vajanského 58", "Piešťany", "921 01", 111, DemoPayStyle.OnTime, 14),
            Co("Náradie Profi, s. r. o.", "Bratislavská 130", "Trnava", "917 02", 112, DemoPayStyle.OnTime, 14)
        ],
        Supplies =
        [
            new DemoSupplyDef(0, "Nájom skladu {MM}/{YYYY}", 180, 180, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(2, "Mobil a internet {MM}/{YYYY}", 34.90m, 34.90m, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(10, "Káble, ističe, rozvádzače", 420, 2300, "23", "501.000"),
            new DemoSupplyDef(10, "Svietidlá a zásuvky", 150, 780, "23", "501.000", DemoSupplyKind.Random, 0.7),
            new DemoSupplyDef(11, "Náradie a meracie prístroje", 60, 390, "23", "501.000", DemoSupplyKind.Random, 0.3),
            new DemoSupplyDef(5, "Pohonné hmoty", 60, 110, "23", "501.000", DemoSupplyKind.Cash),
            new DemoSupplyDef(7, "Poistenie zodpovednosti – štvrťrok", 66, 66, "0", "548.000", DemoSupplyKind.Quarterly, SumType: "V"),
            new DemoSupplyDef(9, "Servis dodávky", 90, 420, "23", "511.000", DemoSupplyKind.Random, 0.3)
        ],
        Revenues =
        [
            new DemoRevenueDef("Elektroinštalácia rodinného domu", "ks", 1800, 4500, 1, 1, "0", "602.000", null, false, false, true),
            new DemoRevenueDef("Revízia elektroinštalácie", "ks", 120, 350, 1, 2, "0", "602.000", null, false, false, true),
            new DemoRevenueDef("Montáž svietidiel a zásuviek", "hod", 22, 28, 2, 16, "0", "602.000", null, false, false, true),
            new DemoRevenueDef("Oprava elektrického rozvádzača", "ks", 90, 260, 1, 1, "0", "602.000", null, false, false, true)
        ],
        Employees =
        [
            new DemoEmployeeDef("Ľuboš Krajčovič", "elektrikár", 1250),
            new DemoEmployeeDef("Samuel Baláž", "elektrikár – učeň", 980)
        ],
        AssetSupplier = 11,
        IssuedPerMonth = (3, 6),
        LinesPerInvoice = (1, 2),
        CashSalesPerMonth = (1, 2),
        CashSales = [new DemoCashSaleDef("Drobné opravy v hotovosti", 35, 140, "0", "602.000")],
        OpeningBank = 3900m,
        OpeningCash = 420m,
        ShareCapital = 0m,
        CashDepositAbove = 1500m,
        ProformaMonth = 0,
        CreditNoteMonths = [],
        BankFee = 3.90m,
        TextBelow = "Nie som platiteľom DPH.",
    };

    // ══════════════════════════════════
    //  AUTODOPRAVA — jednoosobová
    // ══════════════════════════════════
    private static DemoProfile Autodoprava() => new()
    {
        Seed = 1171,
        Customers =
        [
            Co("Nábytok Trenčín, s. r. o.", "Zlatovská 27", "Trenčín", "911 05", 1, DemoPayStyle.OnTime, 14),
            Co("Stavebniny Dubnica, s. r. o.", "Lieskovská 10", "Dubnica nad Váhom", "018 41", 2, DemoPayStyle.OnTime, 21),
            Eu("Moravská spedice s.r.o.", "Vídeňská 100", "Brno", "639 00", "CZ", "CZ29231145", 3, 21),
            Co("Textil Považie, a. s.", "Legionárska 60", "Trenčín", "911 01", 4, DemoPayStyle.Late, 14),
            Co("E-shop Záhrada Online, s. r. o.", "Bratislavská 5", "Nové Mesto nad Váhom", "915 01", 5, DemoPayStyle.Bad, 14),
            Person("Tomáš Pavlík", "Kukučínova 3", "Trenčín", "911 01", 6, DemoPayStyle.Cash)
        ],
        Suppliers =
        [
            Rent("Trenčín", 10), Energy(10), Telecom(10), Software(10), CloudDe(10), Fuel("Trenčín", 10), Office("Trenčín", 10),
            Insurance(10), Lawyer("Trenčín", 10), CarService("Trenčín", 10),
            Co("Palivová karta SK, a. s.", "Einsteinova 11", "Bratislava", "851 01", 121, DemoPayStyle.OnTime, 14),
            NonPayer("Národná diaľničná spoločnosť – mýto", "Dúbravská cesta 14", "Bratislava", "841 04", 122, DemoPayStyle.OnTime, 14)
        ],
        Supplies =
        [
            new DemoSupplyDef(0, "Parkovanie a garáž {MM}/{YYYY}", 150, 150, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(2, "Mobil a internet {MM}/{YYYY}", 29.90m, 29.90m, "23", "518.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(10, "Pohonné hmoty – palivová karta {MM}/{YYYY}", 1100, 2300, "23", "501.000", DemoSupplyKind.Monthly),
            new DemoSupplyDef(11, "Elektronické mýto {MM}/{YYYY}", 180, 420, "0", "538.000", DemoSupplyKind.Monthly, SumType: "V"),
            new DemoSupplyDef(9, "Servis a pneumatiky", 120, 890, "23", "511.000", DemoSupplyKind.Random, 0.5),
            new DemoSupplyDef(5, "Umývanie vozidla, drobný materiál", 15, 45, "23", "501.000", DemoSupplyKind.Cash, 0.8),
            new DemoSupplyDef(7, "Poistenie vozidla – štvrťrok", 312, 312, "0", "548.000", DemoSupplyKind.Quarterly, SumType: "V")
        ],
        Revenues =
        [
            new DemoRevenueDef("Preprava tovaru Trenčín – Žilina", "ks", 180, 260, 1, 4, "23", "602.000", null, false, false, true),
            new DemoRevenueDef("Preprava tovaru Trenčín – Bratislava", "ks", 240, 330, 1, 4, "23", "602.000", null, false, false, true),
            new DemoRevenueDef("Medzinárodná preprava – Brno", "ks", 390, 560, 1, 3, "23", "602.000", null, false, false, true),
            new DemoRevenueDef("Sťahovanie – práca a doprava", "hod", 28, 36, 3, 10, "23", "602.000", null, true, false, true)
        ],
        AssetSupplier = 9,
        IssuedPerMonth = (5, 8),
        LinesPerInvoice = (1, 2),
        CashSalesPerMonth = (0, 1),
        CashSales = [new DemoCashSaleDef("Preprava v hotovosti", 60, 180, "23", "602.000")],
        OpeningBank = 3200m,
        OpeningCash = 310m,
        ShareCapital = 0m,
        CashDepositAbove = 1000m,
        ProformaMonth = 0,
        CreditNoteMonths = [5],
        BankFee = 3.90m,
        TextBelow = "Prepravné podmienky podľa Dohovoru CMR.",
    };
}
