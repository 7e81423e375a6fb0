using System.Globalization;
using System.Text.RegularExpressions;
using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Control;

/// <summary>Pravidlá finančnej kontroly — čisté funkcie nad už načítanými dátami.</summary>
public static partial class ControlChecks
{
    /// <summary>Zápis odkazuje na účet, ktorý v účtovnom rozvrhu neexistuje — jeho obraty účtovníctvo nezobrazí.</summary>
    public static IEnumerable<ControlFinding> EntriesWithUnknownAccounts(ControlData d)
    {
        // Prázdny rozvrh (nový import, editor ho vytvorí pri prvom použití) nie je chyba — kontrola je zbytočná.
        HashSet<string> chart = d.Accounts.Select(a => a.Number).ToHashSet();
        if (chart.Count == 0) yield break;
        foreach (JournalEntry e in d.Entries)
        {
            // All unknown accounts of one entry go into a single finding, deduplicated and sorted
            // so the message text is stable.
            List<string> missing = [.. e.Lines.Select(l => l.AccountNumber).Where(a => !chart.Contains(a)).Distinct().OrderBy(a => a)];
            if (missing.Count == 0) continue;
            yield return F(
                "JE_ACCOUNT_MISSING", ControlSeverity.Warning, ControlAreas.Eud, "JournalEntry", e.Id,
                EntryLabel(e), "Účet nie je v účtovom rozvrhu",
                $"Zápis používa účet {string.Join(", ", missing)}, ktorý v účtovom rozvrhu neexistuje.",
                "Obraty účtu chýbajú v hlavnej knihe a vo výkazoch; účet sa nedá vybrať v editore.",
                "Doplňte účet do účtového rozvrhu (Číselník → Účtový rozvrh) alebo v doklade zvoľte existujúci účet.",
                $"/journal/{e.Id}");
        }
    }

    /// <summary>Zápis je mimo všetkých účtovných rokov firmy — v prehľadoch za daný rok sa nezobrazí.</summary>
    public static IEnumerable<ControlFinding> EntriesOutsideFiscalYear(ControlData d)
    {
        if (d.FiscalYears.Count == 0) yield break; // firma nemá založený žiadny účtovný rok
        foreach (JournalEntry e in d.Entries)
        {
            // Both fiscal-year bounds are inclusive.
            if (d.FiscalYears.Any(f => e.Date >= f.From && e.Date <= f.To)) continue;
            yield return F(
                "JE_OUTSIDE_FISCAL_YEAR", ControlSeverity.Info, ControlAreas.Eud, "JournalEntry", e.Id,
                EntryLabel(e), "Doklad mimo účtovného roka",
                $"Dátum zápisu {D(e.Date)} nepatrí do žiadneho účtovného roka firmy.",
                "Zápis sa nezobrazí v prehľadoch za účtovný rok a neprejde do závierky.",
                "Opravte dátum dokladu alebo založte účtovný rok v nastavení firmy.",
                $"/journal/{e.Id}");
        }
    }

    /// <summary>Doklady čakajúce na zaúčtovanie skresľujú účtovníctvo aj výkazy DPH.</summary>
    public static IEnumerable<ControlFinding> UnpostedDocuments(ControlData d)
    {
        // Without VAT settings the company is treated as double-entry, so issued documents can be
        // reported.
        bool singleEntry = d.Vat?.SingleEntry ?? false;
        foreach (Document x in d.Documents.Where(x => IsPostable(x.Type)))
        {
            // Days since issue. For example, a document issued 1 March and checked 5 April gives
            // 35. A future issue date gives a negative age and is never reported.
            int age = d.Today.DayNumber - x.IssueDate.DayNumber;
            // Opening items are skipped whatever their status.
            if (x.IsOpeningItem) continue;
            // Two-sided bookkeeping: invoices are posted transactionally, so any open one
            // means a failed posting. One-sided bookkeeping posts only on "Účtuj" by design.
            if (x.Status == DocumentStatus.Issued && age > 30 && !singleEntry)
                yield return F(
                    "DOC_UNPOSTED", ControlSeverity.Warning, ControlAreas.Eud, "Document", x.Id,
                    x.Number, "Nezaúčtovaný doklad",
                    $"{TypeName(x.Type)} {x.Number} z {D(x.IssueDate)} je {age} dní vystavená, ale nie je zaúčtovaná.",
                    "Doklad chýba v účtovnom denníku, v saldokonte a v priznaní DPH.",
                    "Otvorte doklad a zaúčtujte ho (Zaúčtuj), alebo ho stornujte, ak nemá platiť.",
                    DocRoute(x));
            else if (x.Status == DocumentStatus.Draft && age > 60)
                yield return F(
                    "DOC_DRAFT_OLD", ControlSeverity.Info, ControlAreas.Eud, "Document", x.Id,
                    x.Number, "Starý rozpracovaný doklad",
                    $"{TypeName(x.Type)} {x.Number} z {D(x.IssueDate)} je {age} dní rozpracovaná.",
                    "Rozpracovaný doklad nie je v účtovníctve, ale blokuje číslo v číselnom rade.",
                    "Dokončite a vystavte doklad, alebo ho zmažte.", DocRoute(x));
        }
    }

