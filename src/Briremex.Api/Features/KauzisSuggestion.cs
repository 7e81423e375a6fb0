/*
 * One search hit from SearchAsync; City is null when the register omits it.
 */
namespace Briremex.Api.Features;

public sealed record KauzisSuggestion(string Ico, string Name, string? City);
