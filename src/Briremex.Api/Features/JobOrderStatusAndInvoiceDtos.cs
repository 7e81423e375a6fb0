/*
 * Immutable records carrying job order status changes, the open/overdue/due-soon counts, and
 * invoice input.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Only Status is required; the other members default to null when omitted.
/// </summary>
public record JobOrderStatusInput(JobOrderStatus Status, DateOnly? Date = null, string? Resolution = null, string? Note = null);

public record JobOrderSummaryDto(int Open, int Overdue, int DueSoon);

public record JobOrderInvoiceInput(DateOnly? IssueDate = null, DateOnly? DueDate = null, bool Issue = false);
