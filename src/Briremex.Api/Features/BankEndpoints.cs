using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Bank;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class BankEndpoints
{
    // Origin položiek výpisu v účtovných zápisoch
    public const string LineOrigin = "bank-line:";
    public static void MapBank(this RouteGroupBuilder g)
    {
        var b = g.MapGroup("/bank");

        // ----- Účty
        b.MapGet("/accounts", async (AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            return await db.BankAccounts
                .OrderBy(x => x.SequenceNo)
                .ThenByDescending(x => x.IsDefault)
                .ThenBy(x => x.Name)
                .ToListAsync();
        });

        /// <summary>Podporované slovenské banky (číselník) – predvyplnenie účtu a kódu.</summary>
        b.MapGet("/banks", () => Results.Ok(SkBanks.All)).Produces<IReadOnlyList<SkBanks.SkBank>>();

        b.MapPost("/accounts", async (BankAccountInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var cid = cc.RequireCompany();
            ValidateAccount(input);
            var x = new BankAccount { CompanyId = cid };
            Apply(x, input);
            // With no accounts Max yields null, so the first account gets 1; an existing maximum
            // of 3 gives 4.
            x.SequenceNo = await db.BankAccounts.MaxAsync(a => (int?)a.SequenceNo) ?? 0;
            x.SequenceNo++;
            // Kód účtu je jednoznačný v rámci spoločnosti
            if (x.Code is not null && await db.BankAccounts.AnyAsync(a => a.Code == x.Code))
                throw ApiException.Conflict($"Bankový účet s kódom {x.Code} už existuje.");
            // iba jeden predvolený účet
            if (x.IsDefault)
                foreach (var o in await db.BankAccounts.Where(a => a.IsDefault).ToListAsync())
                    o.IsDefault = false;
            // The new account and the cleared defaults are written in one SaveChanges.
            db.BankAccounts.Add(x);
            await db.SaveChangesAsync();
            return Results.Created($"/api/bank/accounts/{x.Id}", x);
        }).Produces<BankAccount>(201);

        b.MapPut("/accounts/{id:guid}", async (Guid id, BankAccountInput input, AppDbContext db) =>
        {
            ValidateAccount(input);
            var x = await db.BankAccounts.FindAsync(id)
                ?? throw ApiException.NotFound("Bankový účet");
            // The code is compared in the upper-case form Apply stores, excluding this account.
            var code = N(input.Code)?.ToUpperInvariant();
            if (code is not null && await db.BankAccounts.AnyAsync(a => a.Code == code && a.Id != id))
                throw ApiException.Conflict($"Bankový účet s kódom {code} už existuje.");
            // Runs before Apply because it compares the input with the stored values.
            await EnsureChangeAllowedAsync(db, x, input);
            if (input.IsDefault)
                foreach (var o in await db.BankAccounts.Where(a => a.IsDefault && a.Id != id).ToListAsync())
                    o.IsDefault = false;
            Apply(x, input);
            await db.SaveChangesAsync();
            return Results.Ok(x);
        }).Produces<BankAccount>();

        b.MapDelete("/accounts/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await db.BankAccounts.FindAsync(id)
                ?? throw ApiException.NotFound("Bankový účet");
            // Accounts with statements cannot be deleted, so posted lines keep their account.
            if (await db.BankStatements.AnyAsync(s => s.BankAccountId == id))
                throw ApiException.Conflict("Účet má výpisy, nemožno ho zmazať.");
            db.BankAccounts.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        }).Produces(204);

        /// <summary>Zostatky bankových účtov k dnešnému dňu: zúčtovaný stav (účtovné
        /// zápisy na účte z osnovy) a výpisový stav (koniec posledného výpisu).</summary>
        b.MapGet("/balances", async (AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var rows = await BalancesAsync(db);
            return Results.Ok(new
            {
                items = rows.Select(a => new
                {
                    bankAccountId = a.BankAccountId,
                    name = a.Name,
                    iban = a.Iban,
                    bookBalance = a.LedgerBalance,
                    ledgerBalance = a.LedgerBalance,
                    statementBalance = a.StatementBalance,
                }),
            });
        });

        // ----- Výpisy
        b.MapGet("/statements", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var q = ListQuery.From(req);
            IQueryable<BankStatement> query = db.BankStatements.Include(s => s.Lines);
            // Filters that do not parse are ignored, not rejected.
            if (Guid.TryParse(req.Query["bankAccountId"], out var aid)) query = query.Where(s => s.BankAccountId == aid);
            if (DateOnly.TryParse(req.Query["from"], out var from)) query = query.Where(s => s.StatementDate >= from);
            if (DateOnly.TryParse(req.Query["to"], out var to)) query = query.Where(s => s.StatementDate <= to);

            // Counted before paging, so the total covers every filtered statement.
            var total = await query.CountAsync();
            var items = await query.OrderByDescending(s => s.StatementDate).ThenByDescending(s => s.Number)
                .Skip(q.Skip).Take(q.Take).ToListAsync();
            var names = await db.BankAccounts.ToDictionaryAsync(a => a.Id, a => a.Name);
            // The list omits lines, but the totals are still computed from the included lines.
            return Results.Ok(new Paged<BankStatementDto>(items.Select(s => ToDto(s, names, false)).ToList(), total, q.Page, q.Take));
        }).Produces<Paged<BankStatementDto>>();

        b.MapGet("/statements/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await Load(db, id);
            var names = await db.BankAccounts.ToDictionaryAsync(a => a.Id, a => a.Name);
            return ToDto(x, names);
        });

        // Manuálny výpis (zoznam pohybov)
        b.MapPost("/statements", async (BankStatementInput input, AppDbContext db, ICompanyContext cc, DocumentService docs) =>
        {
            var x = await CreateAsync(db, cc.RequireCompany(), docs, input);
            var names = await db.BankAccounts.ToDictionaryAsync(a => a.Id, a => a.Name);
            return Results.Created($"/api/bank/statements/{x.Id}", ToDto(x, names));
        }).Produces<BankStatementDto>(201).Idempotent();

        // Import výpisu – camt.053 XML alebo CSV (dátum;suma;VS;protistrana;správa)
        b.MapPost("/statements/import", async (BankImportInput input, AppDbContext db, ICompanyContext cc, DocumentService docs) =>
        {
            var companyId = cc.RequireCompany();
            var acc = await db.BankAccounts.FindAsync(input.BankAccountId)
                ?? throw ApiException.NotFound("Bankový účet");
            if (string.IsNullOrWhiteSpace(input.Content))
                throw ApiException.BadRequest("Súbor je prázdny.");

            ParsedStatement parsed;
            // Content starting with '<' after leading whitespace is read as camt.053; anything
            // else as CSV.
            parsed = input.Content.TrimStart().StartsWith('<') ? ParseCamt053(input.Content)
                : ParseCsv(input.Content);

            if (parsed.Lines.Count == 0)
                throw ApiException.BadRequest("V súbore sa nenašli žiadne pohyby. Podporované formáty: camt.053 XML, CSV (dátum;suma;VS;protistrana;správa).");

            // Without a statement date in the file, the latest line date is used, and the period
            // check and numbering follow that date.
            var date = parsed.StatementDate ?? parsed.Lines.Max(l => l.Date);
            // import do uzamknutého obdobia by vytváral nezaúčtovateľné riadky
            await docs.EnsureOpenPeriodAsync(date);
            var number = parsed.Number ?? await NextNumber(db, acc.Id, date);
            // Statement numbers are unique per bank account, so importing the same file twice is
            // refused.
            if (await db.BankStatements.AnyAsync(s => s.BankAccountId == acc.Id && s.Number == number))
                throw ApiException.Conflict($"Výpis {number} už bol importovaný.");

            var st = new BankStatement
            {
                CompanyId = companyId, BankAccountId = acc.Id, StatementDate = date, Number = number,
                SourceFileName = input.FileName,
                OpeningBalance = parsed.OpeningBalance ?? await LastClosing(db, acc, date),
            };
            var n = 1;
            // Lines are numbered from 1 in date order; OrderBy is stable, so same-day lines keep
            // file order.
            foreach (var l in parsed.Lines.OrderBy(x => x.Date))
            {
                var line = new BankLine
                {
                    BankStatementId = st.Id, LineNo = n++, Date = l.Date, Amount = Money.R2(l.Amount),
                    CounterpartyName = N(l.CounterpartyName), CounterpartyIban = N(l.CounterpartyIban),
                    VariableSymbol = N(l.VariableSymbol), ConstantSymbol = N(l.ConstantSymbol),
                    SpecificSymbol = N(l.SpecificSymbol), Message = N(l.Message),
                };
                await BankLineRates.ApplyAsync(db, acc, line, BankLineRates.BankRateOf(acc, l));
                st.Lines.Add(line);
            }
            // E.g. opening 100 with lines +50 and −20 closes at 130 when the file gives no closing
            // balance.
            st.ClosingBalance = parsed.ClosingBalance
                ?? st.OpeningBalance + st.Lines.Sum(l => l.Amount);

            // Matching runs before the statement is added to the context, and the rules run after
            // it on the same lines.
            await AutoMatch(db, st);
            await BankRules.ApplyAsync(db, st);
            db.BankStatements.Add(st);
            await db.SaveChangesAsync();
            var names = await db.BankAccounts.ToDictionaryAsync(a => a.Id, a => a.Name);
            return Results.Created($"/api/bank/statements/{st.Id}", ToDto(st, names));
        }).Produces<BankStatementDto>(201);

        // Opätovné spustenie párovania vynechaných riadkov
        b.MapPost("/statements/{id:guid}/match", async (Guid id, AppDbContext db) =>
        {
            var st = await Load(db, id);
            if (st.Status == BankStatementStatus.Posted) throw ApiException.Conflict("Výpis je už zaúčtovaný.");
            // Documents already matched on this statement are excluded, so earlier matches stay as
            // they are.
            await AutoMatch(db, st);
            await BankRules.ApplyAsync(db, st);
            await db.SaveChangesAsync();
            var names = await db.BankAccounts.ToDictionaryAsync(a => a.Id, a => a.Name);
            return ToDto(st, names);
        });

        // Dodatočné použitie pravidiel na riadky výpisu
        b.MapPost("/statements/{id:guid}/apply-rules", async (Guid id, AppDbContext db) =>
        {
            var st = await Load(db, id);
            if (st.Status == BankStatementStatus.Posted) throw ApiException.Conflict("Výpis je už zaúčtovaný.");
            var applied = await BankRules.ApplyAsync(db, st);
            await db.SaveChangesAsync();
            var names = await db.BankAccounts.ToDictionaryAsync(a => a.Id, a => a.Name);
            return Results.Ok(new BankRulesAppliedResult(applied, ToDto(st, names)));
        }).Produces<BankRulesAppliedResult>();

        // Úprava riadku výpisu
        b.MapPut("/statements/{id:guid}/lines/{lineId:guid}", async (Guid id, Guid lineId, BankLineUpdate input, AppDbContext db) =>
        {
            var st = await Load(db, id);
            if (st.Status == BankStatementStatus.Posted) throw ApiException.Conflict("Výpis je už zaúčtovaný.");
            var line = st.Lines.FirstOrDefault(l => l.Id == lineId) ?? throw ApiException.NotFound("Riadok výpisu");
            if (line.Status == BankLineStatus.Posted)
                throw ApiException.Conflict("Riadok výpisu je už zaúčtovaný – nedá sa meniť.");

            // Clearing runs first, so one request can drop the old match and set a new one.
            if (input.ClearMatch)
            {
                line.MatchedDocumentId = null; line.MatchedDocumentNumber = null;
                line.Status = BankLineStatus.Unmatched;
                line.MatchedBy = null;
            }
            if (input.MatchedDocumentId is { } did)
            {
                var d = await db.Documents.FirstOrDefaultAsync(d => d.Id == did)
                    ?? throw ApiException.NotFound("Doklad");
                if (d.Status == DocumentStatus.Draft || d.Status == DocumentStatus.Cancelled)
                    throw ApiException.BadRequest("Doklad musí byť vystavený alebo zaúčtovaný.");
                var issued = DocumentService.IsIssued(d.Type);
                // Issued documents need a positive line and others a negative one, so a zero line
                // fails both; credit notes are accepted in either direction.
                if (!(issued ? line.Amount > 0 : line.Amount < 0) && d.Type is not (DocumentType.IssuedCreditNote or DocumentType.ReceivedCreditNote))
                    throw ApiException.BadRequest("Smer platby nezodpovedá dokladu (príjem k vydanej, výdaj k prijatej faktúre).");
                line.MatchedDocumentId = d.Id; line.MatchedDocumentNumber = d.Number;
                // A document match and a counter-account exclude each other; MatchedBy is cleared
                // on every manual change.
                line.Status = BankLineStatus.Matched; line.AccountNumber = null;
                line.MatchedBy = null;
            }
            // ručná zmena protiúčtu – má prednosť pred spárovaným dokladom
            if (input.AccountNumber is not null)
            {
                // Null leaves the counter-account untouched; an empty or blank string removes it.
                var acc = input.AccountNumber.Trim();
                if (acc.Length > 0 && !await db.Accounts.AnyAsync(a => a.Number == acc && a.IsActive))
                    throw ApiException.BadRequest($"Účet {acc} nie je v účtovej osnove.");
                line.AccountNumber = acc.Length == 0 ? null : acc;
                if (line.AccountNumber is not null)
                {
                    line.MatchedDocumentId = null; line.MatchedDocumentNumber = null;
                    line.Status = BankLineStatus.Matched; line.MatchedBy = null;
                }
                else if (line.MatchedDocumentId is null) line.Status = BankLineStatus.Unmatched;
                if (line.RuleId is not null && line.AccountNumber is not null) { line.RuleId = null; line.RuleName = null; }
                // Without a counter-account, the rule, text and partner taken from a rule are
                // cleared as well.
                if (line.AccountNumber is null) { line.RuleId = null; line.RuleName = null; line.Text = null; line.PartnerId = null; }
            }
            if (input.ExchangeRate is { } rate)
            {
                var acc = await db.BankAccounts.FindAsync(st.BankAccountId)
                    ?? throw ApiException.NotFound("Bankový účet");
                if (acc.Currency == "EUR")
                    throw ApiException.BadRequest("Účet je vedený v EUR – kurz riadku sa nezadáva.");
                if (rate <= 0) throw ApiException.BadRequest("Kurz riadku musí byť väčší ako 0.");
                await BankLineRates.ApplyAsync(db, acc, line, rate);
            }
            await db.SaveChangesAsync();
            var names = await db.BankAccounts.ToDictionaryAsync(a => a.Id, a => a.Name);
            return ToDto(st, names);
        });

        // Zaúčtovanie výpisu: úhrada spárovaného dokladu alebo zápis na protiúčet
        b.MapPost("/statements/{id:guid}/post", async (Guid id, AppDbContext db, DocumentService docs) =>
        {
            var warnings = new List<string>();
            var st = await PostAsync(db, docs, id, warnings);
            var names = await db.BankAccounts.ToDictionaryAsync(a => a.Id, a => a.Name);
            return ToDto(st, names) with { Warnings = warnings.Count == 0 ? null : warnings };
        });

        b.MapDelete("/statements/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await Load(db, id);
            if (x.Status == BankStatementStatus.Posted) throw ApiException.Conflict("Zaúčtovaný výpis nemožno zmazať.");
            if (x.Lines.Any(l => l.Status == BankLineStatus.Posted)) throw ApiException.Conflict("Výpis má zaúčtované riadky – nemožno ho zmazať.");
            db.BankStatements.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        }).Produces(204);
    }

    public static async Task<BankStatement> CreateAsync(AppDbContext db, Guid companyId, DocumentService docs, BankStatementInput input)
    {
        var acc = await db.BankAccounts.FindAsync(input.BankAccountId) ?? throw ApiException.NotFound("Bankový účet");
        if (input.Lines.Count == 0) throw ApiException.Validation(new Dictionary<string, string[]> { ["lines"] = new[] { "Výpis musí mať aspoň jeden riadok." } });
        // účet v EUR nemá riadkový kurz (prepočet 1:1)
        if (acc.Currency == "EUR" && input.Lines.Any(l => l.ExchangeRate is not null))
            throw ApiException.BadRequest("Účet je vedený v EUR – kurz riadku sa nezadáva.");
        if (input.Lines.Any(l => l.ExchangeRate is <= 0))
            throw ApiException.BadRequest("Kurz riadku musí byť väčší ako 0.");
        await docs.EnsureOpenPeriodAsync(input.StatementDate);
        var st = new BankStatement
        {
            CompanyId = companyId,
            BankAccountId = acc.Id,
            StatementDate = input.StatementDate,
            Number = string.IsNullOrWhiteSpace(input.Number) ? await NextNumber(db, acc.Id, input.StatementDate) : input.Number.Trim(),
            OpeningBalance = input.OpeningBalance ?? await LastClosing(db, acc, input.StatementDate),
        };
        var n = 1;
        foreach (var l in input.Lines.OrderBy(l => l.Date))
        {
            var line = new BankLine
            {
                BankStatementId = st.Id, LineNo = n++, Date = l.Date, Amount = Money.R2(l.Amount),
                CounterpartyName = N(l.CounterpartyName), CounterpartyIban = N(l.CounterpartyIban)?.Replace(" ", ""),
                VariableSymbol = N(l.VariableSymbol), ConstantSymbol = N(l.ConstantSymbol),
                SpecificSymbol = N(l.SpecificSymbol), Message = N(l.Message),
            };
            await BankLineRates.ApplyAsync(db, acc, line, l.ExchangeRate);
            st.Lines.Add(line);
        }
        st.ClosingBalance = st.OpeningBalance + st.Lines.Sum(l => l.Amount);
        await AutoMatch(db, st);
        db.BankStatements.Add(st);
        await db.SaveChangesAsync();
        return st;
    }

    /// <summary>
    /// Posts either the single line onlyLine or every unposted line. Document-matched lines become
    /// payments of that document; the others become a journal entry against their counter-account.
    /// </summary>
    public static async Task<BankStatement> PostAsync(AppDbContext db, DocumentService docs, Guid id, List<string>? warnings = null, Guid? onlyLine = null)
    {
        var st = await Load(db, id);
        if (st.Status == BankStatementStatus.Posted) throw ApiException.Conflict("Výpis je už zaúčtovaný.");
        var acc = await db.BankAccounts.FindAsync(st.BankAccountId) ?? throw ApiException.NotFound("Bankový účet");
        if (onlyLine is { } lineId)
        {
            var only = st.Lines.FirstOrDefault(l => l.Id == lineId) ?? throw ApiException.NotFound("Riadok výpisu");
            if (only.Status == BankLineStatus.Posted)
                throw ApiException.Conflict($"Riadok {only.LineNo} je už zaúčtovaný.");
        }
        // jeden riadok alebo všetky nezaúčtované riadky
        var lines = st.Lines
            .Where(l => l.Status != BankLineStatus.Posted && (onlyLine is null || l.Id == onlyLine))
            .OrderBy(l => l.LineNo).ToList();
        // Every selected line is checked before anything is posted, so one line without a target
        // stops the whole batch.
        var pending = lines.Where(l => l.MatchedDocumentId is null && l.AccountNumber is null)
            .Select(l => l.LineNo).ToList();
        if (pending.Count > 0)
            throw ApiException.BadRequest($"Riadky {string.Join(", ", pending)} nemajú spárovaný doklad ani protiúčet.");
        // chýbajúci EUR obraz riadku sa dopočíta z kurzu; účet v cudzej mene bez kurzu nemožno zaúčtovať
        foreach (var l in lines.Where(l => l.AmountEur is null))
            await Briremex.Api.Features.Bank.BankLineRates.ApplyAsync(db, acc, l, null);
        var missing = lines.Where(l => l.AmountEur is null).Select(l => l.LineNo).ToList();
        // Missing EUR values block only non-EUR accounts.
        if (acc.Currency != "EUR" && missing.Count > 0)
            throw ApiException.BadRequest(
                $"Riadky {string.Join(", ", missing)}: chýba kurz {acc.Currency} k dátumu riadku – " +
                "doplňte kurzový lístok (Číselník → Kurzový lístok) alebo zadajte kurz na riadku.");
        foreach (var line in lines)
        {
            var lineEurAbs = Math.Abs(Briremex.Api.Features.Bank.BankLineRates.EurOf(acc, line));
            if (line.MatchedDocumentId is { } did)
            {
                var d = await db.Documents.Include(d => d.Items).Include(d => d.Payments).FirstAsync(d => d.Id == did);
                // Draft or issued documents are posted before the payment is added; opening items
                // and proformas are paid without being posted.
                var unposted = (d.Status == DocumentStatus.Draft || d.Status == DocumentStatus.Issued)
                    && !d.IsOpeningItem && !DocumentService.IsProforma(d.Type);
                // doklad v uzavretom DPH období sa preskočí s upozornením – riadok ostáva spracovaný
                var vatLock = unposted ? await docs.VatPeriodLockAsync(d) : null;
                vatLock ??= await docs.PaymentVatPeriodLockAsync(d, line.Date);
                if (vatLock is not null)
                { warnings?.Add($"Riadok {line.LineNo}: doklad {d.Number} sa nezaúčtoval – {VatClosingEndpoints.LockedMessage(vatLock)}"); continue; }
                if (unposted)
                    await docs.PostAsync(d);
                // suma úhrady v mene dokladu; EUR obraz riadku ide ako pôvodná suma
                decimal amount;
                decimal? originalAmount = null;
                // Same currency: the payment is the line amount itself, and for a non-EUR account
                // the line's EUR value travels as the original amount.
                if (d.Currency == acc.Currency)
                {
                    amount = Math.Abs(line.Amount);
                    if (acc.Currency != "EUR") originalAmount = lineEurAbs;
                }
                else if (d.Currency == "EUR")
                    amount = lineEurAbs;
                else
                {
                    var rate = DocumentService.EffectiveRate(d, line.Date);
                    var remaining = Money.R2(d.TotalGross - d.PaidAmount);
                    var remainingEur = Money.ToEur(remaining, d.Currency, rate);
                    originalAmount = lineEurAbs;
                    // For a foreign-currency document paid from another currency: if the line's
                    // EUR value is within max(1, 5 %) of the remaining EUR value, the exact
                    // remaining amount is paid so the document closes; otherwise the line's EUR
                    // value is converted at the document rate. E.g. remaining 920 EUR, tolerance
                    // 46: a 900 EUR line settles it in full, an 800 EUR line does not.
                    amount = remaining > 0 && Math.Abs(lineEurAbs - remainingEur) <= Math.Max(1m, remainingEur * 0.05m)
                        ? remaining
                        : Money.R2(lineEurAbs * rate);
                }
                await docs.AddPaymentAsync(d, new PaymentInput(line.Date, amount, PaymentMethod.Transfer, originalAmount, null),
                    line.Id, st.Number, acc.AccountNumber, true);
                // The payment is located by the bank line id passed above; the newest one by date
                // supplies the journal entry.
                line.JournalEntryId = d.Payments.OrderByDescending(p => p.Date)
                    .FirstOrDefault(p => p.BankLineId == line.Id)?.JournalEntryId;
                line.Status = BankLineStatus.Posted;
                continue;
            }
            var amt = lineEurAbs;
            var name = line.Text ?? line.Message ?? line.CounterpartyName;
            // smer: príjem = MD bankový účet / DAL protiúčet; výdaj = MD protiúčet / DAL bankový účet
            List<JournalLine> all = line.Amount >= 0
                ? new()
                {
                    DocumentService.Line(acc.AccountNumber, amt, 0, line.PartnerId, name),
                    DocumentService.Line(line.AccountNumber!, 0, amt, line.PartnerId, name),
                }
                : new()
                {
                    DocumentService.Line(line.AccountNumber!, amt, 0, line.PartnerId, name),
                    DocumentService.Line(acc.AccountNumber, 0, amt, line.PartnerId, name),
                };
            var entry = await docs.CreateEntryAsync(line.Date,
                line.Text is { } txt ? $"{txt} – výpis {st.Number} r. {line.LineNo}" : $"Bankový výpis {st.Number} r. {line.LineNo}",
                all, null, line.CounterpartyName, true);
            // The origin prefix plus line id ties this entry back to its bank line.
            entry.Origin = $"{LineOrigin}{line.Id}";
            line.JournalEntryId = entry.Id;
            line.Status = BankLineStatus.Posted;
        }
        // With a single line posted, or a line skipped for a VAT lock, the statement stays open.
        if (st.Lines.All(l => l.Status == BankLineStatus.Posted)) st.Status = BankStatementStatus.Posted;
        await db.SaveChangesAsync();
        return st;
    }

    /// <summary>Kontext automatického párovania: otvorené doklady a IBAN-y partnerov.
    /// Načíta sa raz a môže sa zdieľať naprieč viacerými výpismi.</summary>
    public sealed record AutoMatchContext(List<Document> Open, Dictionary<string, Guid> PartnerIbans)
    {
        /// <summary>
        /// Open documents are issued or posted invoices and unconverted issued proformas, with
        /// payments loaded for the open amount. Partners sharing an IBAN map to the first one
        /// returned.
        /// </summary>
        public static async Task<AutoMatchContext> LoadAsync(AppDbContext db)
        {
            var open = await db.Documents.Include(d => d.Payments)
                    .Where(d => (d.Status == DocumentStatus.Issued || d.Status == DocumentStatus.Posted)
                        && (d.Type == DocumentType.IssuedInvoice || d.Type == DocumentType.ReceivedInvoice
                            || (d.Type == DocumentType.IssuedProforma && d.ConvertedToId == null)))
                .ToListAsync();
            var partners = await db.Partners.Where(p => p.Iban != null)
                .Select(p => new { p.Id, Iban = p.Iban!.Replace(" ", "") }).ToListAsync();
            return new AutoMatchContext(open,
                partners.GroupBy(p => p.Iban).ToDictionary(g => g.Key, g => g.First().Id));
        }
    }

    public static async Task AutoMatch(AppDbContext db, BankStatement st)
    {
        var ctx = await AutoMatchContext.LoadAsync(db);
        AutoMatch(st, ctx);
    }

    /// <summary>
    /// Match order per line: variable symbol, then partner IBAN with exact open amount, then a
    /// unique exact open amount, then card purchase for outgoing lines. A shared used set keeps one
    /// document from being matched by two lines, also across statements.
    /// </summary>
    public static void AutoMatch(BankStatement st, AutoMatchContext ctx, ISet<Guid>? used = null)
    {
        var open = ctx.Open;
        var partners = ctx.PartnerIbans;
        // doklady už spárované s riadkami výpisu sa nepárujú ešte raz
        used ??= new HashSet<Guid>();
        used.UnionWith(st.Lines.Where(l => l.MatchedDocumentId.HasValue).Select(l => l.MatchedDocumentId!.Value));
        // Only unmatched lines without a counter-account are touched, so manual choices survive a
        // re-run.
        foreach (var line in st.Lines.Where(l => l.Status == BankLineStatus.Unmatched && l.AccountNumber is null))
        {
            // A zero amount is treated as outgoing.
            var incoming = line.Amount > 0;
            var candidates = open.Where(d => !used.Contains(d.Id)
                && (incoming ? DocumentService.IsIssued(d.Type) : DocumentService.IsPayable(d.Type))
                && (d.TotalGross - d.PaidAmount) > 0.004m).ToList();
            Document? match = null;

            // Leading zeros are ignored on both sides, so "00123" matches "123"; an all-zero
            // symbol becomes empty and is skipped.
            var vs = line.VariableSymbol?.TrimStart('0');
            if (!string.IsNullOrEmpty(vs))
            {
                var hits = candidates.Where(d => (d.VariableSymbol ?? "").TrimStart('0') == vs).ToList();
                // Fallback: the digits of the document number, e.g. "FV-0042" gives "42".
                if (hits.Count == 0) hits = candidates.Where(d => new string(d.Number.Where(char.IsDigit).ToArray()).TrimStart('0') == vs).ToList();
                match = hits.FirstOrDefault(d => Math.Abs(Math.Abs(line.Amount) - (d.TotalGross - d.PaidAmount)) < 0.01m);
                // Without an exact amount the first symbol hit is still taken, so partial payments
                // match.
                match ??= hits.FirstOrDefault();
            }
            // The partner lookup key has spaces removed; the line IBAN is used as stored.
            if (match is null && line.CounterpartyIban is not null && partners.TryGetValue(line.CounterpartyIban, out var pid))
                match = candidates.Where(d => d.PartnerId == pid)
                    .FirstOrDefault(d => Math.Abs(Math.Abs(line.Amount) - (d.TotalGross - d.PaidAmount)) < 0.01m);
            if (match is null)
            {
                var exact = candidates.Where(d => Math.Abs(Math.Abs(line.Amount) - (d.TotalGross - d.PaidAmount)) < 0.01m).ToList();
                // Several documents with the same open amount leave the line unmatched.
                if (exact.Count == 1) match = exact[0];
            }
            // platba kartou: doklad od firmy, ktorej názov sa vyskytuje v správe riadku
            if (match is null && !incoming)
                match = CardPurchaseMatch(line, candidates);

            if (match is not null)
            {
                line.MatchedDocumentId = match.Id;
                line.MatchedDocumentNumber = match.Number;
                line.Status = BankLineStatus.Matched;
                used.Add(match.Id);
            }
        }
    }

    // slová bez rozlišovacej hodnoty v názvoch obchodníkov (domény, právne formy, text platby kartou)
    private static readonly HashSet<string> NoiseWords = new() { "www", "com", "sk", "cz", "eu", "us", "nl", "de", "ie", "uk", "net", "org",
        "io", "inc", "llc", "ltd", "limited", "gmbh", "sro", "s", "r", "o", "a", "as", "spol", "pbc", "se", "bv", "ag", "plc", "corp",
        "co", "the", "nakup", "platba", "kartou", "dne" };

    /// <summary>Prvé rozlišujúce slovo názvu firmy (aspoň 4 znaky) na párovanie platieb kartou.</summary>
    public static string? MerchantWord(string? name)
    {
        // Every non-alphanumeric character separates words. Only the first non-noise word is
        // considered; if it is shorter than 4 characters the result is null and later words are
        // not tried.
        var n = SearchText.Normalize(name);
        var firma = n.Split(n.Where(c => !char.IsLetterOrDigit(c)).Append(' ').Distinct().ToArray(), StringSplitOptions.RemoveEmptyEntries)
            .FirstOrDefault(w => !NoiseWords.Contains(w));
        return firma is null || firma.Length < 4 ? null : firma;
    }

    /// <summary>
    /// Accepts a document only if its merchant word appears among the words of the line's message
    /// and counterparty, it was issued within 7 days either way, and its open EUR value is within
    /// max(0.05, 5 %) of the line. E.g. 40 EUR open allows 38–42. Take(2) is enough to tell one hit
    /// from several.
    /// </summary>
    static Document? CardPurchaseMatch(BankLine line, List<Document> candidates)
    {
        var msg = SearchText.Normalize(line.Message + " " + line.CounterpartyName);
        if (msg.Length == 0) return null;
        var words = msg.Split(msg.Where(c => !char.IsLetterOrDigit(c)).Append(' ').Distinct().ToArray(), StringSplitOptions.RemoveEmptyEntries).ToHashSet();
        // Without a EUR value the line amount itself is compared.
        var lineEur = Math.Abs(line.AmountEur ?? line.Amount);
        var hits = candidates.Where(d =>
        {
            var firma = MerchantWord(d.PartnerName);
            if (firma is null || !words.Contains(firma)) return false;
            // doklad do týždňa od platby a suma v EUR v tolerancii 5 %
            if (Math.Abs(line.Date.DayNumber - d.IssueDate.DayNumber) > 7) return false;
            var nominalEur = Money.ToEur(d.TotalGross - d.PaidAmount, d.Currency, d.ExchangeRate);
            return Math.Abs(nominalEur - lineEur) <=
                   Math.Max(0.05m, nominalEur * 0.05m);
        }).Take(2).ToList();
        return hits.Count == 1 ? hits[0] : null;  // viac kandidátov = nejednoznačné
    }

    public static ParsedStatement ParseCamt053(string xml)
        => Briremex.Api.Features.Bank.Camt053Parser.Parse(xml);

    // variabilný/konštantný/špecifický symbol zo správy pohybu
    public static (string? VS, string? KS, string? SS) ParseSymbols(string text)
    {
        static string? Get(string key, ref string text)
        {
            // Case-insensitive; accepts an optional slash and one optional ':' or whitespace
            // before the digits, e.g. "/VS123" or "vs 0042" gives "0042". Only the first
            // occurrence counts.
            var m = Regex.Match(text, $@"/?{key}[:\s]?(\d{{1,10}})", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : null;
        }
        return (Get("VS", ref text), Get("KS", ref text), Get("SS", ref text));
    }

    public record ParsedLine(DateOnly Date, decimal Amount, string? CounterpartyName,
        string? CounterpartyIban, string? VariableSymbol, string? ConstantSymbol, string? SpecificSymbol, string? Message,
        decimal? ExchangeRate = null, string? OriginalCurrency = null, decimal? OriginalAmount = null);
    public record ParsedStatement(string? Number, DateOnly? StatementDate, decimal? OpeningBalance, decimal? ClosingBalance, List<ParsedLine> Lines);

    /// <summary>
    /// Columns are date, amount, VS, counterparty and message; only the first two are required. The
    /// separator is chosen per row: ';' if present, else ','.
    /// </summary>
    public static ParsedStatement ParseCsv(string csv)
    {
        var lines = new List<ParsedLine>();
        foreach (var raw in csv.Split('\n').Select(l => l.Trim('\r', ' ')).Where(l => l.Length > 0))
        {
            var sep = raw.Contains(';') ? ';' : ',';
            var p = raw.Split(sep).Select(x => x.Trim().Trim('"')).ToArray();
            // Rows whose date or amount does not parse, such as a header, are skipped. Spaces are
            // removed and a decimal comma is accepted, e.g. "1 234,50" gives 1234.50.
            if (p.Length < 2 || !TryDate(p[0], out var d) || !decimal.TryParse(p[1].Replace(" ", "").Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var amt))
                continue;
            lines.Add(new ParsedLine(d, amt,
                p.Length > 3 ? N(p[3]) : null, null,
                p.Length > 2 ? N(p[2]) : null, null, null,
                p.Length > 4 ? N(p[4]) : null));
        }
        // Number, date and balances are left null so the import derives them.
        return new ParsedStatement(null, null, null, null, lines);
    }

    static bool TryDate(string s, out DateOnly d)
        => DateOnly.TryParseExact(s, new[] { "yyyy-MM-dd", "d.M.yyyy", "dd.MM.yyyy", "d. M. yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);

    static decimal Dec(string? s) => decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var v) ? v : 0;

    static async Task<BankStatement> Load(AppDbContext db, Guid id)
        => await db.BankStatements.Include(s => s.Lines.OrderBy(l => l.LineNo)).FirstOrDefaultAsync(s => s.Id == id)
           ?? throw ApiException.NotFound("Bankový výpis");

    public static Task<string> NextNumber(AppDbContext db, Guid accountId, DateOnly date)
        => Briremex.Api.Features.Bank.StatementNumbering.NextAsync(db, accountId, date);

    public record BankBalanceRow(Guid BankAccountId, string Name, string? Iban, decimal LedgerBalance, decimal StatementBalance);

    /// <summary>Zostatky bankových účtov: zúčtovaný stav = suma účtovných zápisov na účte z osnovy
    /// od začiatku účtovného obdobia, do ktorého patrí <paramref name="asOf"/> (inak dnes);
    /// výpisový stav = koniec posledného výpisu, inak počiatočný zostatok.</summary>
    public static async Task<List<BankBalanceRow>> BalancesAsync(AppDbContext db, DateOnly? asOf = null)
    {
        // No bank accounts gives an empty list.
        var accounts = await db.BankAccounts.ToListAsync();
        if (accounts.Count == 0) return new();
        var asOfDate = asOf ?? DateOnly.FromDateTime(DateTime.Today);
        // viac bankových účtov môže zdieľať ten istý účet z osnovy
        var numbers = accounts.Select(a => a.AccountNumber).Distinct().ToList();
        // balanceStart null means every entry counts; opening-period entries are always excluded.
        // Bank accounts sharing a chart account show the same ledger balance.
        var (year, s, _) = await Briremex.Api.Infrastructure.FiscalYears.RangeForDateAsync(db, db.CurrentCompanyId, asOfDate);
        var balanceStart = await AccountingPeriods.BalanceStartAsync(db, year, s);
        var ledgerRows = await db.JournalLines.Where(l => numbers.Contains(l.AccountNumber))
            .Join(db.JournalEntries, l => l.JournalEntryId, e => e.Id,
                (l, e) => new { l.AccountNumber, l.Debit, l.Credit, e.Date, e.Period })
            .Where(x => x.Period != JournalPeriod.Opening)
            .Where(x => balanceStart == null || x.Date >= balanceStart.Value)
            .ToListAsync();
        var balanceByAccount = ledgerRows.GroupBy(x => x.AccountNumber)
            .ToDictionary(g => g.Key, g => g.Sum(x => x.Debit - x.Credit));

        var rows = new List<BankBalanceRow>();
        foreach (var acc in accounts)
        {
            var sum = Money.R2(balanceByAccount.GetValueOrDefault(acc.AccountNumber));
            // DateOnly.MaxValue takes the latest statement regardless of date.
            var statementBalance = Money.R2(await LastClosing(db, acc, DateOnly.MaxValue));
            rows.Add(new BankBalanceRow(acc.Id, acc.Name, acc.Iban, sum, statementBalance));
        }
        return rows;
    }

    /// <summary>
    /// Latest statement on or before the date, with the number breaking ties on the same day; with
    /// none, the account's opening balance.
    /// </summary>
    public static async Task<decimal> LastClosing(AppDbContext db, BankAccount acc, DateOnly date)
    {
        var last = await db.BankStatements.Where(s => s.BankAccountId == acc.Id && s.StatementDate <= date)
            .OrderByDescending(s => s.StatementDate).ThenByDescending(s => s.Number).FirstOrDefaultAsync();
        return last?.ClosingBalance ?? acc.OpeningBalance;
    }

    static void ValidateAccount(BankAccountInput i)
    {
        var e = new Dictionary<string, string[]>();
        if (string.IsNullOrWhiteSpace(i.Name)) e["name"] = new[] { "Názov je povinný." };
        var ibanText = i.Iban?.Replace(" ", "").ToUpper() ?? "";
        // A null IBAN becomes empty and fails on length before its first characters are read. Only
        // the shape is checked: 15–34 characters starting with two letters.
        if (ibanText.Length < 15 || ibanText.Length > 34 || !char.IsLetter(ibanText[0]) || !char.IsLetter(ibanText[1]))
            e["iban"] = new[] { "IBAN nemá platný tvar." };
        if (string.IsNullOrWhiteSpace(i.AccountNumber)) e["accountNumber"] = new[] { "Zadajte účet z osnovy (napr. 221.000)." };
        if (!string.IsNullOrWhiteSpace(i.BankCode) && !Regex.IsMatch(i.BankCode.Trim(), @"^\d{4}$"))
            e["bankCode"] = new[] { "Kód banky má 4 číslice." };
        if (!string.IsNullOrWhiteSpace(i.Code) && i.Code.Trim().Length > 10)
            e["code"] = new[] { "Kód má najviac 10 znakov." };
        if (!string.IsNullOrWhiteSpace(i.Swift) && !Regex.IsMatch(i.Swift.Trim().ToUpperInvariant(), @"^[A-Z0-9]{8}([A-Z0-9]{3})?$"))
            e["swift"] = new[] { "SWIFT kód má 8 alebo 11 znakov." };
        // Catches numeric values outside the enum that deserialization would accept.
        if (!Enum.IsDefined(i.Type)) e["type"] = new[] { "Neznámy typ účtu." };
        if (e.Count > 0) throw ApiException.Validation(e);
    }

    public static async Task EnsureChangeAllowedAsync(AppDbContext db, BankAccount x, BankAccountInput input)
    {
        // mena ani účet z osnovy sa pri účte s výpismi nemenia
        var newCurrency = string.IsNullOrWhiteSpace(input.Currency) ? "EUR" : input.Currency.Trim().ToUpperInvariant();
        var newNumber = (input.AccountNumber ?? x.AccountNumber).Trim();
        if ((newCurrency != x.Currency || newNumber != x.AccountNumber)
            && await db.BankStatements.AnyAsync(s => s.BankAccountId == x.Id))
            throw ApiException.Conflict($"Bankový účet {x.Name} už má výpisy – menu a účet nemožno zmeniť. Založte nový bankový účet.");
    }

    static void Apply(BankAccount x, BankAccountInput i)
    {
        x.Name = i.Name.Trim(); x.Iban = i.Iban.Replace(" ", "").ToUpper(); x.Bic = N(i.Bic);
        x.Currency = string.IsNullOrWhiteSpace(i.Currency) ? "EUR" : i.Currency.ToUpper();
        x.AccountNumber = i.AccountNumber.Trim(); x.IsDefault = i.IsDefault; x.OpeningBalance = i.OpeningBalance;
        x.StatementPrefix = N(i.StatementPrefix)?.ToUpperInvariant();
        x.Code = N(i.Code)?.ToUpperInvariant();
        x.BankName = N(i.BankName); x.BankCode = N(i.BankCode); x.Branch = N(i.Branch);
        // Whichever of Swift and Bic is given fills the other, upper-cased for Swift.
        x.Swift = (N(i.Swift) ?? x.Bic)?.ToUpperInvariant();          // nový kód „Swift“, Bic drží zhodu
        x.Bic ??= x.Swift;
        x.AccountNumberLegacy = N(i.AccountNumberLegacy);
        x.Type = i.Type; x.IsActive = i.IsActive;
        // údaje banky sa doplnia podľa IBAN-u
        Briremex.Api.Infrastructure.SkBanks.FillFromIban(x);
    }

    /// <summary>
    /// Incoming and outgoing totals are both positive; the matched count includes posted lines.
    /// </summary>
    static BankStatementDto ToDto(BankStatement s, Dictionary<Guid, string> names, bool includeLines = true) => new(s.Id, s.BankAccountId,
        names.GetValueOrDefault(s.BankAccountId) ?? "", s.Number, s.StatementDate, s.OpeningBalance, s.ClosingBalance, s.Status,
        includeLines ? s.Lines.OrderBy(l => l.LineNo).Select(l => new BankLineDto(l.Id, l.LineNo, l.Date, l.Amount,
            l.CounterpartyName, l.CounterpartyIban, l.VariableSymbol, l.ConstantSymbol, l.SpecificSymbol,
            l.Message, l.MatchedDocumentId, l.MatchedDocumentNumber, l.AccountNumber, l.Status,
            l.RuleId, l.RuleName, l.Text, l.PartnerId, l.ExchangeRate, l.AmountEur, l.ExternalId, l.MatchedBy)).ToList() : new(),
        s.Lines.Where(l => l.Amount > 0).Sum(l => l.Amount), -s.Lines.Where(l => l.Amount < 0).Sum(l => l.Amount),
        s.Lines.Count(l => l.Status != BankLineStatus.Unmatched), s.Lines.Count, null,
        s.Lines.Count(l => l.Status == BankLineStatus.Posted));

    /// <summary>
    /// Blank becomes null, anything else is trimmed.
    /// </summary>
    static string? N(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
