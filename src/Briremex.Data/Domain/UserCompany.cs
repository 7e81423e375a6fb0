/*
 * Links a user to a company by their two ids.
 */
namespace Briremex.Api.Domain;

public class UserCompany
{
    public Guid CompanyId { get; set; }
    public Guid UserId { get; set; }
}