    /// <summary>Zaúčtovaná suma nesúhlasí so sumou dokladu — saldokonto a faktúra sa rozchádzajú.</summary>
    public static IEnumerable<ControlFinding> PostedTotalMismatch(ControlData d)
    {
        // ToDictionary throws if two entries share an Id.
        Dictionary<Guid, JournalEntry> entries = d.Entries.ToDictionary(e => e.Id);
        foreach (Document x in d.Documents.Where(d2 => d2.JournalEntryId.HasValue))
        {
            // A document whose entry is not among the loaded entries is skipped, not reported.
            if (!entries.TryGetValue(x.JournalEntryId!.Value, out JournalEntry? e)) continue;
            // Compared by magnitude in EUR, so credit notes with negative totals match positive
            // line amounts. Totals under one cent are skipped.
            decimal expected = Math.Abs(Money.ToEur(x.TotalGross, x.Currency, x.ExchangeRate));
            if (expected < 0.01m) continue;
            // Zápis, ktorý nesie sumu dokladu na pohľadávke, záväzku alebo v pokladnici, je v poriadku.
            if (e.Lines.Any(l =>
                    Accounts.Synthetic(l.AccountNumber) is Accounts.ReceivableBank or Accounts.ReceivableTrade or Accounts.PayableTrade
                        && (Math.Abs(l.Debit - expected) < 0.005m || Math.Abs(l.Credit - expected) < 0.005m)))
                continue;
            // This is the net of all lines, so a balanced entry shows 0 here. It is used only in
            // the message.
            decimal actual = e.Lines.Sum(l => l.Debit - l.Credit);
            yield return F(
                "DOC_ENTRY_TOTAL_MISMATCH", ControlSeverity.Warning, ControlAreas.Eud, "Document", x.Id,
                x.Number, "Zaúčtovaná suma nesúhlasí s dokladom",
                $"Doklad {x.Number} má celkom {M(expected)}, účtovný zápis {EntryLabel(e)} je na {M(actual)} a sumu dokladu nemá na pohľadávke, záväzku ani v pokladnici.",
                "Saldokonto partnera a obraty účtov nesúhlasia s knihou faktúr.",
                "Odúčtujte doklad a zaúčtujte ho znova, alebo opravte riadky účtovného zápisu.", DocRoute(x));
        }
    }

    /// <summary>Vystavená faktúra s DPH zaúčtovaná bez riadka 343 — DPH zmizne z hlavnej knihy.</summary>
    public static IEnumerable<ControlFinding> PostedInvoicesWithoutVatLine(ControlData d)
    {
        Dictionary<Guid, JournalEntry> entries = d.Entries.ToDictionary(e => e.Id);
        // Negative VAT, as on credit notes, is checked too. Only exactly zero is skipped.
        foreach (Document x in d.Documents.Where(d2 => d2.JournalEntryId.HasValue && d2.TotalVat != 0))
        {
            if (!entries.TryGetValue(x.JournalEntryId!.Value, out JournalEntry? e)) continue;
            // Matched through Accounts.Synthetic, so any account number that maps to
            // Accounts.VatPayable counts as the VAT line.
            if (e.Lines.Any(l => Accounts.Synthetic(l.AccountNumber) == Accounts.VatPayable)) continue;
            yield return F(
                "DOC_VAT_LINE_MISSING", ControlSeverity.Warning, ControlAreas.Eud, "Document", x.Id,
                x.Number, "Chýba zaúčtovanie DPH",
                $"Doklad {x.Number} má DPH {M(x.TotalVat)}, ale účtovný zápis {EntryLabel(e)} nemá riadok na účte 343.",
                "DPH chýba v obratoch účtu 343 a priznanie DPH nesúhlasí s hlavnou knihou.",
                "Skontrolujte účtovný predpis (účty DPH) a doklad zaúčtujte znova.", DocRoute(x));
        }
    }

