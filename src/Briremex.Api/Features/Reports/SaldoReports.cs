/*
 * Immutable records for a report that pairs each document's amounts with payments and EUR
 * equivalents, plus per-currency totals of outstanding sums with item counts.
 */
using System.Text.Json.Serialization;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Reports;

public sealed record SaldoItemRow(
    Guid DocumentId, string DocumentNumber, DocumentType Type, string Side, string Account,
    Guid? PartnerId, string? PartnerName, string? VariableSymbol, DateOnly IssueDate, DateOnly? DueDate,
    string Currency, decimal Rate, decimal Total, decimal Paid, decimal Outstanding,
    decimal TotalEur, decimal PaidEur, decimal OutstandingEur, int DaysOverdue, bool Settled, bool IsOpeningItem,
    List<SaldoPaymentRow> Payments)
{
    /// <summary>
    /// Set only through an object initializer and left out of JSON output, so server code can read
    /// it but serialized responses omit it.
    /// </summary>
    [JsonIgnore]
    public string? PartnerIco { get; init; }
}

public sealed record SaldoCurrencyTotal(string Currency, decimal Outstanding, decimal OutstandingEur, int Items);
