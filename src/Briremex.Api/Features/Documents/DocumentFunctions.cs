/*
 * Static helpers that carry out actions on documents through the EF Core context and
 * DocumentService: loading a document with its items and payments, building its DTO, recording a
 * payment as a posted cash document or as a matched bank statement line, posting documents in
 * bulk, creating stock movements, copying documents and reversing payments. MoneyIn sets the
 * direction of money for a document type; from it follow the cash document type, the sign of a
 * bank line and the type of a stock movement. The bulk and per-partner loops catch ApiException,
 * call RollbackAsync to drop the failed row's tracked changes, record the failure and go on with
 * the next row, so a later SaveChanges does not save the failed row's half-done state.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Documents;

public static class DocumentFunctions
{
    /// <summary>
    /// Loads the document with Items and Payments eagerly and throws NotFound when no row has the
    /// id; FullDtoAsync and the payment methods read both collections, so they expect a document
    /// loaded this way.
    /// </summary>
    public static async Task<Document> LoadAsync(Data.AppDbContext db, Guid id) =>
    await db.Documents.Include(x => x.Items).Include(x => x.Payments).FirstOrDefaultAsync(x => x.Id == id) ?? throw ApiException.NotFound("Doklad");

    // Úplné DTO pre frontend – pri preddavkovej faktúre aj doklady, ktoré ju odpočítali
    // (a koľko sa tak vyrovnalo), pri faktúre odpočítané zálohy.
    public static async Task<DocumentDto> FullDtoAsync(Data.AppDbContext db, Document d)
    {
        if (DocumentService.IsProforma(d.Type))
        {
            // For a proforma the mapper gets the documents that deducted it; with none the sum is
            // 0, so deductedAmount is 0 rather than null.
            var deducted = await DocumentService.DeductingDocumentsAsync(db, d.Id);
            decimal? deductedAmount = Money.R2(deducted.Sum(x => x.Amount));
            return DocumentMapping.ToDto(d, true, deductedAmount, null, deducted);
        }
        // The deducted advances are queried only when some item points to an advance document;
        // otherwise the mapper gets null and no query runs.
        var deductions = d.Items.Any(i => i.AdvanceDocumentId != null) ? await DocumentService.DeductedAdvancesAsync(db, d) : null;
        return DocumentMapping.ToDto(d, deductedAdvances: deductions);
    }

    // Uhradiť funkciou „Uhradiť" možno iba faktúru, preddavkovú faktúru a dobropis.
    public static bool IsPayableByFunction(DocumentType t) => t is
        DocumentType.IssuedInvoice or DocumentType.IssuedProforma or DocumentType.IssuedCreditNote or
        DocumentType.ReceivedInvoice or DocumentType.ReceivedProforma or DocumentType.ReceivedCreditNote;

    // Pri dobropise tečú peniaze opačne ako pri faktúre: prichádzajú pri vystavenej
    // faktúre a pri prijatom dobropise.
    private static bool IsCreditNote(DocumentType t) => t is DocumentType.IssuedCreditNote or DocumentType.ReceivedCreditNote;
    /// <summary>
    /// Issued XOR credit note: IssuedInvoice gives true != false, so true; ReceivedCreditNote gives
    /// false != true, so true; IssuedCreditNote gives true != true, so false; ReceivedInvoice gives
    /// false.
    /// </summary>
    public static bool MoneyIn(DocumentType t) => DocumentService.IsIssued(t) != IsCreditNote(t);

    /// <summary>
    /// Shared guard for both payment methods, run before any database work: the type is checked
    /// first, then the status, and only Draft and Cancelled are refused among statuses.
    /// </summary>
    private static void EnsurePayable(Document inv)
    {
        if (!IsPayableByFunction(inv.Type))
            throw ApiException.BadRequest("Uhradiť možno iba faktúru, preddavkovú faktúru alebo dobropis.");
        if (inv.Status is DocumentStatus.Draft or DocumentStatus.Cancelled)
            throw ApiException.Conflict("Úhradu možno zaevidovať iba k vystavenému alebo zaúčtovanému dokladu.");
    }

    // Zahodí neuložené zmeny: pridané entity sa odpoja, zmenené a zmazané sa
    // znovu načítajú z databázy.
    public static async Task RollbackAsync(Data.AppDbContext db)
    {
        // Added entries are detached first; ToList takes a snapshot, so changing entry states does
        // not change the sequence being looped over.
        foreach (var e in db.ChangeTracker.Entries().Where(e => e.State == EntityState.Added).ToList())
            e.State = EntityState.Detached;
        // ReloadAsync overwrites the entity with database values and resets its state, so later
        // SaveChanges calls do not write these changes.
        foreach (var e in db.ChangeTracker.Entries().Where(e => e.State is EntityState.Modified or EntityState.Deleted).ToList())
            await e.ReloadAsync();
    }

    // Hotovostná úhrada: vystaví príjmový alebo výdavkový pokladničný doklad s jednou
    // položkou na sumu úhrady v pokladnici v mene dokladu a zaúčtuje ho. Pri chybe sa
    // neuložené zmeny vrátia a pokladničný doklad sa zmaže.
    public static async Task<Document> PayByCashAsync(Data.AppDbContext db, DocumentService svc, Document inv, PayByCashInput input)
    {
        EnsurePayable(inv);
        if (input.Amount <= 0) throw ApiException.BadRequest("Suma úhrady musí byť väčšia ako 0.");
        // When no posting rule exists for the document type, an empty rule is used, and the
        // counter account is derived from it.
        var rule = await db.PostingRules.FirstOrDefaultAsync(r => r.DocumentType == inv.Type) ?? new();
        var counter = DocumentService.PaymentCounterAccount(inv.Type, rule);
        // Money coming in gives a cash receipt, money going out a cash expense, per the MoneyIn
        // table above.
        var payType = MoneyIn(inv.Type) ? DocumentType.CashReceipt : DocumentType.CashExpense;
        var text = string.IsNullOrWhiteSpace(input.Text) ? "Úhrada faktúry č. " + inv.Number : input.Text.Trim();
        // An explicit register must exist; otherwise the active register marked default is taken
        // first, then the lowest code. When no active register exists, register is null and the
        // cash document gets a null register id.
        var register = input.CashRegisterId is { } registerId
            ? await db.CashRegisters.FindAsync(registerId) ?? throw ApiException.NotFound("Pokladnica")
            : await db.CashRegisters.Where(r => r.IsActive).OrderByDescending(r => r.IsDefault).ThenBy(r => r.Code).FirstOrDefaultAsync();
        // Both checks apply only to a register that was found; an explicitly chosen register can
        // be inactive and is refused here.
        if (register != null && !register.IsActive)
            throw ApiException.BadRequest("Pokladnica " + register.Code + " je neaktívna.");
        if (register != null && register.Currency != inv.Currency)
            throw ApiException.BadRequest($"Pokladnica {register.Code} je v mene {register.Currency}, doklad je v mene {inv.Currency} – vyberte pokladnicu v mene dokladu.");
        // The cash document has one line with quantity 1, the rounded amount as unit price, VAT
        // rate code "0", discount 0 and the counter account. Every date field is the payment date,
        // and the symbols, currency and rate come from the paid document.
        var cash = await svc.CreateAsync(new DocumentInput(
            payType, null, inv.PartnerId, input.Date, null, input.Date, input.Date,
            inv.Currency, inv.ExchangeRate, inv.VariableSymbol, inv.ConstantSymbol, inv.SpecificSymbol, inv.OrderNumber,
            null, null, null, PaymentMethod.Cash,
            [new DocumentItemDto(null, 1, text, 1m, "ks", Money.R2(input.Amount), "0", 0m, counter, null, null, null, null, null, "V", null)],
            null, null, null, false, null, null, null, input.SeriesCode, null, false, false, register?.Id,
            null, false, null, null, null, null, null, null, null, null, false));
        // The link back to the paid document is set on the tracked entity after creation, before
        // posting.
        cash.PaysDocumentId = inv.Id; cash.PaysDocumentNumber = inv.Number;
        try { await svc.PostAsync(cash, false); }
        catch
        {
            // On failure the unsaved changes are reverted first, then the cash document is removed
            // and the removal saved; the bare throw passes the original exception on to the
            // caller.
            await RollbackAsync(db);
            db.Documents.Remove(cash);
            await db.SaveChangesAsync();
            throw;
        }
        return cash;
    }

    // Bankovou úhradou: pridá spárovaný riadok do existujúceho nezaúčtovaného výpisu,
    // alebo založí nový výpis zvoleného (inak predvoleného) bankového účtu. Výpis sa
    // nezaúčtováva. Suma sa prepočíta do meny účtu – cez EUR kurzom dokladu a pri účte
    // v cudzej mene kurzom z kurzového lístka k dátumu úhrady.
    public static async Task<(BankStatement? statement, BankLine line, bool createdStatement)> PayByBankLineAsync(
        Data.AppDbContext db, DocumentService svc, Document inv, PayByBankLineInput input, Guid companyId)
    {
        EnsurePayable(inv);
        if (input.Amount <= 0) throw ApiException.BadRequest("Suma úhrady musí byť väčšia ako 0.");
        // The payment date must fall in an open period even when the line goes into an existing
        // statement.
        await svc.EnsureOpenPeriodAsync(input.Date);

        var createdStatement = false;
        BankStatement st;
        if (input.StatementId != null)
        {
            st = await db.BankStatements.Include(s => s.Lines).FirstOrDefaultAsync(s => s.Id == input.StatementId.Value) ?? throw ApiException.NotFound("Bankový výpis");
            // Lines can be added only to a statement that is not Posted.
            if (st.Status == BankStatementStatus.Posted) throw ApiException.Conflict("Výpis je už zaúčtovaný – riadok doň nemožno pridať.");
        }
        else
        {
            // An explicit account must exist; otherwise the default account is taken, then the
            // lowest SequenceNo; with no account at all the request fails.
            var acc = input.BankAccountId != null
                ? await db.BankAccounts.FindAsync(input.BankAccountId.Value) ?? throw ApiException.NotFound("Bankový účet")
                : (await db.BankAccounts.OrderByDescending(a => a.IsDefault).ThenBy(a => a.SequenceNo).FirstOrDefaultAsync()) ?? throw ApiException.BadRequest("Nie je založený žiadny bankový účet.");
            // A new statement takes the later of the payment date and today: a payment dated last
            // month still goes onto a statement dated today.
            var date = input.Date > DateOnly.FromDateTime(DateTime.Today) ? input.Date : DateOnly.FromDateTime(DateTime.Today);
            await svc.EnsureOpenPeriodAsync(date); // nový výpis sa nezakladá do uzavretého obdobia
            var number = await Bank.StatementNumbering.NextAsync(db, acc, date);
            // The opening balance continues from the closing balance of the latest statement of
            // this account on or before that date, taking the highest number on the same day; with
            // no earlier statement, from the account's opening balance.
            var last = await db.BankStatements.Where(s => s.BankAccountId == acc.Id && s.StatementDate <= date)
                .OrderByDescending(s => s.StatementDate).ThenByDescending(s => s.Number).FirstOrDefaultAsync();
            st = new BankStatement
            {
                CompanyId = companyId, BankAccountId = acc.Id, StatementDate = date, Number = number,
                OpeningBalance = last?.ClosingBalance ?? acc.OpeningBalance,
            };
            // Closing starts equal to opening and is raised or lowered by the line amount further
            // down.
            st.ClosingBalance = st.OpeningBalance;
            db.BankStatements.Add(st);
            createdStatement = true;
        }

        // The account is read from the statement, so with an explicit StatementId the currency
        // comes from that statement's account, not from BankAccountId.
        var account = await db.BankAccounts.FindAsync(st.BankAccountId) ?? throw ApiException.NotFound("Bankový účet");
        decimal amount;
        if (account.Currency == inv.Currency)
        {
            amount = Money.R2(input.Amount);
        }
        else
        {
            // Conversion always goes through EUR with the document's own rate, e.g. a USD invoice
            // paid from a CZK account becomes EUR by the invoice rate and then CZK by the rate for
            // the payment date.
            var eurInv = Money.ToEur(Money.R2(input.Amount), inv.Currency, inv.ExchangeRate);
            if (account.Currency == "EUR")
            {
                amount = eurInv;
            }
            else
            {
                // účet v cudzej mene: prepočet z EUR kurzom z kurzového lístka k dátumu úhrady
                var rate = await Bank.BankLineRates.RateForAsync(db, account.Currency, input.Date)
                    ?? throw ApiException.BadRequest($"Chýba kurz {account.Currency} k {input.Date:d. M. yyyy} – doplňte kurzový lístok (Číselník → Kurzový lístok).");
                amount = Money.R2(eurInv * rate);
            }
        }

        // The counterparty IBAN comes from the partner record with spaces removed, or null when
        // there is no partner.
        var partnerIban = inv.PartnerId is { } pid ? (await db.Partners.FindAsync(pid))?.Iban : null;
        var line = new BankLine
        {
            BankStatementId = st.Id, LineNo = st.Lines.Count == 0 ? 1 : st.Lines.Max(l => l.LineNo) + 1,
            Date = input.Date, Amount = MoneyIn(inv.Type) ? amount : -amount,
            CounterpartyName = inv.PartnerName, CounterpartyIban = partnerIban?.Replace(" ", ""),
            VariableSymbol = inv.VariableSymbol, ConstantSymbol = inv.ConstantSymbol, SpecificSymbol = inv.SpecificSymbol,
            Message = "Úhrada " + inv.Number, MatchedDocumentId = inv.Id, MatchedDocumentNumber = inv.Number,
            Status = BankLineStatus.Matched,
        };
        st.Lines.Add(line);
        // For an existing, already tracked statement the new line is marked Added explicitly; a
        // new statement is added together with its lines.
        if (!createdStatement) db.Entry(line).State = EntityState.Added; // pri novom výpise sa riadok pridá spolu s ním
        await Bank.BankLineRates.ApplyAsync(db, account, line);
        // The closing balance moves by the signed line amount, so an outgoing payment lowers it.
        st.ClosingBalance = Money.R2(st.ClosingBalance + line.Amount);
        // A single save writes the statement (when new), the line and the new balance.
        await db.SaveChangesAsync();
        return (st, line, createdStatement);
    }

    // Hromadné zaúčtovanie vybraných dokladov: pri chybe sa zmeny vrátia a pokračuje sa ďalším dokladom. Nezaúčtovateľné doklady (preddavkové faktúry, obchodné doklady, stornované, počiatočné saldokonto, už zaúčtované, rozpracované) sa preskakujú.
    public static async Task<BulkPostResult> BulkPostAsync(Data.AppDbContext db, DocumentService svc, IEnumerable<Guid> ids)
    {
        // The three lists collect posted, skipped and failed rows; each id gets at most one row
        // because ids are made distinct first.
        var result = new BulkPostResult([], [], []);
        foreach (var id in ids.Distinct())
        {
            var d = await db.Documents.Include(x => x.Items).Include(x => x.Payments).FirstOrDefaultAsync(x => x.Id == id);
            // An id with no document is reported as failed with "?" in place of a number.
            if (d == null) { result.Failed.Add(new BulkRowResult(id, "?", "Doklad neexistuje.")); continue; }
            // The first matching reason wins, e.g. a cancelled proforma is reported as a proforma,
            // not as cancelled.
            var skip = DocumentService.IsProforma(d.Type)
                       ? "preddavková faktúra sa nezapisuje do EUD – účtuje sa až jej úhrada"
                       : DocumentService.IsCommercial(d.Type) ? "obchodný doklad sa neúčtuje"
                       : d.Status == DocumentStatus.Cancelled ? "stornovaný doklad"
                       : d.IsOpeningItem ? "počiatočné saldokonto – príznak Neúčtovať"
                       : (d.Status is DocumentStatus.Posted or DocumentStatus.Paid) ? "už je zapísaný v EUD"
                       : d.Status == DocumentStatus.Draft ? "rozpracovaný doklad – najprv ho vystavte" : null;
            if (skip != null) { result.Skipped.Add(new BulkRowResult(d.Id, d.Number, skip)); continue; }
            try
            {
                // Posting is followed by Szcp.AfterPostAsync; a row counts as posted only when
                // both finish.
                await svc.PostAsync(d);
                await Szcp.AfterPostAsync(db, d);
                result.Posted.Add(new BulkRowResult(d.Id, d.Number, null));
            }
            catch (ApiException ex)
            {
                await RollbackAsync(db);
                result.Failed.Add(new BulkRowResult(d.Id, d.Number, ex.Detail ?? ex.Title));
            }
        }
        return result;
    }

    // Hromadné „Vytvoriť skladové pohyby“ z vybraných dokladov. Pri chybe sa
    // zmeny vrátia a pokračuje sa ďalším dokladom.
    public static async Task<BulkStockMovementResult> CreateStockMovementsAsync(Data.AppDbContext db, DocumentService svc, IEnumerable<Guid> ids, Guid companyId)
    {
        var result = new BulkStockMovementResult([], [], []);
        // The warehouse is chosen once for the whole batch, the default one first, then the lowest
        // code; with no warehouse the call fails before any document is looked at.
        var wh = (await db.Warehouses.OrderByDescending(w => w.IsDefault).ThenBy(w => w.Code).FirstOrDefaultAsync()) ?? throw ApiException.BadRequest("Nie je založený žiadny sklad.");
        foreach (var id in ids.Distinct())
        {
            var d = await db.Documents.Include(x => x.Items).FirstOrDefaultAsync(x => x.Id == id);
            if (d == null) { result.Failed.Add(new BulkRowResult(id, "?", "Doklad neexistuje.")); continue; }
            if (d.Type is not (DocumentType.IssuedInvoice or DocumentType.IssuedCreditNote
                or DocumentType.ReceivedInvoice or DocumentType.ReceivedCreditNote
                or DocumentType.CashReceipt or DocumentType.CashExpense))
            { result.Skipped.Add(new BulkRowResult(d.Id, d.Number, "pohyby sa tvoria iba z faktúr, dobropisov a pokladničných dokladov")); continue; }
            if (d.Status is DocumentStatus.Draft or DocumentStatus.Cancelled)
            { result.Skipped.Add(new BulkRowResult(d.Id, d.Number, d.Status == DocumentStatus.Draft ? "rozpracovaný doklad – najprv ho vystavte" : "stornovaný doklad")); continue; }
            // A document that already has any stock movement is skipped, and the message names
            // that movement's number.
            var existing = await db.StockMovements.Where(m => m.DocumentId == d.Id).Select(m => m.Number).FirstOrDefaultAsync();
            if (existing != null) { result.Skipped.Add(new BulkRowResult(d.Id, d.Number, $"pohyb už existuje ({existing})")); continue; }

            // Stock cards are loaded for distinct items that are not advance deductions, so lines
            // reusing one card cost one lookup.
            var stockIds = d.Items.Where(i => i.StockItemId != null && i.AdvanceDocumentId == null).Select(i => i.StockItemId!.Value).Distinct().ToList();
            var cards = await db.StockItems.Where(s => stockIds.Contains(s.Id)).ToDictionaryAsync(s => s.Id);
            // Only lines with a found card that is not a Service, not an advance deduction and
            // with a non-zero quantity are kept, in document line order; the non-zero quantity
            // also keeps the division below from hitting zero.
            var lines = d.Items.Where(i => i.StockItemId != null && cards.TryGetValue(i.StockItemId.Value, out var s) && s.Kind != StockItemKind.Service
                                           && i.AdvanceDocumentId == null && i.Quantity != 0).OrderBy(i => i.LineNo).ToList();
            if (lines.Count == 0) { result.Skipped.Add(new BulkRowResult(d.Id, d.Number, "doklad nemá položky so skladovou kartou")); continue; }

            // Money in means goods go out: an issued invoice or a received credit note gives an
            // Issue, while a received invoice or an issued credit note gives a Receipt.
            // InvoiceNumber is set only for receipts, from the external number or else the
            // document number.
            var moneyIn = MoneyIn(d.Type);
            var m = new StockMovement
            {
                CompanyId = companyId, Type = moneyIn ? StockMovementType.Issue : StockMovementType.Receipt,
                WarehouseId = wh.Id, Date = d.DeliveryDate ?? d.IssueDate, PartnerId = d.PartnerId, PartnerName = d.PartnerName,
                DocumentId = d.Id, DocumentNumber = d.Number, Note = moneyIn ? "Vyskladnenie k dokladu " + d.Number : "Príjem k dokladu " + d.Number,
                InvoiceNumber = moneyIn ? null : (d.ExternalNumber ?? d.Number),
            };
            var lineNo = 0;
            foreach (var l in lines)
            {
                // Quantities are taken as absolute values, so negative credit-note lines become
                // positive movement quantities.
                var qty = Math.Abs(l.Quantity);
                // výdaj a príjem k vystavenému dobropisu idú v priemernej skladovej cene, ostatný príjem v cene z dokladu prepočítanej do EUR.
                var unit = moneyIn || d.Type == DocumentType.IssuedCreditNote ? cards[l.StockItemId!.Value].AvgPrice
                    : Math.Round(Money.ToEur(Math.Abs(l.Net), d.Currency, d.ExchangeRate) / qty, 4);
                // Movement lines are renumbered from 1, independent of the document's line
                // numbers.
                m.Lines.Add(new StockMovementLine { StockMovementId = m.Id, LineNo = ++lineNo, StockItemId = l.StockItemId!.Value, Quantity = qty, UnitPrice = unit });
            }
            try
            {
                // The number comes from the stock issue or stock receipt series for the year of
                // the movement date, inside the try so a numbering error is reported per document.
                m.Number = await svc.NextNumberAsync(moneyIn ? DocumentType.StockIssue : DocumentType.StockReceipt, m.Date.Year);
                db.StockMovements.Add(m);
                // The movement is posted before the save, and the TotalValue reported afterwards
                // is read once posting has run.
                await StockEndpoints.PostMovement(m, db, svc);
                await db.SaveChangesAsync();
                result.Created.Add(new StockMovementCreated(d.Id, d.Number, m.Id, m.Number, m.Type, m.TotalValue));
            }
            catch (ApiException ex)
            {
                await RollbackAsync(db);
                result.Failed.Add(new BulkRowResult(d.Id, d.Number, ex.Detail ?? ex.Title));
            }
        }
        return result;
    }

    // Kód číselného radu dokladu podľa prefixu jeho čísla. Rozpoznáva sa najdlhší prefix
    // (pri zhode novší rok); rad bez kódu sa vráti svojím prefixom.
    public static async Task<string?> SeriesCodeOfAsync(Data.AppDbContext db, Document d)
    {
        // Series of this type with a non-empty prefix are filtered in memory by the document
        // number; e.g. prefixes "FV" and "FV2" with number "FV20001" pick "FV2", and equal
        // prefixes pick the newer year. With no match the result is null.
        var series = (await db.NumberSeries.Where(s => s.DocumentType == d.Type && s.Prefix != "").ToListAsync())
            .Where(s => d.Number.StartsWith(s.Prefix)).OrderByDescending(s => s.Prefix.Length).ThenByDescending(s => s.Year).FirstOrDefault();
        return series == null ? null : series.Code != "" ? series.Code : series.Prefix;
    }

    // Aktívny kód série "code" pre daný typ dokladu a rok – zhoda s kódom alebo pri rade
    // bez kódu s prefixom. null = taký rad nie je, použije sa predvolený.
    private static async Task<string?> UsableSeriesAsync(Data.AppDbContext db, DocumentType type, int year, string? code)
    {
        if (string.IsNullOrWhiteSpace(code)) return null;
        // The code is trimmed and upper-cased, e.g. " fa " becomes "FA", and is compared in that
        // form.
        var c = code.Trim().ToUpperInvariant();
        // Only an active series of the same type and year counts, matched by code or, for a series
        // without a code, by prefix; otherwise null sends creation to the default series.
        return await db.NumberSeries.AnyAsync(x => x.DocumentType == type && x.Year == year && x.IsActive && (x.Code == c || (x.Code == "" && x.Prefix == c))) ? c : null;
    }

    // Vstup pre kópiu dokladu k zadanému dátumu: prenesie menu, kurz, symboly (okrem
    // variabilného), texty, spôsob úhrady, položky, dodací list, zmluvu a prepravu.
    // "seriesCode == null" = predvolený číselný rad.
    public static DocumentInput CopyInput(Document src, Guid? partnerId, DateOnly date, string? seriesCode) => new(
        src.Type, null, partnerId, date, null, date, date, src.Currency,
        src.ExchangeRate, null, src.ConstantSymbol, src.SpecificSymbol,
        src.OrderNumber, src.Note, src.TextAbove, src.TextBelow,
        src.PaymentMethod,
        src.Items.OrderBy(i => i.LineNo).Select(i => new DocumentItemDto(null, i.LineNo, i.Description, i.Quantity, i.Unit,
            i.UnitPrice, i.VatRateCode, i.DiscountPercent, i.AccountNumber, null, null, null, i.StockItemId, null,
            // druh riadku súhrnu DPH sa prenáša iba pri tom istom partnerovi
            partnerId == src.PartnerId ? Features.Vat.VatSumTypes.CopyCode(i.VatSumType, src.Type, i.VatRate) : null, i.CustomsCode)).ToList(),
        src.DeliveryNoteNumber, src.ContractNumber, src.Transport,
        src.VatOnPayment, DocumentService.IsReceivedSide(src.Type) ? date : null,
        null, src.SupplierIban,
        seriesCode,
        null, false, false, null, null, false, null, null, null, null, null, null, null, null, false);

    // Vytvorí kópiu posledného vytvoreného dokladu rovnakého typu na aktuálny dátum.
    public static async Task<Document> CopyLastAsync(Data.AppDbContext db, DocumentService svc, DocumentType type, string? seriesCode)
    {
        // The source is the latest by CreatedAt, with the higher number first on equal times.
        var src = await db.Documents.Include(x => x.Items).Where(x => x.Type == type)
            .OrderByDescending(x => x.CreatedAt).ThenByDescending(x => x.Number).FirstOrDefaultAsync() ?? throw ApiException.NotFound("Doklad tohto typu");
        var today = DateOnly.FromDateTime(DateTime.Today);
        // An explicit seriesCode takes priority over the source's series even when it is not
        // usable this year; in that case the copy goes to the default series rather than to the
        // source's.
        var code = await UsableSeriesAsync(db, type, today.Year, seriesCode ?? await SeriesCodeOfAsync(db, src));
        return await svc.CreateAsync(CopyInput(src, src.PartnerId, today, code));
    }

    // Hromadná kópia jedného dokladu pre viacerých partnerov; pri "Post" sa kópie aj vystavia
    // a zaúčtujú. Chyba pri jednom partnerovi vráti jeho zmeny a pokračuje sa ďalším.
    public static async Task<CopyForPartnersResult> CopyForPartnersAsync(Data.AppDbContext db, DocumentService svc, Document src, CopyForPartnersInput input)
    {
        if (src.Status == DocumentStatus.Cancelled) throw ApiException.Conflict("Stornovaný doklad nemožno kopírovať.");
        // vybraní partneri v poradí výberu, pri „Všetci aktívni" podľa kódu a názvu.
        List<Partner> partners;
        // Partners chosen one by one keep their order of selection; unknown ids are dropped
        // without an error, so a list of only unknown ids ends in the empty-list error.
        if (input.All)
            partners = await db.Partners.Where(p => p.IsActive).OrderBy(p => p.Code).ThenBy(p => p.Name).ToListAsync();
        else
        {
            var ids = input.PartnerIds.Distinct().ToList();
            var found = await db.Partners.Where(p => ids.Contains(p.Id)).ToDictionaryAsync(p => p.Id);
            partners = [.. ids.Where(found.ContainsKey).Select(i => found[i])];
        }
        if (partners.Count == 0) throw ApiException.BadRequest("Vyberte aspoň jedného partnera.");

        var today = DateOnly.FromDateTime(DateTime.Today);
        // The series is resolved once against today's year and used for every copy.
        var code = await UsableSeriesAsync(db, src.Type, today.Year, await SeriesCodeOfAsync(db, src));
        var result = new CopyForPartnersResult([], []);
        foreach (var p in partners)
        {
            // copy stays null until CreateAsync returns, so the cleanup removes a document only
            // when one was actually created.
            Document? copy = null;
            try
            {
                copy = await svc.CreateAsync(CopyInput(src, p.Id, today, code));
                if (input.Post)
                {
                    // With Post every copy is issued, but only copies that are not proforma or
                    // commercial documents are also posted and passed to Szcp.AfterPostAsync; the
                    // reported status shows which happened.
                    await svc.IssueAsync(copy);
                    // preddavkové faktúry a obchodné doklady sa nezaúčtovávajú
                    if (!DocumentService.IsProforma(copy.Type) && !DocumentService.IsCommercial(copy.Type))
                    {
                        await svc.PostAsync(copy, false);
                        await Szcp.AfterPostAsync(db, copy);
                    }
                }
                result.Created.Add(new CopyForPartnerRow(copy.Id, copy.Number, p.Id, p.Name, copy.Status, null));
            }
            catch (ApiException ex)
            {
                await RollbackAsync(db);
                if (copy != null)
                {
                    db.Documents.Remove(copy);
                    await db.SaveChangesAsync();
                }
                result.Failed.Add(new CopyForPartnerRow(null, null, p.Id, p.Name, null, ex.Detail ?? ex.Title));
            }
        }
        return result;
    }

    // Storno úhrady: ak úhradu vytvoril pokladničný doklad, ten sa stornuje, inak sa k jej
    // účtovným zápisom vytvoria opačné zápisy. Úhrada sa odstráni a stav dokladu sa prepočíta.
    public static async Task<Document> ReversePaymentAsync(Data.AppDbContext db, DocumentService svc, Document doc, Guid paymentId, DateOnly date)
    {
        // The payment must be in the document's loaded Payments collection.
        var pay = doc.Payments.FirstOrDefault(p => p.Id == paymentId) ?? throw ApiException.NotFound("Úhrada");
        if (doc.Status == DocumentStatus.Cancelled) throw ApiException.Conflict("Doklad je stornovaný.");
        if (DocumentService.IsProforma(doc.Type)) DocumentService.EnsureNotVatLocked(doc);
        // storno ide do obdobia, kam spadá jeho dátum; obdobie DPH úhrady musí byť otvorené.
        await svc.EnsureOpenPeriodAsync(date);
        await svc.EnsurePaymentVatPeriodOpenAsync(doc, pay.Date);
        // pri storne k inému dátumu a zaúčtovanej úhrade musí byť otvorené aj obdobie DPH dátumu storna.
        if (date != pay.Date && (pay.JournalEntryId ?? pay.VatEntryId) is not null)
            await svc.EnsurePaymentVatPeriodOpenAsync(doc, date);
        if (pay.PayingDocumentId is { } cashId)
        {
            var cash = await db.Documents.Include(x => x.Items).Include(x => x.Payments).FirstOrDefaultAsync(x => x.Id == cashId);
            // A missing or already cancelled cash document is left as it is, and the payment is
            // still removed below.
            if (cash != null && cash.Status != DocumentStatus.Cancelled) await svc.CancelAsync(cash, date);
        }
        else
        {
            // The journal entry and the VAT entry are handled in turn, each only when set; an
            // entry id whose entry is not found gets no reversal.
            foreach (var entryId in new[] { pay.JournalEntryId, pay.VatEntryId }.Where(x => x != null).Select(x => x!.Value))
            {
                var original = await db.JournalEntries.Include(j => j.Lines).FirstOrDefaultAsync(j => j.Id == entryId);
                if (original != null)
                {
                    if (original.IsLocked) throw ApiException.Conflict("Úhrada je v uzavretom období, storno nie je možné.");
                    // opačný zápis: strany MD a D sa vymenia
                    var lines = original.Lines.OrderBy(l => l.LineNo).Select(l => DocumentService.Line(l.AccountNumber, l.Credit, l.Debit, l.PartnerId, "Storno " + l.Text, l.VatRateCode)).ToList();
                    await svc.CreateEntryAsync(date, "Storno " + original.Description, lines, doc);
                }
            }
        }
        // The payment is removed from the collection, so the sum below leaves it out, and from the
        // DbSet, so the row is deleted on save.
        doc.Payments.Remove(pay);
        db.DocumentPayments.Remove(pay);
        doc.PaidAmount = Money.R2(doc.Payments.Sum(p => p.Amount));
        // E.g. total 100 paid by 60 and 40: reversing the 40 leaves 60 < 100, so Paid falls back
        // to Posted when a journal entry exists, else to Issued. Other statuses are left as they
        // are.
        if (doc.Status == DocumentStatus.Paid && doc.PaidAmount < doc.TotalGross) doc.Status = doc.JournalEntryId != null ? DocumentStatus.Posted : DocumentStatus.Issued;
        doc.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync();
        return doc;
    }

}
