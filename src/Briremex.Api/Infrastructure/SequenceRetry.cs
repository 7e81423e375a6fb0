namespace Briremex.Api.Infrastructure;

/// <summary>
/// How many times a write is retried when a generated number collides with one a concurrent write has just taken.
/// </summary>
public static class SequenceRetry
{
    /// <summary>
    /// Backoff stops growing from the sixth retry, so each later attempt adds at most 134 ms of
    /// wait.
    /// </summary>
    public const int Attempts = 10;

    /// <summary>
    /// A short random pause before the next attempt: 5-34 ms at the first retry, the upper bound growing by 20 ms per
    /// attempt up to 134 ms from the sixth retry on, so overlapping writes spread apart.
    /// </summary>
    public static Task BackoffAsync(int attempt, CancellationToken ct = default) =>
        Task.Delay(Random.Shared.Next(5, 15 + 20 * Math.Clamp(attempt, 1, 6)), ct);
}
