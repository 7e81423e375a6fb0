/*
 * Builds a single-entry cash journal for a company by turning cash documents and bank statement
 * lines into candidate rows, overlaying stored journal records, adding register FX rows and bank
 * opening balances, and then walking every row in a fixed order to compute running totals.
 * ReadAsync drives the process: it opens a transaction when the caller has none, checks the
 * company, gathers rows and warnings, and commits its own transaction at the end. CashRows and
 * BankRows build live rows through NewRow, Stored converts saved records into rows, and Apply
 * accumulates the cash, bank and transit balances. VoucherAsync reuses the two row builders to
 * fetch a single source movement by id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.SingleEntry;

public static partial class SingleEntryJournal
{
    /// <summary>
    /// Voucher sources come from live documents or statement lines, and ReadAsync checks each one
    /// against its stored record.
    /// </summary>
    internal static bool IsVoucher(string source) => source is "Cash" or "Bank";

    /// <summary>
    /// Opening rows are collected whatever their date and sort first within a day.
    /// </summary>
    internal static bool IsOpening(string source) =>
        source is "OpeningCash" or "OpeningBank" or "OpeningTransit";

    /// <summary>
    /// Throws Forbidden when the id is empty or is not the context's current company, NotFound when
    /// no company row matches, and Conflict when the company does not use single-entry accounting.
    /// </summary>
    public static async Task RequireCompanyAsync(AppDbContext db, Guid companyId)
    {
        if (companyId == Guid.Empty || db.CurrentCompanyId != companyId)
            throw ApiException.Forbidden("Vyberte firmu.");
        // The nullable cast lets a missing company come back as null instead of the enum's default
        // value.
        var accounting = await db.Companies.Where(c => c.Id == companyId)
            .Select(c => (AccountingSystem?)c.AccountingSystem)
            .SingleOrDefaultAsync();
        if (accounting is null) throw ApiException.NotFound("Firma");
        if (accounting != AccountingSystem.SingleEntry)
            throw ApiException.Conflict("Peňažný denník je dostupný vo firme s jednoduchým účtovníctvom.", "single_entry_required");
    }

    /// <summary>
    /// Takes posted, issued or paid cash receipts and expenses dated up to `to`, skipping opening
    /// items; a non-null id narrows the query to one document.
    /// </summary>
    static async Task<List<JournalRow>> CashRows(
        AppDbContext db, DateOnly to, Guid? id, List<CashRegister> registers)
    {
        var q = db.Documents.AsNoTracking()
            .Where(d => (id == null || d.Id == id)
                && d.IssueDate <= to && !d.IsOpeningItem
                && (d.Type == DocumentType.CashReceipt || d.Type == DocumentType.CashExpense)
                && (d.Status == DocumentStatus.Posted || d.Status == DocumentStatus.Issued
                    || d.Status == DocumentStatus.Paid));
        // The description falls back from the first item by line number, to the partner name, to
        // the note, and finally to an empty string.
        var documents = await q.Select(d => new
        {
            d.Id, d.IssueDate, d.Type, d.Number, d.Currency, d.ExchangeRate, d.TotalGross,
            d.CashRegisterId,
            Description = d.Items.OrderBy(i => i.LineNo).Select(i => i.Description).FirstOrDefault()
                ?? d.PartnerName ?? d.Note ?? ""
        }).ToListAsync();
        return documents.Select(d => {
            // A document with its own register uses that register, otherwise the default register
            // in its currency; when nothing matches, the account is null and the name becomes
            // "Pokladnica" plus the currency.
            var account = d.CashRegisterId is { } rid
                ? registers.FirstOrDefault(r => r.Id == rid)
                : registers.FirstOrDefault(r => r.IsDefault && r.Currency == d.Currency);
            var signed = d.Type == DocumentType.CashReceipt ? d.TotalGross : -d.TotalGross;
            return NewRow(d.Id, "Cash", d.IssueDate, d.Number, d.Description,
                account?.Id, account?.Name ?? $"Pokladnica {d.Currency}",
                d.Currency == "EUR" ? signed : d.ExchangeRate > 0
                    ? Money.ToEur(signed, d.Currency, d.ExchangeRate) : null);
        }).ToList();
    }

    /// <summary>Pohyby na bankových účtoch – riadky výpisov, v EUR podľa kurzu riadku.</summary>
    static async Task<List<JournalRow>> BankRows(AppDbContext db, DateOnly to, Guid? id)
    {
        var banks = await db.BankAccounts.AsNoTracking().ToListAsync();
        // Flattens statements into their lines while keeping the account id and statement number,
        // so a row number reads as "statement/lineNo".
        var lines = await db.BankStatements.AsNoTracking()
            .SelectMany(s => s.Lines, (s, l) => new { Line = l, s.BankAccountId, Statement = s.Number })
            .Where(x => (id == null || x.Line.Id == id) && x.Line.Date <= to)
            .ToListAsync();
        return lines.Select(x =>
        {
            var bank = banks.FirstOrDefault(b => b.Id == x.BankAccountId);
            var l = x.Line;
            return NewRow(l.Id, "Bank", l.Date, $"{x.Statement}/{l.LineNo}",
                l.Text ?? l.Message ?? l.CounterpartyName ?? "",
                bank?.Id, bank?.Name ?? "Bankový účet",
                bank is null || bank.Currency == "EUR" ? l.Amount : l.AmountEur);
        }).ToList();
    }

    /// <summary>
    /// DateOnly.MaxValue removes the date cutoff so that only the id filters; the result is null
    /// when nothing matches, and a bank id is a statement line id.
    /// </summary>
    internal static async Task<JournalRow?> VoucherAsync(AppDbContext db, string source, Guid id) =>
        (source == "Cash" ? await CashRows(db, DateOnly.MaxValue, id, await db.CashRegisters.AsNoTracking().ToListAsync())
            : await BankRows(db, DateOnly.MaxValue, id)).SingleOrDefault();

    /// <summary>
    /// Fresh rows have no allocations and no revision, and they count as classified only when the
    /// amount is exactly zero; a null amount stays unclassified.
    /// </summary>
    static JournalRow NewRow(Guid id, string source, DateOnly date, string number, string? description,
        Guid? accountId, string accountName, decimal? amount) =>
        new(id, source, date, number, description, accountId, accountName, amount, [], amount == 0,
            null, new JournalBalance(0, 0, 0));

    /// <summary>
    /// Stored rows are always classified and carry the original allocations, while effective
    /// allocations are attached only to voucher sources.
    /// </summary>
    static JournalRow Stored(CashJournalRecord r, string accountName, JournalHistory history) =>
        new(r.SourceId, r.Source, r.Date, r.Number, r.Description, r.AccountId, accountName, r.AmountEur,
            history.Original, true, r.Revision, new JournalBalance(0, 0, 0),
            EffectiveAllocations: IsVoucher(r.Source) ? history.Effective : null);

    /// <summary>
    /// A null amount counts as 0. Cash, OpeningCash and CashFx rows move cash, Bank and OpeningBank
    /// rows move bank, and OpeningTransit adds to transit, while other rows reduce transit by their
    /// classified Transit allocations; for example, a classified bank row of 200 with 50 in Transit
    /// adds 200 to bank and takes 50 from transit.
    /// </summary>
    static JournalBalance Apply(JournalBalance balance, JournalRow row)
    {
        var amount = row.AmountEur ?? 0;
        var transit = row.Classified ? row.Allocations.Where(a => a.Category == "Transit").Sum(a => a.Amount) : 0;
        return new JournalBalance(balance.Cash + (row.Source is "Cash" or "OpeningCash" or "CashFx" ? amount : 0),
            balance.Bank + (row.Source is "Bank" or "OpeningBank" ? amount : 0),
            balance.Transit + (row.Source == "OpeningTransit" ? amount : -transit));
    }

    public static async Task<JournalResult> ReadAsync(AppDbContext db, Guid companyId, DateOnly from, DateOnly to)
    {
        // Npgsql gets RepeatableRead and other providers get Serializable, so every query below
        // reads one consistent state.
        var isolation = db.Database.IsNpgsql() ? System.Data.IsolationLevel.RepeatableRead : System.Data.IsolationLevel.Serializable;
        await using var transaction = db.Database.CurrentTransaction == null
            ? await db.Database.BeginTransactionAsync(isolation) : null;
        await RequireCompanyAsync(db, companyId);
        if (to < from)
            throw ApiException.BadRequest("Koniec obdobia nemôže predchádzať jeho začiatku.");
        var registers = await db.CashRegisters.AsNoTracking().OrderBy(a => a.Code).ToListAsync();
        var banks = await db.BankAccounts.AsNoTracking().OrderBy(a => a.Name).ToListAsync();
        var accounts = registers.Select(r => new JournalAccount(r.Id, "Cash", r.Name, r.Currency))
            .Concat(banks.Select(a => new JournalAccount(a.Id, "Bank", a.Name, a.Currency))).ToList();
        var rows = await CashRows(db, to, null, registers);
        rows.AddRange(await BankRows(db, to, null));
        // Keys are (source, id) pairs, and a duplicate key would throw; matched entries are
        // removed below, so what remains are movements that have no stored record.
        var sourceRows = rows.ToDictionary(r => (r.Source, r.Id));
        // Opening records are read regardless of date so that later openings still appear in the
        // openings list.
        var records = await db.CashJournalRecords.AsNoTracking()
            .Where(r => r.Date <= to || r.Source.StartsWith("Opening"))
            .ToListAsync();
        var effective = new List<JournalRow>();
        var warnings = new List<string>();
        var openings = new List<JournalRow>();
        foreach (var record in records)
        {
            var row = Stored(record, accounts.FirstOrDefault(a => a.Id == record.AccountId)?.Name ?? "",
                JournalHistory.Read(record));
            if (IsOpening(row.Source)) openings.Add(row);
            // Records dated after `to` serve only as openings.
            if (record.Date > to) continue;
            // A voucher record stays valid only while its live source still exists with the same
            // date, account and EUR amount; it then takes the live account name and appends its
            // history's correction rows up to `to`.
            if (!IsVoucher(row.Source)) effective.Add(row);
            else if (sourceRows.Remove((row.Source, row.Id), out var current)
                && current.Date == row.Date
                && current.AccountId == row.AccountId
                && current.AmountEur == row.AmountEur)
            {
                row = row with { AccountName = current.AccountName };
                effective.Add(row);
                effective.AddRange(JournalHistory.Read(record).CorrectionRows(row, to));
            }
            else
            {
                // The source is gone or changed, so the stored row is kept but marked
                // unclassified, and any live row that was removed is dropped in its favour.
                warnings.Add($"Zaúčtovaný doklad {row.Number} sa odlišuje od aktuálneho zdroja. Skontrolujte opravu evidencie.");
                effective.Add(row with { Classified = false });
            }
        }
        // Live movements without a record enter the journal as built, which means unclassified
        // unless their amount is zero.
        effective.AddRange(sourceRows.Values);
        // Adds FX rows from register closings that hold FX evidence and end by `to`; First throws
        // if the closing's register is missing.
        foreach (var closing in await db.CashRegisterClosings.AsNoTracking()
            .Where(c => c.To <= to && c.FxEvidenceJson != null).OrderBy(c => c.Number).ToListAsync())
            effective.AddRange(RegisterFx.Rows(closing,
                registers.First(r => r.Id == closing.CashRegisterId).Name));
        // Each fiscal year ending inside the period adds the warnings from RegisterFx.Missing.
        foreach (var yearEnd in await db.FiscalYears.Where(y => y.CompanyId == companyId
            && y.To >= from && y.To <= to).Select(y => y.To).ToListAsync())
            warnings.AddRange(await RegisterFx.Missing(db, companyId, yearEnd, default));
        var statements = await db.BankStatements.AsNoTracking()
            .Select(s => new { s.BankAccountId, s.StatementDate, s.Id, s.Number, s.OpeningBalance, s.ClosingBalance,
                Movement = s.Lines.Sum(l => l.Amount), FirstLine = s.Lines.Min(l => (DateOnly?)l.Date) })
            .ToListAsync();
        // Orders each account's chain by first line date, falling back to statement date for empty
        // statements, then by statement date, then by id.
        var byAccount = statements.OrderBy(s => s.FirstLine ?? s.StatementDate).ThenBy(s => s.StatementDate).ThenBy(s => s.Id)
            .ToLookup(s => s.BankAccountId);
        var systemStart = await db.FiscalYears.Where(f => f.CompanyId == companyId)
            .MinAsync(f => (DateOnly?)f.From);
        foreach (var bank in banks)
        {
            var chain = byAccount[bank.Id];
            var first = chain.FirstOrDefault();
            var opening = openings.FirstOrDefault(r => r.Source == "OpeningBank" && r.AccountId == bank.Id);
            // For EUR accounts with a stored opening, each statement must open at the expected
            // value, which starts as the stored opening and then becomes the previous closing;
            // other accounts skip the check for their first statement only.
            decimal? expected = bank.Currency == "EUR" ? opening?.AmountEur : null;
            foreach (var statement in chain.Where(s => s.StatementDate <= to))
            {
                if (expected is not null && statement.OpeningBalance != expected)
                    warnings.Add($"Účet {bank.Name}, výpis {statement.Number}: nesúlad začiatočného stavu {Money.Format(statement.OpeningBalance - expected.Value)} {bank.Currency}. Skontrolujte nadväznosť výpisov.");
                if (statement.OpeningBalance + statement.Movement != statement.ClosingBalance)
                    warnings.Add($"Výpis {statement.Number}: po započítaní pohybov nesedí konečný stav. Skontrolujte úplnosť výpisu.");
                expected = statement.ClosingBalance;
            }
            // Without a stored opening, the bank opening comes from the first statement, or from
            // the account card when there are no statements; a zero amount needs no row.
            if (opening is null)
            {
                var amount = first?.OpeningBalance ?? bank.OpeningBalance;
                if (amount != 0)
                {
                    // The date falls back from the first line, to the statement date, to the
                    // earliest fiscal year start; with no date at all, nothing is added.
                    var date = first?.FirstLine ?? first?.StatementDate ?? systemStart;
                    if (date is not null)
                    {
                        if (bank.Currency != "EUR")
                        {
                            if (date <= to) warnings.Add($"Účet {bank.Name} má začiatočný stav v {bank.Currency}. Doplňte jeho začiatočný stav v eurách.");
                        }
                        else
                        {
                            // The proposed opening is classified and listed among openings, and it
                            // joins the totals only when it falls on or before `to`.
                            var row = NewRow(bank.Id, "OpeningBank", date.Value, first?.Number ?? "ZS",
                                first != null ? "Začiatočný stav podľa prvého výpisu" : "Začiatočný stav z karty účtu",
                                bank.Id, bank.Name, amount) with { Classified = true };
                            openings.Add(row);
                            if (date <= to) { effective.Add(row); warnings.Add($"Účet {bank.Name}: skontrolujte a potvrďte prevzatý začiatočný stav v záložke Začiatočné stavy."); }
                        }
                    }
                }
            }
        }
        var accountBalances = new Dictionary<Guid, decimal>();
        var balance = new JournalBalance(0, 0, 0);
        var opened = balance;
        var reviewed = new List<JournalRow>();
        // Same-day order is openings, then movements, then CashFx, then Closing, followed by
        // ordinal number, source and id, which keeps running balances deterministic.
        foreach (var row in effective.OrderBy(r => r.Date).ThenBy(r => IsOpening(r.Source) ? 0 : r.Source == "Closing" ? 3 : r.Source == "CashFx" ? 2 : 1)
            .ThenBy(r => r.Number, StringComparer.Ordinal).ThenBy(r => r.Source, StringComparer.Ordinal).ThenBy(r => r.Id))
        {
            // Totals run from the earliest row; rows before `from` only advance the opening
            // balance, while period rows keep snapshots of the total and per-account balances.
            balance = Apply(balance, row);
            decimal? accountBalance = null;
            if (row.AccountId is { } a && row.AmountEur is { } value)
                accountBalance = accountBalances[a] = accountBalances.GetValueOrDefault(a) + value;
            if (row.Date < from) opened = balance;
            else reviewed.Add(row with { Balance = balance, AccountBalance = accountBalance });
        }
        var unclassified = reviewed.Count(r => !r.Classified && r.AmountEur is not null);
        if (unclassified > 0)
            warnings.Add($"Pohyby bez potvrdeného členenia v období: {unclassified}.");
        // Counts unclassified vouchers dated before the period, since they distort the transit
        // opening.
        var carried = effective.Count(r => r.Date < from && IsVoucher(r.Source) && !r.Classified);
        if (carried > 0) warnings.Add($"Pred začiatkom obdobia zostali nezatriedené pohyby ({carried}). Skontrolujte začiatočný stav priebežných položiek.");
        var missingAmount = effective.Count(r => IsVoucher(r.Source) && r.AmountEur is null);
        if (missingAmount > 0) warnings.Add($"Pohyby bez prepočtu na eurá: {missingAmount}. Doplňte kurz v zdrojovom doklade alebo vo výpise.");
        // Commits only a transaction opened here and leaves an outer transaction to its owner.
        if (transaction is not null) await transaction.CommitAsync();
        return new JournalResult(from, to, opened, balance, reviewed,
            openings.OrderBy(r => r.Date).ThenBy(r => r.Number).ToList(), JournalCategories.All,
            accounts, warnings, JournalTotals.Of(reviewed));
    }
}
