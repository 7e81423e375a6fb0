using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Briremex.Api.Domain;

namespace Briremex.Api.Data.Configurations;

/// <summary>Nejvýše jedno přiznání za <c>(firma, rok)</c> – DPO je roční.</summary>
public sealed class IncomeTaxReturnConfiguration : IEntityTypeConfiguration<IncomeTaxReturn>
{
    public void Configure(EntityTypeBuilder<IncomeTaxReturn> builder)
    {
        // A second return for the same company and year is rejected by the database on save.
        builder.HasIndex(x => new { x.CompanyId, x.Year }).IsUnique();
    }
}
