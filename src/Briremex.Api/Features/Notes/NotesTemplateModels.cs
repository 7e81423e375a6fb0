namespace Briremex.Api.Features.Notes;

/// <summary>
/// Columns is set only for Table items and Options only for Options items. LargeOnly has no effect
/// on micro, because micro items are returned unfiltered.
/// </summary>
public record NotesTemplateItem(
    string Key,
    string Article,
    string Title,
    NotesKind Kind,
    NotesColumn[]? Columns = null,
    string[]? Options = null,
    bool Fillable = false,
    string? Hint = null,
    string? DefaultText = null,
    bool LargeOnly = false);

public record NotesColumn(string Key, string Label, bool Number = false, bool Total = false, int Width = 0);

public record NotesArticle(string Code, string Title);

/// <summary>Druh položky poznámok: voľný text, tabuľka so stĺpcami alebo výber z možností.</summary>
public enum NotesKind { Text, Table, Options }
