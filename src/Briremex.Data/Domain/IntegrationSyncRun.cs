/*
 * Company-scoped log of one sync run: Provider and Trigger texts, StartedAt and a nullable
 * FinishedAt, an Ok flag and a message. It counts created, updated, skipped, posted, errors and
 * partners, plus bank statements, lines, matched, unmatched and posted.
 */
namespace Briremex.Api.Domain;

public class IntegrationSyncRun : CompanyEntity
{
    public int BankLines { get; set; }
    public int BankMatched { get; set; }
    public int BankPosted { get; set; }
    public int BankStatements { get; set; }
    public int BankUnmatched { get; set; }
    public int Created { get; set; }
    public int Errors { get; set; }
    public DateTime? FinishedAt { get; set; }
    public string? Message { get; set; }
    public bool Ok { get; set; }
    public int Partners { get; set; }
    public int Posted { get; set; }
    public string Provider { get; set; } = "";
    public int Skipped { get; set; }
    public DateTime StartedAt { get; set; }
    public string Trigger { get; set; } = "";
    public int Updated { get; set; }
}
