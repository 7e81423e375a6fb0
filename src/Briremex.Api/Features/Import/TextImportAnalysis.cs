/*
 * Positional records holding the results of a text import analysis: file details, planned
 * documents and partners, VAT account proposals, issues and document counts.
 */
namespace Briremex.Api.Features.Import;

public record VatAccountProposal(
    string VatRateCode,
    decimal Rate,
    string Account,
    string CurrentAccount,
    bool Applied,
    string Side);

/// <summary>
/// PartnerId is nullable, so a partner plan can exist without an identifier.
/// </summary>
public record TextImportPartnerPlan(
    string Name,
    string Ico,
    string IcDph,
    string Code,
    bool IsNaturalPerson,
    string Action,
    Guid? PartnerId,
    int Documents);

/// <summary>
/// Record equality compares the List members by reference, so two analyses with identical list
/// contents are still unequal.
/// </summary>
public record TextImportAnalysis(
    string FileName,
    string Sha256,
    long Size,
    string Encoding,
    int Blocks,
    List<TextImportDocumentPlan> Documents,
    List<string> MissingAccounts,
    bool CreateMissingAccounts,
    List<VatAccountProposal> VatAccounts,
    List<TextImportPartnerPlan> Partners,
    List<ImportIssue> Issues,
    bool CanRun,
    int NewDocuments,
    int ExistingDocuments,
    int BlockedDocuments);
