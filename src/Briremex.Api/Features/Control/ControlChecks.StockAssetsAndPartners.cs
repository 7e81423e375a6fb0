/*
 * Runs a set of static ledger and register checks over one ControlData snapshot and lazily yields
 * a finding for each inconsistency. The checks cover overdue unreminded invoices, stock cards and
 * movements, the opening balance account, receivable and payable reconciliation against the
 * journal, asset depreciation and price, and partner and account registers. Each method is an
 * iterator, so nothing is scanned until the caller enumerates it. The methods share no state
 * beyond the snapshot passed in. IbanShapeOk is the public shape test that the partner IBAN check
 * calls. Every finding is built from a code, severity, area, entity kind, id, label, Slovak texts
 * and an app route.
 */
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Control;

public static partial class ControlChecks
{
    public static IEnumerable<ControlFinding> OverdueWithoutReminder(ControlData d)
    {
        // Collects the ids of every document named by any reminder into a set, so duplicates
        // collapse. One reminder at any time is enough to suppress the finding.
        var reminded = d.Reminders.SelectMany(r => r.Documents.Select(x => x.DocumentId)).ToHashSet();
        // Only issued invoices that are Posted or Issued, have a due date and are not fully paid
        // are considered; Paid or draft invoices never qualify.
        foreach (var x in d.Documents.Where(x => x.Type == DocumentType.IssuedInvoice
            && x.Status is DocumentStatus.Posted or DocumentStatus.Issued
            && x.DueDate is not null && x.PaidAmount < x.TotalGross))
        {
            // Difference in whole days between today and the due date. For example, a due date of
            // 1 January and today 2 April in a non-leap year gives 91.
            var overdue = d.Today.DayNumber - x.DueDate!.Value.DayNumber;
            // The threshold is strict, so exactly 90 days overdue produces no finding, while 91
            // does if no reminder exists.
            if (overdue > 90 && !reminded.Contains(x.Id))
                yield return F("DOC_OVERDUE_NO_REMINDER", ControlSeverity.Info, ControlAreas.Invoicing, "Document", x.Id, x.Number,
                    "Pohľadávka po splatnosti bez upomienky",
                    $"Faktúra {x.Number} ({x.PartnerName}) je {overdue} dní po splatnosti, neuhradené {M(x.TotalGross - x.PaidAmount)}; nebola poslaná žiadna upomienka.",
                    "Pohľadávka starne bez vymáhania; po 3 rokoch sa premlčí.",
                    "Vystavte upomienku (Fakturácia → Upomienky a penalizácie) alebo zaevidujte úhradu.", "/reminders");
        }
    }

    public static IEnumerable<ControlFinding> NegativeStock(ControlData d)
    {
        // Only strictly negative quantities are reported; a zero quantity is not.
        foreach (var s in d.StockItems.Where(s => s.Quantity < 0))
            yield return F("STOCK_NEGATIVE_QTY", ControlSeverity.Error, ControlAreas.Stock, "StockItem", s.Id, s.Code,
                "Záporný stav skladu",
                $"Skladová karta {s.Code} {s.Name} má množstvo {s.Quantity.ToString("0.###", Sk)} {s.Unit}.",
                "Stav skladu a hodnota zásob sú záporné; výdajky boli zaúčtované bez príjmu.",
                "Zaevidujte chýbajúcu príjemku alebo opravte množstvo na výdajke.", $"/stock/items/{s.Id}");
    }

    public static IEnumerable<ControlFinding> StockWithoutAvgPrice(ControlData d)
    {
        // Services are skipped. Negative stock is left to NegativeStock, so only positive
        // quantities with an average price of exactly zero are reported here.
        foreach (var s in d.StockItems.Where(s => s.Kind != StockItemKind.Service && s.Quantity > 0 && s.AvgPrice == 0))
            yield return F("STOCK_ZERO_AVG_PRICE", ControlSeverity.Warning, ControlAreas.Stock, "StockItem", s.Id, s.Code,
                "Zásoba bez ocenenia",
                $"Skladová karta {s.Code} {s.Name} má množstvo {s.Quantity.ToString("0.###", Sk)} {s.Unit}, ale nulovú priemernú cenu.",
                "Hodnota zásob v súvahe je nulová, výdajky sa účtujú bez nákladu.",
                "Opravte cenu na príjemke alebo zaevidujte príjem s obstarávacou cenou.", $"/stock/items/{s.Id}");
    }

