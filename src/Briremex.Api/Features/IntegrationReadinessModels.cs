/*
 * Declares three immutable records with value equality, each holding status flags for one
 * integration: mail, legacy import or register lookup.
 */
namespace Briremex.Api.Features;

public record IntegrationMail(
    string Provider,
    bool Configured);

public record IntegrationLegacyImport(
    bool Enabled,
    bool CanManage);

/// <summary>
/// Source is nullable, so this record can be built without one.
/// </summary>
public record IntegrationRegisterLookup(
    bool Available,
    string? Source);
