/*
 * Immutable records that carry the settings for a text import, the issues it reports, and preview
 * data for journal lines and items.
 */
namespace Briremex.Api.Features.Import;

/// <summary>
/// Unless overridden, posting, partner creation, payment import and skipping existing entries are
/// on, while creating missing accounts and VAT accounts is off.
/// </summary>
public record TextImportOptions(
    bool CreateMissingAccounts = false,
    bool ApplyVatAccounts = false,
    bool PostDocuments = true,
    bool CreatePartners = true,
    bool ImportPayments = true,
    bool SkipExisting = true,
    List<string>? OnlyImportKeys = null);

/// <summary>
/// Line number and document default to null when not given.
/// </summary>
public record ImportIssue(
    string Severity,
    string Code,
    string Message,
    int? LineNo = null,
    string? Document = null);

public record JournalLinePreview(string Account, decimal Debit, decimal Credit, string Text);

public record TextImportItemPlan(
    int LineNo,
    string Description,
    string? Account,
    decimal Net,
    decimal Vat,
    string SumType,
    string? VatRateCode,
    decimal VatRate,
    string? Regime,
    string? KvSection,
    int? SvCode);
