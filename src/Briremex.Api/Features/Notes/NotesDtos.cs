/*
 * Defines records that carry notes data: a full notes document with its articles, items and status
 * counts, and input shapes for changing the header or saving one item. Table rows are stored as
 * maps from strings to JSON elements, so cell values keep whatever JSON type they arrive with.
 */
namespace Briremex.Api.Features.Notes;

/// <summary>
/// One notes item, combining its definition (article, kind, columns, options, hint, default text)
/// with the saved state, text, note, rows and selected options. HasContent is passed in, not
/// derived from the other fields.
/// </summary>
public record NotesItemDto(
    string Key, string Article, string ArticleTitle, string Title,
    NotesKind Kind, NotesColumn[] Columns, string[] Options, bool Fillable, string Hint, string DefaultText,
    Domain.NotesItemState State, string Text, string Note,
    List<Dictionary<string, System.Text.Json.JsonElement>> Rows,
    List<string> Selected, bool HasContent
);

/// <summary>
/// The caller supplies DoneCount, NoContentCount and PendingCount, and nothing here ties them to
/// Items. Record equality compares the arrays and lists by reference, not by content.
/// </summary>
public record NotesDto(
    Guid Id, int Year, Domain.AccountingUnitType UnitType, string UnitTypeLabel, string FormCode,
    bool PrintEmptyItems, string LastItemKey, DateTime UpdatedAt,
    NotesArticle[] Articles,
    List<NotesItemDto> Items,
    int DoneCount, int NoContentCount, int PendingCount,
    bool PreviousYearExists, Domain.AccountingUnitType CompanyUnitType
);

/// <summary>Prepínače hlavičky poznámok; null = bez zmeny.</summary>
public record NotesHeaderInput(bool? PrintEmptyItems, string? LastItemKey);

/// <summary>Uloženie položky: stav, text, dodatok, riadky tabuľky a zvolené možnosti.</summary>
public record NotesItemInput(
    Domain.NotesItemState State, string? Text, string? Note,
    List<Dictionary<string, System.Text.Json.JsonElement>>? Rows,
    List<string>? Selected);
