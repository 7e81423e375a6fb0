/*
 * A kind of valuable with code, name, nominal value, an account and an expense account; new types
 * start active.
 */
namespace Briremex.Api.Domain;

public class ValuableType : CompanyEntity
{
    public string Account { get; set; } = "";
    public string Code { get; set; } = "";
    public string ExpenseAccount { get; set; } = "";
    public bool IsActive { get; set; } = true;
    public string Name { get; set; } = "";
    public decimal NominalValue { get; set; }
}
