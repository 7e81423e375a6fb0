/*
 * Runs a physical stock count as HTTP endpoints: creating an inventory snapshots the book quantity
 * of each stocked item as of a date, counted quantities are entered per line, and closing
 * recomputes book quantities and posts any differences as one adjustment stock movement. Every
 * endpoint loads the inventory with its lines through Load and answers with DtoAsync, so responses
 * always carry per-line differences and totals. The IsClosed flag gates all edits and deletion.
 * The link to the posted movement (AdjustmentMovementId/Number) is what blocks reopening. The PDF
 * endpoint renders either a counting sheet or the final inventory sheet from the same stored
 * lines.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

// ---------------------------------------------------------------------------
// Inventúry zásob / inventúrne súpisy (/api/stock/inventories).
//
// Fyzická inventúra skladu: ku vybranému dátumu sa zoberie evidovaný stav
// skladu, vytlačí sa podklad a zadá sa skutočný stav. Pri uzavretí sa rozdiely
// zaúčtujú jedným inventúrnym dokladom (Korekcia) v priemernej cene k dátumu
// inventúry.
//
// Nevyplnený sklad = sumárna inventúra; vo firme s viacerými skladmi ju
// nemožno zaúčtovať.
// ---------------------------------------------------------------------------
public static class StockInventories
{
    public static void MapStockInventories(this RouteGroupBuilder g)
    {
        var inv = g.MapGroup("/stock/inventories");

        inv.MapGet("", async (AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // Warehouse names are loaded once into a dictionary so Summary can resolve each
            // inventory's warehouse without a query per row; an unknown id yields a null name.
            var wh = await db.Warehouses.ToDictionaryAsync(w => w.Id, w => w.Name);
            // Lines must be included because Summary counts them and totals their differences;
            // newest AsOf comes first, and inventories with the same date fall back to newest
            // created first.
            return Results.Ok((await db.StockInventories.Include(x => x.Lines)
                .OrderByDescending(x => x.AsOf).ThenByDescending(x => x.CreatedAt)
                .ToListAsync()).Select(x => Summary(x, wh)).ToList());
        });

        inv.MapPost("", async (StockInventoryCreateInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var x = await CreateAsync(db, cc.RequireCompany(), input);
            // Returns the new resource's URL together with the full DTO, including the lines
            // generated by CreateAsync.
            return Results.Created($"/api/stock/inventories/{x.Id}", await DtoAsync(db, x));
        });

        inv.MapGet("/{id:guid}", async (Guid id, AppDbContext db) =>
            Results.Ok(await DtoAsync(db, await Load(db, id))));

        inv.MapPut("/{id:guid}", async (Guid id, StockInventoryHeaderInput input, AppDbContext db) =>
        {
            var x = await Load(db, id);
            if (x.IsClosed) throw ApiException.Conflict("Uzavretú inventúru nemožno upravovať.");
            // A blank title keeps the current one, while a blank commission, responsible person or
            // note is cleared to null via N; for example Commission "  " becomes null.
            if (!string.IsNullOrWhiteSpace(input.Title)) x.Title = input.Title.Trim();
            x.Commission = N(input.Commission);
            x.ResponsiblePerson = N(input.ResponsiblePerson);
            x.Note = N(input.Note);
            await db.SaveChangesAsync();
            return Results.Ok(await DtoAsync(db, x));
        });

        inv.MapPut("/{id:guid}/lines/{lineId:guid}", async (Guid id, Guid lineId, StockInventoryLineInput input, AppDbContext db) =>
        {
            var x = await Load(db, id);
            if (x.IsClosed) throw ApiException.Conflict("Uzavretú inventúru nemožno upravovať.");
            var line = x.Lines.FirstOrDefault(l => l.Id == lineId)
                ?? throw ApiException.NotFound("Riadok inventúry");
            // The `is < 0` pattern does not match null, so sending null is allowed and marks the
            // line as not counted again; zero is a valid count.
            if (input.ActualQuantity is < 0)
                throw ApiException.BadRequest("Skutočný stav nesmie byť záporný.");
            line.ActualQuantity = input.ActualQuantity;
            line.Note = N(input.Note);
            await db.SaveChangesAsync();
            return Results.Ok(await DtoAsync(db, x));
        });

        // Doplní evidovaným stavom (skutočný stav = evidovaný) všetky riadky,
        // kde ešte nie je zadaný skutočný stav – pri inventúre „bez rozdielov“.
        inv.MapPost("/{id:guid}/fill-book", async (Guid id, AppDbContext db) =>
        {
            var x = await Load(db, id);
            if (x.IsClosed) throw ApiException.Conflict("Uzavretú inventúru nemožno upravovať.");
            var n = 0;
            // Only uncounted lines are filled; a line already set to any value, including 0, keeps
            // it, and n reports how many were changed.
            foreach (var l in x.Lines.Where(l => l.ActualQuantity == null))
            {
                l.ActualQuantity = l.BookQuantity;
                n++;
            }
            await db.SaveChangesAsync();
            return Results.Ok(new { filled = n, inventory = await DtoAsync(db, x) });
        });

        inv.MapPost("/{id:guid}/close", async (Guid id, AppDbContext db, ICompanyContext cc, DocumentService docs) =>
        {
            var x = await Load(db, id);
            // CloseAsync does the validation, posting and flag change; the DTO is built afterwards
            // so it shows the recomputed book quantities and the movement number.
            await CloseAsync(db, docs, cc.RequireCompany(), x);
            return Results.Ok(await DtoAsync(db, x));
        });

        // Zrušenie uzávierky. Otvoriť sa dá až po zrušení inventúrneho dokladu.
        inv.MapPost("/{id:guid}/reopen", async (Guid id, AppDbContext db) =>
        {
            var x = await Load(db, id);
            if (!x.IsClosed) throw ApiException.Conflict("Inventúra nie je uzavretá.");
            // Reopening is refused while the adjustment movement still exists in StockMovements;
            // if it has been removed, or closing created none because there were no differences,
            // the inventory can be reopened.
            if (x.AdjustmentMovementId is { } mid && await db.StockMovements.AnyAsync(m => m.Id == mid))
                throw ApiException.Conflict(
                    $"Inventúrny rozdiel {x.AdjustmentMovementNumber} je zaúčtovaný – inventúru nemožno znovu otvoriť.");
            x.IsClosed = false;
            x.ClosedAt = null;
            // The link is cleared so a later close posts a fresh movement instead of pointing at a
            // removed one.
            x.AdjustmentMovementId = null;
            x.AdjustmentMovementNumber = null;
            await db.SaveChangesAsync();
            return Results.Ok(await DtoAsync(db, x));
        });

        inv.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await Load(db, id);
            // Closed inventories are kept, because a closed one may be linked to a posted
            // adjustment.
            if (x.IsClosed) throw ApiException.Conflict("Uzavretú inventúru nemožno zmazať.");
            db.StockInventories.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        // Tlač. Parametre: kind=supis → inventúrny súpis skladu, inak podklad k inventúre;
        // quantities=true → s evidovanými množstvami, prices=true → s cenami.
        inv.MapGet("/{id:guid}/pdf", async (Guid id, HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var x = await Load(db, id);
            // FirstAsync throws if the current company row is missing, so the header always has
            // company data.
            var company = await db.Companies.FirstAsync(c => c.Id == cc.RequireCompany());
            var whName = x.WarehouseId is { } wh
                ? (await db.Warehouses.FindAsync(wh))?.Name : null;
            var kind = req.Query["kind"].FirstOrDefault();
            // The flags match only the exact strings "true" or "1"; "True" or "yes" turn the
            // column off.
            var showQty = req.Query["quantities"].FirstOrDefault() is "true" or "1";
            var showPrice = req.Query["prices"].FirstOrDefault() is "true" or "1";
            // Any kind other than exactly "supis", including a missing one, produces the counting
            // sheet.
            var bytes = kind == "supis"
                ? SheetPdf(x, company, whName)
                : BasePdf(x, company, whName, showQty, showPrice);
            var name = kind == "supis" ? "inventurny-supis-skladu" : "podklad-k-inventure";
            // The download name ends with the inventory date, so sheets for different dates do not
            // collide.
            return Results.File(bytes, "application/pdf", $"{name}-{x.AsOf:yyyy-MM-dd}.pdf");
        });
    }

    // ---------------------------------------------------- založenie inventúry
    // Sklad je voliteľný: nevyplnený = sumárna inventúra celej firmy.
    public static async Task<StockInventory> CreateAsync(AppDbContext db, Guid companyId, StockInventoryCreateInput input)
    {
        Warehouse? warehouse = null;
        // An unknown warehouse id fails the request instead of silently falling back to a summary
        // inventory.
        if (input.WarehouseId is { } whId)
            warehouse = await db.Warehouses.FindAsync(whId)
                ?? throw ApiException.NotFound("Sklad");

        var x = new StockInventory { CompanyId = companyId, AsOf = input.AsOf, WarehouseId = warehouse?.Id };
        // Without a title, one is built from the date and, when a warehouse is chosen, " – " plus
        // its name.
        x.Title = !string.IsNullOrWhiteSpace(input.Title) ? input.Title.Trim()
            : $"Inventúra skladu k {input.AsOf:d. M. yyyy}{(warehouse is null ? "" : " – " + warehouse.Name)}";

        // Book quantities as of the inventory date are computed for the chosen warehouse, or
        // across the company when WarehouseId is null; items with no entry count as 0 below.
        var qty = await StockEndpoints.QuantitiesAsOfAsync(db, input.AsOf, warehouse?.Id);
        // Services are excluded because they carry no stock; ordering by code makes LineNo follow
        // code order.
        var items = await db.StockItems.Where(i => i.Kind != StockItemKind.Service)
            .OrderBy(i => i.Code).ToListAsync();
        var lineNo = 1;
        foreach (var i in items)
        {
            var q = qty.GetValueOrDefault(i.Id);
            // An item with zero book quantity is skipped unless IncludeZero is set and the item is
            // active, so inactive zero items never appear; any non-zero quantity, including a
            // negative one, always gets a line.
            if (q == 0 && !(input.IncludeZero && i.IsActive)) continue;
            // AvgPrice is copied from the item's current average price and stays fixed on the
            // line; it values differences in the DTOs and PDFs, not the posted movement.
            x.Lines.Add(new StockInventoryLine
            {
                StockInventoryId = x.Id, LineNo = lineNo++, StockItemId = i.Id,
                Code = i.Code, Name = i.Name, Unit = i.Unit, BookQuantity = q, AvgPrice = i.AvgPrice
            });
        }
        db.StockInventories.Add(x);
        // Header and lines are saved together, so the numbered lines exist as soon as the
        // inventory does.
        await db.SaveChangesAsync();
        return x;
    }

    // ------------------------------------------------------------ uzavretie
    public static async Task CloseAsync(AppDbContext db, DocumentService docs,
        Guid companyId, StockInventory x)
    {
        // Closing twice would post a second adjustment, so an already closed inventory is
        // rejected.
        if (x.IsClosed) throw ApiException.Conflict("Inventúra je už uzavretá.");

        // Evidovaný stav sa pri uzavretí dopočíta znovu (skutočný stav neprepisujeme).
        var qty = await StockEndpoints.QuantitiesAsOfAsync(db, x.AsOf, x.WarehouseId);
        // Lines for items no longer reported get book quantity 0; counted quantities stay
        // untouched.
        foreach (var l in x.Lines) l.BookQuantity = qty.GetValueOrDefault(l.StockItemId);

        // All lines must be counted before closing; the message picks the Slovak plural form by
        // count, for example 1 gives "položka nemá", 3 gives "položky nemajú" and 7 gives
        // "položiek nemá".
        var incomplete = x.Lines.Count(l => l.ActualQuantity == null);
        if (incomplete > 0)
            throw ApiException.BadRequest(
                $"{incomplete} {(incomplete == 1 ? "položka nemá" : incomplete < 5 ? "položky nemajú" : "položiek nemá")} zadaný skutočný stav – doplňte ich alebo použite Doplň evidované množstvá.");

        // The null-forgiving operator holds because the check above rejected any uncounted line;
        // only lines whose count differs from book become movement lines.
        var diffs = x.Lines.Where(l => l.ActualQuantity!.Value != l.BookQuantity).OrderBy(l => l.LineNo).ToList();
        // With no differences the inventory closes without a movement, leaving
        // AdjustmentMovementId null.
        if (diffs.Count > 0)
        {
            // Inventúrny rozdiel je pohyb so svojím dňom (Date = asOf) – nesmie zasiahnuť
            // obdobie už uzavreté uzávierkou zásob.
            await StockClosings.EnsureOpenAsync(db, x.AsOf);
            // A summary inventory has no warehouse to post to, so it is refused when more than one
            // warehouse exists; with a single warehouse it posts to that one.
            if (x.WarehouseId is null && await db.Warehouses.CountAsync() > 1)
                throw ApiException.Conflict(
                    "Sumárnu inventúru nemožno zaúčtovať vo firme s viacerými skladmi – vytvorte inventúru pre konkrétny sklad.");

            // The posted value uses the average price as of the inventory date rather than the
            // snapshot on the line.
            var avgAsOf = await StockEndpoints.AvgPricesAsOfAsync(db, x.AsOf);
            // A summary inventory posts to the warehouse marked IsDefault, since true sorts first
            // in descending order; without a default, it posts to whichever warehouse the query
            // returns first.
            var wh = x.WarehouseId is { } whId
                ? await db.Warehouses.FindAsync(whId)
                : await db.Warehouses.OrderByDescending(w => w.IsDefault).FirstOrDefaultAsync();
            if (wh is null) throw ApiException.BadRequest("Nie je založený žiadny sklad.");

            var items = await db.StockItems.ToDictionaryAsync(i => i.Id);
            var m = new StockMovement
            {
                CompanyId = companyId, Type = StockMovementType.Adjustment, WarehouseId = wh.Id,
                Date = x.AsOf, Note = "Inventúrny rozdiel – " + x.Title
            };
            var n = 1;
            foreach (var l in diffs)
            {
                var it = items[l.StockItemId];
                var avg = avgAsOf.GetValueOrDefault(it.Id);
                // The unit price falls back in order: average as of the date if positive, else the
                // item's current average if positive, else its purchase price; for example an
                // as-of average of 0 and a current average of 12.50 gives 12.50.
                var unitPrice = avg > 0 ? avg : it.AvgPrice > 0 ? it.AvgPrice : it.PurchasePrice;
                m.Lines.Add(new StockMovementLine
                {
                    StockMovementId = m.Id, LineNo = n++, StockItemId = l.StockItemId,
                    Quantity = l.ActualQuantity!.Value - l.BookQuantity, UnitPrice = unitPrice
                });
            }
            // Every line is non-zero, so the kind is a surplus when all are positive, a shortage
            // when all are negative, and a difference when the signs are mixed.
            m.Kind = m.Lines.All(l => l.Quantity > 0) ? "InventorySurplus"
                : m.Lines.All(l => l.Quantity < 0) ? "InventoryShortage" : "InventoryDifference";
            // The number is drawn from the stock adjustment series of the inventory's year,
            // matching the movement's date.
            m.Number = await docs.NextNumberAsync(DocumentType.StockAdjustment, x.AsOf.Year);
            db.StockMovements.Add(m);
            await StockEndpoints.PostMovement(m, db, docs);

            // Storing the movement id and number lets reopen detect that a posting still exists
            // and lets the sheet PDF cite the document.
            x.AdjustmentMovementId = m.Id;
            x.AdjustmentMovementNumber = m.Number;
        }
        x.IsClosed = true;
        // ClosedAt is stored in UTC; the final save writes the recomputed book quantities, the
        // closing flags and the movement link.
        x.ClosedAt = DateTime.UtcNow;
        await db.SaveChangesAsync();
    }

    // ----------------------------------------------------------- pomocné
    private static string? N(string? v) => string.IsNullOrWhiteSpace(v) ? null : v.Trim();

    /// <summary>
    /// The filtered Include orders lines by LineNo, and a missing id becomes a not-found error for
    /// every endpoint that uses it.
    /// </summary>
    private static async Task<StockInventory> Load(AppDbContext db, Guid id) =>
        await db.StockInventories.Include(x => x.Lines.OrderBy(l => l.LineNo))
            .FirstOrDefaultAsync(x => x.Id == id)
        ?? throw ApiException.NotFound("Inventúra skladu");

    public static StockInventoryLineDto LineDto(StockInventoryLine l)
    {
        // The difference is counted minus book and stays null while the line is uncounted; for
        // example book 10, counted 8 and AvgPrice 3.50 give a difference of -2 and a value of
        // -7.00 after Money.R2.
        decimal? diff = l.ActualQuantity is { } a ? a - l.BookQuantity : null;
        return new StockInventoryLineDto(l.Id, l.LineNo, l.StockItemId, l.Code, l.Name, l.Unit,
            l.BookQuantity, l.AvgPrice, l.ActualQuantity, diff,
            diff is { } d ? Money.R2(d * l.AvgPrice) : null, l.Note);
    }

    private static async Task<StockInventoryDto> DtoAsync(AppDbContext db, StockInventory x)
    {
        var whName = x.WarehouseId is { } wh
            ? (await db.Warehouses.FindAsync(wh))?.Name : null;
        // Book value totals the unrounded products over all lines before rounding, while the
        // difference total adds the already rounded per-line values, with uncounted lines as 0.
        var lines = x.Lines.OrderBy(l => l.LineNo).Select(LineDto).ToList();
        return new StockInventoryDto(x.Id, x.AsOf, x.WarehouseId, whName, x.Title, x.Commission,
            x.ResponsiblePerson, x.Note, x.IsClosed, x.CreatedAt, x.ClosedAt,
            x.AdjustmentMovementId, x.AdjustmentMovementNumber,
            lines, Money.R2(lines.Sum(l => l.BookQuantity * l.AvgPrice)),
            Money.R2(lines.Sum(l => l.DifferenceValue ?? 0)), lines.Count(l => l.ActualQuantity != null));
    }

    /// <summary>
    /// Differences here are recomputed from the entity and rounded once over the sum, not per line
    /// as in DtoAsync, so the list total can differ in the last cent from the detail total.
    /// </summary>
    private static StockInventorySummaryDto Summary(StockInventory x, Dictionary<Guid, string> wh) => new(
        x.Id, x.AsOf, x.Title,
        x.WarehouseId is { } id ? wh.GetValueOrDefault(id) : null, x.IsClosed, x.Lines.Count,
        x.Lines.Count(l => l.ActualQuantity != null),
        x.Lines.Count(l => l.ActualQuantity is { } a && a != l.BookQuantity),
        Money.R2(x.Lines.Where(l => l.ActualQuantity != null)
            .Sum(l => (l.ActualQuantity!.Value - l.BookQuantity) * l.AvgPrice)),
        x.AdjustmentMovementNumber, x.CreatedAt);

    // -------------------------------------------------------- PDF (QuestPDF)
    private static void CompanyHeader(ColumnDescriptor col, Company company, string title, string subtitle,
        string? whName, StockInventory x, System.Globalization.CultureInfo sk)
    {
        // The company block takes the remaining width on the left, and the document title, date
        // subtitle and warehouse sit in a fixed 260-point column on the right.
        col.Item().Row(row =>
        {
            row.RelativeItem().Column(h =>
            {
                h.Item().Text(company.Name).Bold();
                h.Item().Text($"{company.Street}, {company.Zip} {company.City}");
                h.Item().Text("IČO: " + company.Ico + "  IČ DPH: " + company.IcDph);
            });
            row.ConstantItem(260).AlignRight().Column(h =>
            {
                h.Item().Text(title).FontSize(14).Bold();
                h.Item().Text(subtitle);
                // A null warehouse name means a summary inventory, printed as all warehouses.
                h.Item().Text("Sklad: " + (whName ?? "všetky sklady"));
            });
        });
        col.Item().PaddingTop(8).Text(x.Title).SemiBold();
        // Commission and responsible person lines are printed only when set, so blank fields leave
        // no empty labels.
        if (x.Commission != null)
            col.Item().Text("Inventarizačná komisia: " + x.Commission);
        if (x.ResponsiblePerson != null)
            col.Item().Text("Hmotne zodpovedná osoba: " + x.ResponsiblePerson);
    }

    /// <summary>
    /// Shared by both PDFs so the column headers in the counting sheet look the same.
    /// </summary>
    private static void HeaderCell(TableCellDescriptor h, string s) =>
        h.Cell().Background(Colors.Grey.Lighten3).BorderBottom(0.75f)
            .Padding(3).Text(s).FontSize(8.5f).SemiBold();

    private static void BodyCell(TableDescriptor t, string s, bool right = false)
    {
        var cell = t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).Padding(3);
        (right ? cell.AlignRight() : cell).Text(s);
    }

    // showQty/showPrice: bez nich ide o slepý podklad – počítajúci nevidí
    // evidovaný stav ani ceny.
    private static byte[] BasePdf(StockInventory x, Company company, string? whName,
        bool showQty, bool showPrice)
    {
        var sk = System.Globalization.CultureInfo.GetCultureInfo("sk-SK");
        string M(decimal v) => v.ToString("N2", sk);

        // The table keeps its column definitions, headers and body cells in step: each optional
        // column is added in all three places under the same flag, since QuestPDF fills cells left
        // to right and a mismatch would shift every later cell.
        var doc = QuestPDF.Fluent.Document.Create(c => c.Page(page =>
        {
            page.Size(PageSizes.A4); page.Margin(36); page.DefaultTextStyle(t => t.FontSize(9.5f).FontFamily("Lato"));

            page.Header().Column(col => CompanyHeader(col, company, "Podklad k inventúre",
                "Stav zásob k " + x.AsOf.ToString("d. M. yyyy", sk), whName, x, sk));

            page.Content().PaddingTop(12).Table(t =>
            {
                t.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(28);    // p. č.
                    cd.ConstantColumn(70);    // kód
                    cd.RelativeColumn(4);     // názov
                    cd.ConstantColumn(36);    // MJ
                    if (showQty) cd.ConstantColumn(70);    // evidované
                    if (showPrice) cd.ConstantColumn(60);  // cena
                    cd.ConstantColumn(80);    // skutočný stav (prázdne pole)
                    cd.RelativeColumn(2);     // poznámka
                });
                t.Header(h =>
                {
                    HeaderCell(h, "P. č."); HeaderCell(h, "Kód"); HeaderCell(h, "Názov");
                    HeaderCell(h, "MJ");
                    if (showQty) HeaderCell(h, "Evidované");
                    if (showPrice) HeaderCell(h, "Cena");
                    HeaderCell(h, "Skutočný stav"); HeaderCell(h, "Poznámka");
                });
                foreach (var l in x.Lines.OrderBy(l => l.LineNo))
                {
                    BodyCell(t, l.LineNo.ToString()); BodyCell(t, l.Code); BodyCell(t, l.Name);
                    BodyCell(t, l.Unit);
                    if (showQty) BodyCell(t, M(l.BookQuantity), right: true);
                    if (showPrice) BodyCell(t, M(l.AvgPrice), right: true);
                    // The two empty cells fill the actual-count and note columns, left blank for
                    // handwriting during the count.
                    BodyCell(t, ""); BodyCell(t, ""); // písací priestor
                }
            });

            // The footer repeats on every page, so each page carries the signature line and a
            // "page x / total" counter.
            page.Footer().Column(col =>
            {
                col.Item().PaddingTop(10).Row(row =>
                {
                    row.RelativeItem().Text("Inventúru vykonal: ______________________");
                    row.RelativeItem().Text("Dátum: ______________");
                    row.RelativeItem().Text("Podpis: ______________________");
                });
                col.Item().AlignCenter().Text(t =>
                {
                    t.Span("Strana ");
                    t.CurrentPageNumber();
                    t.Span(" / ");
                    t.TotalPages();
                });
            });
        }));
        return doc.GeneratePdf();
    }

    // Inventúrny súpis skladu: evidovaný a skutočný stav, rozdiely a ich hodnota,
    // súhrn prebytkov a mánk a podpisy komisie.
    private static byte[] SheetPdf(StockInventory x, Company company, string? whName)
    {
        var sk = System.Globalization.CultureInfo.GetCultureInfo("sk-SK");
        // Lines go through LineDto so the sheet shows the same differences and values as the API.
        var lines = x.Lines.OrderBy(l => l.LineNo).Select(LineDto).ToList();
        // Null prints as an empty string, so uncounted lines show blank actual and difference
        // cells instead of zero.
        string M(decimal? v) => v is { } value ? value.ToString("N2", sk) : "";

        return QuestPDF.Fluent.Document.Create(c => c.Page(page =>
        {
            page.Size(PageSizes.A4); page.Margin(36);
            page.DefaultTextStyle(t => t.FontSize(9.5f).FontFamily("Lato"));

            page.Header().Column(col => CompanyHeader(col, company, "Inventúrny súpis skladu",
                "Inventúra zásob k " + x.AsOf.ToString("d. M. yyyy", sk), whName, x, sk));

            page.Content().PaddingTop(12).Column(col =>
            {
                col.Item().Table(t =>
                {
                    t.ColumnsDefinition(cd =>
                    {
                        cd.ConstantColumn(66);   // kód
                        cd.RelativeColumn(4);    // názov
                        cd.ConstantColumn(34);   // MJ
                        cd.ConstantColumn(66);   // evidovaný stav
                        cd.ConstantColumn(66);   // skutočný stav
                        cd.ConstantColumn(60);   // rozdiel v MJ
                        cd.ConstantColumn(60);   // cena
                        cd.ConstantColumn(78);   // rozdiel (€)
                    });
                    t.Header(h =>
                    {
                        // Same styling as HeaderCell, declared locally with a ref parameter.
                        static void hc(string s, ref TableCellDescriptor h)
                            => h.Cell().Background(Colors.Grey.Lighten3).BorderBottom(0.75f)
                                .Padding(3).Text(s).FontSize(8.5f).SemiBold();
                        hc("Kód", ref h); hc("Názov", ref h); hc("MJ", ref h);
                        hc("Evidované", ref h); hc("Skutočné", ref h); hc("Rozdiel", ref h);
                        hc("Cena", ref h); hc("Hodnota rozdielu", ref h);
                    });

                    // Like BodyCell, but it can bold the text, which is used to highlight lines
                    // with a difference.
                    static void cell(string s, bool right, bool bold, ref TableDescriptor t)
                    {
                        var box = t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).Padding(3);
                        var txt = (right ? box.AlignRight() : box).Text(s);
                        if (bold) txt.Bold();
                    }

                    foreach (var l in lines)
                    {
                        // Only a non-zero difference is bolded; an uncounted line (null) or an
                        // exact match stays plain.
                        var differs = l.Difference is { } d && d != 0;
                        cell(l.Code, false, false, ref t); cell(l.Name, false, false, ref t);
                        cell(l.Unit, false, false, ref t); cell(M(l.BookQuantity), true, false, ref t);
                        cell(M(l.ActualQuantity), true, false, ref t); cell(M(l.Difference), true, differs, ref t);
                        cell(M(l.AvgPrice), true, false, ref t); cell(M(l.DifferenceValue), true, differs, ref t);
                        if (l.Note != null)
                        {
                            // A note takes its own row: one empty cell under the code column, then
                            // a cell spanning the remaining seven columns, so the eight-column
                            // grid stays aligned.
                            t.Cell();
                            t.Cell().ColumnSpan(7).PaddingLeft(12).Text(l.Note).FontSize(8).Italic();
                        }
                    }
                    var bookValue = Money.R2(lines.Sum(l => l.BookQuantity * l.AvgPrice));
                    var diffValue = Money.R2(lines.Sum(l => l.DifferenceValue ?? 0));
                    // The totals row also fills exactly eight columns: label over three, book
                    // value over three, one empty cell under price and the difference total under
                    // the value column.
                    t.Cell().ColumnSpan(3).BorderTop(0.75f).Padding(3).Text("Spolu").Bold();
                    t.Cell().ColumnSpan(3).BorderTop(0.75f).Padding(3).AlignRight()
                        .Text("evidovaná hodnota " + M(bookValue) + " €").Bold();
                    t.Cell().BorderTop(0.75f);
                    t.Cell().BorderTop(0.75f).Padding(3).AlignRight().Text(M(diffValue)).Bold();
                });

                // Surpluses add positive values and shortages add the absolute value of negative
                // ones; for example +5.00 and -7.50 print surplus 5.00, shortage 7.50 and a total
                // of -2.50.
                var surplus = lines.Where(l => (l.DifferenceValue ?? 0) > 0).Sum(l => l.DifferenceValue!.Value);
                var shortage = lines.Where(l => (l.DifferenceValue ?? 0) < 0).Sum(l => -l.DifferenceValue!.Value);
                col.Item().PaddingTop(8).Text($"Prebytky: {M(surplus)} €    Manká: {M(shortage)} €    Rozdiel spolu: {M(Money.R2(surplus - shortage))} €");
                // The closing line cites the adjustment document when one was posted and states
                // there were no differences when the inventory closed without one; an open
                // inventory prints neither.
                if (x.AdjustmentMovementNumber != null)
                    col.Item().Text($"Inventúrny rozdiel zaúčtovaný dokladom {x.AdjustmentMovementNumber} k {x.AsOf.ToString("d. M. yyyy", sk)}.");
                else if (x.IsClosed)
                    col.Item().Text("Inventúra bez rozdielov – skutočný stav zodpovedá evidovanému.");
                if (x.Note != null)
                {
                    col.Item().PaddingTop(8).Text("Poznámka").SemiBold();
                    col.Item().Text(x.Note);
                }
                col.Item().PaddingTop(24).Row(row =>
                {
                    row.RelativeItem().Text("Predseda komisie: ______________________");
                    row.RelativeItem().Text("Člen komisie: ______________________");
                    row.RelativeItem().Text("Hmotne zodpovedná osoba: ______________________");
                });
            });

            page.Footer().AlignCenter().Text(t =>
            {
                t.Span("Strana ");
                t.CurrentPageNumber();
                t.Span(" / ");
                t.TotalPages();
            });
        })).GeneratePdf();
    }

}
