namespace Briremex.Api.Features.ClientErrors;

/// <summary>Hlásenie chyby z klienta: správa, zásobník volaní, routa, verzia aplikácie,
/// user-agent, čas vzniku a firma, v ktorej používateľ pracoval.</summary>
public sealed record ClientErrorInput(string Message, string? Stack, string Route, string Version,
    string? UserAgent, DateTimeOffset? At, Guid? CompanyId);
