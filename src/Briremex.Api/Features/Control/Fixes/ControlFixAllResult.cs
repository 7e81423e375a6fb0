namespace Briremex.Api.Features.Control.Fixes;

/// <summary>
/// Wynik fix-all: auto-naprawione (Fixed), próba bez efektu (Failed) oraz pominięte (Skipped).
/// </summary>
public record ControlFixAllResult(
    int Fixed,
    int Failed,
    int Skipped,
    List<ControlFixDto> Fixes,
    List<ControlFixFailure> Failures);
