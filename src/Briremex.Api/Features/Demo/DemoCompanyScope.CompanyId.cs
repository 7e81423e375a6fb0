namespace Briremex.Api.Features.Demo;

public partial class DemoCompanyScope
{
    /// <summary>Firma, do ktorej demo seeder práve zapisuje; nastavuje ju seeder pred prácou s firmou.</summary>
    public Guid CompanyId { get; set; }
}
