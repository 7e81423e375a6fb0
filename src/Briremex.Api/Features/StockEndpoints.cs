/*
 * Serves the stock module's HTTP API: warehouses, stock cards, stock movements, the stock state
 * report, and two document routes that turn an issued document into an issue or a receipt that is
 * posted at once. A movement is first built as a draft by ApplyMovement, on create or on update.
 * PostMovement then applies its lines to card quantities and weighted average prices, checks
 * per-warehouse balances and writes the journal entry. After posting, the movement can no longer
 * be edited or deleted. QuantitiesAsOfAsync and AvgPricesAsOfAsync rebuild past state from posted
 * movements. Handlers change tracked entities and commit them with a single SaveChangesAsync at
 * the end, so a throw part way leaves nothing saved.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Reports;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class StockEndpoints
{
    public static void MapStock(this RouteGroupBuilder g)
    {
        // Warehouse, card and movement routes are registered under /stock. The two document routes
        // near the end are mapped on g itself, so they sit beside /stock rather than inside it.
        var mg = g.MapGroup("/stock");

        // --- Sklady ---
        mg.MapGet("/warehouses", async (AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // The default warehouse comes first, and the rest follow by code.
            return await db.Warehouses.OrderByDescending(w => w.IsDefault).ThenBy(w => w.Code).ToListAsync();
        });

        mg.MapPost("/warehouses", async (WarehouseInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            if (string.IsNullOrWhiteSpace(input.Code) || string.IsNullOrWhiteSpace(input.Name))
                throw ApiException.BadRequest("Kód a názov skladu sú povinné.");
            // A duplicate code is rejected with 409 before any entity is changed.
            if (await db.Warehouses.AnyAsync(w => w.Code == input.Code))
                throw ApiException.Conflict($"Sklad {input.Code} už existuje.");
            // Other default warehouses are cleared in the same SaveChangesAsync that inserts the
            // new one, so the new warehouse becomes the only default among those loaded.
            if (input.IsDefault)
                foreach (var o in await db.Warehouses.Where(o => o.IsDefault).ToListAsync()) o.IsDefault = false;
            // A blank stock account falls back to "132.000". The update route uses the same
            // fallback.
            var w = new Warehouse
            {
                CompanyId = companyId, Code = input.Code.Trim(), Name = input.Name.Trim(),
                StockAccount = string.IsNullOrWhiteSpace(input.StockAccount) ? "132.000" : input.StockAccount.Trim(),
                IsDefault = input.IsDefault,
            };
            db.Warehouses.Add(w);
            await db.SaveChangesAsync();
            return Results.Created($"/api/stock/warehouses/{w.Id}", w);
        });

        mg.MapPut("/warehouses/{id:guid}", async (Guid id, WarehouseInput input, AppDbContext db) =>
        {
            var w = await db.Warehouses.FindAsync(id) ?? throw ApiException.NotFound("Sklad");
            // The uniqueness check excludes the edited warehouse, so saving it under its own code
            // passes.
            if (await db.Warehouses.AnyAsync(o => o.Code == input.Code && o.Id != id))
                throw ApiException.Conflict($"Sklad {input.Code} už existuje.");
            if (input.IsDefault)
                foreach (var o in await db.Warehouses.Where(o => o.IsDefault && o.Id != id).ToListAsync()) o.IsDefault = false;
            w.Code = input.Code.Trim(); w.Name = input.Name.Trim();
            w.StockAccount = string.IsNullOrWhiteSpace(input.StockAccount) ? "132.000" : input.StockAccount.Trim();
            w.IsDefault = input.IsDefault;
            await db.SaveChangesAsync();
            return Results.Ok(w);
        });

        // --- Skladové karty ---
        mg.MapGet("/items", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // ListQuery supplies the search term, sort, direction and paging values (Skip, Take,
            // Page) from the query string.
            var q = ListQuery.From(req);
            var query = db.StockItems.AsQueryable();
            if (!string.IsNullOrWhiteSpace(q.Search))
            {
                // The term is normalized and matched as a substring of SearchKey, which ApplyItem
                // builds from code, name, EAN and foreign name.
                var s = SearchText.Normalize(q.Search);
                query = query.Where(x => x.SearchKey.Contains(s));
            }
            // Inactive cards are hidden unless the query has inactive=true exactly.
            if (req.Query["inactive"] != "true") query = query.Where(x => x.IsActive);
            // The total is counted after filtering but before paging, so it covers every matching
            // card and not only the current page.
            var total = await query.CountAsync();
            var desc = q.Dir.Equals("desc", StringComparison.OrdinalIgnoreCase);
            // A missing or unknown sort field falls back to code. Any Dir other than "desc"
            // (compared case-insensitively) sorts ascending.
            query = (q.Sort?.ToLower()) switch
            {
                "name" => desc ? query.OrderByDescending(x => x.Name) : query.OrderBy(x => x.Name),
                "quantity" => desc ? query.OrderByDescending(x => x.Quantity) : query.OrderBy(x => x.Quantity),
                _ => desc ? query.OrderByDescending(x => x.Code) : query.OrderBy(x => x.Code),
            };
            return Results.Ok(new Paged<StockItem>(await query.Skip(q.Skip).Take(q.Take).ToListAsync(), total, q.Page, q.Take));
        });

        mg.MapGet("/items/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await db.StockItems.FindAsync(id) ?? throw ApiException.NotFound("Skladová karta");
            return Results.Ok(x);
        });

        // Ceny skladovej karty na cenových hladinách, prípadne pre daného
        // odberateľa.
        mg.MapGet("/items/{id:guid}/prices", async Task<StockItemPricesDto>(
            Guid id, Guid? partnerId, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var item = await db.StockItems.FindAsync(id)
                ?? throw ApiException.NotFound("Skladová karta");
            // partnerId is optional, and without it only the price-level prices are returned.
            return await PriceLevels.PricesAsync(db, companyId, item, partnerId);
        }).Produces<StockItemPricesDto>();

        mg.MapPost("/items", async (StockItemInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // Validation runs before the entity exists. It collects every field error and throws
            // them together.
            await ValidateItem(input, db);
            var x = new StockItem { CompanyId = companyId };
            ApplyItem(x, input);
            // A blank code is replaced by the next numeric code.
            if (string.IsNullOrWhiteSpace(x.Code)) x.Code = await NextItemCode(db);
            // The uniqueness check runs after code generation, so a generated code is checked too.
            if (await db.StockItems.AnyAsync(o => o.Code == x.Code))
                throw ApiException.Conflict($"Karta s kódom {x.Code} už existuje.");
            // A new card's average price starts at its purchase price, and receipts posted later
            // blend into it.
            x.AvgPrice = x.PurchasePrice;
            x.CreatedAt = DateOnly.FromDateTime(DateTime.Today);
            db.StockItems.Add(x);
            await db.SaveChangesAsync();
            return Results.Created($"/api/stock/items/{x.Id}", x);
        });

        mg.MapPut("/items/{id:guid}", async (Guid id, StockItemInput input, AppDbContext db) =>
        {
            // Validation runs before the lookup, so invalid input for an unknown id gives a
            // validation error rather than 404.
            await ValidateItem(input, db);
            var x = await db.StockItems.FindAsync(id) ?? throw ApiException.NotFound("Skladová karta");
            if (await db.StockItems.AnyAsync(o => o.Code == input.Code && o.Id != id))
                throw ApiException.Conflict($"Karta s kódom {input.Code} už existuje.");
            // ApplyItem leaves Quantity, AvgPrice and CreatedAt alone, so stock values kept by
            // posted movements survive an edit.
            ApplyItem(x, input);
            await db.SaveChangesAsync();
            return Results.Ok(x);
        });

        // Zmazať sa dá iba karta bez pohybu, bez položky dokladu a bez
        // sériových čísel — inak sa iba deaktivuje:
        mg.MapDelete("/items/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await db.StockItems.FindAsync(id) ?? throw ApiException.NotFound("Skladová karta");
            // The three checks short-circuit, so the first reference found skips the remaining
            // queries.
            var used = await db.StockMovementLines.AnyAsync(l => l.StockItemId == id)
                       || await db.DocumentItems.AnyAsync(i => i.StockItemId == id)
                       || await db.StockSerials.AnyAsync(s => s.StockItemId == id);
            if (used)
            {
                // A referenced card is only deactivated, and the caller gets 200 with
                // deactivated=true instead of the 204 returned for a real delete.
                x.IsActive = false;
                await db.SaveChangesAsync();
                return Results.Ok(new { deactivated = true });
            }
            db.StockItems.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        // Karta skladu — všetky pohyby karty, najstaršie prvé, s priebežným
        // stavom:
        mg.MapGet("/items/{id:guid}/movements", async (Guid id, AppDbContext db) =>
        {
            // The existence check is separate so that an unknown card gives 404 rather than an
            // empty list.
            if (!await db.StockItems.AnyAsync(i => i.Id == id))
                throw ApiException.NotFound("Skladová karta");
            // Only posted movements count. Lines are ordered by movement date and then number,
            // across all warehouses.
            var rows = await db.StockMovementLines.Where(l => l.StockItemId == id)
                .Join(db.StockMovements.Where(m => m.Status == StockMovementStatus.Posted),
                      l => l.StockMovementId, m => m.Id, (l, m) => new { l, m })
                .OrderBy(x => x.m.Date).ThenBy(x => x.m.Number)
                .ToListAsync();
            // Adjustment lines store signed quantities and are added as they are. For example, a
            // receipt of 10, an issue of 3 and an adjustment of -2 give balances 10, 7 and 5.
            var bal = 0m;
            // Select is deferred, so bal is accumulated while the response is serialized. A second
            // enumeration of data would continue from the previous total.
            var data = rows.Select(x =>
            {
                // Príjem zvyšuje, výdaj znižuje, inventúra pripočíta rozdiel.
                var signed = x.m.Type == StockMovementType.Issue ? -x.l.Quantity : x.l.Quantity;
                bal += signed;
                return new
                {
                    x.m.Date, movementId = x.m.Id, x.m.Number, type = x.m.Type.ToString(),
                    quantity = signed, unitPrice = x.l.UnitPrice, balance = bal,
                };
            });
            return Results.Ok(data);
        });

        // Stav skladu k dátumu — bez dátumu aktuálny stav. K dátumu sa
        // oceňuje váženým priemerom prepočítaným z pohybov.
        mg.MapGet("/state", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // A missing or unparsable asOf means the current state.
            var asOf = DateOnly.TryParse(req.Query["asOf"], out var d) ? (DateOnly?)d : null;
            var wid = Guid.TryParse(req.Query["warehouseId"], out var g) ? (Guid?)g : null;
            // withZero=false skryje aktívne karty s nulovým stavom.
            var withZero = req.Query["withZero"].FirstOrDefault() is not ("false" or "0");

            // With a warehouse, quantities are sums of that warehouse's posted lines. Without one,
            // they are the cards' own quantities rolled back to asOf.
            var qty = await QuantitiesAsOfAsync(db, asOf, wid);
            // Prices are replayed only for a date. Without asOf, each card's stored AvgPrice is
            // used.
            var priceAt = asOf is null ? null : await AvgPricesAsOfAsync(db, asOf);

            // Inactive cards are loaded too, because the filter below still keeps them when their
            // quantity is not zero.
            var items = await db.StockItems.OrderBy(x => x.Code).ToListAsync();
            // A row is kept when its quantity is not zero, or when it is active and withZero
            // holds. A zero-quantity inactive card is therefore always dropped. belowMin is raised
            // only when a positive minimum is set.
            var rows = items
                .Select(x => new
                {
                    stockItemId = x.Id, x.Code, x.Name, x.Unit,
                    quantity = qty.GetValueOrDefault(x.Id, 0m),
                    avgPrice = priceAt?.GetValueOrDefault(x.Id, x.AvgPrice) ?? x.AvgPrice,
                    x.MinQuantity, x.IsActive,
                })
                .Where(r => r.quantity != 0m || (withZero && r.IsActive))
                .Select(r => new
                {
                    r.stockItemId, r.Code, r.Name, r.Unit, r.quantity, r.avgPrice,
                    value = Money.R2(r.quantity * r.avgPrice),
                    r.MinQuantity, belowMin = r.MinQuantity > 0 && r.quantity < r.MinQuantity,
                })
                .ToList();

            var wh = wid is null ? null : (await db.Warehouses.FindAsync(wid.Value))?.Name;
            // The total sums the values of the returned rows only. The warehouse name is null
            // without a filter or when the id is unknown.
            return Results.Ok(new { items = rows, total = rows.Sum(r => r.value), warehouse = wh });
        });

        // --- Skladové pohyby ---
        mg.MapGet("/movements", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var q = ListQuery.From(req);
            var query = db.StockMovements.AsQueryable();
            // The type is parsed case-insensitively, and an unparsable value applies no type
            // filter.
            if (Enum.TryParse<StockMovementType>(req.Query["type"], true, out var t))
                query = query.Where(m => m.Type == t);
            var kind = req.Query["kind"].FirstOrDefault();
            // Kind is matched exactly, and an empty value applies no filter.
            if (kind is { Length: > 0 }) query = query.Where(m => m.Kind == kind);
            if (Guid.TryParse(req.Query["warehouseId"], out var wid)) query = query.Where(m => m.WarehouseId == wid);
            if (DateOnly.TryParse(req.Query["from"], out var from)) query = query.Where(m => m.Date >= from);
            if (DateOnly.TryParse(req.Query["to"], out var to)) query = query.Where(m => m.Date <= to);
            if (!string.IsNullOrWhiteSpace(q.Search))
            {
                // Unlike the card search, this term is only trimmed and matched against number or
                // partner name.
                var s = q.Search.Trim();
                query = query.Where(m => m.Number.Contains(s) || (m.PartnerName != null && m.PartnerName.Contains(s)));
            }
            var total = await query.CountAsync();
            // Newest movements come first, and movements on the same date are ordered by number
            // descending.
            var items = await query
                .OrderByDescending(m => m.Date).ThenByDescending(m => m.Number)
                .Skip(q.Skip).Take(q.Take).ToListAsync();
            var wh = await db.Warehouses.ToDictionaryAsync(w => w.Id, w => w.Name);
            // ToDto gets no card dictionary here, so list rows carry an empty line list.
            return Results.Ok(new Paged<StockMovementDto>(items.Select(m => ToDto(m, wh, null)).ToList(), total, q.Page, q.Take));
        });

        mg.MapGet("/movements/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var m = await LoadMovement(db, id);
            return await DetailAsync(db, m);
        });

        mg.MapPost("/movements", async (StockMovementInput input, AppDbContext db,
            ICompanyContext cc, DocumentService docs) =>
        {
            var companyId = cc.RequireCompany();
            // The type is fixed at creation. The update route refuses to change it.
            var m = new StockMovement { CompanyId = companyId, Type = input.Type };
            db.StockMovements.Add(m); // Id pred ApplyMovement – šarže pohybu naň odkazujú
            await ApplyMovement(m, input, db, docs);
            // The number series is chosen by type, and every type other than receipt or issue uses
            // the adjustment series. The year comes from the input date.
            m.Number = await docs.NextNumberAsync(input.Type switch
            {
                StockMovementType.Receipt => DocumentType.StockReceipt,
                StockMovementType.Issue => DocumentType.StockIssue,
                _ => DocumentType.StockAdjustment,
            }, input.Date.Year);
            // The movement is saved unposted. PostMovement is reached only through the /post
            // route.
            await db.SaveChangesAsync();
            return Results.Created($"/api/stock/movements/{m.Id}", await DetailAsync(db, m));
        });

        mg.MapPut("/movements/{id:guid}", async (Guid id, StockMovementInput input, AppDbContext db,
            DocumentService docs) =>
        {
            var m = await LoadMovement(db, id);
            // A posted movement already changed card quantities and the journal, so it cannot be
            // edited.
            if (m.Status == StockMovementStatus.Posted)
                throw ApiException.Conflict("Zaúčtovaný pohyb nemožno upravovať.");
            if (input.Type != m.Type)
                throw ApiException.BadRequest("Typ pohybu nemožno zmeniť.");
            // This checks the stored date. ApplyMovement then checks the new input date, so both
            // the old and the new period must be open.
            await StockClosings.EnsureOpenAsync(db, m.Date);
            // Old lines are deleted and the collection is emptied, so ApplyMovement renumbers the
            // new lines from 1.
            db.StockMovementLines.RemoveRange(m.Lines);
            m.Lines.Clear();
            await ApplyMovement(m, input, db, docs);
            // New lines are forced to Added so EF inserts them instead of treating them as
            // existing rows with keys already set.
            foreach (var l in m.Lines) db.Entry(l).State = EntityState.Added;
            await db.SaveChangesAsync();
            return await DetailAsync(db, m);
        });

        mg.MapPost("/movements/{id:guid}/post", async (Guid id, AppDbContext db, DocumentService docs) =>
        {
            var m = await LoadMovement(db, id);
            // PostMovement throws before saving on any failed check, so a rejected post leaves
            // cards and journal untouched.
            await PostMovement(m, db, docs);
            await db.SaveChangesAsync();
            return await DetailAsync(db, m);
        });

        mg.MapDelete("/movements/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var m = await LoadMovement(db, id);
            if (m.Status == StockMovementStatus.Posted)
                throw ApiException.Conflict("Zaúčtovaný pohyb nemožno zmazať.");
            await StockClosings.EnsureOpenAsync(db, m.Date);
            // Serial numbers are detached from the movement before the movement row is removed.
            await StockSerials.DetachMovementAsync(db, m);
            db.StockMovements.Remove(m);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        // Výdajka k vystavenému dokladu — vytvorí sa a hneď zaúčtuje.
        g.MapPost("/documents/{id:guid}/stock-issue", async (Guid id, AppDbContext db, ICompanyContext cc,
            DocumentService docs) =>
        {
            var companyId = cc.RequireCompany();
            var d = await db.Documents.Include(x => x.Items).FirstOrDefaultAsync(x => x.Id == id)
                    ?? throw ApiException.NotFound("Doklad");
            // No warehouse is passed, so the issue uses the default warehouse.
            var m = await CreateIssueFromDocumentAsync(db, docs, companyId, d);
            await db.SaveChangesAsync();
            return Results.Created($"/api/stock/movements/{m.Id}", await DetailAsync(db, m));
        });

        g.MapPost("/documents/{id:guid}/stock-receipt", async (Guid id, AppDbContext db,
            ICompanyContext cc, DocumentService docs) =>
        {
            var companyId = cc.RequireCompany();
            var d = await db.Documents.Include(x => x.Items).FirstOrDefaultAsync(x => x.Id == id)
                    ?? throw ApiException.NotFound("Doklad");
            var m = await CreateReceiptFromDocumentAsync(db, docs, companyId, d);
            await db.SaveChangesAsync();
            return Results.Created($"/api/stock/movements/{m.Id}", await DetailAsync(db, m));
        });
    }

    /// Výdajka z vystaveného dokladu so skladovými položkami — oceňuje sa
    /// aktuálnym váženým priemerom a hneď sa zaúčtuje.
    public static async Task<StockMovement> CreateIssueFromDocumentAsync(AppDbContext db, DocumentService docs,
        Guid companyId, Document d, Guid? warehouseId = null)
    {
        // Only documents of an issued type that are in Issued or Paid status qualify.
        if (!DocumentService.IsIssued(d.Type) || d.Status is not (DocumentStatus.Issued or DocumentStatus.Paid))
            throw ApiException.BadRequest("Vyskladniť možno iba vystavený doklad.");
        // A document may have only one stock movement. The receipt path runs the same check, so a
        // document cannot get both an issue and a receipt.
        if (await db.StockMovements.AnyAsync(m => m.DocumentId == d.Id))
            throw ApiException.Conflict("Doklad už bol vyskladnený.");

        // Document items without a stock card are skipped.
        var docItems = d.Items.Where(i => i.StockItemId is not null).ToList();
        if (docItems.Count == 0)
            throw ApiException.BadRequest("Doklad nemá položky prepojené so skladovými kartami.");

        Warehouse wh;
        // An explicit warehouse must exist. Otherwise the default warehouse is taken, or the first
        // one found when none is marked default.
        if (warehouseId is { } wid)
            wh = await db.Warehouses.FirstOrDefaultAsync(w => w.Id == wid)
                 ?? throw ApiException.NotFound("Sklad");
        else
            wh = await db.Warehouses.OrderByDescending(w => w.IsDefault).FirstOrDefaultAsync()
                 ?? throw ApiException.BadRequest("Nie je založený žiadny sklad.");

        // The movement date is the delivery date, falling back to the issue date.
        var m = new StockMovement
        {
            CompanyId = companyId, Type = StockMovementType.Issue,
            WarehouseId = wh.Id, Date = d.DeliveryDate ?? d.IssueDate,
            PartnerId = d.PartnerId, PartnerName = d.PartnerName,
            DocumentId = d.Id, DocumentNumber = d.Number,
            Note = $"Výdajka k dokladu {d.Number}",
        };
        // Quantities are taken as absolute values. Lines get no price here, because PostMovement
        // sets UnitPrice and Value from the card's current AvgPrice.
        var line = 1;
        foreach (var it in docItems)
            m.Lines.Add(new StockMovementLine
            {
                StockMovementId = m.Id, LineNo = line++,
                StockItemId = it.StockItemId!.Value, Quantity = Math.Abs(it.Quantity),
            });
        // The number comes from the issue series for the movement date's year.
        m.Number = await docs.NextNumberAsync(DocumentType.StockIssue, m.Date.Year);
        // The movement is added and then posted without saving. The caller saves, so a failed
        // stock check in PostMovement leaves nothing stored.
        db.StockMovements.Add(m);
        await PostMovement(m, db, docs);
        return m;
    }

    public static async Task<StockMovement> CreateReceiptFromDocumentAsync(AppDbContext db,
        DocumentService docs, Guid companyId, Document d)
    {
        // Receipts are allowed only from received invoices or issued orders, in Issued or Paid
        // status.
        if (d.Type is not (DocumentType.ReceivedInvoice or DocumentType.OrderIssued) ||
            d.Status is not (DocumentStatus.Issued or DocumentStatus.Paid))
            throw ApiException.BadRequest("Príjemku možno vytvoriť z došlej faktúry alebo odoslanej objednávky.");
        if (await db.StockMovements.AnyAsync(m => m.DocumentId == d.Id))
            throw ApiException.Conflict("K dokladu už existuje skladový pohyb.");

        var docItems = d.Items.Where(i => i.StockItemId is not null).ToList();
        if (docItems.Count == 0)
            throw ApiException.BadRequest("Doklad nemá položky prepojené so skladovými kartami.");

        // The receipt always goes to the default warehouse, or to the first one found when none is
        // marked default.
        var wh = await db.Warehouses.OrderByDescending(w => w.IsDefault).FirstOrDefaultAsync()
                 ?? throw ApiException.BadRequest("Nie je založený žiadny sklad.");
        // InvoiceNumber takes the supplier's external number when present, else the document
        // number.
        var m = new StockMovement
        {
            CompanyId = companyId, Type = StockMovementType.Receipt,
            WarehouseId = wh.Id, Date = d.DeliveryDate ?? d.IssueDate,
            PartnerId = d.PartnerId, PartnerName = d.PartnerName,
            DocumentId = d.Id, DocumentNumber = d.Number,
            InvoiceNumber = d.ExternalNumber ?? d.Number,
            Note = $"Príjemka k dokladu {d.Number}",
        };
        var line = 1;
        foreach (var it in docItems)
        {
            var qty = Math.Abs(it.Quantity);
            // The discount is applied and then converted to EUR with the document's currency and
            // rate. For example, a unit price of 10 with a 15% discount gives a net of 8.5 before
            // conversion. UnitPrice is the net rounded to 4 places, while Value uses the unrounded
            // net times the absolute quantity.
            var net = Money.ToEur(it.UnitPrice * (1 - it.DiscountPercent / 100), d.Currency, d.ExchangeRate);
            m.Lines.Add(new StockMovementLine
            {
                StockMovementId = m.Id, LineNo = line++,
                StockItemId = it.StockItemId!.Value, Quantity = qty,
                UnitPrice = Math.Round(net, 4), Value = Money.R2(qty * net),
            });
        }

        m.Number = await docs.NextNumberAsync(DocumentType.StockReceipt, m.Date.Year);
        db.StockMovements.Add(m);
        await PostMovement(m, db, docs);
        return m;
    }

    /// <summary>
    /// Fills a draft movement from input after validating it. It sets the header fields and builds
    /// one line per input line with a provisional price. It then spreads ancillary costs, sums
    /// TotalValue and syncs serial numbers. Card quantities and average prices are not touched
    /// here.
    /// </summary>
    private static async Task ApplyMovement(StockMovement m, StockMovementInput input,
        AppDbContext db, DocumentService docs)
    {
        // An empty line list is rejected as a validation error on "lines".
        if (input.Lines.Count == 0)
            throw ApiException.Validation(new() { ["lines"] = ["Pohyb musí mať aspoň jednu položku."] });
        if (!await db.Warehouses.AnyAsync(w => w.Id == input.WarehouseId))
            throw ApiException.NotFound("Sklad");
        // Both the accounting period and the stock closing must be open for the input date.
        await docs.EnsureOpenPeriodAsync(input.Date);
        await StockClosings.EnsureOpenAsync(db, input.Date);
        if (input.AncillaryCosts < 0)
            throw ApiException.Validation(new() { ["ancillaryCosts"] = ["Vedľajšie náklady nesmú byť záporné."] });

        m.WarehouseId = input.WarehouseId;
        m.Date = input.Date;
        m.Note = string.IsNullOrWhiteSpace(input.Note) ? null : input.Note.Trim();
        // A kind longer than 40 characters is silently stored as null.
        m.Kind = Trim(input.Kind) is { Length: <= 40 } k ? k : null;
        m.InvoiceNumber = Trim(input.InvoiceNumber);
        m.DeliveryNote = Trim(input.DeliveryNote);
        m.IssuedBy = Trim(input.IssuedBy);
        // Ancillary costs are kept only on receipts and are zero for every other type.
        m.AncillaryCosts = m.Type == StockMovementType.Receipt ? Money.R2(input.AncillaryCosts) : 0;
        m.PartnerId = input.PartnerId;
        // The partner name is copied at this point. An unknown partner id keeps the id but stores
        // a null name.
        m.PartnerName = input.PartnerId is { } pid ? (await db.Partners.FindAsync(pid))?.Name : null;

        // All cards are loaded once into a dictionary for the per-line lookups and for the serial
        // sync.
        var items = await db.StockItems.ToDictionaryAsync(i => i.Id);
        var line = 1;
        foreach (var li in input.Lines)
        {
            if (!items.TryGetValue(li.StockItemId, out var item))
                throw ApiException.NotFound("Skladová karta");
            // A zero quantity is rejected. The sign is handled per type below.
            if (li.Quantity == 0)
                throw ApiException.BadRequest($"Množstvo položky {item.Code} nesmie byť 0.");
            // A receipt uses the given price or the card's purchase price. An issue uses the
            // current average price, which PostMovement reprices at posting. An adjustment uses
            // the average price unless a price is given.
            var price = m.Type switch
            {
                StockMovementType.Receipt => li.UnitPrice ?? item.PurchasePrice,
                StockMovementType.Issue => item.AvgPrice, // výdaj sa oceňuje interne, za aktuálny priemer
                _ => item.AvgPrice,
            };
            if (m.Type == StockMovementType.Adjustment && li.UnitPrice is { } adjusted)
                price = adjusted;
            // Adjustments keep the signed quantity, where negative means a shortage. Receipts and
            // issues store the absolute value, so -5 becomes 5.
            m.Lines.Add(new StockMovementLine
            {
                StockMovementId = m.Id, LineNo = line++, StockItemId = item.Id,
                Quantity = m.Type == StockMovementType.Adjustment ? li.Quantity : Math.Abs(li.Quantity),
                UnitPrice = price,
                Value = Money.R2(price * (m.Type == StockMovementType.Adjustment ? li.Quantity : Math.Abs(li.Quantity))),
            });
        }
        // Line values then include their share of ancillary costs, and TotalValue is summed from
        // those values.
        DistributeAncillaryCosts(m);
        m.TotalValue = m.Lines.Sum(l => l.Value);
        await StockSerials.SyncMovementAsync(db, m, input, items);
    }

    private static string? Trim(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// Spreads the receipt's ancillary costs over its lines in proportion to each line's base
    /// value. The last line takes the remainder, so the parts add up exactly to the total whatever
    /// the rounding of earlier parts. For example, a total of 10 over lines worth 30 and 70 gives
    /// the first line Money.R2 of 10·30/100, and the second line gets 10 minus that.
    /// </summary>
    public static void DistributeAncillaryCosts(StockMovement m)
    {
        // Non-receipts are reset to zero, so their line Value ends up as the plain base value.
        if (m.Type != StockMovementType.Receipt) m.AncillaryCosts = 0;
        var total = Money.R2(m.AncillaryCosts);
        // Lines are ordered by LineNo so the remainder always lands on the highest line number.
        var lines = m.Lines.OrderBy(l => l.LineNo).ToList();
        if (lines.Count == 0) return;
        // The base value is recomputed from Quantity times UnitPrice rather than the current
        // Value. Running this method again, as ApplyMovement and then PostMovement do, therefore
        // does not add the share twice.
        var values = lines.Select(l => Money.R2(l.Quantity * l.UnitPrice)).ToList();
        var lineTotal = values.Sum();
        var allocated = 0m;
        for (var i = 0; i < lines.Count; i++)
        {
            // A zero total gives zero parts, and the last line gets the remainder. Otherwise parts
            // are proportional, or equal when the base values sum to zero. A single line is also
            // the last line, so it gets the whole total.
            var part = total == 0 ? 0
                : i == lines.Count - 1 ? total - allocated
                : lineTotal > 0 ? Money.R2(total * values[i] / lineTotal)
                : Money.R2(total / lines.Count);
            allocated += part;
            lines[i].AncillaryCost = part;
            lines[i].Value = values[i] + part;
        }
    }

    /// <summary>
    /// Applies a draft movement line by line to the stock cards. Receipts raise quantity and blend
    /// the line's value into the weighted average. Issues lower quantity and are priced at the
    /// average. Adjustments add the signed difference. Paired journal lines are collected along the
    /// way, and any missing accounts are added. The journal entry is then created, and the movement
    /// is linked to it and marked Posted.
    /// </summary>
    public static async Task PostMovement(StockMovement m, AppDbContext db, DocumentService docs)
    {
        if (m.Status == StockMovementStatus.Posted)
            throw ApiException.Conflict("Pohyb je už zaúčtovaný.");
        // Periods are checked again at posting, because the draft may have been saved while they
        // were still open.
        await docs.EnsureOpenPeriodAsync(m.Date);
        await StockClosings.EnsureOpenAsync(db, m.Date);

        var wh = await db.Warehouses.FindAsync(m.WarehouseId) ?? throw ApiException.NotFound("Sklad");
        // Cards are changed in place and saved later by the caller's SaveChangesAsync.
        var items = await db.StockItems.ToDictionaryAsync(i => i.Id);

        var lines = new List<JournalLine>();
        // Ancillary costs are spread again so receipt Values include them before they enter the
        // average. The per-warehouse quantities loaded next are current ones, because asOf is
        // null.
        DistributeAncillaryCosts(m);
        // Stav v sklade pohybu pred touto operáciou; po každom riadku sa
        // priebežne upravuje.
        var before = await QuantitiesAsOfAsync(db, null, m.WarehouseId);
        foreach (var l in m.Lines)
        {
            var it = items[l.StockItemId];
            switch (m.Type)
            {
                case StockMovementType.Receipt:
                    // For example, with 10 pieces on hand at an average of 5.00 and a receipt of 5
                    // pieces with Value 40, the new average is (50 + 40) / 15 = 6.0000. Value
                    // includes the ancillary share, so it raises the average.
                    var newQty = it.Quantity + l.Quantity;
                    // Ak nový stav nie je kladný, priemer sa berie z ceny
                    // príjemky.
                    var unit = l.Quantity != 0 ? l.Value / l.Quantity : l.UnitPrice;
                    it.AvgPrice = newQty > 0
                        ? Math.Round((it.Quantity * it.AvgPrice + l.Value) / newQty, 4)
                        : Math.Round(unit, 4);
                    it.Quantity = newQty;
                    // The purchase price becomes the last receipt's unit price, without the
                    // ancillary share.
                    it.PurchasePrice = l.UnitPrice;
                    // Debits the warehouse stock account. The credit goes to the card's expense
                    // account only when it starts with '1', otherwise to "131.000".
                    lines.Add(DocumentService.Line(wh.StockAccount, l.Value, 0, m.PartnerId, $"{it.Code} {it.Name}"));
                    lines.Add(DocumentService.Line(it.ExpenseAccount is { } xa && xa.StartsWith('1') ? xa : "131.000", 0, l.Value, m.PartnerId, $"{it.Code} {it.Name}"));
                    break;
                case StockMovementType.Issue:
                    // The card's total quantity is checked first (400). Then the quantity in this
                    // movement's warehouse is checked (409), because the card may have stock
                    // elsewhere.
                    if (it.Quantity < l.Quantity)
                        throw ApiException.BadRequest($"Karta {it.Code}: na sklade je {it.Quantity} {it.Unit}, vydať nemožno {l.Quantity}.");
                    // Ani stav v sklade pohybu nesmie klesnúť pod nulu.
                    if (before.GetValueOrDefault(it.Id) < l.Quantity)
                        throw ApiException.Conflict($"Karta {it.Code}: v sklade {wh.Code} je {before.GetValueOrDefault(it.Id)} {it.Unit}, vydať nemožno {l.Quantity}.");
                    // The per-warehouse balance is lowered, so a second line for the same card in
                    // this movement is checked against what remains.
                    before[it.Id] = before.GetValueOrDefault(it.Id) - l.Quantity;
                    l.UnitPrice = it.AvgPrice; // oceňuje sa aktuálnym váženým priemerom
                    // Value is replaced by the average-price value. Issues carry no ancillary
                    // share.
                    l.Value = Money.R2(l.Quantity * it.AvgPrice);
                    it.Quantity -= l.Quantity;
                    // Debits the card's expense account only when it starts with '5', otherwise
                    // "504.000". The credit goes to the stock account.
                    lines.Add(DocumentService.Line(it.ExpenseAccount is { } ea && ea.StartsWith('5') ? ea : "504.000", l.Value, 0, m.PartnerId, $"{it.Code} {it.Name}"));
                    lines.Add(DocumentService.Line(wh.StockAccount, 0, l.Value, m.PartnerId, $"{it.Code} {it.Name}"));
                    break;
                default: // inventúra: kladný rozdiel = prebytok (648), záporný = manko (549)
                    // A negative difference may not take either the card total or the warehouse
                    // balance below zero.
                    if (it.Quantity + l.Quantity < 0)
                        throw ApiException.BadRequest($"Karta {it.Code}: inventúrny rozdiel by viedol k zápornému stavu.");
                    // Ani stav v sklade pohybu nesmie klesnúť pod nulu.
                    if (before.GetValueOrDefault(it.Id) + l.Quantity < 0)
                        throw ApiException.Conflict($"Karta {it.Code}: v sklade {wh.Code} je {before.GetValueOrDefault(it.Id)} {it.Unit}, rozdiel {l.Quantity} by viedol k zápornému stavu.");
                    before[it.Id] = before.GetValueOrDefault(it.Id) + l.Quantity;
                    l.Value = Money.R2(l.Quantity * l.UnitPrice);
                    var after = it.Quantity + l.Quantity;
                    // Only a surplus changes the average, and a shortage leaves it unchanged. For
                    // example, 4 pieces at 10 plus a surplus of 1 at 15 gives (40 + 15) / 5 = 11.
                    if (l.Quantity > 0 && after > 0)
                        it.AvgPrice = Math.Round((it.Quantity * it.AvgPrice + l.Quantity * l.UnitPrice) / after, 4);
                    it.Quantity = after;
                    // A zero value takes the surplus branch, and its zero lines are dropped before
                    // the entry is created.
                    if (l.Value >= 0)
                    {
                        lines.Add(DocumentService.Line(wh.StockAccount, l.Value, 0, null, $"Inventúrny prebytok {it.Code}"));
                        lines.Add(DocumentService.Line("648.000", 0, l.Value, null, $"Inventúrny prebytok {it.Code}"));
                    }
                    else
                    {
                        // The value is negated so the debit and credit amounts are positive.
                        lines.Add(DocumentService.Line("549.000", -l.Value, 0, null, $"Inventúrne manko {it.Code}"));
                        lines.Add(DocumentService.Line(wh.StockAccount, 0, -l.Value, null, $"Inventúrne manko {it.Code}"));
                    }
                    break;
            }
        }
        // TotalValue is recomputed, because issue values were replaced above.
        m.TotalValue = m.Lines.Sum(l => l.Value);

        // Every account number used but not among the active accounts is added. Its name depends
        // on the number, and its type on the first digit: 1 gives an asset, 6 gives revenue,
        // anything else gives an expense.
        var accounts = await db.Accounts.Where(a => a.IsActive).Select(a => a.Number).ToHashSetAsync();
        foreach (var acc in lines.Select(l => l.AccountNumber).Distinct().Where(a => !accounts.Contains(a)))
            db.Accounts.Add(new Account
            {
                CompanyId = m.CompanyId, Number = acc,
                Name = acc == "549.000" ? "Manká a škody" : acc == "131.000" ? "Obstaranie tovaru" : "Doplnený účet",
                Type = acc.StartsWith('1') ? AccountType.Asset : acc.StartsWith('6') ? AccountType.Revenue : AccountType.Expense,
            });

        // Zero-amount journal lines are left out of the entry.
        var nonZero = lines.Where(l => l.Debit != 0 || l.Credit != 0).ToList();
        var entry = await docs.CreateEntryAsync(m.Date, TypeName(m.Type) + " " + m.Number, nonZero,
            null, m.PartnerName, true);
        // The link and the Posted status are set last, so any earlier throw leaves the movement a
        // draft.
        m.JournalEntryId = entry.Id;
        m.Status = StockMovementStatus.Posted;
    }

    public static string TypeName(StockMovementType t) => t switch
    {
        StockMovementType.Receipt => "Príjemka",
        StockMovementType.Issue => "Výdajka",
        _ => "Inventúrny rozdiel",
    };

    /// Vážený priemer cien kariet k dátumu, prepočítaný zo zaúčtovaných
    /// pohybov od najstaršieho. Ak príjem nevedie ku kladnému stavu, priemer
    /// sa berie z ceny príjemky.
    public static async Task<Dictionary<Guid, decimal>> AvgPricesAsOfAsync(AppDbContext db, DateOnly? asOf)
    {
        // Replay starts from each card's current purchase price, not a historical one. Posted
        // movements across all warehouses are replayed up to asOf, in date, number and line order.
        var avgPrices = await db.StockItems.ToDictionaryAsync(i => i.Id, i => i.PurchasePrice);
        var moves = db.StockMovements.Where(m => m.Status == StockMovementStatus.Posted);
        if (asOf is { } d) moves = moves.Where(m => m.Date <= d);
        var lines = await db.StockMovementLines
            .Join(moves, l => l.StockMovementId, m => m.Id,
                (l, m) => new { l.StockItemId, l.Quantity, l.UnitPrice, l.Value, m.Type, m.Date, m.Number, l.LineNo })
            .OrderBy(x => x.Date).ThenBy(x => x.Number).ThenBy(x => x.LineNo)
            .ToListAsync();
        var qty = new Dictionary<Guid, decimal>();
        foreach (var l in lines)
        {
            // A card without earlier lines starts from quantity zero.
            var q = qty.GetValueOrDefault(l.StockItemId);
            var avg = avgPrices.GetValueOrDefault(l.StockItemId);
            switch (l.Type)
            {
                case StockMovementType.Receipt:
                    var newQ = q + l.Quantity;
                    // Uses the same formula as PostMovement. When the new quantity is not
                    // positive, the line's own unit value is used.
                    avgPrices[l.StockItemId] = newQ > 0
                        ? Math.Round((q * avg + l.Value) / newQ, 4)
                        : Math.Round(l.Quantity != 0 ? l.Value / l.Quantity : l.UnitPrice, 4);
                    qty[l.StockItemId] = newQ;
                    break;
                case StockMovementType.Issue:
                    // Issues change only the quantity and leave the average as it is.
                    qty[l.StockItemId] = q - l.Quantity;
                    break;
                default: // inventúra
                    var after = q + l.Quantity;
                    // As in PostMovement, only a surplus that leaves a positive quantity moves the
                    // average.
                    if (l.Quantity > 0 && after > 0) avgPrices[l.StockItemId] = Math.Round((q * avg + l.Quantity * l.UnitPrice) / after, 4);
                    qty[l.StockItemId] = after;
                    break;
            }
        }
        return avgPrices;
    }

    /// Stav skladu k dátumu, bez ceny. Pre sklad sa sčítajú jeho zaúčtované
    /// pohyby; bez skladu sa od aktuálneho stavu kariet odpočítajú neskoršie
    /// pohyby.
    public static async Task<Dictionary<Guid, decimal>> QuantitiesAsOfAsync(AppDbContext db, DateOnly? asOf, Guid? warehouseId)
    {
        // Per warehouse, the result holds only cards that have posted lines there. Callers read it
        // with GetValueOrDefault, so missing cards count as zero.
        if (warehouseId is { } w)
        {
            var moves = db.StockMovements.Where(m => m.Status == StockMovementStatus.Posted && m.WarehouseId == w);
            if (asOf is { } a) moves = moves.Where(m => m.Date <= a);
            var lines = await db.StockMovementLines
                .Join(moves, l => l.StockMovementId, m => m.Id, (l, m) => new { l.StockItemId, l.Quantity, m.Type })
                .ToListAsync();
            return lines.GroupBy(x => x.StockItemId)
                .ToDictionary(g => g.Key, g => g.Sum(x => x.Type == StockMovementType.Issue ? -x.Quantity : x.Quantity));
        }

        // Without a warehouse, the cards' current quantities are rolled back by undoing movements
        // dated after asOf.
        var qty = await db.StockItems.ToDictionaryAsync(i => i.Id, i => i.Quantity);
        if (asOf is { } d)
        {
            var later = await db.StockMovementLines
                .Join(db.StockMovements.Where(m => m.Status == StockMovementStatus.Posted && m.Date > d),
                      l => l.StockMovementId, m => m.Id, (l, m) => new { l.StockItemId, l.Quantity, m.Type })
                .ToListAsync();
            // For example, a current 12 with a later receipt of 5 and a later issue of 2 gives 12
            // - 5 + 2 = 9.
            foreach (var x in later)
                qty[x.StockItemId] = qty.GetValueOrDefault(x.StockItemId)
                    - (x.Type == StockMovementType.Issue ? -x.Quantity : x.Quantity);
        }
        return qty;
    }

    /// <summary>
    /// Lines are loaded in LineNo order, which ApplyMovement and PostMovement rely on when they
    /// renumber or iterate.
    /// </summary>
    private static async Task<StockMovement> LoadMovement(AppDbContext db, Guid id) =>
        await db.StockMovements.Include(m => m.Lines.OrderBy(l => l.LineNo))
            .FirstOrDefaultAsync(m => m.Id == id) ?? throw ApiException.NotFound("Skladový pohyb");

    private static async Task<StockMovementDto> DetailAsync(AppDbContext db, StockMovement m) =>
        ToDto(m, await db.Warehouses.ToDictionaryAsync(w => w.Id, w => w.Name),
            await db.StockItems.ToDictionaryAsync(i => i.Id),
            await StockSerials.OfMovementAsync(db, m));

    /// <summary>
    /// Without a card dictionary, no lines are produced. Serials are removed from their dictionary
    /// as they are handed out, so a card repeated on several lines shows them only on its first
    /// line. The unit cost is Value divided by Quantity and so includes the ancillary share. The
    /// goods total excludes ancillary costs.
    /// </summary>
    private static StockMovementDto ToDto(StockMovement m, Dictionary<Guid, string> wh,
        Dictionary<Guid, StockItem>? items,
        Dictionary<Guid, List<StockSerialRefDto>>? serials = null) => new(
            m.Id, m.Number, m.Type, m.WarehouseId, wh.GetValueOrDefault(m.WarehouseId) ?? "",
            m.Date, m.PartnerId, m.PartnerName, m.DocumentId, m.DocumentNumber, m.Note, m.Status,
            items is null ? [] : m.Lines.OrderBy(l => l.LineNo)
                .Select(l => new StockMovementLineDto(
                    l.Id, l.LineNo, l.StockItemId, items.GetValueOrDefault(l.StockItemId)?.Code,
                    items.GetValueOrDefault(l.StockItemId)?.Name, items.GetValueOrDefault(l.StockItemId)?.Unit,
                    l.Quantity, l.UnitPrice, l.Value, l.AncillaryCost,
                    l.Quantity != 0 ? Math.Round(l.Value / l.Quantity, 4) : l.UnitPrice,
                    serials is not null && serials.Remove(l.StockItemId, out var s) ? s : null)).ToList(),
            m.TotalValue, m.JournalEntryId, m.InvoiceNumber, m.DeliveryNote, m.IssuedBy,
            m.AncillaryCosts, Money.R2(m.Lines.Sum(l => l.Value - l.AncillaryCost)),
            m.Kind);

    /// <summary>
    /// Collects all field errors into one validation error. A later check for the same key replaces
    /// an earlier message, and both purchase and sale price errors go under "salePrice".
    /// </summary>
    private static async Task ValidateItem(StockItemInput i, AppDbContext db)
    {
        var errors = new Dictionary<string, string[]>();
        if (string.IsNullOrWhiteSpace(i.Name)) errors["name"] = ["Názov je povinný."];
        if (!await db.VatRates.AnyAsync(v => v.Code == i.VatRateCode)) errors["vatRateCode"] = ["Neznáma sadzba DPH."];
        if (i.SalePrice < 0 || i.PurchasePrice < 0) errors["salePrice"] = ["Ceny nesmú byť záporné."];
        if (i.SalePrice2 < 0) errors["salePrice2"] = ["Cena nesmie byť záporná."];
        if (i.SalePrice3 < 0) errors["salePrice3"] = ["Cena nesmie byť záporná."];
        if (i.MinQuantity < 0) errors["minQuantity"] = ["Minimum nesmie byť záporné."];
        if (i.MaxQuantity is < 0) errors["maxQuantity"] = ["Maximum nesmie byť záporné."];
        // A maximum of zero means no maximum and skips the comparison. For example, a minimum of
        // 10 with a maximum of 5 fails, and a negative maximum keeps the "negative" message.
        if (i.MaxQuantity is > 0 and var maxQ && maxQ < i.MinQuantity)
            errors["maxQuantity"] = ["Maximum nesmie byť menšie ako minimum."];
        if (i.UsualQuantity is < 0) errors["usualQuantity"] = ["Množstvo nesmie byť záporné."];
        if (i.WarrantyMonths is < 0) errors["warrantyMonths"] = ["Záručná doba nesmie byť záporná."];
        if (!Enum.IsDefined(typeof(StockItemKind), i.Kind)) errors["kind"] = ["Neznámy typ karty."];
        if (i.DefaultSupplierId is { } sid && !await db.Partners.AnyAsync(p => p.Id == sid))
            errors["defaultSupplierId"] = ["Dodávateľ neexistuje."];
        var cn = Intrastat.NormalizeCnCode(i.CnCode);
        if (cn.Error is not null) errors["cnCode"] = [cn.Error];
        var origin = Intrastat.NormalizeCountry(i.OriginCountry);
        if (origin.Error is not null) errors["originCountry"] = [origin.Error];
        if (i.NetWeightKg is < 0) errors["netWeightKg"] = ["Hmotnosť nesmie byť záporná."];
        // The factor may be omitted, but a given value must be above zero.
        if (i.SupplementaryUnitFactor is <= 0)
            errors["supplementaryUnitFactor"] = ["Koeficient prepočtu na DMJ musí byť kladný."];
        if ((i.SupplementaryUnit ?? "").Trim().Length > 10)
            errors["supplementaryUnit"] = ["Doplnková MJ má najviac 10 znakov."];
        if (errors.Count > 0) throw ApiException.Validation(errors);
    }

    /// <summary>
    /// Copies input onto a card. Quantity, AvgPrice and CreatedAt are left alone.
    /// </summary>
    private static void ApplyItem(StockItem x, StockItemInput i)
    {
        // A null code becomes "", which the create route replaces with a generated code.
        x.Code = i.Code?.Trim() ?? "";
        x.Name = i.Name.Trim();
        x.Unit = string.IsNullOrWhiteSpace(i.Unit) ? "ks" : i.Unit.Trim();
        x.Ean = string.IsNullOrWhiteSpace(i.Ean) ? null : i.Ean.Trim();
        x.VatRateCode = i.VatRateCode;
        x.SalePrice = i.SalePrice;
        x.PurchasePrice = i.PurchasePrice;
        x.MinQuantity = i.MinQuantity;
        x.RevenueAccount = string.IsNullOrWhiteSpace(i.RevenueAccount) ? null : i.RevenueAccount.Trim();
        x.ExpenseAccount = string.IsNullOrWhiteSpace(i.ExpenseAccount) ? null : i.ExpenseAccount.Trim();
        x.IsActive = i.IsActive;
        x.Note = string.IsNullOrWhiteSpace(i.Note) ? null : i.Note.Trim();
        x.ForeignName = Trim(i.ForeignName);
        x.CustomsCode = Trim(i.CustomsCode);
        x.WarrantyMonths = i.WarrantyMonths;
        x.MaxQuantity = i.MaxQuantity;
        x.UsualQuantity = i.UsualQuantity;
        x.Kind = i.Kind;
        x.ReverseCharge = i.ReverseCharge;
        x.SalePrice2 = i.SalePrice2;
        x.SalePrice3 = i.SalePrice3;
        x.DefaultSupplierId = i.DefaultSupplierId;
        x.TracksSerialNumbers = i.TracksSerialNumbers;
        x.TracksBatches = i.TracksBatches;
        x.CnCode = Intrastat.NormalizeCnCode(i.CnCode).Code;
        x.OriginCountry = Intrastat.NormalizeCountry(i.OriginCountry).Code;
        x.NetWeightKg = i.NetWeightKg;
        x.SupplementaryUnit = Trim(i.SupplementaryUnit);
        // The factor is kept only when a supplementary unit is set.
        x.SupplementaryUnitFactor = Trim(i.SupplementaryUnit) is null ? null : i.SupplementaryUnitFactor;
        // SearchKey is rebuilt last, from the final trimmed values.
        x.SearchKey = SearchText.Key(x.Code, x.Name, x.Ean, x.ForeignName);
    }

    /// <summary>
    /// Non-numeric codes count as 0. For example, codes "000041", "ABC" and "7" give a maximum of
    /// 41 and the result "000042". All codes are loaded into memory for the scan.
    /// </summary>
    private static async Task<string> NextItemCode(AppDbContext db)
    {
        var codes = await db.StockItems.Select(x => x.Code).ToListAsync();
        var max = codes.Select(c => int.TryParse(c, out var n) ? n : 0).DefaultIfEmpty(0).Max();
        return (max + 1).ToString("000000");
    }
}
