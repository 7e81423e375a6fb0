namespace Briremex.Api.Infrastructure;

/// <summary>The company (and the author) the current request or job works for.</summary>
public interface ICompanyContext
{
    Guid CompanyId { get; }

    Guid RequireCompany();

    /// <summary>
    /// Default interface member: an implementation that does not declare UserEmail returns null.
    /// </summary>
    string? UserEmail => null;
}
