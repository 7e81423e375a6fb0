namespace Briremex.Api.Domain;

/// <summary>A row that belongs to one company; AppDbContext filters it to the current company.</summary>
public abstract class CompanyEntity
{
    public Guid Id { get; set; }
    /// <summary>
    /// The company this row belongs to, which is the key the filter uses.
    /// </summary>
    public Guid CompanyId { get; set; }
}
