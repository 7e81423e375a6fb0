/*
 * Positional records carrying credentials, email and token data; optional fields default to null
 * when omitted.
 */
namespace Briremex.Api.Features
{
    public record LoginRequest(string Email, string Password);
    public record RegisterRequest(string Email, string? Name = null, string? PresentedTermsVersion = null);
    public record EmailRequest(string Email);
    public record ConfirmRequest(string Token, string? AcceptedTermsVersion = null);
}
