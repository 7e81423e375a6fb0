/*
 * Records point-of-sale receipts and reports on them. SellAsync checks the request's shape with
 * Validate. It then resolves the cash register, partner, warehouse and price level, and builds
 * canonical lines through BuildItemsAsync. Inside one transaction it creates and issues a
 * cash-receipt document, optionally issues stock, settles the payment and saves a RetailSale that
 * copies the document's totals. Posting runs only after the commit. SearchItemsAsync feeds the
 * item picker, ToDtosAsync and ToDto shape stored sales for output, and DailySummaryAsync totals
 * one day's non-cancelled sales by payment kind and VAT rate.
 */
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

// Retail – predaj na pokladnici (predajky).

public static class Retail
{
    // ------------------------------------------------------------------ limity
    public const int MaxLines = 500;
    public const int MaxDescriptionLength = 500;
    public const int MaxNoteLength = 500;

    /// <summary>Predvolený/najvyšší počet výsledkov hľadania.</summary>
    public const int DefaultTake = 20;
    public const int MaxTake = 50;

    /// <summary>
    /// Uses the server's local clock, so the sale date follows server time, not the client's.
    /// </summary>
    public static DateOnly Today() => DateOnly.FromDateTime(DateTime.Today);

    /// <summary>
    /// Whitespace-only or null input becomes null and anything else is trimmed, which lets callers
    /// write Clean(x) ?? fallback.
    /// </summary>
    public static string? Clean(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>Celková zľava = line + document − line × document ÷ 100 (rovnaký vzorec ako Pohoda).</summary>
    public static decimal CombinedDiscount(decimal line, decimal document) =>
        Math.Round(line + document - line * document / 100m, 4, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Meal vouchers fall through to Cash on the document, while PaidByOf keeps them distinct for
    /// the e-kasa record.
    /// </summary>
    public static PaymentMethod MethodOf(RetailPaymentKind kind) =>
        kind == RetailPaymentKind.Card ? PaymentMethod.Card : PaymentMethod.Cash;

    /// <summary>Mapovanie spôsobu platby na e-kasa kód platby.</summary>
    public static EkasaPaidBy PaidByOf(RetailPaymentKind kind) => kind switch
    {
        RetailPaymentKind.Card => EkasaPaidBy.Card,
        RetailPaymentKind.MealVoucher => EkasaPaidBy.MealVoucher,
        _ => EkasaPaidBy.Cash,
    };

    /// <summary>Prijatá hotovosť → (prijatá suma, výdavok). Iné spôsoby platby: (suma predajky, 0).</summary>
    public static (decimal PaidCash, decimal Change) Settle(RetailPaymentKind kind, decimal total, decimal? received)
    {
        // Card and meal-voucher payments are treated as paid exactly, with no change.
        if (kind != RetailPaymentKind.Cash) return (total, 0m);
        // A missing received amount means exact cash; the value is rounded to cents before the
        // comparison.
        var r = Money.R2(received ?? total);
        // Example: with a total of 12.37, receiving 10 throws here, while receiving 20 returns
        // (20.00, 7.63).
        if (r < total)
            throw ApiException.Validation(new Dictionary<string, string[]>
            {
                ["payment.received"] = [$"Prijatá suma {r:0.00} € je menšia než suma predajky {total:0.00} €."],
            });
        return (r, Money.R2(r - total));
    }

    // ------------------------------------------------------------------ validácia tvaru, ešte pred cenami z DB

    public static void Validate(RetailSaleInput i)
    {
        // Errors are collected per field path such as lines[3].quantity and thrown together at the
        // end, so the client sees every problem at once.
        var errors = new Dictionary<string, string[]>();
        if (i.CashRegisterId == Guid.Empty) errors["cashRegisterId"] = ["Vyberte pokladnicu."];

        // The `is < 0 or > 100` pattern accepts both bounds, so 0 and 100 are valid.
        if (i.DiscountPercent is < 0 or > 100) errors["discountPercent"] = ["Zľava na doklad musí byť 0 až 100 %."];
        if ((i.Note?.Trim().Length ?? 0) > MaxNoteLength) errors["note"] = [$"Poznámka má najviac {MaxNoteLength} znakov."];

        if (i.Payment is { } pay)
        {
            // This guards against numeric values cast into the enum that have no named member.
            if (!Enum.IsDefined(pay.Kind)) errors["payment.kind"] = ["Spôsob platby musí byť Cash, Card alebo MealVoucher."];
            // A null received amount passes, and Settle later treats it as exact payment.
            if (pay.Received is < 0) errors["payment.received"] = ["Prijatá suma nemôže byť záporná."];
        }

        // A null line list counts as empty and is rejected. SellAsync relies on this later when it
        // reads input.Lines without a null check.
        var lines = i.Lines ?? [];
        if (lines.Count == 0) errors["lines"] = ["Predajka musí mať aspoň jednu položku."];
        else if (lines.Count > MaxLines) errors["lines"] = [$"Predajka má najviac {MaxLines} položiek."];

        for (var n = 0; n < lines.Count; n++)
        {
            var l = lines[n];
            // Zero and negative quantities are rejected; returns are not handled by this path.
            if (l.Quantity <= 0) errors[$"lines[{n}].quantity"] = ["Množstvo musí byť kladné."];
            // A null unit price is allowed because BuildItemsAsync fills it from the stock card or
            // service.
            if (l.UnitPrice is < 0) errors[$"lines[{n}].unitPrice"] = ["Cena za MJ nemôže byť záporná."];
            if (l.DiscountPercent is < 0 or > 100) errors[$"lines[{n}].discountPercent"] = ["Zľava riadku musí byť 0 až 100 %."];
            if ((l.Description?.Trim().Length ?? 0) > MaxDescriptionLength) errors[$"lines[{n}].description"] = [$"Popis má najviac {MaxDescriptionLength} znakov."];
            if ((l.Unit?.Trim().Length ?? 0) > DefaultTake) errors[$"lines[{n}].unit"] = ["MJ má najviac 20 znakov."];
        }

        if (errors.Count > 0) throw ApiException.Validation(errors);
    }

    // ------------------------------------------------------------------ SELL

    /// <summary>Predaj na pokladnici: doklad Sale (+ výdajka zo skladu) a záznam predajky; voliteľne zaúčtovanie.</summary>
    public static async Task<(RetailSale Sale, string? Warning)> SellAsync(
        AppDbContext db, DocumentService svc, ICompanyContext cc,
        Guid companyId, RetailSaleInput input)
    {
        // Shape checks run before any database work; the lookups below add their own errors in a
        // second dictionary.
        Validate(input);
        var errors = new Dictionary<string, string[]>();

        // pokladnica: musí existovať, byť aktívna a viesť sa v EUR
        var register = await db.CashRegisters.FirstOrDefaultAsync(r => r.Id == input.CashRegisterId);
        // Register, partner and warehouse errors accumulate and are thrown together before any
        // price or document work starts.
        if (register is null) errors["cashRegisterId"] = ["Pokladnica neexistuje."];
        else if (!register.IsActive) errors["cashRegisterId"] = [$"Pokladnica {register.Code} je neaktívna."];
        else if (register.Currency != "EUR")
            errors["cashRegisterId"] = [$"Pokladnica {register.Code} je v mene {register.Currency} – predajka ide iba do pokladnice v EUR."];

        // odberateľ (voliteľný – bezmenný predaj)
        Partner? partner = null;
        if (input.PartnerId is { } pid)
        {
            // Without a partner the sale is anonymous, and price-level resolution falls back to
            // the company default.
            partner = await db.Partners.AsNoTracking().FirstOrDefaultAsync(p => p.Id == pid);
            if (partner is null) errors["partnerId"] = ["Partner neexistuje."];
        }

        // sklad POVINNÝ iba ak je v košíku AKÁKOĽVEK skladová položka (vydanie + automatická výdajka)
        var hasStock = input.Lines.Any(l => l.StockItemId is not null);
        Warehouse? warehouse = null;
        // An explicit warehouse id is checked even without stock lines, but the sale stores it
        // only when hasStock is true.
        if (input.WarehouseId is { } wid)
        {
            warehouse = await db.Warehouses.AsNoTracking().FirstOrDefaultAsync(w => w.Id == wid);
            if (warehouse is null) errors["warehouseId"] = ["Sklad neexistuje."];
        }
        else if (hasStock)
        {
            // Without an explicit id, a warehouse flagged as default sorts first; if none is
            // flagged, whichever warehouse the database returns first is used.
            warehouse = await db.Warehouses.AsNoTracking().OrderByDescending(w => w.IsDefault).FirstOrDefaultAsync();
            if (warehouse is null) errors["warehouseId"] = ["Nie je založený žiadny sklad – skladové položky sa nedajú vydať."];
        }

        if (errors.Count > 0) throw ApiException.Validation(errors);

        var issueDate = input.Date ?? Today();

        // predvoľby firmy (automatické zaúčtovanie, predvolená cenová hladina)
        var defCompany = await db.Companies.Where(c => c.Id == companyId)
            .Select(c => new { c.AutoPostOnIssue, c.DefaultPriceLevelId })
            .FirstAsync();
        // Default levels are ensured before reading the active ones, so Resolve has something to
        // choose from. The partner's level takes precedence over the company default.
        await PriceLevels.EnsureDefaultsAsync(db, companyId);
        var levels = await db.PriceLevels.AsNoTracking().Where(l => l.IsActive).ToListAsync();
        var (level, _) = PriceLevels.Resolve(levels, partner?.PriceLevelId, defCompany.DefaultPriceLevelId);

        // Prices, names and VAT codes come from the database here, and this call can still throw
        // per-line validation errors.
        var items = await BuildItemsAsync(db, input, level, issueDate);
        // When no payment block is sent, the sale is cash, and Settle then treats it as exactly
        // paid.
        var payKind = input.Payment?.Kind ?? RetailPaymentKind.Cash;

        var ekasaRegisterId = input.EkasaRegisterId;
        var receiptId = Clean(input.EkasaReceiptId);

        // The positional arguments fix the currency to EUR at rate 1, use the sale date for every
        // document date and tie the document to the register. The e-kasa receipt timestamp is set
        // only when a receipt id was supplied.
        var docInput = new DocumentInput(
            DocumentType.CashReceipt, null, partner?.Id,
            issueDate, null, issueDate, issueDate,
            "EUR", 1m, null, null, null, null,
            Clean(input.Note), null, null,
            MethodOf(payKind), items, null, null, null, false,
            null, null, null, Clean(input.SeriesCode), null, false, false,
            register!.Id, null, false, null,
            ekasaRegisterId, receiptId, PaidByOf(payKind),
            receiptId is null ? null : DateTime.UtcNow,
            null, null, null, false);

        // If the caller already opened a transaction the work joins it. This method commits and
        // disposes only a transaction it began itself.
        var transaction = db.Database.CurrentTransaction is null
            ? await db.Database.BeginTransactionAsync()
            : null;
        Document doc;
        StockMovement? issue;
        try
        {
            // The document is created and then issued, and the sale later copies its number and
            // totals, so amounts come from the document service rather than the request.
            doc = await svc.CreateAsync(docInput);
            doc = await svc.IssueAsync(doc);

            issue = null;
            if (hasStock)
            {
                // The stock issue is generated from the issued document's lines against the
                // resolved warehouse, inside the same transaction.
                issue = await StockEndpoints.CreateIssueFromDocumentAsync(db, svc, companyId, doc, warehouse!.Id);
            }

            // Settlement needs the document's final gross including rounding, so it runs after
            // issuing. If the cash received is too low it throws, and when this method owns the
            // transaction, disposing without a commit rolls back the document and stock issue.
            var (paidCash, change) = Settle(payKind, doc.TotalGross, input.Payment?.Received);

            var sale = new RetailSale
            {
                CompanyId = companyId,
                Number = doc.Number,
                Date = issueDate,
                SoldAt = DateTime.UtcNow,
                CashRegisterId = register!.Id,
                WarehouseId = hasStock ? warehouse!.Id : null,
                PartnerId = partner?.Id,
                PartnerName = partner?.Name,
                DocumentId = doc.Id,
                StockMovementId = issue?.Id,
                StockMovementNumber = issue?.Number,
                PriceLevelId = level?.Id,
                PaymentKind = payKind,
                Received = paidCash,
                Change = change,
                DiscountPercent = input.DiscountPercent,
                TotalNet = doc.TotalNet,
                TotalVat = doc.TotalVat,
                Rounding = doc.Rounding,
                TotalGross = doc.TotalGross,
                LineCount = doc.Items.Count,
                EkasaRegisterId = doc.EkasaRegisterId,
                EkasaReceiptId = doc.EkasaReceiptId,
                Note = Clean(input.Note),
                SoldBy = cc.UserEmail
            };
            // The sale row is saved before the commit, so the document, stock movement and sale
            // become visible together.
            db.RetailSales.Add(sale);
            await db.SaveChangesAsync();
            if (transaction is not null) await transaction.CommitAsync();

            string? warning = null;
            // `??` binds looser than `==`, so an explicit Post flag wins. Otherwise the sale is
            // posted only when the company's AutoPostOnIssue equals 2.
            if (input.Post ?? defCompany.AutoPostOnIssue == 2)
            {
                // Posting happens after the commit, so a failed posting leaves the sale in place.
                // An ApiException becomes a warning returned with the sale; other exceptions still
                // propagate.
                try { await svc.PostAsync(doc, false); }
                catch (ApiException ex) { warning = ex.Detail ?? ex.Title; }
            }

            return (sale, warning);
        }
        finally
        {
            // This runs on every exit path; on the exception paths it disposes an uncommitted
            // transaction, which discards its changes.
            if (transaction is not null) await transaction.DisposeAsync();
        }
    }

    // ------------------------------------------------------------------ riadky: kanonický zdroj cien/názvov/DPH

    public static async Task<List<DocumentItemDto>> BuildItemsAsync(
        AppDbContext db, RetailSaleInput input, PriceLevel level, DateOnly date)
    {
        var errors = new Dictionary<string, string[]>();

        // Referenced stock cards and services are each loaded in one query keyed by id, and
        // duplicate ids across lines are collapsed first.
        var stockIds = input.Lines.Where(l => l.StockItemId is not null).Select(l => l.StockItemId!.Value).Distinct().ToList();
        var cards = stockIds.Count == 0
            ? new Dictionary<Guid, StockItem>()
            : await db.StockItems.AsNoTracking().Where(s => stockIds.Contains(s.Id)).ToDictionaryAsync(s => s.Id);

        var serviceIds = input.Lines.Where(l => l.ServiceId is not null).Select(l => l.ServiceId!.Value).Distinct().ToList();
        var services = serviceIds.Count == 0
            ? new Dictionary<Guid, ServiceItem>()
            : await db.ServiceItems.AsNoTracking().Where(s => serviceIds.Contains(s.Id)).ToDictionaryAsync(s => s.Id);

        // sadzby DPH platné k dátumu predaja
        var allRates = await VatRates.AllAsync(db);
        // Only rates valid on the sale date go into `rates`; allRates is kept to tell an expired
        // code from an unknown one.
        var rates = VatRates.At(allRates, date);

        var mapped = new List<DocumentItemDto>();
        for (var n = 0; n < input.Lines.Count; n++)
        {
            var l = input.Lines[n];
            string description, unit, vatCode;
            decimal price;
            string? revenueAccount = null;
            Guid? stockItemId = null;

            // If a line carries both ids, the stock card wins and the service id is ignored.
            if (l.StockItemId is { } sid)
            {
                // Missing and inactive cards record an error and skip the line, so later lines are
                // still checked.
                if (!cards.TryGetValue(sid, out var card)) { errors[$"lines[{n}].stockItemId"] = ["Skladová karta neexistuje."]; continue; }
                if (!card.IsActive)                        { errors[$"lines[{n}].stockItemId"] = [$"Karta {card.Code} je neaktívna."]; continue; }
                // Values sent on the line override the card's name, unit and VAT code. The price
                // comes from the client or, failing that, from the resolved price level.
                description = Clean(l.Description) ?? card.Name;
                unit = Clean(l.Unit) ?? card.Unit;
                vatCode = Clean(l.VatRateCode) ?? card.VatRateCode;
                price = l.UnitPrice ?? PriceLevels.PriceFor(card, level);
                revenueAccount = card.RevenueAccount;
                stockItemId = card.Id;
            }
            else if (l.ServiceId is { } svid)
            {
                if (!services.TryGetValue(svid, out var s)) { errors[$"lines[{n}].serviceId"] = ["Služba neexistuje."]; continue; }
                description = Clean(l.Description) ?? s.Name;
                unit = Clean(l.Unit) ?? s.Unit;
                vatCode = Clean(l.VatRateCode) ?? s.VatRateCode;
                // A service's stored price is rounded to cents when the client sends none.
                price = l.UnitPrice ?? Money.R2(s.UnitPrice);
                revenueAccount = s.RevenueAccount;
            }
            else
            {
                // A free item has no card to fall back on, so description, price and VAT code are
                // each required and reported separately.
                if (Clean(l.Description) is null) errors[$"lines[{n}].description"] = ["Popis voľnej položky je povinný."];
                if (l.UnitPrice is null) errors[$"lines[{n}].unitPrice"] = ["Zadajte cenu voľnej položky."];
                if (Clean(l.VatRateCode) is null) errors[$"lines[{n}].vatRateCode"] = ["Zadajte sadzbu DPH voľnej položky."];
                if (Clean(l.Description) is null || l.UnitPrice is null || Clean(l.VatRateCode) is null) continue;
                description = l.Description!.Trim();
                // The unit defaults to "ks" when none is given.
                unit = Clean(l.Unit) ?? "ks";
                vatCode = l.VatRateCode!.Trim();
                price = l.UnitPrice!.Value;
            }

            // A VAT code known in allRates but not valid on the date gets a different message from
            // a code that does not exist at all.
            if (!rates.ContainsKey(vatCode))
            {
                errors[$"lines[{n}].vatRateCode"] = [allRates.Any(r => r.Code == vatCode)
                    ? $"Sadzba DPH '{vatCode}' neplatí k dátumu predaja."
                    : $"Neznáma sadzba DPH '{vatCode}'."];
                continue;
            }

            // LineNo follows the input position. Because any error throws below, a returned list
            // always has consecutive numbers from 1. Net, Vat and Gross are left null for the
            // document service to calculate.
            mapped.Add(new DocumentItemDto(
                Id: null, LineNo: n + 1, Description: description, Quantity: l.Quantity, Unit: unit,
                UnitPrice: price, VatRateCode: vatCode, DiscountPercent: CombinedDiscount(l.DiscountPercent, input.DiscountPercent),
                AccountNumber: revenueAccount, Net: null, Vat: null, Gross: null, StockItemId: stockItemId));
        }

        if (errors.Count > 0) throw ApiException.Validation(errors);
        return mapped;
    }

    // ------------------------------------------------------------------ hľadanie položiek

    public static async Task<List<RetailItemDto>> SearchItemsAsync(
        AppDbContext db, Guid companyId, string? search, Guid? partnerId, int? take)
    {
        // A null search becomes an empty term, and an empty term skips filtering below.
        var term = (search ?? "").Trim();
        // Example: null gives 20, 0 gives 1 and 200 gives 50.
        var limit = Math.Clamp(take ?? DefaultTake, 1, MaxTake);

        await PriceLevels.EnsureDefaultsAsync(db, companyId);
        var levels = await db.PriceLevels.AsNoTracking().Where(l => l.IsActive).ToListAsync();

        Guid? partnerLevelId = null;
        if (partnerId is { } pid)
        {
            // Unlike SellAsync, an unknown partner here is a not-found error rather than a field
            // validation error.
            var partner = await db.Partners.AsNoTracking().FirstOrDefaultAsync(p => p.Id == pid)
                ?? throw ApiException.NotFound("Partner");
            partnerLevelId = partner.PriceLevelId;
        }
        var defaultLevelId = await db.Companies.Where(c => c.Id == companyId).Select(c => c.DefaultPriceLevelId).FirstOrDefaultAsync();
        var (level, _) = PriceLevels.Resolve(levels, partnerLevelId, defaultLevelId);

        var today = Today();
        var allRates = await VatRates.AllAsync(db);
        var rates = VatRates.At(allRates, today);
        // Uses the rate valid today when there is one; otherwise VatRates.ResolveOrLatest picks a
        // fallback rate, so search rows still show a percentage.
        decimal VatRateFor(string code) => VatRates.ResolveOrLatest(rates, allRates, code, today).Rate;

        var stock = db.StockItems.AsNoTracking().Where(s => s.IsActive);
        var services = db.ServiceItems.AsNoTracking().Where(s => s.IsActive);

        if (term.Length > 0)
        {
            // Only stock cards are matched on the normalized search key and EAN; services match on
            // code and name alone.
            var key = SearchText.Normalize(term);
            stock = stock.Where(s => s.Code.Contains(term) || s.Name.Contains(term) || s.SearchKey.Contains(key)
                                     || (s.Ean != null && s.Ean.Contains(term)));
            services = services.Where(s => s.Code.Contains(term) || s.Name.Contains(term));
        }

        // Each source is capped at the limit separately, and the merged list is capped again
        // below, so at most `limit` rows come back in total.
        var stockRows = await stock.OrderBy(s => s.Code).Take(limit).ToListAsync();
        var serviceRows = await services.OrderBy(s => s.Code).Take(limit).ToListAsync();

        // A match is exact only for a non-empty term equal to the trimmed value, ignoring case;
        // for example, a scanned EAN equal to the card's EAN.
        bool Exact(string? v) => term.Length > 0 && v is not null && string.Equals(v.Trim(), term, StringComparison.OrdinalIgnoreCase);

        var rows = stockRows.Select(c => new RetailItemDto(
                "Stock", c.Id, c.Code, c.Ean, c.Name, c.Unit, c.VatRateCode, VatRateFor(c.VatRateCode),
                PriceLevels.PriceFor(c, level), c.Quantity, Exact(c.Code) || Exact(c.Ean)))
            .Concat(serviceRows.Select(s => new RetailItemDto(
                "Service", s.Id, s.Code, null, s.Name, s.Unit, s.VatRateCode, VatRateFor(s.VatRateCode),
                Money.R2(s.UnitPrice), null, Exact(s.Code))))
            // presná zhoda kódu/EAN vždy hore; potom skladové položky pred službami, podľa kódu
            .OrderByDescending(x => x.Exact).ThenBy(x => x.Kind == "Stock" ? 0 : 1).ThenBy(x => x.Code, StringComparer.Ordinal)
            .Take(limit)
            .ToList();
        return rows;
    }

    /// <summary>
    /// Documents, registers and warehouses are each loaded with one batched query instead of one
    /// query per sale. Lookups that find nothing leave the related fields null.
    /// </summary>
    public static async Task<List<RetailSaleDto>> ToDtosAsync(AppDbContext db, IReadOnlyList<RetailSale> sales, bool includeLines)
    {
        // An empty input returns at once without touching the database.
        if (sales.Count == 0) return [];

        var docIds = sales.Where(s => s.DocumentId is not null).Select(s => s.DocumentId!.Value).ToList();
        var docsQ = db.Documents.AsNoTracking().Where(d => docIds.Contains(d.Id));
        // Document items are loaded only when lines are requested, because ToDto reads doc.Items
        // only in that case.
        if (includeLines) docsQ = docsQ.Include(d => d.Items);
        var docs = docIds.Count == 0 ? new Dictionary<Guid, Document>() : await docsQ.ToDictionaryAsync(d => d.Id);

        var registerIds = sales.Select(s => s.CashRegisterId).Distinct().ToList();
        var registers = await db.CashRegisters.AsNoTracking().Where(r => registerIds.Contains(r.Id)).ToDictionaryAsync(r => r.Id);

        var warehouseIds = sales.Where(s => s.WarehouseId is not null).Select(s => s.WarehouseId!.Value).Distinct().ToList();
        var warehouses = warehouseIds.Count == 0
            ? new Dictionary<Guid, Warehouse>()
            : await db.Warehouses.AsNoTracking().Where(w => warehouseIds.Contains(w.Id)).ToDictionaryAsync(w => w.Id);

        return [.. sales.Select(s => ToDto(
            s,
            s.DocumentId is { } d ? docs.GetValueOrDefault(d) : null,
            registers.GetValueOrDefault(s.CashRegisterId),
            s.WarehouseId is { } w ? warehouses.GetValueOrDefault(w) : null,
            includeLines))];
    }

    /// <summary>Pomenovania spôsobov platby pre UI (Pohoda: „Hotovost" / „Platební karta" / „Stravenka").</summary>
    public static readonly IReadOnlyDictionary<RetailPaymentKind, string> PaymentLabels =
        new Dictionary<RetailPaymentKind, string>
        {
            [RetailPaymentKind.Cash] = "Hotovosť",
            [RetailPaymentKind.Card] = "Platobná karta",
            [RetailPaymentKind.MealVoucher] = "Stravný lístok",
        };

    /// <summary>
    /// Cancellation and the journal link are read from the linked document, not stored on the sale.
    /// Lines and the VAT summary stay empty when lines were not requested or the document is
    /// missing.
    /// </summary>
    public static RetailSaleDto ToDto(RetailSale s, Document? doc, CashRegister? register, Warehouse? warehouse, bool includeLines) => new(
        Id: s.Id, Number: s.Number, Date: s.Date, SoldAt: s.SoldAt,
        CashRegisterId: s.CashRegisterId, CashRegisterCode: register?.Code, CashRegisterName: register?.Name,
        WarehouseId: s.WarehouseId, WarehouseCode: warehouse?.Code,
        PartnerId: s.PartnerId, PartnerName: s.PartnerName,
        DocumentId: s.DocumentId, DocumentStatus: doc?.Status,
        IsCancelled: doc?.Status == DocumentStatus.Cancelled,
        JournalEntryId: doc?.JournalEntryId,
        StockMovementId: s.StockMovementId, StockMovementNumber: s.StockMovementNumber,
        PriceLevelId: s.PriceLevelId,
        PaymentKind: s.PaymentKind, Received: s.Received, Change: s.Change,
        DiscountPercent: s.DiscountPercent, TotalNet: s.TotalNet, TotalVat: s.TotalVat,
        Rounding: s.Rounding, TotalGross: s.TotalGross, LineCount: s.LineCount,
        EkasaRegisterId: s.EkasaRegisterId, EkasaReceiptId: s.EkasaReceiptId,
        Note: s.Note, SoldBy: s.SoldBy,
        PdfUrl: $"/api/retail/sales/{s.Id}/pdf",
        Lines: includeLines && doc is not null
            ? [.. doc.Items.OrderBy(i => i.LineNo).Select(i => new RetailSaleLineDto(
                i.LineNo, i.Description, i.Quantity, i.Unit, i.UnitPrice, i.DiscountPercent,
                i.VatRateCode, i.VatRate, i.Net, i.Vat, i.Gross, i.StockItemId))]
            : [],
        VatSummary: includeLines && doc is not null ? DocumentMapping.VatSummary(doc) : [],
        PostingWarning: null);

    // ------------------------------------------------------------------ denný prehľad

    /// <summary>
    /// Denný prehľad tržieb: nestornované predajky v danom dni (voliteľne len v jednej pokladnici),
    /// rozdelené podľa spôsobu platby + súčty po sadzbách DPH.
    /// </summary>
    public static async Task<RetailDailySummaryDto> DailySummaryAsync(AppDbContext db, DateOnly date, Guid? cashRegisterId)
    {
        // Sales are ordered by SoldAt, so the first and last live sales in the result are the
        // day's earliest and latest.
        var q = db.RetailSales.AsNoTracking().Where(x => x.Date == date);
        if (cashRegisterId is { } rid) q = q.Where(x => x.CashRegisterId == rid);
        var sales = await q.OrderBy(x => x.SoldAt).ToListAsync();

        var docIds = sales.Where(s => s.DocumentId is not null).Select(s => s.DocumentId!.Value).ToList();
        var docs = docIds.Count == 0
            ? new Dictionary<Guid, Document>()
            : await db.Documents.AsNoTracking().Include(d => d.Items)
                .Where(d => docIds.Contains(d.Id)).ToDictionaryAsync(d => d.Id);

        // `&&` binds tighter than `||`. A sale is live if its document is not cancelled, which
        // includes a document that was not found, or if it has no document at all.
        var live = sales.Where(s => s is
        {
            DocumentId: { } did
        } && docs.GetValueOrDefault(did)?.Status != DocumentStatus.Cancelled || s.DocumentId is null).ToList();

        // Every payment kind appears in the list, with zero count and total when it had no sales
        // that day.
        var byPayment = Enum.GetValues<RetailPaymentKind>().Select(k => new RetailPaymentSummaryDto(
            k, live.Count(s => s.PaymentKind == k),
            Money.R2(live.Where(s => s.PaymentKind == k).Sum(s => s.TotalGross)))).ToList();

        // súčty DPH po sadzbách: položky nestornovaných predajok; Net/Vat/Gross z kanonického Document.Items
        var byVat = live.Where(s => s.DocumentId is not null)
            .Select(s => docs.GetValueOrDefault(s.DocumentId!.Value)).Where(d => d is not null)
            .SelectMany(d => d!.Items)
            .GroupBy(i => new { i.VatRateCode, i.VatRate })
            .Select(grp => new VatLineDto(grp.Key.VatRateCode, grp.Key.VatRate,
                Money.R2(grp.Sum(i => i.Net)),
                Money.R2(grp.Sum(i => i.Vat)),
                Money.R2(grp.Sum(i => i.Gross))))
            .OrderByDescending(v => v.Rate).ToList();

        // Received and change are summed over cash sales only; for other kinds Settle stores the
        // total as received and zero change.
        var cash = live.Where(s => s.PaymentKind == RetailPaymentKind.Cash).ToList();

        // The cancelled count is all sales minus live ones. The posted count covers live sales
        // whose document has a journal entry.
        return new RetailDailySummaryDto(
            date, cashRegisterId, live.Count, sales.Count - live.Count,
            live.Count(s => s.DocumentId is { } did && docs.GetValueOrDefault(did)?.JournalEntryId is not null),
            Money.R2(live.Sum(s => s.TotalNet)), Money.R2(live.Sum(s => s.TotalVat)),
            Money.R2(live.Sum(s => s.Rounding)), Money.R2(live.Sum(s => s.TotalGross)),
            Money.R2(cash.Sum(s => s.Received)), Money.R2(cash.Sum(s => s.Change)),
            byPayment, byVat, live.FirstOrDefault()?.SoldAt, live.LastOrDefault()?.SoldAt);
    }
}
