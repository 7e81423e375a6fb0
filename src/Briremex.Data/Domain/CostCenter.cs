/*
 * Declares CostCenter as a SzcpEntity with no members of its own.
 */
namespace Briremex.Api.Domain;

public class CostCenter : SzcpEntity
{
}
