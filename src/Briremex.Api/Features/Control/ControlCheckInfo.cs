/*
 * Bundles a check's identity with a function turning control data into findings.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Control;

public sealed record ControlCheckInfo(
    string Code,
    string Name,
    string Area,
    bool CanFix,
    string[] Codes,
    Func<ControlData, IEnumerable<ControlFinding>> Run);
