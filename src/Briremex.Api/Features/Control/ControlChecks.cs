using System.Security.Cryptography;
using System.Text;
using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Control;

/// <summary>
/// Kontrola účtov – katalóg overení a ich vyhodnotenie nad dátami firmy.
/// <para>
/// Každé overenie je funkcia ControlData → nálezy, s pevným kódom a názvom aj s vysvetlením
/// chyby a návodom na opravu. Nálezy týkajúce sa dokladov odkazujú na doklad v aplikácii.
/// </para>
/// </summary>
public static partial class ControlChecks
{
    /// <summary>
    /// Sk also drives the group and decimal separators in M and D.
    /// </summary>
    private static string M(decimal v) => v.ToString("N2", Sk) + " €";
    private static string D(DateOnly d) => d.ToString("d. M. yyyy", Sk);

    /// <summary>
    /// Overenie je známe, ak sedí na katalóg – pod vlastným kódom alebo pod niektorým z jeho ďalších kódov.
    /// </summary>
    public static bool IsKnownCode(string code) => Catalog.Any(c =>
        c.Code == code || c.Codes.Contains(code));

    /// <summary>Všetky nálezy jednej fotografie.</summary>
    public static List<ControlFinding> RunAll(ControlData d) => Run(d, null);

    /// <summary>
    /// Nálezy ku zvoleným overeniam – pod kódom alebo pod niektorým z ich ďalších kódov.
    /// Prázdny výber = celý katalóg.
    /// </summary>
    public static List<ControlFinding> Run(ControlData d, IReadOnlyCollection<string>? codes)
    {
        // A null or empty selection runs the whole catalog. A check matches by its own code or by
        // any of its other codes. Catalog order is kept, and a check runs once even when several
        // of its codes are selected.
        var list = codes != null && codes.Count > 0
            ? Catalog.Where(c => codes.Contains(c.Code) || c.Codes.Any(k => codes.Contains(k))).ToList()
            : (IReadOnlyList<ControlCheckInfo>)Catalog;
        var findings = new List<ControlFinding>();
        foreach (var check in list)
        {
            // The lazy check iterators are fully enumerated here, so every finding exists before
            // the list is returned.
            findings.AddRange(check.Run(d));
        }
        return findings;
    }

    /// <summary>UUID odvodené z obsahu, aby bol identifikátor pri každom behu rovnaký.</summary>
    public static Guid StableId(params string[] parts) =>
        new(MD5.HashData(Encoding.UTF8.GetBytes(string.Join("|", parts))));

    /// <summary>
    /// Commercial documents are quotes, orders in both directions and delivery notes.
    /// </summary>
    private static bool IsCommercial(DocumentType t) => t is DocumentType.Quote or DocumentType.OrderReceived
        or DocumentType.OrderIssued or DocumentType.DeliveryNote;

    /// <summary>Typ dokladu, ktorý sa účtuje – nie obchodné doklady ani preddavkové faktúry.</summary>
    private static bool IsPostable(DocumentType t) => !IsCommercial(t)
        && t is not (DocumentType.IssuedProforma or DocumentType.Reminder or DocumentType.PaymentOrder
            or DocumentType.StockReceipt or DocumentType.StockIssue
            or DocumentType.ReceivedProforma);

    /// <summary>
    /// Invoices and credit notes in both directions count, proformas do not.
    /// </summary>
    private static bool IsInvoice(DocumentType t) => t is DocumentType.IssuedInvoice or DocumentType.IssuedCreditNote
        or DocumentType.ReceivedInvoice or DocumentType.ReceivedCreditNote;

    /// <summary>
    /// Both posted and paid documents count as posted.
    /// </summary>
    private static bool IsPosted(Document d) => d.Status is DocumentStatus.Posted or DocumentStatus.Paid;

