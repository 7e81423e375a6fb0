/*
 * Company-scoped document for one Year and UnitType, with its items in Items, each carrying a
 * NotesDocumentId; LastItemKey and PrintEmptyItems are stored settings.
 */
namespace Briremex.Api.Domain;

public class NotesDocument : CompanyEntity
{
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string? LastItemKey { get; set; }
    public bool PrintEmptyItems { get; set; }
    public AccountingUnitType UnitType { get; set; }
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    public int Year { get; set; }
    public List<NotesItem> Items { get; set; } = new();
}
