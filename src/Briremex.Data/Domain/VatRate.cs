/*
 * A VAT rate with code, name, rate value and validity dates, and optional input, output and
 * unclaimed accounts.
 */
namespace Briremex.Api.Domain;

public class VatRate : CompanyEntity
{
    public string Code { get; set; } = "";
    public string? InputAccount { get; set; }
    public string Name { get; set; } = "";
    public string? OutputAccount { get; set; }
    public decimal Rate { get; set; }
    public string? UnclaimedAccount { get; set; }
    public DateOnly ValidFrom { get; set; }
    /// <summary>
    /// ValidTo is nullable, so a rate can be left open-ended.
    /// </summary>
    public DateOnly? ValidTo { get; set; }
}
