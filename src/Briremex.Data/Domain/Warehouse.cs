/*
 * A warehouse with code, name, stock account and a default flag.
 */
namespace Briremex.Api.Domain;

public class Warehouse : CompanyEntity
{
    public string Code { get; set; } = "";
    public bool IsDefault { get; set; }
    public string Name { get; set; } = "";
    public string StockAccount { get; set; } = "";
}