    /// <summary>V číselnom rade chýba číslo — daňová kontrola číselný rad kontroluje (Slovensko).</summary>
    public static IEnumerable<ControlFinding> NumberingGaps(ControlData d)
    {
        // Numbers are split into a stem and trailing digits, then grouped by type, issue year,
        // stem and digit width. MonthlySeries may move a month prefix into the stem, so the second
        // GroupBy regroups by the new stem and the shorter width. At most 18 digits are kept, so
        // long.Parse below cannot overflow.
        IEnumerable<IGrouping<(DocumentType, int, string, int), (Document, string, string)>> series = d.DocumentsForNumbering
            .Select(x => (Doc: x, M: TrailingDigits.Match(x.Number)))
            .Where(t => t.M.Success && t.M.Groups["num"].Value.Length <= 18) // at most 18 digits fit into a long
            .Select(t => (t.Doc, stem: t.M.Groups["stem"].Value, num: t.M.Groups["num"].Value))
            .GroupBy(t => (t.Doc.Type, t.Doc.IssueDate.Year, t.stem, t.num.Length))
            .SelectMany(MonthlySeries)
            .GroupBy(t => (t.Doc.Type, t.Doc.IssueDate.Year, t.Stem, t.Num.Length));
        foreach (IGrouping<(DocumentType Type, int Year, string Stem, int Width), (Document Doc, string Stem, string Num)> group in series)
        {
            // Duplicate numbers count once. Fewer than two distinct numbers cannot show a gap.
            List<long> numbers = [.. group.Select(t => long.Parse(t.Num, CultureInfo.InvariantCulture)).Distinct().OrderBy(n => n)];
            if (numbers.Count < 2) continue;
            // fakturuj.si numbers its gaps explicitly: an "open" invoice keeps its number in
            // the backlog until issued, so a draft row means the number is HELD, and a number
            // gone entirely was deleted. The letter of the law's answer to a deleted number is
            // an explanation at the tax audit, so the finding says that plainly and how to
            // handle it, instead of simply telling the accountant to insert a document.
            bool fromFakturuj = group.All(t => t.Doc.ImportKey?.StartsWith("fakturuj:", StringComparison.Ordinal) ?? false);
            // The fakturuj.si advice applies only when every document in the series carries that
            // import prefix. A mixed series gets the generic advice.
            string fix = fromFakturuj
                ? "Rad čísluje fakturuj.si: chýbajúce číslo má tam rozpracovaná faktúra (prevezme sa po " +
                  "vystavení) alebo faktúra, ktorú tam zmazali. Zmazané číslo vysvetlite pri daňovej kontrole, " +
                  "nález potom môžete nevykazovať."
                : "V číselnom rade je preskočené číslo. Doplňte chýbajúci doklad (alebo stornovaný doklad " +
                  "s týmto číslom), prípadne upravte nasledujúce číslo radu.";
            HashSet<long> present = [.. numbers];
            long? gapStart = null;
            // The loop visits every value from the lowest to the highest number, so its cost
            // follows that span, not the count. Numbers below the first or above the last are
            // never reported as missing.
            for (long n = numbers[0]; n <= numbers[^1] + 1; n++)
            {
                // ??= keeps the first missing number while later missing numbers extend the same
                // gap.
                if (n <= numbers[^1] && !present.Contains(n)) { gapStart ??= n; continue; }
                if (gapStart is null) continue;
                string from = NextNumber(group.Key.Stem, gapStart.Value, group.Key.Width);
                string to = NextNumber(group.Key.Stem, n - 1, group.Key.Width);
                // A present number closes the gap at n - 1. Example: numbers 5, 6 and 9 give one
                // finding for 7 – 8 with count 2.
                long count = n - gapStart.Value;
                string range = count == 1 ? from : $"{from} – {to}";
                // The finding id is built only from the code, the document type and the formatted
                // first missing number.
                yield return F(
                    "DOC_NUMBER_GAP", ControlSeverity.Info, ControlAreas.Invoicing, "NumberSeries",
                    StableId("DOC_NUMBER_GAP", group.Key.Type.ToString(), from),
                    range, "Chybné číslo dokladu",
                    count == 1
                        ? $"V číselnom rade {TypeName(group.Key.Type).ToLowerInvariant()} ({group.Key.Year}) chýba doklad číslo {from}."
                        : $"V číselnom rade {TypeName(group.Key.Type).ToLowerInvariant()} ({group.Key.Year}) chýba {count} dokladov: {from} až {to}.",
                    "Nesprávne alebo preskočené číslo dokladu – číselný rad nie je súvislý, čo daňová " +
                    "kontrola vyhodnocuje ako nezrovnalosť.",
                    fix,
                    fromFakturuj ? "/settings/integrations" : "/settings/number-series");
                // Cleared so the next missing number opens a new gap.
                gapStart = null;
            }
        }
    }

