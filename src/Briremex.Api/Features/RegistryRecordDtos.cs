/*
 * Carries the caller-supplied fields of one registry record, with length, range and required
 * limits declared as data-annotation attributes on the positional parameters.
 */
using System.ComponentModel.DataAnnotations;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Omitted enum arguments fall back to the enum's zero value; RetentionYears accepts 0 through 200
/// inclusive, and null passes the range check.
/// </summary>
public record RegistryRecordInput(
    [Required] DateOnly RegisteredAt,
    RegistryDirection Direction,
    [Required][MaxLength(500)] string Subject,
    Guid? PartnerId = null,
    [MaxLength(300)] string? CounterpartyName = null,
    [MaxLength(100)] string? ForeignNumber = null,
    RegistryDeliveryMethod DeliveryMethod = default,
    [MaxLength(200)] string? AssignedTo = null,
    RegistryStatus Status = default,
    DateOnly? ResolvedAt = null,
    [MaxLength(50)] string? RegistryMark = null,
    [MaxLength(50)] string? ValueMark = null,
    [Range(0, 200)] int? RetentionYears = null,
    Guid? DocumentId = null,
    string? Note = null);
