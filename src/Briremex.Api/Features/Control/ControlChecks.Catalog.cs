/*
 * Defines the catalog of accounting control checks and implements four of them: unlocked documents
 * dated in a closed VAT period, the reverse-charge limit for limited goods, an undistributed 431
 * result, and 343 balances against VAT closings. Each catalog entry pairs a check code, a Slovak
 * title, an area, a flag, the finding codes the check can emit, and a function that reads the
 * shared ControlData snapshot. Each check is a lazy iterator that yields ControlFinding objects
 * built through F, with D, M, TypeName and DocRoute formatting dates, amounts, document types and
 * navigation routes.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Control;

public static partial class ControlChecks
{
    /// <summary>
    /// The check code and the emitted finding codes need not match: SALDO_MISMATCH, DOC_UNPOSTED,
    /// DOC_LINKED_QTY_MISMATCH and VAT_EU_REGIME each list two finding codes, and VAT_EU_REGIME
    /// emits neither code under its own name.
    /// </summary>
    public static readonly IReadOnlyList<ControlCheckInfo> Catalog =
    [
        new("JE_UNBALANCED", "Nevyvážené účtovné zápisy (Σ MD ≠ Σ D)", ControlAreas.Eud, false, new[] { "JE_UNBALANCED" }, UnbalancedEntries),
        new("JE_ACCOUNT_MISSING", "Zápisy na účet mimo účtového rozvrhu", ControlAreas.Eud, false, new[] { "JE_ACCOUNT_MISSING" }, EntriesWithUnknownAccounts),
        new("JE_OUTSIDE_FISCAL_YEAR", "Zápisy mimo založeného účtovného roka", ControlAreas.Eud, false, new[] { "JE_OUTSIDE_FISCAL_YEAR" }, EntriesOutsideFiscalYear),
        new("ACC_701_NOT_ZERO", "Začiatočný účet súvahový 701 nie je nulový", ControlAreas.Eud, false, new[] { "ACC_701_NOT_ZERO" }, OpeningAccountNotZero),
        new("SALDO_MISMATCH", "Saldokonto 311/321 oproti otvoreným dokladom", ControlAreas.Eud, false, new[] { "SALDO_RECEIVABLES_MISMATCH", "SALDO_PAYABLES_MISMATCH" }, SaldoReconciliation),
        new("DOC_UNPOSTED", "Nezaúčtované vystavené doklady a staré rozpracované doklady", ControlAreas.Eud, true, new[] { "DOC_UNPOSTED", "DOC_DRAFT_OLD" }, UnpostedDocuments),
        new("DOC_ENTRY_TOTAL_MISMATCH", "Suma zaúčtovania sa líši od dokladu", ControlAreas.Eud, true, new[] { "DOC_ENTRY_TOTAL_MISMATCH" }, PostedTotalMismatch),
        new("DOC_VAT_LINE_MISSING", "Zaúčtovaná faktúra s DPH bez riadku 343", ControlAreas.Eud, false, new[] { "DOC_VAT_LINE_MISSING" }, PostedInvoicesWithoutVatLine),
        new("CASH_NEGATIVE_BALANCE", "Záporný zostatok pokladnice", ControlAreas.Eud, false, new[] { "CASH_NEGATIVE_BALANCE" }, CashBookFindings),
        new("DOC_NUMBER_GAP", "Medzery v číslovaní dokladov", ControlAreas.Invoicing, false, new[] { "DOC_NUMBER_GAP" }, NumberingGaps),
        new("DOC_DUPLICATE_VS", "Rovnaký variabilný symbol na viacerých otvorených faktúrach", ControlAreas.Invoicing, false, new[] { "DOC_DUPLICATE_VS" }, DuplicateVariableSymbols),
        new("DOC_PARTNER_NO_ICO", "Faktúra pre firmu bez IČO", ControlAreas.Invoicing, false, new[] { "DOC_PARTNER_NO_ICO" }, InvoicesWithPartnerWithoutIco),
        new("DOC_DUE_BEFORE_ISSUE", "Splatnosť pred dátumom vystavenia", ControlAreas.Invoicing, true, new[] { "DOC_DUE_BEFORE_ISSUE" }, DueBeforeIssue),
        new("DOC_NO_EXTERNAL_NUMBER", "Došlá faktúra bez čísla dodávateľa", ControlAreas.Invoicing, false, new[] { "DOC_NO_EXTERNAL_NUMBER" }, ReceivedWithoutExternalNumber),
        new("DOC_OVERDUE_NO_REMINDER", "Faktúra dlho po splatnosti bez upomienky", ControlAreas.Invoicing, false, new[] { "DOC_OVERDUE_NO_REMINDER" }, OverdueWithoutReminder),
        new("DOC_ITEM_VAT_MISMATCH", "DPH položky nesedí so základom a sadzbou", ControlAreas.Invoicing, false, new[] { "DOC_ITEM_VAT_MISMATCH" }, ItemVatMismatch),
        new("DOC_LINKED_QTY_MISMATCH", "Množstvá prepojených dokladov a výdajok", ControlAreas.Invoicing, false, new[] { "DOC_LINKED_QTY_MISMATCH", "STOCK_ISSUE_QTY_MISMATCH" }, LinkedQuantities),
        new("STOCK_NEGATIVE_QTY", "Záporný stav skladovej karty", ControlAreas.Stock, false, new[] { "STOCK_NEGATIVE_QTY" }, NegativeStock),
        new("STOCK_ZERO_AVG_PRICE", "Zásoba bez ocenenia", ControlAreas.Stock, true, new[] { "STOCK_ZERO_AVG_PRICE" }, StockWithoutAvgPrice),
        new("STOCK_MOVEMENT_EMPTY", "Skladový pohyb bez položiek", ControlAreas.Stock, false, new[] { "STOCK_MOVEMENT_EMPTY" }, MovementsWithoutLines),
        new("ASSET_DEPRECIATION_MISSING", "Majetok v užívaní bez zaúčtovaných odpisov", ControlAreas.Assets, false, new[] { "ASSET_DEPRECIATION_MISSING" }, AssetsWithoutDepreciation),
        new("ASSET_PRICE_INVALID", "Majetok s nekladnou obstarávacou cenou", ControlAreas.Assets, false, new[] { "ASSET_PRICE_INVALID" }, AssetsWithInvalidPrice),
        new("PARTNER_DUPLICATE_ICO", "Viac aktívnych partnerov s rovnakým IČO", ControlAreas.Registers, false, new[] { "PARTNER_DUPLICATE_ICO" }, PartnersWithDuplicateIco),
        new("PARTNER_INVALID_IBAN", "Partner s neplatným IBAN", ControlAreas.Registers, false, new[] { "PARTNER_INVALID_IBAN" }, PartnersWithInvalidIban),
        new("ACCOUNT_INACTIVE_USED", "Neaktívny účet so zápismi", ControlAreas.Registers, true, new[] { "ACCOUNT_INACTIVE_USED" }, InactiveAccountsInUse),
        new("VAT_DOC_IN_CLOSED_PERIOD", "Doklad v uzavretom období DPH", ControlAreas.Vat, false, new[] { "VAT_DOC_IN_CLOSED_PERIOD" }, DocumentsInClosedVatPeriod),
        new("ACC_431_NOT_DISTRIBUTED", "Nerozdelený výsledok hospodárenia (431)", ControlAreas.Eud, false, new[] { "ACC_431_NOT_DISTRIBUTED" }, ResultNotDistributed),
        new("FX_DIFF_ACCOUNT_TAX_FLAG", "Kurzové rozdiely na účte s nesprávnym daňovým príznakom", ControlAreas.Eud, false, new[] { "FX_DIFF_ACCOUNT_TAX_FLAG" }, FxDifferenceAccounts),
        new("VAT_343_MISMATCH", "Zostatok účtov 343 oproti priznaniu DPH", ControlAreas.Vat, false, new[] { "VAT_343_MISMATCH" }, VatAccountVsReturn),
        new("VAT_69_12_LIMIT", "Prenos daňovej povinnosti pri mobilných telefónoch a integrovaných obvodoch – limit 5 000 €", ControlAreas.Vat, false, new[] { "VAT_69_12_LIMIT" }, ReverseChargeLimit),
        new("VAT_EU_REGIME", "Plnenie do EÚ bez IČ DPH odberateľa", ControlAreas.Vat, false, new[] { "VAT_EU_NO_VATID", "VAT_EU_CODE_NOT_EU" }, EuSupplyWithoutVatId),
        new("VAT_THIRD_SERVICE_SK_VAT", "Služba firme z tretieho štátu so slovenskou DPH", ControlAreas.Vat, false, new[] { "VAT_THIRD_SERVICE_SK_VAT" }, ThirdCountryServiceWithSkVat),
        new("VAT_OSS_THRESHOLD", "Predaj zákazníkom bez IČ DPH v iných štátoch EÚ nad 10 000 € (OSS)", ControlAreas.Vat, false, new[] { "VAT_OSS_THRESHOLD" }, OssThreshold),
    ];

    /// <summary>
    /// Threshold of 10 000 EUR matching the VAT_OSS_THRESHOLD title.
    /// </summary>
    public const decimal OssLimit = 10000m;

    /// <summary>
    /// The sk-SK culture is resolved once and cached for the lifetime of the process.
    /// </summary>
    private static readonly CultureInfo Sk = CultureInfo.GetCultureInfo("sk-SK");
    /// <summary>
    /// The lazy stem stops as soon as the rest matches, so num takes the whole trailing digit run:
    /// "INV-12" gives stem "INV-" and num "12". A string without trailing digits does not match.
    /// </summary>
    private static readonly Regex TrailingDigits = new(@"^(?<stem>.*?)(?<num>\d+)$", RegexOptions.Compiled);

    public static IEnumerable<ControlFinding> DocumentsInClosedVatPeriod(ControlData d)
    {
        // Cancelled closings are ignored. With no valid closing left there is no period to compare
        // against, so the check yields nothing.
        var closings = d.VatClosings.Where(c => !c.IsCancelled).ToList();
        if (closings.Count == 0) yield break;
        // Missing VAT settings are treated as not single-entry.
        var singleEntry = d.Vat?.SingleEntry == true;
        // Only documents that enter the return by VAT date, belong in it, and are still not
        // VatLocked can be absent from a filed return.
        foreach (var doc in d.Documents.Where(x => VatClosingEndpoints.EntersReturnByVatDate(x)
                                                   && VatClosingEndpoints.IsInReturn(x, singleEntry)
                                                   && !x.VatLocked))
        {
            // VatApplyDate, when set, overrides TaxDate for the period lookup.
            var vatDate = doc.VatApplyDate ?? doc.TaxDate;
            // If closings overlap, the first one in list order is reported.
            var closing = closings.FirstOrDefault(c => vatDate >= c.PeriodFrom && vatDate <= c.PeriodTo);
            if (closing is null) continue;
            yield return F("VAT_DOC_IN_CLOSED_PERIOD", ControlSeverity.Warning, ControlAreas.Vat,
                "Document", doc.Id, doc.Number,
                "Doklad v uzavretom období DPH",
                $"{TypeName(doc.Type)} {doc.Number} má dátum DPH {D(doc.TaxDate)} v období uzávierky DPH " +
                $"č. {closing.SequenceNo} ({D(closing.PeriodFrom)} – {D(closing.PeriodTo)}), ale nie je v nej zahrnutý.",
                "Podané priznanie DPH za toto obdobie nesúhlasí s evidenciou – doklad v ňom chýba.",
                "Podajte dodatočné priznanie DPH za dané obdobie, alebo presuňte dátum DPH dokladu do otvoreného obdobia.",
                DocRoute(doc));
        }
    }

    /// <summary>
    /// Mobilné telefóny a integrované obvody (§ 69 ods. 12 ZDPH): prenos daňovej povinnosti na odberateľa
    /// platí v tuzemsku len vtedy, keď celkový základ dane z týchto tovarov na faktúre presahuje 5 000 €.
    /// Druh tovaru určuje kód colného sadzobníka položky, inak skladovej karty; prenos daňovej povinnosti
    /// je účinný typ sumy položky (OA2 na vystavenej, samozdanenie na došlej faktúre).
    /// </summary>
    public static IEnumerable<ControlFinding> ReverseChargeLimit(ControlData d)
    {
        // Non-payers of VAT cannot apply reverse charge, so the check yields nothing for them.
        if (!VatPayer(d)) yield break;
        // ToDictionary throws if two stock items share an Id.
        var stock = d.StockItems.ToDictionary(s => s.Id);
        // Only issued and received invoices count; drafts, cancelled documents and opening items
        // are skipped.
        foreach (var doc in d.Documents.Where(x => x.Type is DocumentType.IssuedInvoice or DocumentType.ReceivedInvoice
                     && x.Status is not (DocumentStatus.Draft or DocumentStatus.Cancelled) && !x.IsOpeningItem))
        {
            // The rule applies only to domestic supplies; foreign partners are handled elsewhere.
            if (VatSumTypes.AreaOf(doc.PartnerCountry, doc.PartnerIcDph) != PartnerArea.Domestic) continue;
            // Lines with AdvanceDocumentId are left out so advance deductions do not change the
            // total. The line's customs code wins over the card's, and the card is null when the
            // item has no stock id or the id is unknown.
            var goods = doc.Items.Where(i => i.AdvanceDocumentId is null)
                .Select(i => (Item: i, Card: i.StockItemId is { } sid && stock.TryGetValue(sid, out var s) ? s : null))
                .Select(p => (p.Item,
                    Kind: SelfAssessment.LimitedGoodsOf(p.Item.CustomsCode ?? p.Card?.CustomsCode),
                    Reverse: SelfAssessment.IsDomesticReverseChargeCode(VatSumTypes.EffectiveOf(doc, p.Item, p.Card, d.Vat)?.Code)))
                .Where(p => p.Kind is not null)
                .ToList();
            if (goods.Count == 0) continue;
            // Only limited goods lines are summed, converted to EUR and rounded to cents. For
            // example, lines of 4 000 and 1 500 give 5 500, which is over the limit.
            var total = Money.R2(Money.ToEur(goods.Sum(p => p.Item.Net), doc.Currency, doc.ExchangeRate));
            // The comparison is strict, so a total exactly at the threshold counts as under the
            // limit.
            var over = total > SelfAssessment.LimitedGoodsThreshold;
            // Nad limitom sa daň prenáša len na platiteľa – bez IČ DPH partnera je slovenská DPH správna.
            if (over && string.IsNullOrWhiteSpace(doc.PartnerIcDph)) continue;
            // Every limited line must have reverse charge exactly when the total is over. With a
            // total over the limit, a line without reverse charge is wrong; with a total under the
            // limit, a reverse-charged line is wrong.
            var wrong = goods.Where(p => p.Reverse != over).ToList();
            if (wrong.Count == 0) continue;
            // Goods kinds are deduplicated and sorted before naming, so the text stays stable
            // whatever the line order.
            var kinds = string.Join(" a ", goods.Select(p => p.Kind!.Value).Distinct().OrderBy(k => k)
                .Select(SelfAssessment.LimitedGoodsName));
            var issued = doc.Type == DocumentType.IssuedInvoice;
            // Only the offending line numbers are listed, in ascending order, such as "r. 2, r.
            // 5".
            var lines = string.Join(", ", wrong.Select(p => p.Item.LineNo).OrderBy(n => n).Select(n => $"r. {n}"));
            // Title, explanation and remedy each branch on over and on issued versus received,
            // giving four message variants.
            yield return F("VAT_69_12_LIMIT", ControlSeverity.Error, ControlAreas.Vat, "Document", doc.Id, doc.Number,
                over ? "Chýba prenos daňovej povinnosti – mobilné telefóny / integrované obvody nad 5 000 €"
                     : "Prenos daňovej povinnosti pod limitom 5 000 €",
                $"{TypeName(doc.Type)} {doc.Number}: základ dane z dodania {kinds} je {M(total)} " +
                (over
                    ? $"(nad 5 000 €), položky {lines} však {(issued ? "nemajú prenos daňovej povinnosti – je na nich slovenská DPH" : "nie sú samozdanené")}."
                    : $"(do 5 000 €), položky {lines} však majú prenos daňovej povinnosti{(issued ? " (typ sumy OA2)" : " (samozdanenie)")}."),
                over
                    ? (issued
                        ? "Daň platí odberateľ (§ 69 ods. 12 ZDPH) – slovenská DPH na faktúre je nesprávna a doklad patrí do kontrolného výkazu A.2."
                        : "Daň platí príjemca samozdanením (§ 69 ods. 12 ZDPH) – DPH dodávateľa si nemožno odpočítať a samozdanenie chýba v priznaní aj v kontrolnom výkaze B.1.")
                    : (issued
                        ? "Pri základe do 5 000 € sa prenos daňovej povinnosti neuplatní – daň platí dodávateľ a v priznaní chýba slovenská DPH."
                        : "Pri základe do 5 000 € daň platí dodávateľ – samozdanenie nemá oporu v zákone a odpočet dane je nesprávny."),
                over
                    ? (issued
                        ? "Opravte položky na typ sumy OA2 (prenos daňovej povinnosti, sadzba 0 %) a doplňte kód colného sadzobníka; odberateľovi vystavte opravnú faktúru."
                        : "Vyžiadajte si od dodávateľa opravnú faktúru bez DPH a položky zaúčtujte so samozdanením.")
                    : (issued
                        ? "Opravte položky na slovenskú DPH a vystavte odberateľovi opravnú faktúru."
                        : "Vyžiadajte si od dodávateľa faktúru so slovenskou DPH a položky zaúčtujte bez samozdanenia."),
                DocRoute(doc));
        }
    }

    public static IEnumerable<ControlFinding> ResultNotDistributed(ControlData d)
    {
        // Today comes from the server's local clock, so the Error/Warning split can change at
        // midnight.
        var today = DateOnly.FromDateTime(DateTime.Today);
        foreach (var fy in d.FiscalYears)
        {
            // Closing-period entries are excluded, so only opening and ordinary entries of that
            // year make up the 431 balance.
            var entries = d.Entries.Where(e => e.FiscalYear == fy.Year && e.Period != JournalPeriod.Closing).ToList();
            // A year without opening entries has no transferred result to distribute, so it is
            // skipped.
            if (!entries.Any(e => e.Period == JournalPeriod.Opening)) continue;
            // The balance is credit minus debit on accounts starting with 431. An opening credit
            // of 1 200 gives +1 200, reported as profit; a net debit is reported as a loss.
            var balance = Money.R2(entries.SelectMany(e => e.Lines)
                .Where(l => l.AccountNumber.StartsWith("431"))
                .Sum(l => l.Credit - l.Debit));
            if (balance == 0) continue;
            // The severity becomes Error only after the fiscal year's last day has passed; until
            // then the finding is a Warning.
            var overdue = today > fy.To;
            yield return F("ACC_431_NOT_DISTRIBUTED",
                overdue ? ControlSeverity.Error : ControlSeverity.Warning,
                ControlAreas.Eud, "FiscalYear", fy.Id, fy.Year.ToString(),
                "Výsledok hospodárenia v schvaľovaní nie je rozúčtovaný",
                $"Účet 431 má v roku {fy.Year} zostatok {M(Math.Abs(balance))} ({(balance > 0 ? "zisk" : "strata")} minulého roka prevedený otvorením účtovných kníh).",
                overdue
                    ? "Rok skončil, ale o rozdelení výsledku minulého roka sa neúčtovalo – súvaha vykazuje nerozdelený výsledok na účte 431."
                    : "Do konca roka treba zaúčtovať rozdelenie zisku alebo vysporiadanie straty podľa rozhodnutia valného zhromaždenia.",
                "Zaúčtujte interný doklad: 431 → 428 (nerozdelený zisk), 421 (zákonný rezervný fond), 364 (podiely na zisku) alebo 429 (neuhradená strata).",
                "/journal");
        }
    }

    public static IEnumerable<ControlFinding> VatAccountVsReturn(ControlData d)
    {
        // The check runs only when VatCoefficient is at least 1; below that the 343 balance is not
        // compared.
        if (d.VatCoefficient < 1m) yield break;
        // For VAT-on-payment documents and for credit notes, 343 amounts are taken by entry date
        // instead of document VAT date, so they are kept apart from the date-based set.
        var byPayment = d.Documents.Where(x => x.VatOnPayment || x.Type is DocumentType.CreditNote or DocumentType.ReceivedCreditNote)
            .Select(x => x.Id).ToHashSet();
        foreach (var c in d.VatClosings.Where(c => !c.IsCancelled))
        {
            // These are the period's documents by VatApplyDate or TaxDate, excluding payment-based
            // ones, those with VAT not applied, opening items and drafts.
            var docIds = d.Documents.Where(x => !byPayment.Contains(x.Id) && !x.VatNotApplied && !x.IsOpeningItem
                    && x.Status != DocumentStatus.Draft
                    && (x.VatApplyDate ?? x.TaxDate) >= c.PeriodFrom && (x.VatApplyDate ?? x.TaxDate) <= c.PeriodTo)
                .Select(x => x.Id).ToHashSet();
            // Instalment entries have no document and are matched by their own date.
            var instalments = d.Entries.Where(e => !e.DocumentId.HasValue && d.InstalmentEntryIds.Contains(e.Id)
                    && e.Period != JournalPeriod.Closing
                    && e.Date >= c.PeriodFrom && e.Date <= c.PeriodTo).ToList();
            // Manual normal-period entries count only when a line carries a VAT sum type;
            // instalment ids are excluded so no entry is counted twice.
            var manual = d.Entries.Where(e => !e.DocumentId.HasValue && !d.InstalmentEntryIds.Contains(e.Id)
                    && e.Period == JournalPeriod.Normal
                    && e.Date >= c.PeriodFrom && e.Date <= c.PeriodTo
                    && e.Lines.Any(l => l.VatSumType is { } t && SumTypeCatalog.Find(t)?.IsVat == true)).ToList();
            // Entries of payment-based documents are picked by entry date, so a payment in a later
            // period lands in that later closing.
            var bookedOnPayment = d.Entries.Where(e => e.DocumentId is { } id && byPayment.Contains(id)
                    && e.Period != JournalPeriod.Closing
                    && e.Date >= c.PeriodFrom && e.Date <= c.PeriodTo).ToList();
            // The return's liability is output minus input VAT, rounded to cents.
            var diff = Money.R2(c.OutputVat - c.InputVat);
            // A closing with nothing to compare and a zero liability is skipped.
            if (docIds.Count == 0 && instalments.Count == 0 && manual.Count == 0 && diff == 0) continue;
            // All four groups sum credit minus debit on 343 accounts; the groups do not overlap.
            // Entries of the period's documents are taken regardless of entry date, because those
            // documents were already chosen by VAT date.
            var journal = Money.R2(d.Entries
                    .Where(e => e.DocumentId is { } id && docIds.Contains(id) && e.Period != JournalPeriod.Closing)
                    .SelectMany(e => e.Lines).Where(l => l.AccountNumber.StartsWith("343"))
                    .Sum(l => l.Credit - l.Debit)
                + bookedOnPayment.SelectMany(e => e.Lines).Where(l => l.AccountNumber.StartsWith("343"))
                    .Sum(l => l.Credit - l.Debit)
                + instalments.SelectMany(e => e.Lines).Where(l => l.AccountNumber.StartsWith("343"))
                    .Sum(l => l.Credit - l.Debit)
                + manual.SelectMany(e => e.Lines).Where(l => l.AccountNumber.StartsWith("343"))
                    .Sum(l => l.Credit - l.Debit));
            // Up to 5 cents of difference is tolerated for rounding. For example, journal 1 000.04
            // against return 1 000.00 passes, while a difference of 0.06 is reported.
            var difference = Money.R2(journal - diff);
            if (Math.Abs(difference) <= 0.05m) continue;
            yield return F("VAT_343_MISMATCH", ControlSeverity.Warning, ControlAreas.Vat,
                "VatClosing", c.Id, c.SequenceNo.ToString(),
                "Zostatok účtu 343 nesúhlasí s priznaním DPH",
                $"Uzávierka DPH č. {c.SequenceNo} ({D(c.PeriodFrom)} – {D(c.PeriodTo)}): priznanie vykazuje daň {M(diff)}, " +
                $"z dokladov obdobia je na účtoch 343 zaúčtovaných {M(journal)} (rozdiel {M(difference)}).",
                "Daňová povinnosť v priznaní a v účtovníctve sa líšia – obratová predvaha účtu 343 nesedí s podaným priznaním.",
                "Skontrolujte doklady obdobia bez zaúčtovanej DPH, ručne opravené zápisy na 343 (interný doklad s DPH nesie na riadkoch typ sumy) a doklady zaúčtované na iný účet DPH; po oprave podajte dodatočné priznanie.",
                "/vat/closings");
        }
    }
}
