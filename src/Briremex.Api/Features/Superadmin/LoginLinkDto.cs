/*
 * Immutable record pairing a login link with a flag saying whether it was sent.
 */
namespace Briremex.Api.Features.Superadmin;

public record LoginLinkDto(bool Sent, string Link);
