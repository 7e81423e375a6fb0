using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using Briremex.Api.Infrastructure;
using Briremex.Api.Domain;
using Briremex.Api.Data;

namespace Briremex.Api.Features;


/// <summary>
/// Only DocumentType and Year are required. Year must lie between 2000 and 2200, and SeriesCode may
/// hold at most 10 characters.
/// </summary>
public record RenumberInput(
    [Required] DocumentType DocumentType,
    [Required][Range(2000, 2200)] int Year,
    [StringLength(10)] string? SeriesCode = null,
    int FromNumber = 1,
    string? SortBy = "date",
    bool DryRun = false
);

/// <summary>
/// OldNumber and NewNumber are both nullable.
/// </summary>
public record RenumberChange(Guid Id, string? OldNumber, string? NewNumber, DateOnly IssueDate);

// RenumberResultDto stands twice: the copy beside the logic (Renumbering.cs) is built; this one stays out.
/*
public record RenumberResultDto(
    bool DryRun,
    string SeriesCode,
    int Documents,
    int Changed,
    List<RenumberChange> Changes,
    int JournalEntries,
    int BankLines,
    int Reminders,
    int PaymentOrderLines,
    int StockMovements,
    int OffsetLines,
    int LinkedDocuments
);
*/