    public static IEnumerable<ControlFinding> MovementsWithoutLines(ControlData d)
    {
        // A movement is reported only when its line collection is empty, regardless of its type or
        // date.
        foreach (var m in d.StockMovements.Where(m => m.Lines.Count == 0))
            yield return F("STOCK_MOVEMENT_EMPTY", ControlSeverity.Warning, ControlAreas.Stock, "StockMovement", m.Id, m.Number,
                "Skladový pohyb bez položiek",
                $"Pohyb {m.Number} z {D(m.Date)} nemá žiadne položky.",
                "Pohyb blokuje číslo v číselnom rade a nemá žiadny vplyv na stav skladu.",
                "Doplňte položky pohybu alebo pohyb zmažte.", $"/stock/movements/{m.Id}");
    }

    public static IEnumerable<ControlFinding> OpeningAccountNotZero(ControlData d)
    {
        foreach (var fy in d.FiscalYears)
        {
            // Entries are grouped per fiscal year by their FiscalYear tag, not by their date.
            var entries = d.Entries.Where(e => e.FiscalYear == fy.Year).ToList();
            // A year with no opening-period entry is skipped entirely, so a year whose books were
            // never opened yields nothing.
            if (!entries.Any(e => e.Period == JournalPeriod.Opening)) continue;
            // Sums debit minus credit over every account whose number starts with "701", which
            // includes any longer analytic numbers with that prefix. Closing-period entries are
            // excluded, so only opening and ordinary postings count.
            var balance701 = Money.R2(entries.Where(e => e.Period != JournalPeriod.Closing)
                .SelectMany(e => e.Lines).Where(l => l.AccountNumber.StartsWith("701")).Sum(l => l.Debit - l.Credit));
            if (balance701 != 0)
                yield return F("ACC_701_NOT_ZERO", ControlSeverity.Error, ControlAreas.Eud, "FiscalYear", fy.Id, fy.Year.ToString(),
                    "Začiatočný účet súvahový nie je vyrovnaný",
                    $"Účet 701 má v roku {fy.Year} zostatok {M(balance701)}; po otvorení účtovných kníh musí byť nulový.",
                    "Začiatočné zostatky aktív a pasív nesedia – súvaha nového roka nebude vyrovnaná.",
                    "Skontrolujte interný doklad otvorenia (Firma → Prechod do ďalšieho roka) alebo ručne zaúčtované začiatočné zostatky a prechod zopakujte.", "/closing/carry-over");
        }
    }

    public static IEnumerable<ControlFinding> SaldoReconciliation(ControlData d)
    {
        // With no journal entries or no documents there is nothing to reconcile, and the iterator
        // ends without findings.
        if (d.Entries.Count == 0 || d.Documents.Count == 0) yield break;
        var recAccounts = d.Accounts.Where(a => a.IsSaldoReceivable).Select(a => a.Number).ToHashSet();
        var payAccounts = d.Accounts.Where(a => a.IsSaldoPayable).Select(a => a.Number).ToHashSet();
        // Picks the fiscal year with the latest end date, or null when there are none.
        var latest = d.FiscalYears.OrderByDescending(f => f.To).FirstOrDefault();
        // When latest is null, both bounds fall back to the entry's own date, so every entry
        // passes. Otherwise, entries dated inside the latest year are taken, plus that year's
        // opening entries even if they are dated outside its range.
        var lines = d.Entries.Where(e => (e.Date >= (latest?.From ?? e.Date) && e.Date <= (latest?.To ?? e.Date)) || (e.Period == JournalPeriod.Opening && e.FiscalYear == latest?.Year))
            .SelectMany(e => e.Lines).ToList();
        // Receivables are measured as debit minus credit and payables as credit minus debit, so a
        // normal balance is positive on both sides.
        var journalRec = Money.R2(lines.Where(l => recAccounts.Contains(l.AccountNumber)).Sum(l => l.Debit - l.Credit));
        var journalPay = Money.R2(lines.Where(l => payAccounts.Contains(l.AccountNumber)).Sum(l => l.Credit - l.Debit));
        // The local helper sums the unpaid remainder TotalGross − PaidAmount over Posted and Paid
        // documents of one type. Unlike the overdue check, Issued documents are not counted here.
        decimal open(DocumentType t) => Money.R2(d.Documents.Where(x => x.Type == t
                && (x.Status == DocumentStatus.Posted || x.Status == DocumentStatus.Paid))
            .Sum(x => x.TotalGross - x.PaidAmount));
        // Credit notes reduce the open total. For example, 1 200.00 open on invoices and 200.00 on
        // credit notes gives 1 000.00. A journal balance of 1 050.00 then gives a difference of
        // 50.00 and a warning.
        var issued = Money.R2(open(DocumentType.IssuedInvoice) - open(DocumentType.IssuedCreditNote));
        var received = Money.R2(open(DocumentType.ReceivedInvoice) - open(DocumentType.ReceivedCreditNote));
        var diffRec = Money.R2(journalRec - issued);
        // Differences up to 0.01 in absolute value are tolerated; 0.02 or more is reported.
        if (Math.Abs(diffRec) > 0.01m)
            yield return F("SALDO_RECEIVABLES_MISMATCH", ControlSeverity.Warning, ControlAreas.Eud, "Account",
                StableId("SALDO_RECEIVABLES_MISMATCH"), "311", "Saldokonto pohľadávok nesúhlasí s hlavnou knihou",
                $"Zostatok účtov pohľadávok v denníku {M(journalRec)} ≠ neuhradené odoslané faktúry {M(issued)} (rozdiel {M(diffRec)}).",
                "Odsúhlasenie saldokonta s hlavnou knihou nevyjde – v knihe pohľadávok chýbajú alebo prebývajú doklady, alebo sú na účte 311 ručné zápisy bez dokladu.",
                "Porovnajte Prehľady → Saldokonto (po položkách) s hlavnou knihou účtu 311: zaúčtujte vystavené doklady, spárujte úhrady, interné zápisy na 311 nahraďte dokladmi.", "/reports/receivables");
        var diffPay = Money.R2(journalPay - received);
        if (Math.Abs(diffPay) > 0.01m)
            yield return F("SALDO_PAYABLES_MISMATCH", ControlSeverity.Warning, ControlAreas.Eud, "Account",
                StableId("SALDO_PAYABLES_MISMATCH"), "321", "Saldokonto záväzkov nesúhlasí s hlavnou knihou",
                $"Zostatok účtov záväzkov v denníku {M(journalPay)} ≠ neuhradené došlé faktúry {M(received)} (rozdiel {M(diffPay)}).",
                "Odsúhlasenie saldokonta s hlavnou knihou nevyjde – v knihe záväzkov chýbajú alebo prebývajú doklady, alebo sú na účte 321 ručné zápisy bez dokladu.",
                "Porovnajte Prehľady → Saldokonto (po položkách) s hlavnou knihou účtu 321: zaúčtujte došlé doklady, spárujte úhrady, interné zápisy na 321 nahraďte dokladmi.", "/reports/payables");
    }

