/*
 * Scans an already-loaded company snapshot for VAT and consistency problems: cross-border sales
 * over the OSS limit, item VAT arithmetic, quantities on linked documents and stock issues, tax
 * flags on exchange-difference accounts, and unbalanced journal entries. Each check is a lazy
 * iterator over the ControlData it is given, so nothing is computed until the caller enumerates
 * the result. The checks share no state with each other, and each builds its own lookup
 * dictionaries per call. A check yields one finding per offending year, document or journal entry,
 * with Slovak texts and a UI route to the offending record.
 */
using System.Globalization;
using Briremex.Api.Domain;
using Briremex.Api.Features.Reports;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Control;

/// <summary>
/// Automatic control checks. Each check takes the already-loaded company snapshot and
/// returns findings; no check touches the database itself.
/// </summary>
public static partial class ControlChecks
{
    /// <summary>
    /// Sales with Slovak VAT cumulated per calendar year by tax date. Per year, the crossing
    /// document is the one on which the running sum passes 10 000 €, or the year's first
    /// document when the previous year was already over the limit.
    /// </summary>
    public static IEnumerable<ControlFinding> OssThreshold(ControlData d)
    {
        // A company that is not a VAT payer gets an empty sequence, because yield break ends the
        // iterator before any work is done.
        if (!VatPayer(d))
        {
            yield break;
        }
        var partners = d.Partners.ToDictionary(p => p.Id);
        // A document's net is the sum of its taxed items (VatRate > 0) that are not settled
        // against an advance, converted to EUR with the document's own currency and rate and
        // rounded to cents. Zero nets drop out, while negative nets (credit notes) stay in and
        // lower the running sum. Ordering by tax date, then ordinal number, decides which document
        // is the crossing one when several share a date.
        var slices = d.DocumentsForNumbering
            .Where(AnyCounts)
            .Select(x => (Doc: x, Net: Money.R2(Money.ToEur(x.Items
                .Where(i => i.AdvanceDocumentId is null && i.VatRate > 0).Sum(i => i.Net), x.Currency, x.ExchangeRate))))
            .Where(s => s.Net != 0)
            .OrderBy(s => s.Doc.TaxDate).ThenBy(s => s.Doc.Number, StringComparer.Ordinal)
            .ToList();
        // Groups all years in the snapshot, not only the requested period, so the previous year's
        // total is still available when that year lies before From.
        var byYear = slices.GroupBy(s => s.Doc.TaxDate.Year).ToDictionary(g => g.Key, g => g.ToList());
        foreach (var (year, docs) in byYear.OrderBy(kv => kv.Key))
        {
            // The period filter works on whole calendar years: a From date in March still checks
            // that entire year. && binds tighter than ||, so each bound is tested only when it is
            // set.
            if (d.From is not null && year < d.From.Value.Year || d.To is not null && year > d.To.Value.Year)
            {
                continue;
            }
            // A year with no qualifying sales contributes 0.
            var previous = byYear.TryGetValue(year - 1, out var p) ? p.Sum(s => s.Net) : 0m;
            var current = docs.Sum(s => s.Net);
            Document? crossing = null;
            // The comparison is strict, so a total exactly at the limit does not count as
            // exceeded.
            if (previous > OssLimit)
            {
                // docs is ordered by tax date and then number, so this is the year's earliest
                // document.
                crossing = docs[0].Doc; // limit already exceeded in the previous year
            }
            else
            {
                // With a 10 000 limit, nets of 6 000, 3 000 and 1 500 give running sums of 6 000,
                // 9 000 and 10 500, so the third document is the crossing one. If the year never
                // passes the limit, crossing stays null and the year is skipped.
                var sum = 0m;
                foreach (var s in docs)
                {
                    sum += s.Net;
                    if (sum > OssLimit) { crossing = s.Doc; break; }
                }
            }
            if (crossing is null)
            {
                continue;
            }
            // Country codes are trimmed and upper-cased, empty codes are dropped, and duplicates
            // are removed before an ordinal sort, so the list reads the same on every run.
            var countries = string.Join(", ", docs.Select(s => s.Doc.PartnerCountry.Trim().ToUpperInvariant()).Where(c => c.Length > 0).Distinct().OrderBy(c => c, StringComparer.Ordinal));
            // The identifier comes from the code and the year, so each year produces at most one
            // finding. The route points to the crossing document.
            yield return F("VAT_OSS_THRESHOLD", ControlSeverity.Warning, ControlAreas.Vat, "Company", StableId("VAT_OSS_THRESHOLD", year.ToString(CultureInfo.InvariantCulture)), year.ToString(CultureInfo.InvariantCulture),
                $"Predaj zákazníkom bez IČ DPH v iných štátoch EÚ nad 10 000 € ({year})",
                previous > OssLimit
                    ? $"Predaj so slovenskou DPH zákazníkom bez IČ DPH v iných štátoch EÚ ({countries}) bol v roku {year - 1} {M(previous)} a v roku {year} je {M(current)} – limit 10 000 € bol prekročený už v predchádzajúcom roku."
                    : $"Predaj so slovenskou DPH zákazníkom bez IČ DPH v iných štátoch EÚ ({countries}) je v roku {year} {M(current)}; limit 10 000 € prekročil doklad {crossing.Number} ({D(crossing.TaxDate)}).",
                "Pri elektronických, telekomunikačných a vysielacích službách a pri predaji tovaru na diaľku zákazníkom v EÚ sa nad limitom uplatňuje DPH štátu zákazníka (osobitná úprava OSS, § 68a – 68c ZDPH) – slovenská DPH je potom nesprávna.",
                "Overte druh plnenia: pri takýchto službách alebo predaji na diaľku sa zaregistrujte do OSS a fakturujte s DPH štátu zákazníka; pri iných službách (poradenstvo, ubytovanie, stravovanie) je slovenská DPH správna – nález označte Nevykazovať.",
                $"/documents/by-id/{crossing.Id}");
        }
    }