    /// <summary>When at least 90 % of a series has a width of 4 or 6 digits and every number
    /// belongs to one cycle, the series is compared by that component.</summary>
    private static IEnumerable<(Document Doc, string Stem, string Num)> MonthlySeries(
        IEnumerable<(Document Doc, string Stem, string Num)> group)
    {
        // Materialized because the list is counted and scanned several times for each width.
        List<(Document Doc, string Stem, string Num)> all = [.. group];
        foreach (int width in new[] { 4, 6 })
        {
            int inside = all.Count(t => t.Num.Length == width);
            // Example: in a group of 10 numbers, at least 9 must have the tried width. Width 4 is
            // tried before 6 and the first one that fits is used; otherwise the group passes
            // through unchanged. For "0312" issued in March, the stem gains "03" and the number
            // becomes "12". March and April then restart as separate series instead of 0313–0400
            // showing as missing.
            if (all.Count >= 2 && inside >= all.Count * 0.9m
                && all.All(t => BelongsToOneCycle(Component(t, width), width)))
                return all.Select(t => (t.Doc, t.Stem + t.Num[..(width - Component(t, width).Length)], Component(t, width)));
        }
        return all;
    }

    /// <summary>The running part of a number whose digits start with the cycle of its document
    /// (a series with {month} in its format): width 4 is MMNN, width 6 is YYMMNN or MMNNNN, where
    /// MM / YYMM is the month of the issue date. A number that does not carry its document's
    /// month gives an empty component.</summary>
    private static string Component((Document Doc, string Stem, string Num) t, int width)
    {
        // Any other width yields an empty component, which BelongsToOneCycle rejects.
        if (t.Num.Length != width) return "";
        // For width 6, the yyMM prefix is tried before MM. For a document issued in March 2024,
        // "240315" gives "15" and "031234" gives "1234".
        foreach (string cycle in width == 6
                     ? new[] { t.Doc.IssueDate.ToString("yyMM", CultureInfo.InvariantCulture), t.Doc.IssueDate.ToString("MM", CultureInfo.InvariantCulture) }
                     : new[] { t.Doc.IssueDate.ToString("MM", CultureInfo.InvariantCulture) })
            if (t.Num.StartsWith(cycle, StringComparison.Ordinal)) return t.Num[cycle.Length..];
        return "";
    }

    /// <summary>A number belongs to the cycle of its document when a running part is left after it.</summary>
    private static bool BelongsToOneCycle(string component, int width) => component.Length > 0 && component.Length < width;

    /// <summary>Received tax documents carry the supplier's invoice number in ExternalNumber;
    /// without it the VAT control statement lacks the original invoice number.</summary>
    public static IEnumerable<ControlFinding> ReceivedWithoutExternalNumber(ControlData d)
    {
        // Cancelled documents are skipped. A blank or whitespace-only number counts as missing.
        foreach (Document x in d.Documents.Where(x => x.Type == DocumentType.ReceivedInvoice && x.Status != DocumentStatus.Cancelled
            && string.IsNullOrWhiteSpace(x.ExternalNumber)))
            yield return F(
                "DOC_NO_EXTERNAL_NUMBER", ControlSeverity.Info, ControlAreas.Invoicing, "Document", x.Id,
                x.Number, "Došlá faktúra bez externého čísla",
                $"Došlá faktúra {x.Number} nemá vyplnené číslo faktúry dodávateľa.",
                "V kontrolnom výkaze DPH chýba pôvodné číslo faktúry; príkaz na úhradu nemá správny variabilný symbol.",
                "Doplňte externé číslo dokladu z faktúry dodávateľa.", DocRoute(x));
    }

