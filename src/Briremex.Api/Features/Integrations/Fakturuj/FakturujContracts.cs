/*
 * Immutable records carrying the integration's inputs, company lookup results and per-run
 * counters, with no logic of their own.
 */
namespace Briremex.Api.Features.Integrations.Fakturuj;

// ====== V zájmu minimalistické kódové stopy jsou na jednom souboru ======

public record FakturujCompanyDto(
    string Id,
    string Title,
    string Ico,
    string Dic,
    string IcDph,
    string VatPayerType,
    bool MatchesCompany);

public record FakturujConnectInput(
    string ApiKey,
    string ExternalCompanyId,
    bool AutoPost,
    DateOnly? SyncFrom);

/// <summary>
/// The bank counters are optional and default to zero, so a run built from the first eleven values
/// alone reports no bank activity.
/// </summary>
public record FakturujRunDto(
    DateTime StartedAt,
    DateTime? FinishedAt,
    bool Ok,
    string Trigger,
    int Partners,
    int Created,
    int Updated,
    int Skipped,
    int Posted,
    int Errors,
    string Message,
    // ----------------- Banka (nové agregáty za běh) -----------------
    int BankStatements = 0,
    int BankLines = 0,
    int BankMatched = 0,
    int BankUnmatched = 0,
    int BankPosted = 0);

public record FakturujTestInput(
    string ApiKey);
