namespace Briremex.Api.Features.Ops;

public enum RetentionReason { Most, First, Second, Third, Unexpected }

/// <summary>Rozhodnutie uchovania jednej zálohy.</summary>
/// <param name="Key">Kľúč zálohy v úložisku.</param>
/// <param name="Keep">Či sa záloha uchová.</param>
/// <param name="Reason">Dôvod rozhodnutia.</param>
public sealed record RetentionDecision(string Key, bool Keep, RetentionReason Reason);
