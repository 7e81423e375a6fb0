namespace Briremex.Api.Infrastructure;

/// <summary>A problem body written outside the exception handler (e.g. by the rate limiter),
/// in the shape of the handler's RFC 7807 responses.</summary>
public sealed record ApiError(string Title, int Status, string? Code, string RequestId, string? Detail = null);
