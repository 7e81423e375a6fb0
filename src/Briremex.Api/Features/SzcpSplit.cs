/*
 * Records for splitting an amount: a request with an optional template id or item list, and a part
 * with optional cost-center, project, activity and employee ids.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

public record SzcpSplitRequest(decimal Amount, Guid? TemplateId = null, List<SzcpTemplateItemInput>? Items = null);
public record SzcpSplitPart(decimal Amount, SzcpSplitType Type, Guid? CostCenterId, Guid? ProjectId, Guid? ActivityId, Guid? EmployeeId);