    /// <summary>
    /// Types without a Slovak label fall back to the enum name.
    /// </summary>
    private static string TypeName(DocumentType t) => t switch
    {
        DocumentType.IssuedInvoice => "Odoslaná faktúra",
        DocumentType.IssuedProforma => "Preddavková faktúra",
        DocumentType.IssuedCreditNote => "Odoslaný dobropis",
        DocumentType.ReceivedInvoice => "Došlá faktúra",
        DocumentType.ReceivedCreditNote => "Došlý dobropis",
        DocumentType.ReceivedProforma => "Došlá preddavková faktúra",
        DocumentType.CashReceipt => "Príjmový pokladničný doklad",
        DocumentType.CashExpense => "Výdavkový pokladničný doklad",
        DocumentType.BankStatement => "Bankový výpis",
        DocumentType.Internal => "Interný doklad",
        DocumentType.Quote => "Cenová ponuka",
        DocumentType.OrderReceived => "Došlá objednávka",
        DocumentType.OrderIssued => "Odoslaná objednávka",
        DocumentType.DeliveryNote => "Dodací list",
        _ => t.ToString(),
    };

    private static string DocRoute(Document d) => $"/documents/by-id/{d.Id}";

    /// <summary>Číslo pod ktorým je zápis v denníku – pri dokladoch ich VLASTNÉ číslo.</summary>
    private static string EntryLabel(JournalEntry e) => e.DocumentNumber ?? $"{e.FiscalYear}/{e.Number}";

    /// <summary>
    /// The arguments map in order onto Title, Detail, HowItShows, HowToFix and FixRoute.
    /// </summary>
    private static ControlFinding F(string code, ControlSeverity sev, string area, string entityType, Guid? entityId,
        string? docNo, string title, string detail, string shows, string fix, string route) =>
        new() { Code = code, Severity = sev, Area = area, EntityType = entityType, EntityId = entityId,
                DocumentNumber = docNo, Title = title, Detail = detail, HowItShows = shows, HowToFix = fix,
                FixRoute = route };

    /// <summary>Vydané faktúry a dobropisy, ktoré vstupujú do DPH – bez stornovaných, otváracích položiek a súhrnov eKasa.</summary>
    private static bool IssuedForVat(Document x) => x.Type is DocumentType.IssuedInvoice or DocumentType.IssuedCreditNote
        && x.Status != DocumentStatus.Cancelled && !x.IsOpeningItem && !x.IsEkasaSummary;

    /// <summary>Platiteľ DPH podľa nastavení firmy; bez nastavení sa firma berie ako platiteľ.</summary>
    private static bool VatPayer(ControlData d) => d.Vat?.IsVatPayer ?? true;

    /// <summary>
    /// Doklad sa započítava do limitu OSS: vydaná faktúra alebo dobropis (nie rozpracovaný) odberateľovi
    /// z iného štátu EÚ bez IČ DPH – predaj občanom, pri ktorom sa uplatňuje slovenská DPH.
    /// </summary>
    private static bool AnyCounts(Document x) => IssuedForVat(x) && x.Status != DocumentStatus.Draft
        && string.IsNullOrWhiteSpace(x.PartnerIcDph) && VatSumTypes.AreaOf(x.PartnerCountry, x.PartnerIcDph) == PartnerArea.Eu;

    /// <summary>Množstvá položiek dokladu podľa skladovej karty; položky bez karty sa nerátajú.</summary>
    private static Dictionary<Guid, decimal> Qty(IEnumerable<DocumentItem> items) => items
        .Where(i => i.StockItemId is not null)
        .GroupBy(i => i.StockItemId!.Value)
        .ToDictionary(g => g.Key, g => g.Sum(i => i.Quantity));

    /// <summary>Množstvo do správ.</summary>
    private static string Q(decimal q) => q.ToString("0.###", Sk);

    /// <summary>Slovné označenie oblasti odberateľa do správ.</summary>
    private static string AreaLabel(PartnerArea area) => area == PartnerArea.Domestic ? "tuzemský odberateľ"
        : area == PartnerArea.Eu ? "odberateľ z EÚ" : "odberateľ mimo EÚ";

