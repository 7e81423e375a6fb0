/*
 * Immutable record carrying a single path string, with value-based equality.
 */
namespace Briremex.Api.Features;

public record ImportAnalyzeInput(string Path);
