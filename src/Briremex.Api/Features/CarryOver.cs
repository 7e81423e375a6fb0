/*
 * Carries carry-over input: a required year, optional opening and result accounts, and a BySzcp
 * flag defaulting to false.
 */
namespace Briremex.Api.Features;

public record CarryOverInput(
    int Year,
    string? OpeningAccount = null,
    string? ResultAccount = null,
    bool BySzcp = false);
