/*
 * Company-scoped link to an external provider: ApiKeyPrefix plus ApiKeyProtected (there is no
 * plain key field), the external company id and name, an AutoPost switch, a SyncFrom start date,
 * and the last sync time, status and error.
 */
namespace Briremex.Api.Domain;

public class IntegrationConnection : CompanyEntity
{
    public string ApiKeyPrefix { get; set; } = "";
    public string ApiKeyProtected { get; set; } = "";
    public bool AutoPost { get; set; }
    public Guid? CreatedByUserId { get; set; }
    public string ExternalCompanyId { get; set; } = "";
    public string ExternalCompanyName { get; set; } = "";
    public string? LastError { get; set; }
    public string? LastStatus { get; set; }
    public DateTime? LastSyncAt { get; set; }
    public string Provider { get; set; } = "";
    public DateOnly SyncFrom { get; set; }
    public DateTime UpdatedAt { get; set; }
}
