/*
 * Describes a company logo: whether one exists, its content type and size.
 */
namespace Briremex.Api.Features;

public sealed record CompanyLogoResult(bool HasLogo, string ContentType, int Size);
