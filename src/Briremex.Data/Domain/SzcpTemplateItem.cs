/*
 * One split in a template, linked by SzcpTemplateId and ordered by SequenceNo, with a split type,
 * value and optional activity, cost centre, employee and project.
 */
namespace Briremex.Api.Domain;

public class SzcpTemplateItem
{
    public Guid Id { get; set; }
    public Guid? ActivityId { get; set; }
    public Guid? CostCenterId { get; set; }
    public Guid? EmployeeId { get; set; }
    public Guid? ProjectId { get; set; }
    public int SequenceNo { get; set; }
    public Guid SzcpTemplateId { get; set; }
    public SzcpSplitType Type { get; set; }
    public decimal Value { get; set; }
}
