using System.Text.Json.Serialization;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Documents;

public record CancelInput(DateOnly? Date = null);

/// <summary>Manual payment of a document (dateOfPayment — for some types mandatory).</summary>
public record PaymentInput(DateOnly Date, decimal Amount, PaymentMethod Method,
    // Foreign-currency settlement: EUR amount paid and the EUR rate used.
    decimal? AmountEur = null, decimal? ExchangeRate = null);

public static class DocumentMapping
{
    /// <summary>
    /// With includeItems false, items, the VAT summary and payments come back as empty lists, not
    /// null. The deducted and remaining advance fields are null for every type except proformas.
    /// </summary>
    public static DocumentDto ToDto(this Document d, bool includeItems = true,
        decimal? deductedAmount = null,
        List<AdvanceLinkDto>? deductedAdvances = null,
        List<AdvanceLinkDto>? deductedBy = null) => new(
        d.Id, d.Type, d.Number,
        // A still-unassigned outgoing document must never read as "registered" to the cashier: until the
        // central author assigns a number its status stays Draft although it is already submitted — so no
        // payment/conversion action appears (avoids concurrent-number conflicts). Pure presentation.
        d.PendingIssue && d.Status == DocumentStatus.Draft && Briremex.Api.Features.Sync.DocumentCommand.IsSalesInvoice(d.Type)
            ? DocumentStatus.Draft : d.Status,
        d.PartnerId,
        d.PartnerName is { } pn
            ? new PartnerSnapshotDto(pn, d.PartnerIco, d.PartnerDic, d.PartnerIcDph, d.PartnerStreet, d.PartnerCity, d.PartnerZip, d.PartnerCountry, d.PartnerCode)
            : null,
        d.IssueDate, d.DueDate, d.TaxDate, d.DeliveryDate,
        d.Currency, d.ExchangeRate,
        d.VariableSymbol, d.ConstantSymbol, d.SpecificSymbol,
        d.OrderNumber, d.Note, d.TextAbove, d.TextBelow,
        d.PaymentMethod,
        includeItems ? d.Items.OrderBy(i => i.LineNo).Select(i => new DocumentItemDto(
            i.Id, i.LineNo, i.Description, i.Quantity, i.Unit, i.UnitPrice, i.VatRateCode, i.DiscountPercent,
            i.AccountNumber, i.Net, i.Vat, i.Gross, i.StockItemId, i.AdvanceDocumentId, i.VatSumType, i.CustomsCode)).ToList()
                   : new List<DocumentItemDto>(),
        includeItems ? VatSummary(d) : new List<VatLineDto>(),
        d.TotalNet, d.TotalVat, d.TotalGross, d.Rounding, d.PaidAmount,
        d.JournalEntryId, d.CreatedAt, d.UpdatedAt,
        includeItems ? d.Payments.OrderBy(p => p.Date)
                          .Select(p => new PaymentDto(p.Id, p.Date, p.Amount, p.Method, p.BankStatementNumber, p.VatEntryId, p.VatAmount, p.JournalEntryId, p.PayingDocumentId,
                              p.AmountEur, p.FxDifference)).ToList() : new List<PaymentDto>(),
        d.ConvertedToId, d.ConvertedToNumber, d.DeliveryNoteNumber, d.ContractNumber, d.Transport,
        d.VatOnPayment, d.ReceivedDate, d.ExternalNumber, d.SupplierIban, d.VatLocked,
        DocumentService.IsProforma(d.Type) ? deductedAmount ?? 0m : null,
        DocumentService.IsProforma(d.Type) ? RemainingAdvance(d.PaidAmount, deductedAmount ?? 0m) : null,
        deductedAdvances, deductedBy,
        d.PaysDocumentId, d.PaysDocumentNumber,
        d.IsOpeningItem, d.VatApplyDate, d.VatNotApplied, d.CustomsConfirmed,
        d.RevaluedRate, d.RevaluedAt,
        d.IsLocked, d.CreditedDocumentId, d.CreditedDocumentNumber,
        d.VatClosingNo, d.SvClosingNo, d.CashRegisterId, d.AccountingDate, d.IsEkasaSummary, SimplifiedInvoices.IsSimplified(d), SimplifiedInvoices.IsAutomatic(d),
        d.EkasaRegisterId, d.EkasaReceiptId, d.EkasaPaidBy, Ekasa.Utc(d.EkasaSentAt),
        d.IntrastatTransactionKind, d.IntrastatDeliveryTerms, d.IntrastatTransportMode, d.IntrastatExcluded,
        ImportedFromFakturuj: d.ImportKey?.StartsWith("fakturuj:", StringComparison.Ordinal) == true,
        d.ProvisionalRef,
        PendingIssue: d.PendingIssue,
        // Interim selection of a not-yet-issued (server-side) outgoing invoice — frontend must not print it.
        IsProvisional: d.PendingIssue && d.Status == DocumentStatus.Draft && Briremex.Api.Features.Sync.DocumentCommand.IsSalesInvoice(d.Type));

    /// <summary>Advance still open to be deducted (paid − already deducted).</summary>
    private static decimal RemainingAdvance(decimal paid, decimal deducted)
    {
        // Example: paid 100.00, deducted 100.01 gives -0.01, which becomes 0. Deducted 100.02
        // gives -0.02, which is kept.
        var r = Money.R2(paid - deducted);
        return r is >= -0.01m and < 0m ? 0m : r;   // rounding noise from advance cents → 0, not a credit
    }

    /// <summary>VAT summary by rate.</summary>
    public static List<VatLineDto> VatSummary(Document d) => VatSummary(d.Items);

    /// <summary>
    /// Groups by both rate code and rate, so the same code with two different rates gives two
    /// lines. Sums add the already rounded item amounts, and the highest rate comes first.
    /// </summary>
    public static List<VatLineDto> VatSummary(IEnumerable<DocumentItem> items) => items
        .GroupBy(i => new { i.VatRateCode, i.VatRate })
        .Select(g => new VatLineDto(g.Key.VatRateCode, g.Key.VatRate, g.Sum(i => i.Net), g.Sum(i => i.Vat), g.Sum(i => i.Gross)))
        .OrderByDescending(l => l.Rate).ToList();
}

public record ConvertInput(DocumentType To);

/// <summary>Compact link to another (related) document — payment slip, tax document, tax return.</summary>
public record DocumentLinkBrief(Guid Id, string? Number, DocumentType Type, DocumentStatus Status, DateOnly Date, decimal TotalGross, string Currency);