    public static IEnumerable<ControlFinding> AssetsWithoutDepreciation(ControlData d)
    {
        // Depreciation is only expected for closed years. With none closed, the iterator ends at
        // once.
        var closed = d.FiscalYears.Where(f => f.IsClosed).Select(f => f.Year).ToHashSet();
        if (closed.Count == 0) yield break;
        foreach (var a in d.Assets.Where(a => a.Status == AssetStatus.InService))
        {
            // Collects plan years that are closed, unposted, have a positive accounting amount and
            // are not before the year the asset went into service. They are sorted ascending for
            // the message.
            var missing = a.Plan.Where(p => closed.Contains(p.Year) && !p.Posted && p.AccountingAmount > 0
                && p.Year >= a.InServiceDate.Year).Select(p => p.Year).OrderBy(y => y).ToList();
            if (missing.Count > 0)
                yield return F("ASSET_DEPRECIATION_MISSING", ControlSeverity.Warning, ControlAreas.Assets, "Asset", a.Id, a.InventoryNumber,
                    "Nezaúčtované odpisy",
                    $"Majetok {a.InventoryNumber} {a.Name} nemá zaúčtovaný odpis za uzavretý rok {string.Join(", ", missing)}.",
                    "Náklady na odpisy chýbajú vo výsledovke, zostatková cena majetku je nadhodnotená.",
                    "Zaúčtujte odpisy (Evidencia → Odpisy majetku); uzavretý rok treba najprv otvoriť.", $"/assets/{a.Id}");
        }
    }

    public static IEnumerable<ControlFinding> AssetsWithInvalidPrice(ControlData d)
    {
        // Zero and negative acquisition prices are both reported.
        foreach (var a in d.Assets.Where(a => a.AcquisitionPrice <= 0))
            yield return F("ASSET_PRICE_INVALID", ControlSeverity.Error, ControlAreas.Assets, "Asset", a.Id, a.InventoryNumber,
                "Neplatná obstarávacia cena",
                $"Majetok {a.InventoryNumber} {a.Name} má obstarávaciu cenu {M(a.AcquisitionPrice)}.",
                "Odpisový plán je prázdny, majetok sa neodpisuje.",
                "Opravte obstarávaciu cenu na karte majetku.", $"/assets/{a.Id}");
    }

