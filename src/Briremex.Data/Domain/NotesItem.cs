/*
 * Item of a notes document keyed by a Key text, with State, optional text and note, and rows and
 * options held as JSON strings.
 */
namespace Briremex.Api.Domain;

public class NotesItem
{
    public Guid Id { get; set; }
    public string Key { get; set; } = "";
    public string? Note { get; set; }
    public Guid NotesDocumentId { get; set; }
    public string? OptionsJson { get; set; }
    public string? RowsJson { get; set; }
    public NotesItemState State { get; set; }
    public string? Text { get; set; }
}
