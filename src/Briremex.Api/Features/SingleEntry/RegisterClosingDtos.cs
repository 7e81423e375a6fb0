using System.Text.Json.Serialization;

namespace Briremex.Api.Features.SingleEntry;

/// <summary>One closing of a register. Amounts are euros:
/// opening, income, expense and closing balance.</summary>
public sealed record RegisterCloseRow(
    Guid Id,
    int Number,
    DateOnly From, DateOnly To,
    decimal OpeningEur, decimal IncomeEur, decimal ExpenseEur, decimal ClosingEur,
    string Note, DateTime ClosedAt, string ClosedBy,
    DateTime? ReopenedAt, string? ReopenedBy,
    bool CanReopen,
    RegisterFxQuote Fx);

/// <summary>The totals for the next closing of a register, whether it can be
/// closed now (<see cref="CanClose"/>, with the reasons in <see cref="Issues"/>),
/// the closings that already exist and a fingerprint of the previewed data.</summary>
public sealed record RegisterClosePreview(
    Guid RegisterId, string Currency,
    DateOnly From, DateOnly To,
    DateOnly? ClosedThrough,
    decimal OpeningEur, decimal IncomeEur, decimal ExpenseEur, decimal ClosingEur,
    bool CanClose, List<string> Issues,
    List<RegisterCloseRow> Closings,
    string PreviewRevision,
    RegisterFxQuote Fx);