    /// <summary>
    /// Line VAT that does not match net × rate, or a gross that does not match net + VAT.
    /// </summary>
    public static IEnumerable<ControlFinding> ItemVatMismatch(ControlData d)
    {
        // Draft documents and documents without items are not checked.
        foreach (var doc in d.Documents.Where(x => x.Status != DocumentStatus.Draft && x.Items.Count > 0))
        {
            // An item is flagged when its stored VAT differs by more than 0.01 from net × rate /
            // 100 rounded to cents, or when gross differs from net + VAT by more than 0.01. For
            // example, net 10.05 at 20 % gives 2.01: a stored 2.03 is flagged, a stored 2.02 is
            // not. Sorting by line number makes the sample show the earliest lines.
            var off = doc.Items.Where(i => Math.Abs(i.Vat - Money.R2(i.Net * i.VatRate / 100m)) > 0.01m || Math.Abs(i.Gross - (i.Net + i.Vat)) > 0.01m).OrderBy(i => i.LineNo).ToList();
            if (off.Count == 0)
            {
                continue;
            }
            // The sample shows the first three offending lines with the recomputed VAT, and an
            // ellipsis is added when there are more.
            var sample = string.Join("; ", off.Take(3).Select(i => $"r. {i.LineNo} {i.Description}: základ {M(i.Net)}, sadzba {i.VatRate.ToString("0.##", Sk)} %, DPH {M(i.Vat)} (správne {M(Money.R2(i.Net * i.VatRate / 100m))})"));
            yield return F("DOC_ITEM_VAT_MISMATCH", ControlSeverity.Error, ControlAreas.Invoicing, "Document", doc.Id, doc.Number,
                "DPH položky nesedí so základom a sadzbou",
                $"{TypeName(doc.Type)} {doc.Number}: {off.Count} položiek – {sample}{(off.Count > 3 ? " …" : "")}.",
                "Súčet dokladu, priznanie DPH a kontrolný výkaz nesúhlasia s tým, čo je na položkách.",
                "Otvorte doklad a uložte položku znova (DPH sa prepočíta), alebo opravte sadzbu položky.",
                DocRoute(doc));
        }
    }

    /// <summary>
    /// Stock quantities of a converted document compared with the document it was created
    /// from, and stock quantities of an invoice compared with the stock issues linked to it.
    /// </summary>
    public static IEnumerable<ControlFinding> LinkedQuantities(ControlData d)
    {
        // ToDictionary throws if two documents share an Id.
        var byId = d.Documents.ToDictionary(x => x.Id);
        foreach (var source in d.Documents.Where(x => x.Status != DocumentStatus.Draft && IsInvoice(x.Type) && x.ConvertedToId is not null))
        {
            // Conversions whose target is missing, still a draft, a received invoice or a cash
            // receipt are not compared.
            if (!byId.TryGetValue(source.ConvertedToId!.Value, out var target) || target.Status == DocumentStatus.Draft || target.Type is DocumentType.ReceivedInvoice or DocumentType.CashReceipt)
            {
                continue;
            }
            // When either side has no stock quantities, the pair is skipped, so documents without
            // stock lines never produce this finding.
            var have = Qty(source.Items);
            if (have.Count == 0)
            {
                continue;
            }
            var want = Qty(target.Items);
            if (want.Count == 0)
            {
                continue;
            }
            // A stock item that appears on only one side is compared against 0. For example,
            // source 5 and target 4 is flagged, while differences up to 0.0001 are treated as
            // equal.
            var keys = have.Keys.Union(want.Keys).Where(k => Math.Abs(have.GetValueOrDefault(k) - want.GetValueOrDefault(k)) > 0.0001m).ToList();
            if (keys.Count == 0)
            {
                continue;
            }
            // Names are looked up only for flagged pairs. An unknown stock item id is shown as a
            // dash.
            var names = d.StockItems.ToDictionary(s => s.Id, s => s.Name);
            var sample = string.Join("; ", keys.Take(3).Select(k => $"{(names.TryGetValue(k, out var n) ? n : "–")} (podklad {Q(have.GetValueOrDefault(k))}, doklad {Q(want.GetValueOrDefault(k))})"));
            yield return F("DOC_LINKED_QTY_MISMATCH", ControlSeverity.Warning, ControlAreas.Invoicing, "Document", target.Id, target.Number,
                "Množstvá prepojených dokladov nesúhlasia",
                $"{TypeName(target.Type)} {target.Number} vznikla z dokladu {TypeName(source.Type)} {source.Number}, no množstvá kariet sa líšia: {sample}{(keys.Count > 3 ? " …" : "")}.",
                "Fakturuje sa iné množstvo, než bolo dodané alebo objednané.",
                "Porovnajte doklady a opravte množstvo na faktúre alebo na dodacom liste.",
                DocRoute(target));
        }

        // Only movements linked to a document are used. Several issues for the same document fall
        // into one group.
        var movements = d.StockMovements.Where(m => m.DocumentId is not null).GroupBy(m => m.DocumentId!.Value);
        foreach (var group in movements)
        {
            // Only non-draft invoice-type documents are compared with their issues.
            if (!byId.TryGetValue(group.Key, out var sold) || sold.Status == DocumentStatus.Draft || !IsInvoice(sold.Type))
            {
                continue;
            }
            var soldQty = Qty(sold.Items);
            if (soldQty.Count == 0)
            {
                continue;
            }
            // Quantities are summed per stock item across all movements of the group, so issues of
            // 3 and 2 match an invoice line of 5.
            var moved = group.SelectMany(m => m.Lines).GroupBy(l => l.StockItemId).ToDictionary(g => g.Key, g => g.Sum(l => l.Quantity));
            var keys = soldQty.Keys.Union(moved.Keys).Where(k => Math.Abs(soldQty.GetValueOrDefault(k) - moved.GetValueOrDefault(k)) > 0.0001m).ToList();
            if (keys.Count == 0)
            {
                continue;
            }
            var names = d.StockItems.ToDictionary(s => s.Id, s => s.Name);
            var sample = string.Join("; ", keys.Take(3).Select(k => $"{(names.TryGetValue(k, out var n) ? n : "–")} (faktúra {Q(soldQty.GetValueOrDefault(k))}, výdajky {Q(moved.GetValueOrDefault(k))})"));
            yield return F("STOCK_ISSUE_QTY_MISMATCH", ControlSeverity.Warning, ControlAreas.Stock, "Document", sold.Id, sold.Number,
                "Výdajka nesúhlasí s faktúrou",
                $"{TypeName(sold.Type)} {sold.Number} má výdajky ({string.Join(", ", group.Select(m => m.Number))}) s inými množstvami: {sample}{(keys.Count > 3 ? " …" : "")}.",
                "Stav skladu a náklad na predaný tovar nesúhlasia s fakturáciou.",
                "Opravte výdajku alebo vystavte doplňujúcu výdajku / príjemku na rozdiel.",
                DocRoute(sold));
        }
    }

    /// <summary>
    /// Exchange differences booked on a 563 / 663 account whose non-tax flag contradicts the
    /// company's setting for exchange differences in the tax base.
    /// </summary>
    public static IEnumerable<ControlFinding> FxDifferenceAccounts(ControlData d)
    {
        // Maps account number to its non-tax flag. ToDictionary throws on duplicate account
        // numbers.
        var accounts = d.Accounts.ToDictionary(a => a.Number, a => a.IsNonTax);
        foreach (var entry in d.Entries)
        {
            // A line is flagged when its account starts with 563 or 663 and its non-tax flag
            // equals the company's "in tax base" setting: with exchange differences in the tax
            // base, a non-tax account is wrong, and the reverse also holds. Accounts that are
            // missing from the chart are ignored. Distinct lists each account once per entry.
            var wrong = entry.Lines
                .Where(l => (l.AccountNumber.StartsWith("563") || l.AccountNumber.StartsWith("663"))
                    && accounts.TryGetValue(l.AccountNumber, out var nonTax) && nonTax == d.FxDiffInTaxBase)
                .Select(l => l.AccountNumber)
                .Distinct()
                .ToList();
            if (wrong.Count == 0)
            {
                continue;
            }
            yield return F("FX_DIFF_ACCOUNT_TAX_FLAG", ControlSeverity.Warning, ControlAreas.Eud, "JournalEntry", entry.Id, entry.DocumentNumber,
                "Kurzový rozdiel na účte s nesprávnym daňovým príznakom",
                d.FxDiffInTaxBase
                    ? $"Zápis {EntryLabel(entry)} účtuje kurzový rozdiel na nedaňový účet {string.Join(", ", wrong)}, firma má kurzové rozdiely v základe dane."
                    : $"Zápis {EntryLabel(entry)} účtuje kurzový rozdiel na daňový účet {string.Join(", ", wrong)}, firma má kurzové rozdiely mimo základu dane.",
                "Priznanie k dani z príjmov pripočíta alebo odpočíta kurzové rozdiely nesprávne (r. 160 / 260).",
                "Preúčtujte riadok na analytiku 563 / 663 so správnym príznakom „nedaňový“, alebo zmeňte nastavenie firmy (Firma → Účtovníctvo → kurzové rozdiely v základe dane).",
                $"/journal/{entry.Id}");
        }
    }

    /// <summary>
    /// Journal entries whose debit and credit sides differ by half a cent or more.
    /// </summary>
    public static IEnumerable<ControlFinding> UnbalancedEntries(ControlData d)
    {
        foreach (var entry in d.Entries)
        {
            var debit = entry.Lines.Sum(l => l.Debit);
            var credit = entry.Lines.Sum(l => l.Credit);
            // Differences below half a cent count as balanced: 100.00 against 100.004 passes,
            // while 100.00 against 100.01 is reported. The reported difference is positive when
            // debit exceeds credit.
            if (Math.Abs(debit - credit) < 0.005m)
            {
                continue;
            }
            yield return F("JE_UNBALANCED", ControlSeverity.Error, ControlAreas.Eud, "JournalEntry", entry.Id, EntryLabel(entry),
                "Nevyrovnaný účtovný zápis",
                $"Strana MD {M(debit)} sa nerovná strane D {M(credit)} (rozdiel {M(debit - credit)}).",
                "Obratová predvaha a hlavná kniha nesedia, súvaha nemá vyrovnané aktíva a pasíva.",
                "Otvorte účtovný doklad a doplňte alebo opravte riadky tak, aby sa súčty MD a D rovnali.",
                $"/journal/{entry.Id}");
        }
    }
}
