/*
 * Records for an asset closing: the request, one preview row per asset with its amounts, accounts
 * and an optional error, and a summary of a stored closing.
 */
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// PostDepreciation defaults to true and Note to null, so callers may pass only Kind and
/// ClosedThrough.
/// </summary>
public record AssetClosingInput(
    AssetClosingKind Kind,
    DateOnly ClosedThrough,
    bool PostDepreciation = true,
    string? Note = null);

public record AssetClosingPreviewRow(
    Guid AssetId,
    string InventoryNumber,
    string Name,
    int Year,
    decimal AnnualAmount,
    decimal PostedBefore,
    decimal Amount,
    string? ExpenseAccount,
    string? DepreciationAccount,
    string? Error);

public record AssetClosingDto(
    Guid Id,
    AssetClosingKind Kind,
    DateOnly ClosedThrough,
    DateTime CreatedAt,
    DateTime? CancelledAt,
    Guid? JournalEntryId,
    int? JournalEntryNumber,
    int AssetCount,
    decimal Amount,
    string? Note,
    bool CanCancel);
