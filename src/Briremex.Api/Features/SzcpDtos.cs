using System.ComponentModel.DataAnnotations;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Input do tworzenia/aktualizacji SZCP. PartnerId może być null.
/// </summary>
public record SzcpInput(
    [Required, StringLength(32), RegularExpression(@"^\d+$")] string Code,
    [Required, StringLength(256)] string Name,
    [StringLength(128)] string? Note = null,
    bool IsActive = true,
    Guid? PartnerId = null,
    DateOnly? DateFrom = null,
    DateOnly? DateTo = null,
    ProjectStatus? Status = null,
    [StringLength(256)] string? Position = null,
    [EmailAddress][StringLength(256)] string? Email = null);

/// <summary>
/// DTO SZCP zwracane do UI. PartnerName dla czytelności w tabeli.
/// </summary>
public record SzcpDto(
    Guid Id,
    string Code,
    string Name,
    string? Note,
    bool IsActive,
    Guid? PartnerId = null,
    string? PartnerName = null,
    DateOnly? DateFrom = null,
    DateOnly? DateTo = null,
    ProjectStatus? Status = null,
    string? Position = null,
    string? Email = null);