    public static IEnumerable<ControlFinding> PartnersWithDuplicateIco(ControlData d)
    {
        // Only active partners with a non-blank Ico take part, so marking a duplicate inactive
        // clears the finding.
        var partners = d.Partners.Where(p => p.IsActive && !string.IsNullOrWhiteSpace(p.Ico));
        // The grouping key drops all spaces, so "12 345 678" and "12345678" match. Only groups
        // with two or more partners are reported.
        foreach (var g in partners.GroupBy(p => p.Ico.Replace(" ", "").Trim()).Where(g => g.Count() > 1))
        {
            // Yields one finding per partner, ordered by code, each naming the others. Three
            // partners sharing an Ico give three findings, each listing two partners.
            foreach (var p in g.OrderBy(p => p.Code))
            {
                var others = string.Join(", ", g.Where(o => o.Id != p.Id).Select(o => o.Code + " " + o.Name));
                yield return F("PARTNER_DUPLICATE_ICO", ControlSeverity.Warning, ControlAreas.Registers, "Partner", p.Id, p.Code,
                    "Duplicitný partner",
                    $"Partner {p.Code} {p.Name} má IČO {g.Key} rovnaké ako {others}.",
                    "Saldokonto partnera je rozdelené medzi viac kariet; odsúhlasenie saldokonta je neúplné.",
                    "Zlúčte partnerov – doklady preveďte na jednu kartu a druhú označte ako neaktívnu.", $"/partners/{p.Id}");
            }
        }
    }

    public static bool IbanShapeOk(string? iban)
    {
        // A missing or blank IBAN counts as acceptable, so the partner check never reports an
        // empty field.
        if (string.IsNullOrWhiteSpace(iban)) return true;
        var v = iban.Replace(" ", "").ToUpperInvariant();
        // Checks shape only: 15 to 34 characters, two letters, two digits, then letters or digits
        // throughout. Check digits are not computed.
        if (v.Length is < 15 or > 34 || !char.IsLetter(v[0]) || !char.IsLetter(v[1])
            || !char.IsDigit(v[2]) || !char.IsDigit(v[3]) || !v.All(char.IsLetterOrDigit)) return false;
        // Slovak IBANs must be exactly 24 characters; other countries pass on the general shape
        // alone.
        if (v.StartsWith("SK", StringComparison.Ordinal)) return v.Length == 24;
        return true;
    }

    public static IEnumerable<ControlFinding> PartnersWithInvalidIban(ControlData d)
    {
        foreach (var p in d.Partners.Where(p => p.IsActive))
        {
            // Both IBAN fields are tested. Null values pass IbanShapeOk, so the non-null assertion
            // is only reached for non-empty values, which are trimmed for display.
            var bad = new[] { p.Iban, p.Iban2 }.Where(i => !IbanShapeOk(i)).Select(i => i!.Trim()).ToList();
            if (bad.Count > 0)
                yield return F("PARTNER_INVALID_IBAN", ControlSeverity.Warning, ControlAreas.Registers, "Partner", p.Id, p.Code,
                    "Neplatný IBAN partnera",
                    $"Partner {p.Code} {p.Name} má IBAN v neplatnom tvare: {string.Join(", ", bad)}.",
                    "Príkaz na úhradu s týmto IBAN banka odmietne; došlé faktúry preberú chybný účet.",
                    "Opravte IBAN na karte partnera (SK IBAN má 24 znakov: SK + 2 číslice + 20 číslic).", $"/partners/{p.Id}");
        }
    }

    public static IEnumerable<ControlFinding> InactiveAccountsInUse(ControlData d)
    {
        // Counts journal lines per account number across all entries of every year; the count is
        // shown in the message.
        var used = d.Entries.SelectMany(e => e.Lines).GroupBy(l => l.AccountNumber).ToDictionary(g => g.Key, g => g.Count());
        // Only inactive accounts with at least one line are reported, in account-number order.
        foreach (var a in d.Accounts.Where(a => !a.IsActive && used.ContainsKey(a.Number)).OrderBy(a => a.Number))
            yield return F("ACCOUNT_INACTIVE_USED", ControlSeverity.Warning, ControlAreas.Registers, "Account", a.Id, a.Number,
                "Neaktívny účet s obratmi",
                $"Účet {a.Number} {a.Name} je neaktívny, ale používa sa v {used[a.Number]} riadkoch účtovných zápisov.",
                "Účet sa neponúka v editore dokladov, no má obraty v hlavnej knihe.",
                "Účet znova aktivujte (Číselník → Účtový rozvrh) alebo preúčtujte zápisy na iný účet.", "/settings/accounts");
    }
}