    /// <summary>
    /// Plnenie do EÚ v typovej sume bez IČ DPH odberateľa: dodanie tovaru do EÚ a služba odberateľovi
    /// s prenesením daňovej povinnosti patria do súhrnného výkazu len s jeho IČ DPH platiteľa iného
    /// štátu. Bez neho súhrnný výkaz doklad vynechá a plnenie nemá ani oslobodenie
    /// (§ 43) ani prenesenie daňovej povinnosti (§ 15 ods. 1) preukázané.
    /// </summary>
    public static IEnumerable<ControlFinding> EuSupplyWithoutVatId(ControlData d)
    {
        // A company that is not a VAT payer gets no finding from this check.
        if (!VatPayer(d)) yield break;
        var stock = d.StockItems.ToDictionary(s => s.Id);
        var partners = d.Partners.ToDictionary(p => p.Id);
        // IssuedForVat does not exclude drafts, so drafts are checked here, unlike in the OSS
        // limit.
        foreach (var x in d.Documents.Where(IssuedForVat))
        {
            // A blank or whitespace-only VAT id counts as missing.
            var noId = string.IsNullOrWhiteSpace(x.PartnerIcDph);
            var area = VatSumTypes.AreaOf(x.PartnerCountry, x.PartnerIcDph);
            // Advance-deduction lines are left out. The effective sum type is resolved with the
            // item's stock card when one is found, and with null otherwise.
            var pairs = x.Items.Where(i => i.AdvanceDocumentId == null)
                .Select(i => (Item: i, Type: VatSumTypes.EffectiveOf(x, i,
                    i.StockItemId is { } sid && stock.TryGetValue(sid, out var s) ? s : null, d.Vat)))
                .ToList();
            var euSupplyItems = pairs.Where(p => p.Type?.Regime is SumTypeRegime.IntraCommunitySupply
                or SumTypeRegime.EuService).ToList();
            // EU supply types need both a VAT id and an EU area. A missing id takes precedence,
            // and only with an id present does a non-EU area give VAT_EU_CODE_NOT_EU.
            if (euSupplyItems.Count > 0 && (noId || area != PartnerArea.Eu))
            {
                var druhy = string.Join(", ", euSupplyItems.Select(p => p.Type!.Code).Distinct().OrderBy(c => c, StringComparer.Ordinal));
                yield return noId
                    ? F("VAT_EU_NO_VATID", ControlSeverity.Error, ControlAreas.Vat, "Document", x.Id, x.Number,
                        "Plnenie do EÚ bez IČ DPH odberateľa",
                        $"{TypeName(x.Type)} {x.Number}: položky s typom sumy {druhy} (dodanie tovaru do EÚ § 43 / " +
                        $"služba s prenesením daňovej povinnosti § 15 ods. 1 ZDPH), odberateľ {x.PartnerName} však na doklade nemá IČ DPH.",
                        "Súhrnný výkaz berie len doklady s IČ DPH odberateľa – plnenie v ňom chýba a oslobodenie " +
                        "ani prenesenie daňovej povinnosti nie je preukázané.",
                        "Doplňte IČ DPH odberateľa (partner aj doklad, overte ho vo VIES); ak odberateľ nie je platiteľom DPH " +
                        "v inom štáte EÚ, vystavte doklad so slovenskou DPH.", DocRoute(x))
                    : F("VAT_EU_CODE_NOT_EU", ControlSeverity.Error, ControlAreas.Vat, "Document", x.Id, x.Number,
                        "Typ sumy pre EÚ pri odberateľovi mimo EÚ",
                        $"{TypeName(x.Type)} {x.Number}: položky s typom sumy {druhy} patria odberateľovi s IČ DPH iného členského " +
                        $"štátu, {x.PartnerName} má IČ DPH {x.PartnerIcDph} ({AreaLabel(area)}).",
                        "Súhrnný výkaz a priznanie vykážu plnenie do EÚ, ktoré ním nie je.",
                        "Opravte typ sumy položiek podľa odberateľa (tuzemsko – slovenská DPH alebo prenesenie OA2, " +
                        "tretí štát – vývoz 15t / služba O) alebo IČ DPH partnera.", DocRoute(x));
                // This keeps the document to one finding from this check.
                continue;
            }
            // Odberateľ z EÚ bez IČ DPH pri 0 % s oslobodeným typom sumy – priznanie to vykáže v r. 13.
            // Pri fyzickej osobe (občanovi) je nález miernejší.
            if (area == PartnerArea.Eu && noId)
            {
                // Only zero-rate, non-zero exempt lines are taken.
                var zlehka = pairs.Where(q => q.Item.VatRate == 0 && q.Item.Net != 0 && q.Type?.Regime == SumTypeRegime.Exempt).ToList();
                if (zlehka.Count != 0)
                {
                    // A document without a partner, or with an unknown partner, is not treated as
                    // a natural person and gets an Error.
                    var natural = partners.TryGetValue(x.PartnerId ?? Guid.Empty, out var partner) && partner.IsNaturalPerson;
                    // Nets are summed in the document currency, then converted and rounded once.
                    var netVat = Money.R2(Money.ToEur(zlehka.Sum(q => q.Item.Net), x.Currency, x.ExchangeRate));
                    yield return F("VAT_EU_NO_VATID", natural ? ControlSeverity.Warning : ControlSeverity.Error, ControlAreas.Vat, "Document", x.Id, x.Number,
                        "0 % DPH pre odberateľa z EÚ bez IČ DPH",
                        $"{TypeName(x.Type)} {x.Number}: základ {M(netVat)} bez DPH pre {x.PartnerName} ({x.PartnerCountry}) bez IČ DPH " +
                        "– priznanie ho vykáže ako oslobodené plnenie (r. 13).",
                        natural
                            ? "Službu občanovi z iného štátu EÚ fakturuje slovenský platiteľ spravidla so slovenskou DPH; " +
                              "bez DPH len pri oslobodení podľa § 28 – 42 ZDPH alebo pri plnení, pri ktorom platí DPH " +
                              "štátu zákazníka (OSS)."
                            : "Bez IČ DPH odberateľa sa prenesenie daňovej povinnosti (služba § 15 ods. 1) ani oslobodené " +
                              "dodanie tovaru do EÚ (§ 43) nepreukáže a plnenie chýba v súhrnnom výkaze.",
                        "Ak je odberateľ platiteľom DPH v inom štáte EÚ, doplňte jeho IČ DPH (partner aj doklad, overte ho vo VIES); " +
                        "inak opravte doklad na slovenskú DPH.", DocRoute(x));
                }
            }
        }
    }

