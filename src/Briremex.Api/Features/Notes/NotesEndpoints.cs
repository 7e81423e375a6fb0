/*
 * Serves the notes to a company's financial statements for one year, under /notes/{year}. The
 * notes are one document per company and year, and their items follow a template chosen by the
 * document's accounting-unit size. Each handler first calls LoadOrCreate, which finds the current
 * company, checks the year and creates the document on first access. Handlers then change tracked
 * entities, save once and answer with the DTO built by ItemDto or DtoAsync. Item finds or adds a
 * stored item by key, and the DTOs merge the template with stored items, showing a missing item as
 * Pending.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Notes;

/// <summary>
/// Poznámky k účtovnej závierke: hlavička, položky podľa šablóny pre veľkosť
/// účtovnej jednotky, načítanie z účtovníctva, prevzatie minulého roka a PDF.
/// </summary>
public static class NotesEndpoints
{
    /// <summary>Výplň pre predpísané doplnkové údaje bez obsahu potrebného pre UJ.</summary>
    public const string NoContentText = "Účtovná jednotka nemá náplň pre túto položku.";
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading; the same options write and
    /// read RowsJson and OptionsJson.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public static void MapNotes(this RouteGroupBuilder g)
    {
        var api = g.MapGroup("/notes");

        api.MapGet("/{year:int}", async (int year, AppDbContext db, ICompanyContext cc) =>
        {
            var doc = await LoadOrCreate(db, cc, year);
            return Results.Ok(await DtoAsync(db, doc));
        });

        // prepínače hlavičky a posledná otvorená položka
        api.MapPut("/{year:int}", async (int year, NotesHeaderInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var doc = await LoadOrCreate(db, cc, year);
            // A null field leaves the stored value as it is, so a client can send just one switch;
            // LastItemKey cannot be cleared here.
            if (input.PrintEmptyItems.HasValue) doc.PrintEmptyItems = input.PrintEmptyItems.Value;
            if (input.LastItemKey != null) doc.LastItemKey = input.LastItemKey;
            await db.SaveChangesAsync();
            return Results.Ok(await DtoAsync(db, doc));
        });

        // uloženie položky (text + riadky + dodatok + stav)
        api.MapPut("/{year:int}/items/{key}", async (int year, string key, NotesItemInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var doc = await LoadOrCreate(db, cc, year);
            // Template runs before Item, so a key missing from the unit type's template returns
            // 404 before any item is created.
            var tpl = Template(doc, key);
            var it = Item(db, doc, key);
            it.State = input.State;
            // N turns blank text into null, so text that is only whitespace does not count as
            // content in HasContent.
            it.Text = N(input.Text);
            it.Note = N(input.Note);
            // An empty or missing list is stored as null rather than an empty array, so rows alone
            // never make HasContent true without data.
            it.RowsJson = input.Rows is { Count: > 0 } ? JsonSerializer.Serialize(input.Rows, Json) : null;
            // Only options that the template declares are kept: with selected ["a","x"] and
            // template options ["a","b"], ["a"] is stored.
            it.OptionsJson = input.Selected is { Count: > 0 }
                ? JsonSerializer.Serialize(input.Selected.Where(s => tpl.Options != null && tpl.Options.Contains(s)), Json)
                : null;
            // hotová položka bez dodatku dostane neutrálnu vetu
            if (it.State == NotesItemState.Done && string.IsNullOrWhiteSpace(it.Note)) it.Note = NoContentText;
            // Saving an item also records it as the one last opened.
            doc.LastItemKey = key;
            doc.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(ItemDto(doc, tpl));
        });

        // prvotné prevzatie obsahu z účtovníctva
        api.MapPost("/{year:int}/items/{key}/fill", async (int year, string key, AppDbContext db, ICompanyContext cc) =>
        {
            var doc = await LoadOrCreate(db, cc, year);
            var tpl = Template(doc, key);
            if (!tpl.Fillable) throw ApiException.BadRequest("Túto položku nemožno načítať z účtovníctva – vyplňte ju ručne.");
            var company = await db.Companies.FindAsync(doc.CompanyId) ?? throw ApiException.NotFound("Firma");
            var it = Item(db, doc, key);
            // FillAsync works on the tracked item, and the SaveChangesAsync below stores what it
            // wrote.
            await NotesFill.FillAsync(db, company, doc.Year, tpl, it);
            // Only a Done item is set back to Pending, so reloaded content must be confirmed
            // again; other states are kept.
            if (it.State == NotesItemState.Done) it.State = NotesItemState.Pending;
            doc.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(ItemDto(doc, tpl));
        });

        // prevzatie údajov predchádzajúceho roka
        api.MapPost("/{year:int}/carry-over", async (int year, AppDbContext db, ICompanyContext cc) =>
        {
            var doc = await LoadOrCreate(db, cc, year);
            var prev = await db.NotesDocuments.Include(d => d.Items)
                .FirstOrDefaultAsync(d => d.CompanyId == doc.CompanyId && d.Year == year - 1)
                ?? throw ApiException.BadRequest($"Poznámky za rok {year - 1} neexistujú.");
            // Carrying over between two non-micro sizes is allowed, but any pair where exactly one
            // side is Micro is refused.
            if (prev.UnitType != doc.UnitType
                && (prev.UnitType == AccountingUnitType.Micro || doc.UnitType == AccountingUnitType.Micro))
                throw ApiException.BadRequest("Poznámky mikro účtovnej jednotky majú inú štruktúru – údaje minulého roka sa nedajú prevziať.");
            var copied = 0;
            // Walking the current template means keys that exist only in last year's template are
            // skipped.
            foreach (var tpl in NotesTemplate.Items(doc.UnitType))
            {
                var src = prev.Items.FirstOrDefault(i => i.Key == tpl.Key);
                if (src == null) continue;
                var dst = doc.Items.FirstOrDefault(i => i.Key == tpl.Key);
                if (dst != null && dst.State != NotesItemState.Pending) continue; // spracované sa neprepisujú
                // A target that is missing or Pending is overwritten; Done and NoContent items
                // stay as they are.
                dst ??= Item(db, doc, tpl.Key);
                dst.Text = src.Text;
                dst.Note = src.Note;
                dst.OptionsJson = src.OptionsJson;
                // Last year's current amounts move into the previous-year column.
                dst.RowsJson = ShiftPeriods(tpl, src.RowsJson);
                dst.State = NotesItemState.Pending;
                copied++;
            }
            doc.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(new { copied, notes = await DtoAsync(db, doc) });
        });

        // akcie: vyprázdnenie, označenie všetkých nespracovaných ako bez náplne
        api.MapPost("/{year:int}/clear", async (int year, AppDbContext db, ICompanyContext cc) =>
        {
            var doc = await LoadOrCreate(db, cc, year);
            // Items go from both the context and the collection, so the DTO built from doc.Items
            // shows every template item as Pending at once.
            db.NotesItems.RemoveRange(doc.Items);
            doc.Items.Clear();
            doc.LastItemKey = null;
            doc.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(await DtoAsync(db, doc));
        });
        api.MapPost("/{year:int}/mark-all", async (int year, AppDbContext db, ICompanyContext cc) =>
        {
            var doc = await LoadOrCreate(db, cc, year);
            foreach (var tpl in NotesTemplate.Items(doc.UnitType))
            {
                // Item adds missing keys, so every template key gets a stored row; only rows in
                // state Pending are switched.
                var it = Item(db, doc, tpl.Key);
                if (it.State == NotesItemState.Pending) it.State = NotesItemState.NoContent;
            }
            doc.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(await DtoAsync(db, doc));
        });
        // vrátenie položiek bez náplne späť medzi nespracované
        api.MapPost("/{year:int}/unmark-all", async (int year, AppDbContext db, ICompanyContext cc) =>
        {
            var doc = await LoadOrCreate(db, cc, year);
            // Only stored NoContent items go back; Done items are untouched.
            foreach (var it in doc.Items.Where(i => i.State == NotesItemState.NoContent)) it.State = NotesItemState.Pending;
            doc.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(await DtoAsync(db, doc));
        });

        // prestavenie podľa aktuálnej veľkosti účtovnej jednotky
        api.MapPost("/{year:int}/rebuild", async (int year, AppDbContext db, ICompanyContext cc) =>
        {
            var doc = await LoadOrCreate(db, cc, year);
            var company = await db.Companies.FindAsync(doc.CompanyId) ?? throw ApiException.NotFound("Firma");
            // If the size has not changed, the handler returns without saving.
            if (company.AccountingUnitType == doc.UnitType) return Results.Ok(await DtoAsync(db, doc));
            // A change into or out of Micro deletes all items. Between non-micro sizes the items
            // are kept, and keys missing from the new template stay stored but DtoAsync does not
            // show them.
            if (company.AccountingUnitType == AccountingUnitType.Micro || doc.UnitType == AccountingUnitType.Micro)
            {
                db.NotesItems.RemoveRange(doc.Items);
                doc.Items.Clear();
            }
            doc.UnitType = company.AccountingUnitType;
            doc.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(await DtoAsync(db, doc));
        });

        api.MapGet("/{year:int}/pdf", async (int year, AppDbContext db, ICompanyContext cc) =>
        {
            var doc = await LoadOrCreate(db, cc, year);
            var company = await db.Companies.FindAsync(doc.CompanyId) ?? throw ApiException.NotFound("Firma");
            // The fiscal year may be null and is passed on as it is.
            var fy = await db.FiscalYears.FirstOrDefaultAsync(f => f.CompanyId == doc.CompanyId && f.Year == year);
            var pdf = NotesPdf.Render(doc, company, fy);
            return Results.File(pdf, "application/pdf", $"poznamky-{year}.pdf");
        });
    }

    /// <summary>
    /// For example, "  text " becomes "text" and "   " becomes null.
    /// </summary>
    private static string? N(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    // ---------- pomocné ----------
    private static async Task<NotesDocument> LoadOrCreate(AppDbContext db, ICompanyContext cc, int year)
    {
        var companyId = cc.RequireCompany();
        // The year must be 2000 to 2100 inclusive; 1999 gives 400 before any query runs.
        if (year < 2000 || year > 2100) throw ApiException.BadRequest("Neplatný rok.");
        var doc = await db.NotesDocuments.Include(d => d.Items).FirstOrDefaultAsync(d => d.CompanyId == companyId && d.Year == year);
        if (doc != null) return doc;
        var company = await db.Companies.FindAsync(companyId) ?? throw ApiException.NotFound("Firma");
        // The new document copies the company's unit type at this moment; a later change of
        // company size affects it only through rebuild.
        doc = new NotesDocument { CompanyId = companyId, Year = year, UnitType = company.AccountingUnitType };
        db.NotesDocuments.Add(doc);
        // Saving here stores the row even for a plain GET, and doc.Id then holds the stored key
        // that Item copies into new items.
        await db.SaveChangesAsync();
        return doc;
    }

    private static NotesTemplateItem Template(NotesDocument doc, string key)
        => NotesTemplate.Items(doc.UnitType).FirstOrDefault(i => i.Key == key)
           ?? throw ApiException.NotFound("Položka poznámok");

    /// <summary>
    /// New items go into both doc.Items and the context, so a later lookup by the same key returns
    /// the same instance and SaveChanges inserts it.
    /// </summary>
    public static NotesItem Item(AppDbContext db, NotesDocument doc, string key)
    {
        var it = doc.Items.FirstOrDefault(i => i.Key == key);
        if (it == null)
        {
            it = new NotesItem { NotesDocumentId = doc.Id, Key = key };
            doc.Items.Add(it);
            db.NotesItems.Add(it);
        }
        return it;
    }

    /// <summary>
    /// Null input and a JSON null literal both give an empty list.
    /// </summary>
    public static List<Dictionary<string, JsonElement>> Rows(string? json)
        => json == null ? [] : JsonSerializer.Deserialize<List<Dictionary<string, JsonElement>>>(json, Json) ?? [];

    private static List<string> Selected(string? json)
        => json == null ? [] : JsonSerializer.Deserialize<List<string>>(json, Json) ?? [];

    /// <summary>Pri prevzatí sa bežný rok presunie do stĺpca minulého roka
    /// a bežný rok sa vynuluje.</summary>
    private static string? ShiftPeriods(NotesTemplateItem tpl, string? rowsJson)
    {
        if (rowsJson == null) return null;
        // An item without a "previous" column keeps its rows unchanged.
        if (tpl.Columns == null || !tpl.Columns.Any(c => c.Key == "previous")) return rowsJson;
        var rows = Rows(rowsJson).Select(r =>
        {
            // JSON nulls become real nulls and other values stay JsonElement, so they serialize
            // back unchanged.
            var n = r.ToDictionary(k => k.Key, v => v.Value.ValueKind == JsonValueKind.Null ? (object?)null : v.Value);
            // For example, {"name":"A","current":120,"previous":80} becomes
            // {"name":"A","current":0,"previous":120}; a row without "current" gets previous null.
            n["previous"] = r.TryGetValue("current", out var cur) ? cur : null;
            n["current"] = 0m;
            return n;
        });
        return JsonSerializer.Serialize(rows.ToList(), Json);
    }

    /// <summary>
    /// Content means stored text, rows or options; Note and State do not count, so an item holding
    /// only the neutral no-content sentence has no content.
    /// </summary>
    public static bool HasContent(NotesTemplateItem tpl, NotesItem? it)
    {
        if (it == null) return false;
        if (it.Text != null || it.RowsJson != null || it.OptionsJson != null) return true;
        return false;
    }

    public static NotesItemDto ItemDto(NotesDocument doc, NotesTemplateItem tpl)
    {
        var it = doc.Items.FirstOrDefault(i => i.Key == tpl.Key);
        // First needs every template item's Article code to appear among the articles for the same
        // unit type, or it throws.
        var article = NotesTemplate.Articles(doc.UnitType).First(a => a.Code == tpl.Article);
        return new NotesItemDto(
            tpl.Key, tpl.Article, article.Title, tpl.Title, tpl.Kind, tpl.Columns ?? [], tpl.Options ?? [],
            tpl.Fillable, tpl.Hint, tpl.DefaultText,
            it?.State ?? NotesItemState.Pending, it?.Text, it?.Note, Rows(it?.RowsJson), Selected(it?.OptionsJson),
            HasContent(tpl, it));
    }

    public static async Task<NotesDto> DtoAsync(AppDbContext db, NotesDocument doc)
    {
        var items = NotesTemplate.Items(doc.UnitType).Select(t => ItemDto(doc, t)).ToList();
        // An earlier document counts only if it has at least one item, since an empty one has
        // nothing to carry over.
        var prevExists = await db.NotesDocuments.AnyAsync(d => d.CompanyId == doc.CompanyId && d.Year == doc.Year - 1 && d.Items.Any());
        var company = await db.Companies.FindAsync(doc.CompanyId);
        // The counts come from the DTOs, so template items with no stored row count as Pending.
        // The company's current unit type is also returned, falling back to the document's type,
        // so a client can compare the two sizes.
        return new NotesDto(
            doc.Id, doc.Year, doc.UnitType, NotesTemplate.UnitLabel(doc.UnitType), NotesTemplate.FormCode(doc.UnitType),
            doc.PrintEmptyItems, doc.LastItemKey, doc.UpdatedAt,
            NotesTemplate.Articles(doc.UnitType), items,
            items.Count(i => i.State == NotesItemState.Done),
            items.Count(i => i.State == NotesItemState.NoContent),
            items.Count(i => i.State == NotesItemState.Pending),
            prevExists, company?.AccountingUnitType ?? doc.UnitType);
    }
}
