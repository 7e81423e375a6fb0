/*
 * Creates documents and final invoices, and works out how a paid advance (proforma) invoice is
 * deducted and how its VAT is split by rate. CreateAsync validates the input and picks a number:
 * the provisional reference of a local command, a manual number, or the next series number. It
 * then applies the input, checks the VAT period and saves. CreateFinalInvoiceAsync builds a
 * DocumentInput from a proforma, appends deduction lines for the paid amount not yet deducted,
 * calls CreateAsync, and then links the proforma to the new invoice. AdvanceVatSplit is the
 * proportional split shared by the journal lines and the period VAT report.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Sync;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Documents;

/// <summary>Zakladanie dokladov, vyúčtovanie a odpočet preddavkov, druhy dokladov.</summary>
public partial class DocumentService
{
    public const string VatLockedMessage = "Doklad je uzamknutý uzávierkou DPH – najprv zrušte uzávierku DPH.";
    public const string LockedMessage = "Doklad je zamknutý – najprv ho odomknite.";

    /// <summary>Pôvod zápisu, ktorým sa uhradený preddavok zúčtoval na vyúčtovacej faktúre.</summary>
    public const string AdvanceSettlementOriginPrefix = "advance-settlement:";
    /// <summary>
    /// The origin is the prefix followed by the proforma Guid in its default hyphenated text form,
    /// so a journal entry can be traced back to the proforma whose paid advance it settled.
    /// </summary>
    public static string AdvanceSettlementOrigin(Guid proformaId) => AdvanceSettlementOriginPrefix + proformaId;

    // ----- druhy dokladov -----

    /// <summary>Doklady vydané (odberateľovi) a príjmové – strana pohľadávok a príjmov.</summary>
    public static bool IsIssued(DocumentType t) => t is DocumentType.IssuedInvoice or DocumentType.IssuedProforma
        or DocumentType.IssuedCreditNote or DocumentType.CashReceipt or DocumentType.Quote or DocumentType.OrderReceived
        or DocumentType.DeliveryNote or DocumentType.StockIssue or DocumentType.Reminder;

    /// <summary>Preddavkové (zálohové) faktúry – vydané aj došlé.</summary>
    public static bool IsProforma(DocumentType t) => t is DocumentType.IssuedProforma or DocumentType.ReceivedProforma;

    /// <summary>Obchodné doklady, ktoré sa neúčtujú: ponuky, objednávky, dodacie listy.</summary>
    public static bool IsCommercial(DocumentType t) => t is DocumentType.Quote or DocumentType.OrderReceived
        or DocumentType.OrderIssued or DocumentType.DeliveryNote or DocumentType.ReceivedDeliveryNote;

    /// <summary>Doklady, z ktorých vzniká záväzok voči dodávateľovi.</summary>
    public static bool IsPayable(DocumentType t) => t is DocumentType.ReceivedInvoice or DocumentType.ReceivedCreditNote
        or DocumentType.ReceivedProforma;

    /// <summary>Došlé doklady (dátum doručenia, externé číslo, IBAN dodávateľa).</summary>
    public static bool IsReceivedSide(DocumentType t) => t is DocumentType.ReceivedInvoice or DocumentType.ReceivedCreditNote
        or DocumentType.ReceivedProforma or DocumentType.ReceivedDeliveryNote;

    /// <summary>Účet preddavkov: prijaté preddavky 324, poskytnuté preddavky 314.</summary>
    public static string AdvanceAccount(DocumentType t) => IsIssued(t) ? "324.000" : "314.000";

    /// <summary>Účet preddavkov preddavkovej faktúry – jej protiúčet, inak účet podľa strany.</summary>
    public static string AdvanceAccountOf(Document d) => d.CounterAccount ?? AdvanceAccount(d.Type);

    /// <summary>Účet obstarania skladovej karty na došlom doklade – jej účet triedy 1, inak 131.</summary>
    private static string AcquisitionAccount(StockItem s) => s.ExpenseAccount is { } xa && xa.StartsWith('1') ? xa : "131.000";

    // ----- zakladanie -----

    /// <summary>Založí rozpracovaný doklad: číslo z číselného radu (alebo ručné), položky a súčty.</summary>
    public async Task<Document> CreateAsync(DocumentInput input)
    {
        DocumentCommand.ValidateInput(input);
        var companyId = company.RequireCompany();
        // One timestamp feeds both CreatedAt and UpdatedAt, so a new document has them exactly
        // equal.
        var now = DocumentCommand.Now;
        // When a command context is present, its Id becomes the document id; otherwise a version 7
        // Guid is generated, which orders by creation time.
        var d = new Document
        {
            Id = DocumentCommand.Current?.Id ?? Guid.CreateVersion7(), CompanyId = companyId, Type = input.Type,
            Status = DocumentStatus.Draft, CreatedAt = now, UpdatedAt = now,
        };
        var remote = DocumentCommand.Current;
        // Lease and provisional reference are copied from any command context, but PendingIssue is
        // true only when that command is local.
        if (remote != null)
        {
            d.OfflineLeaseId = remote.LeaseId;
            d.ProvisionalRef = remote.ProvisionalRef;
            d.PendingIssue = remote.IsLocal;
        }
        // Number choice has three branches. A local command keeps its provisional reference when
        // no number is given or the given one equals that reference. A non-blank number other than
        // the provisional reference is used only if the company allows manual numbers. Everything
        // else takes the next number of the series for the issue date's year.
        if (remote is { IsLocal: true } && (string.IsNullOrWhiteSpace(input.Number) || input.Number == remote.ProvisionalRef))
            d.Number = remote.ProvisionalRef;
        else if (!string.IsNullOrWhiteSpace(input.Number) && input.Number != d.ProvisionalRef && await ManualNumbersAsync(companyId))
        {
            var number = input.Number.Trim();
            // Uniqueness is checked within the same document type only, and the trimmed number is
            // what is both compared and stored, so " 15 " and "15" collide.
            if (await db.Documents.AnyAsync(x => x.Type == input.Type && x.Number == number))
                throw ApiException.Conflict($"Doklad {number} už existuje.");
            d.Number = number;
        }
        else
            d.Number = await NextNumberAsync(input.Type, input.IssueDate.Year, input.SeriesCode, input.IssueDate);

        // The VAT period check receives d after ApplyAsync has filled it from the input, so it
        // judges the applied values and not the bare draft.
        await ApplyAsync(d, input);
        await EnsureVatPeriodOpenAsync(d);
        // The document enters the context only after every check has passed, so a failed check
        // leaves nothing pending for SaveChanges.
        db.Documents.Add(d);
        await db.SaveChangesAsync();
        return d;
    }

    /// <summary>Vyúčtovacia (konečná) faktúra z preddavkovej faktúry: položky preddavkovej faktúry
    /// a odpočet jej uhradenej sumy. Preddavková faktúra sa s ňou prepojí.</summary>
    public async Task<Document> CreateFinalInvoiceAsync(Document proforma)
    {
        // All three guards throw before anything is built: the source must be a proforma, must not
        // be cancelled, and must not already have a final invoice.
        if (!IsProforma(proforma.Type))
            throw ApiException.BadRequest("Vyúčtovaciu faktúru možno vytvoriť iba z preddavkovej faktúry.");
        if (proforma.Status == DocumentStatus.Cancelled)
            throw ApiException.Conflict("Zo stornovanej preddavkovej faktúry nemožno vytvoriť vyúčtovaciu faktúru.");
        if (proforma.ConvertedToId is not null)
            throw ApiException.Conflict($"Preddavková faktúra je už vyúčtovaná dokladom {proforma.ConvertedToNumber}.");
        // The server's local date becomes the issue, tax and delivery date, and on the received
        // side also the received date.
        var today = DateOnly.FromDateTime(DateTime.Today);
        // Items are copied in LineNo order and renumbered 1..n by position, so gaps in the
        // proforma's numbering disappear; item ids and the account argument are not copied.
        var items = proforma.Items.OrderBy(i => i.LineNo).Select((i, k) => new DocumentItemDto(
            null, k + 1, i.Description, i.Quantity, i.Unit, i.UnitPrice, i.VatRateCode, i.DiscountPercent,
            null!, null, null, null, i.StockItemId, null, i.VatSumType, i.CustomsCode)).ToList();
        // Deducted is what other documents have already deducted, or 0 when none has. For example,
        // paid 1 200.00 with 500.00 deducted leaves 700.00 open, and deduction lines for 700.00
        // are numbered after the copied items; when nothing is open, no deduction line is added.
        var deducted = (await DeductedAmountsAsync(db, [proforma.Id])).GetValueOrDefault(proforma.Id);
        var open = Money.R2(proforma.PaidAmount - deducted);
        if (open > 0) items.AddRange(AdvanceDeductionLines(proforma, open, items.Count + 1));
        // An issued proforma yields an issued invoice and a received proforma a received invoice;
        // the due date is left null and the number is left to CreateAsync.
        var type = IsIssued(proforma.Type) ? DocumentType.IssuedInvoice : DocumentType.ReceivedInvoice;
        var input = new DocumentInput(type, null!, proforma.PartnerId, today, null, today, today,
            proforma.Currency, proforma.ExchangeRate, proforma.VariableSymbol, proforma.ConstantSymbol, proforma.SpecificSymbol,
            proforma.OrderNumber, $"Vyúčtovanie preddavkovej faktúry č. {proforma.Number}", proforma.TextAbove, proforma.TextBelow,
            proforma.PaymentMethod, items, ContractNumber: proforma.ContractNumber, ExternalNumber: proforma.ExternalNumber,
            SupplierIban: proforma.SupplierIban, ReceivedDate: IsReceivedSide(type) ? today : null);
        // The link is written in a second SaveChanges because it needs the id and number that
        // CreateAsync has just assigned to the final invoice.
        var final = await CreateAsync(input);
        proforma.ConvertedToId = final.Id;
        proforma.ConvertedToNumber = final.Number;
        proforma.UpdatedAt = DocumentCommand.Now;
        await db.SaveChangesAsync();
        return final;
    }

    // ----- preddavky -----

    /// <summary>Položky odpočtu preddavku: pre každú sadzbu DPH preddavkovej faktúry záporná položka
    /// so základom z pomernej časti uhradenej sumy (suma vrátane DPH).</summary>
    public static List<DocumentItemDto> AdvanceDeductionLines(Document proforma, decimal amount, int firstLineNo)
    {
        var result = new List<DocumentItemDto>();
        // Lines are grouped by the pair of VAT code and rate, in the order each pair first appears
        // among the items.
        var groups = proforma.Items.GroupBy(i => new { i.VatRateCode, i.VatRate }).ToList();
        var total = proforma.Items.Sum(i => i.Gross);
        // With no items, a zero gross total or a zero amount, the list comes back empty; this also
        // avoids dividing by zero below.
        if (groups.Count == 0 || total == 0 || amount == 0) return result;
        var remaining = amount;
        var lineNo = firstLineNo;
        for (var k = 0; k < groups.Count; k++)
        {
            var g = groups[k];
            // Each group but the last gets its gross share of amount, rounded to cents; the last
            // takes the remainder, so the lines add up to amount exactly. For example, 100.00 over
            // three equal groups gives 33.33, 33.33 and 34.34 minus 1.00, that is 33.34.
            var gross = k == groups.Count - 1 ? remaining : Money.R2(amount * g.Sum(i => i.Gross) / total);
            remaining -= gross;
            // The gross share is converted to net at the group's rate. For example, 120.00 at 20 %
            // gives 120·100/120 = 100.00, and the line carries -100.00 as unit price with quantity
            // 1.
            var net = Money.R2(gross * 100m / (100m + g.Key.VatRate));
            // The line is posted to the proforma's advance account and passes proforma.Id, so the
            // line references the proforma it deducts.
            result.Add(new DocumentItemDto(null, lineNo++, $"Odpočet preddavku – faktúra č. {proforma.Number}", 1m, "ks",
                -net, g.Key.VatRateCode, 0m, AdvanceAccountOf(proforma), null, null, null, null, proforma.Id));
        }
        return result;
    }

    /// <summary>Doklady, ktoré preddavkovú faktúru odpočítali, so sumou odpočtu (s DPH).</summary>
    public static async Task<List<AdvanceLinkDto>> DeductingDocumentsAsync(AppDbContext db, Guid proformaId)
    {
        // Item rows pointing at the proforma are joined to their documents, skipping cancelled
        // ones.
        var rows = await db.DocumentItems
            .Where(i => i.AdvanceDocumentId == proformaId)
            .Join(db.Documents.Where(x => x.Status != DocumentStatus.Cancelled), i => i.DocumentId, x => x.Id,
                (i, x) => new { x.Id, x.Type, x.Number, x.IssueDate, x.Status, x.PaidAmount, i.Gross })
            .ToListAsync();
        // Rows are summed per document with absolute values, because deduction lines are negative.
        // For example, lines of -60.00 and -40.00 report 100.00.
        return rows.GroupBy(r => new { r.Id, r.Type, r.Number, r.IssueDate, r.Status, r.PaidAmount })
            .Select(g => new AdvanceLinkDto(g.Key.Id, g.Key.Type, g.Key.Number, g.Key.IssueDate, g.Key.Status,
                Money.R2(g.Sum(r => Math.Abs(r.Gross))), g.Key.PaidAmount))
            .OrderBy(a => a.IssueDate).ThenBy(a => a.Number).ToList();
    }

    /// <summary>Riadky zápisu DPH z uhradeného preddavku: DPH obsiahnutá v platbe (v EUR) rozdelená
    /// podľa sadzieb preddavkovej faktúry, proti účtu preddavkov.</summary>
    private static (List<JournalLine> lines, decimal vatTotal) AdvanceVatLines(Document d, decimal eur, bool issued,
        PostingRule rule, Dictionary<string, VatRate> rates)
    {
        var lines = new List<JournalLine>();
        decimal vatTotal = 0;
        foreach (var s in AdvanceVatSplit(d, eur))
        {
            // Rates with no VAT in the payment, such as 0 % items, add no journal lines.
            if (s.Vat == 0) continue;
            var vatAccount = VatRates.VatAccount(rates.GetValueOrDefault(s.Code), rule, issued, false);
            var text = $"DPH z preddavku {s.Rate:0.##} % {d.Number}";
            // For an issued proforma the advance account is debited and the VAT account credited;
            // for a received one the VAT account is debited and the advance account credited. Each
            // rate adds two lines of equal amount, so they balance.
            lines.Add(issued
                ? Line(AdvanceAccountOf(d), s.Vat, 0, d.PartnerId, text, s.Code)
                : Line(vatAccount, s.Vat, 0, d.PartnerId, text, s.Code));
            lines.Add(issued
                ? Line(vatAccount, 0, s.Vat, d.PartnerId, text, s.Code)
                : Line(AdvanceAccountOf(d), 0, s.Vat, d.PartnerId, text, s.Code));
            vatTotal += s.Vat;
        }
        return (lines, Money.R2(vatTotal));
    }

    /// <summary>Rozdelenie sumy platby (s DPH) podľa sadzieb preddavkovej faktúry na základ a DPH.</summary>
    private static List<(string Code, decimal Rate, decimal Base, decimal Vat)> AdvanceVatSplit(Document d, decimal gross)
    {
        var result = new List<(string, decimal, decimal, decimal)>();
        var total = d.Items.Sum(i => i.Gross);
        // A zero gross total returns an empty list, which avoids dividing by zero.
        if (total == 0) return result;
        foreach (var g in d.Items.GroupBy(i => new { i.VatRateCode, i.VatRate }))
        {
            // Each group's share is rounded on its own. For example, a payment of 120.00 on a
            // proforma with only 20 % items gives a part of 120.00, VAT of 120·20/120 = 20.00 and
            // a base of 100.00.
            var part = Money.R2(gross * g.Sum(i => i.Gross) / total);
            var vat = Money.R2(part * g.Key.VatRate / (100m + g.Key.VatRate));
            result.Add((g.Key.VatRateCode, g.Key.VatRate, part - vat, vat));
        }
        return result;
    }

    /// <summary>DPH z úhrad preddavkových faktúr v období (daňové doklady k prijatej platbe
    /// a odpočet DPH z poskytnutých preddavkov) – podľa dátumu úhrady.</summary>
    public static async Task<List<AdvanceVatRow>> AdvanceVatAsync(AppDbContext db, DateOnly from, DateOnly to)
    {
        // Only non-cancelled proformas with at least one VAT-entered payment dated inside the
        // inclusive range are loaded, together with the items that the split needs.
        var docs = await db.Documents.Include(d => d.Items).Include(d => d.Payments)
            .Where(d => (d.Type == DocumentType.IssuedProforma || d.Type == DocumentType.ReceivedProforma)
                && d.Status != DocumentStatus.Cancelled
                && d.Payments.Any(p => p.VatEntryId != null && p.Date >= from && p.Date <= to))
            .ToListAsync();
        var rows = new List<AdvanceVatRow>();
        // Include loads every payment of the document, so the same date and VatEntryId filter is
        // applied again in memory. Each payment is converted to EUR with the document's currency
        // and rate before it is split, and rate rows whose base and VAT are both zero are dropped.
        foreach (var d in docs)
            foreach (var p in d.Payments.Where(p => p.VatEntryId != null && p.Date >= from && p.Date <= to).OrderBy(p => p.Date))
                foreach (var s in AdvanceVatSplit(d, Money.ToEur(p.Amount, d.Currency, d.ExchangeRate)))
                    if (s.Vat != 0 || s.Base != 0)
                        rows.Add(new AdvanceVatRow(d.Id, d.Number, d.Type, IsIssued(d.Type), d.PartnerName, d.PartnerIcDph,
                            p.Date, s.Code, s.Rate, s.Base, s.Vat));
        return rows.OrderBy(r => r.Date).ThenBy(r => r.DocumentNumber).ToList();
    }
}
