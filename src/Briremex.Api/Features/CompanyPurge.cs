/*
 * Holds a purged company's id, name, Ico, deletion time and deleter.
 */
namespace Briremex.Api.Features;

public sealed record PurgedCompany(Guid Id, string Name, string Ico, DateTime DeletedAt, string DeletedBy);
