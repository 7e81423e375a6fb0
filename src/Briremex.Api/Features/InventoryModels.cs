/*
 * Records carrying inventory creation, header and line-item input plus the line-item output, with
 * InventoryDetail shared by both item shapes.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Only AsOf is required; Title and SumBySynthetic default to null and false.
/// </summary>
public record InventoryCreateInput(DateOnly AsOf, string? Title = null, bool SumBySynthetic = false);
public record InventoryHeaderInput(string? Title, DateOnly? StartedAt, DateOnly? FinishedAt,
    string? Commission, string? ResponsiblePerson, string? Statement, string? Conclusion, string? OrderText);
public record InventoryItemInput(decimal? ActualBalance, string? Note, InventoryItemState? State, List<InventoryDetail>? Details = null);
public record InventoryDetail(string Text, decimal Amount, string? DocumentNumber = null);

/// <summary>
/// BookBalance is required, but ActualBalance and Difference may be null.
/// </summary>
public record InventoryItemDto(Guid Id, int LineNo, string AccountNumber, string? AccountName,
    decimal BookBalance, decimal? ActualBalance, decimal? Difference, InventoryItemState State,
    string? Note, List<InventoryDetail> Details);