    /// <summary>Rovnaký variabilný symbol na dvoch a viac aktívnych faktúrach — úhrada sa
    /// v bankovom výpise spáruje s nesprávnou faktúrou.</summary>
    public static IEnumerable<ControlFinding> DuplicateVariableSymbols(ControlData d)
    {
        // Only invoices in Issued, Posted or Paid status count. Drafts and cancelled invoices may
        // share a symbol.
        IEnumerable<Document> issued = d.Documents.Where(x => x.Type == DocumentType.Invoice
            && (x.Status == DocumentStatus.Issued || x.Status == DocumentStatus.Posted || x.Status == DocumentStatus.Paid)
            && !string.IsNullOrWhiteSpace(x.VariableSymbol));
        // The key is the trimmed symbol. Every document with a duplicated symbol gets its own
        // finding naming the others. Three invoices sharing one symbol yield three findings, in
        // issue-date order.
        foreach (IGrouping<string, Document> g in issued.GroupBy(x => x.VariableSymbol.Trim()).Where(g => g.Count() > 1))
            foreach (Document x in g.OrderBy(x => x.IssueDate))
            {
                string others = string.Join(", ", g.Where(o => o.Id != x.Id).Select(o => o.Number));
                yield return F(
                    "DOC_DUPLICATE_VS", ControlSeverity.Info, ControlAreas.Invoicing, "Document", x.Id,
                    x.Number, "Duplicitný variabilný symbol",
                    $"Faktúra {x.Number} má variabilný symbol {g.Key} rovnaký ako {others}.",
                    "Úhrada z bankového výpisu sa spáruje s nesprávnou faktúrou.",
                    "Opravte variabilný symbol na jednej z faktúr (štandardne = číslo faktúry).", DocRoute(x));
            }
    }

    /// <summary>Faktúra pre tuzemskú právnickú osobu bez IČO sa v kontrolnom výkaze DPH vykáže neúplne.</summary>
    public static IEnumerable<ControlFinding> InvoicesWithPartnerWithoutIco(ControlData d)
    {
        // ToDictionary throws if two partners share an Id.
        Dictionary<Guid, Partner> partners = d.Partners.ToDictionary(p => p.Id);
        foreach (Document x in d.Documents.Where(x => x.Type == DocumentType.Invoice && x.Status != DocumentStatus.Cancelled))
        {
            // A document without a partner looks up Guid.Empty and is skipped unless a partner has
            // that id.
            if (!partners.TryGetValue(x.PartnerId ?? Guid.Empty, out Partner? p)) continue;
            // An IČO on either the partner card or the document is enough. Country and IČ DPH
            // below likewise come from the document and fall back to the card when blank.
            if (p.IsNaturalPerson || !string.IsNullOrWhiteSpace(p.Ico) || !string.IsNullOrWhiteSpace(x.PartnerIco)) continue;
            // Zahraničný partner slovenské IČO nemá.
            if (VatSumTypes.AreaOf(string.IsNullOrWhiteSpace(x.PartnerCountry) ? p.Country : x.PartnerCountry,
                    string.IsNullOrWhiteSpace(x.PartnerIcDph) ? p.IcDph : x.PartnerIcDph)
                != PartnerArea.Domestic) continue;
            yield return F(
                "DOC_PARTNER_NO_ICO", ControlSeverity.Info, ControlAreas.Invoicing, "Document", x.Id,
                x.Number, "Partner bez IČO",
                $"{TypeName(x.Type)} {x.Number}: partner {p.Name} nemá vyplnené IČO.",
                "Doklad bez IČO odberateľa/dodávateľa sa v kontrolnom výkaze DPH vykáže neúplne.",
                "Doplňte IČO partnerovi (Číselník → Partneri) alebo partnera označte ako občana.",
                $"/partners/{p.Id}");
        }
    }

    /// <summary>Po splatnosti už v deň vystavenia — dátum je zrejme preklep.</summary>
    public static IEnumerable<ControlFinding> DueBeforeIssue(ControlData d)
    {
        // Only a strictly earlier due date is reported. The same day, or no due date, passes.
        foreach (Document x in d.Documents.Where(x => x.Status != DocumentStatus.Cancelled
            && x.DueDate is not null && x.DueDate < x.IssueDate))
            yield return F(
                "DOC_DUE_BEFORE_ISSUE", ControlSeverity.Warning, ControlAreas.Invoicing, "Document", x.Id,
                x.Number, "Splatnosť pred dátumom vystavenia",
                $"{TypeName(x.Type)} {x.Number}: splatnosť {D(x.DueDate!.Value)} je pred vystavením {D(x.IssueDate)}.",
                "Doklad je po splatnosti už v deň vystavenia; upomienky a penále sa počítajú nesprávne.",
                "Opravte dátum splatnosti dokladu.", DocRoute(x));
    }
}
