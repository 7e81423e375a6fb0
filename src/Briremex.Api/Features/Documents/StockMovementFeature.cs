using System.ComponentModel.DataAnnotations;
using System.Runtime.InteropServices;
using System.Threading.RateLimiting;
using Microsoft.AspNetCore.Mvc;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Documents;

/// <summary>
/// Carries both the document's and the movement's id and number, so a caller can address either
/// record from one result.
/// </summary>
public record StockMovementCreated(
    Guid DocumentId,
    string DocumentNumber,
    Guid MovementId,
    string MovementNumber,
    StockMovementType Type,
    decimal TotalValue);

/// <summary>
/// Returned by the bulk-create endpoints. <paramref name="Created"/> is the
/// list of movements written; <paramref name="Skipped"/> and
/// <paramref name="Failed"/> hold the rows that were skipped or failed.
/// </summary>
public record BulkStockMovementResult(
    List<StockMovementCreated> Created,
    List<BulkRowResult> Skipped,
    List<BulkRowResult> Failed);

public record CopyLastInput(DocumentType Type, string? SeriesCode = null);

/// <summary>
/// All and Post default to false when they are omitted from the request.
/// </summary>
public record CopyForPartnersInput(List<Guid> PartnerIds, bool All = false, bool Post = false);

/// <summary>
/// One row in <see cref="CopyForPartnersResult"/>: either a created document,
/// or an <see cref="Error"/> string describing why the partner was not copied.
/// </summary>
public record CopyForPartnerRow(
    Guid? Id,
    string? Number,
    Guid PartnerId,
    string PartnerName,
    DocumentStatus? Status,
    string? Error);

/// <summary>
/// Created and Failed share one row type. A failed row keeps PartnerId and PartnerName, so the
/// caller can tell which partner was not copied.
/// </summary>
public record CopyForPartnersResult(
    List<CopyForPartnerRow> Created,
    List<CopyForPartnerRow> Failed);
