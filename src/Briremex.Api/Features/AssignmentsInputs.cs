using System;
using System.Collections.Generic;

namespace Briremex.Api.Features;

/// <summary>
/// 物件の所属エンティティを一括更新するための入力。
/// </summary>
public record PropertyAssignmentsInput(
    List<Guid>? PropertyIds);

/// <summary>
/// 所属エンティティの単一行。
/// </summary>
public record PropertyAssignmentRow(Guid TargetId, List<Guid> PropertyIds);
