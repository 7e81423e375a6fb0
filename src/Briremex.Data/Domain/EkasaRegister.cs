/*
 * Company-scoped register entry with Code, Name and Kind, an active flag that starts true, an
 * optional location and note, and an optional link to a CashRegister.
 */
namespace Briremex.Api.Domain;

public class EkasaRegister : CompanyEntity
{
    public Guid? CashRegisterId { get; set; }
    public string Code { get; set; } = "";
    public bool IsActive { get; set; } = true;
    public EkasaRegisterKind Kind { get; set; }
    public string? Location { get; set; }
    public string Name { get; set; } = "";
    public string? Note { get; set; }
}