    /// <summary>
    /// Služba firme z tretieho štátu má slovenskú DPH: miestom dodania služby firme je štát, kde má
    /// príjemca sídlo (§ 15 ods. 1 ZDPH) – výnimky sú výslovné (služby k nehnuteľnosti v SR, preprava
    /// osôb, stravovanie a vstupy na podujatia v SR); tovar sa tu neposudzuje. Fyzická osoba sa berie
    /// ako občan a nekontroluje sa.
    /// </summary>
    public static IEnumerable<ControlFinding> ThirdCountryServiceWithSkVat(ControlData d)
    {
        if (!VatPayer(d)) yield break;
        var stock = d.StockItems.ToDictionary(s => s.Id);
        var partners = d.Partners.ToDictionary(p => p.Id);
        foreach (var x in d.Documents.Where(IssuedForVat))
        {
            if (VatSumTypes.AreaOf(x.PartnerCountry, x.PartnerIcDph) != PartnerArea.Third) continue;
            // Documents whose partner is missing, unknown or a natural person are skipped.
            if (!partners.TryGetValue(x.PartnerId ?? Guid.Empty, out var p) || p.IsNaturalPerson) continue;
            // Only positive-rate, non-advance lines that IsGoods does not classify as goods are
            // counted.
            var svc = x.Items.Where(i => i.AdvanceDocumentId == null && i.VatRate > 0 &&
                !VatSumTypes.IsGoods(i.StockItemId is { } sid && stock.TryGetValue(sid, out var s) ? s : null)).ToList();
            if (svc.Count == 0) continue;
            // VAT is summed in the document currency, then converted to EUR and rounded once.
            var vat = Money.R2(Money.ToEur(svc.Sum(i => i.Vat), x.Currency, x.ExchangeRate));
            yield return F("VAT_THIRD_SERVICE_SK_VAT", ControlSeverity.Warning, ControlAreas.Vat, "Document", x.Id, x.Number,
                "Služba firme z tretieho štátu so slovenskou DPH",
                $"{TypeName(x.Type)} {x.Number}: {x.PartnerName} ({x.PartnerCountry}) – na službách je " +
                $"slovenská DPH {M(vat)}.",
                "Miestom dodania služby firme je štát, kde má príjemca sídlo (§ 15 ods. 1 ZDPH) – slovenská DPH sa pri " +
                "službe firme mimo EÚ spravidla neuplatňuje; výnimkou sú najmä služby k nehnuteľnosti v SR, preprava osôb, " +
                "stravovanie a vstupy na podujatia v SR.",
                "Ak nejde o výnimku, opravte doklad na sadzbu 0 % (služba s miestom dodania mimo tuzemska, typ sumy O); " +
                "ak je príjemca občan, označte partnera ako občana.", DocRoute(x));
        }
    }
}
