/*
 * An activity with no members beyond those of SzcpEntity.
 */
namespace Briremex.Api.Domain;

public class Activity : SzcpEntity
{
}
