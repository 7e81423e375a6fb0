/*
 * Records that carry split templates into and out of the API: input records hold a template and
 * its items without ids, while output records add ids, item order and the codes of referenced
 * entities.
 */
using Briremex.Api.Domain;
namespace Briremex.Api.Features;
/// <summary>
/// Items defaults to null when omitted, despite its non-nullable type.
/// </summary>
public record SzcpTemplateInput(string Code, string Name, string? Note, bool IsActive = true, List<SzcpTemplateItemInput> Items = null!);
public record SzcpTemplateItemInput(SzcpSplitType Type, decimal Value, Guid? CostCenterId, Guid? ProjectId, Guid? ActivityId, Guid? EmployeeId);
public record SzcpTemplateDto(Guid Id, string Code, string Name, string? Note, bool IsActive, List<SzcpTemplateItemDto> Items);
public record SzcpTemplateItemDto(Guid Id, int SequenceNo, SzcpSplitType Type, decimal Value, Guid? CostCenterId, Guid? ProjectId, Guid? ActivityId, Guid? EmployeeId, string? CostCenterCode, string? ProjectCode, string? ActivityCode, string? EmployeeCode);
