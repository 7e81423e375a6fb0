/*
 * Holds the result of an Intrastat report as positional records: period and threshold data, the
 * rows, any warnings and the summed totals.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Reports;

public sealed record IntrastatWarning(
    string Kind,
    string Message,
    Guid? StockItemId,
    string ItemCode,
    string ItemName,
    Guid? DocumentId,
    string DocumentNumber,
    decimal Value,
    int Lines);

public sealed record IntrastatTotals(
    decimal InvoicedValue,
    decimal StatisticalValue,
    decimal NetWeightKg,
    int Lines,
    int Documents,
    decimal UnclassifiedValue);

/// <summary>
/// Record equality compares the Rows and Warnings lists by reference, not by their contents.
/// </summary>
public sealed record IntrastatReport(
    int Year,
    int Month,
    string Direction,
    bool Enabled,
    decimal Threshold,
    decimal YearToDate,
    int SkippedWithoutCard,
    int SkippedServices,
    List<IntrastatRow> Rows,
    List<IntrastatWarning> Warnings,
    IntrastatTotals Totals);
