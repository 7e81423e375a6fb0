/*
 * Maps two company-scoped endpoints for the cash journal: a GET that reads the journal for a date
 * range, and a PUT that creates or updates one CashJournalRecord identified by a source kind and a
 * source id. The PUT works inside a database transaction. It first takes the company lock, then
 * checks the fiscal year, the allocations and rules that depend on the source kind, and then
 * writes. Voucher sources take their date, amount, account, number and description from the source
 * movement, while opening and "Closing" entries take them from the input. Concurrent edits are
 * caught through a Revision Guid that every save replaces.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Sync;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.SingleEntry;

/// <summary>Firemný peňažný denník.</summary>
public sealed class JournalModule : IEndpointModule
{
    public string Prefix => "/single-entry/journal";
    public string PermissionModule => "uctovnictvo";

    public void Map(RouteGroupBuilder secured)
    {
        RouteGroupBuilder group = secured.MapGroup(Prefix);
        // from and to bind from the query string, and the read covers only the company returned by
        // RequireCompany.
        _ = group.MapGet("", async (DateOnly from, DateOnly to,
            AppDbContext db, ICompanyContext cc)
            => await SingleEntryJournal.ReadAsync(db, cc.RequireCompany(), from, to))
            .WithSummary("Peňažný denník za vybrané obdobie vrátane členenia a zostatkov");
        _ = group.MapPut("/{source}/{id:guid}",
            async (string source, Guid id, JournalInput input, AppDbContext db,
                   ICompanyContext cc, CancellationToken ct) =>
        {
            // The source must be a voucher kind, an opening kind or the literal "Closing", and the
            // id must be non-empty, before any database work is done.
            if (id == Guid.Empty || (!SingleEntryJournal.IsVoucher(source) && !SingleEntryJournal.IsOpening(source) && source != "Closing"))
                throw ApiException.BadRequest("Neplatný druh alebo identifikátor účtovného zápisu.");
            Guid companyId = cc.RequireCompany();
            // The transaction covers the lock, every check and the save; if any check throws
            // before the commit, the awaited disposal ends the transaction without committing it.
            await using IDbContextTransaction transaction = await db.Database.BeginTransactionAsync(ct);
            // The company lock comes first, so all reads and checks below run after it is taken.
            _ = await OfflineLeases.LockCompany(db, companyId, ct);
            await SingleEntryJournal.RequireCompanyAsync(db, companyId);
            // The fiscal year holding input.Date must be open; its To date is used later for
            // "Closing" entries.
            FiscalYear fiscalYear = await FiscalYears.RequireOpenAsync(db, companyId, input.Date);
            CashJournalRecord? current = await db.CashJournalRecords.SingleOrDefaultAsync(r =>
                r.Source == source && r.SourceId == id, ct);
            // A null list becomes empty, and entries are sorted by category with ordinal
            // comparison so the stored JSON and the SequenceEqual check further down do not depend
            // on the order the client sent.
            List<JournalAllocation> allocations = [.. (input.Allocations ?? [])
                .OrderBy(p => p?.Category, StringComparer.Ordinal)];
            JournalCategories.Validate(source, input.AmountEur, allocations);
            string allocationsJson = System.Text.Json.JsonSerializer.Serialize(allocations);
            Guid? accountId;
            string number, description;
            if (SingleEntryJournal.IsVoucher(source))
            {
                JournalRow voucher = await SingleEntryJournal.VoucherAsync(db, source, id)
                    ?? throw ApiException.NotFound("Zdrojový pohyb");
                if (voucher.AmountEur is null)
                    throw ApiException.BadRequest("Najskôr doplňte kurz na zdrojovom doklade.");
                // The client's date and amount must still match the live voucher, so an assignment
                // made from an outdated view ends in Conflict.
                if (voucher.Date != input.Date || voucher.AmountEur != input.AmountEur)
                    throw ApiException.Conflict(
                        "Zdrojový pohyb sa zmenil. Obnovte denník a skontrolujte nový stav.");
                accountId = voucher.AccountId;
                number = voucher.Number;
                description = voucher.Description;
                // On the first Cash record the resolved cash register is written back to the
                // document, but only if the document has none yet; the same SaveChangesAsync
                // stores it.
                if (source == "Cash" && current is null)
                {
                    if (accountId is null)
                        throw ApiException.BadRequest(
                            "Na pokladničnom doklade vyberte pokladnicu alebo nastavte predvolenú pokladnicu v mene dokladu.");
                    Document? doc = await db.Documents.SingleOrDefaultAsync(
                        d => d.Id == id && d.CashRegisterId == null, ct);
                    if (doc is not null) doc.CashRegisterId = accountId;
                }
            }
            else
            {
                accountId = input.AccountId;
                number = input.Number?.Trim() ?? "";
                description = input.Description?.Trim() ?? "";
                // After trimming, the number must be 1 to 80 characters and the description 1 to
                // 300; an 81-character number is rejected.
                if (number.Length is 0 or > 80 || description.Length is 0 or > 300)
                    throw ApiException.BadRequest(
                        "Uveďte číslo dokladu (do 80 znakov) a popis zápisu (do 300 znakov).");
                // Opening entries must point to an existing register or bank account, and every
                // other non-voucher entry must have no account.
                if (source is "OpeningCash" or "OpeningBank")
                {
                    bool valid = source == "OpeningCash"
                        ? await db.CashRegisters.AnyAsync(r => r.Id == accountId, ct)
                        : await db.BankAccounts.AnyAsync(r => r.Id == accountId, ct);
                    if (!valid) throw ApiException.BadRequest("Vyberte pokladnicu alebo účet tejto firmy.");
                }
                else if (accountId is not null)
                    throw ApiException.BadRequest("Tento zápis nepatrí konkrétnej pokladnici ani účtu.");
                // Non-opening entries here are "Closing" ones, which the else branch below
                // requires to be dated on the fiscal year's To date.
                if (SingleEntryJournal.IsOpening(source))
                {
                    // At most one opening record may exist per source kind and account; the record
                    // with this same id is left out of the check so it can still be edited.
                    if (await db.CashJournalRecords.AnyAsync(r =>
                        r.Source == source && r.AccountId == accountId &&
                        r.SourceId != id, ct))
                        throw ApiException.Conflict("Začiatočný stav už existuje. Otvorte pôvodný zápis.");
                    if (source == "OpeningBank" && await db.BankStatements.AnyAsync(s =>
                        s.BankAccountId == accountId && s.Lines.Any(l => l.Date < input.Date), ct))
                        throw ApiException.BadRequest(
                            "Začiatočný stav musí predchádzať pohybom na bankovom účte.");
                    if (source == "OpeningCash")
                    {
                        CashRegister register = await db.CashRegisters.SingleAsync(r => r.Id == accountId, ct);
                        // A document blocks the opening balance when it is an issued, posted or
                        // paid cash receipt or expense, is not an opening item, is dated before
                        // the opening, and either belongs to this register or has no register
                        // while this register is the default for its currency (&& binds tighter
                        // than ||).
                        if (await db.Documents.AnyAsync(d =>
                            (d.Type == DocumentType.CashReceipt || d.Type == DocumentType.CashExpense)
                            && !d.IsOpeningItem
                            && (d.Status == DocumentStatus.Issued || d.Status == DocumentStatus.Posted
                                || d.Status == DocumentStatus.Paid)
                            && (d.CashRegisterId == accountId || d.CashRegisterId == null
                                && register.IsDefault && d.Currency == register.Currency)
                            && d.IssueDate < input.Date, ct))
                            throw ApiException.BadRequest(
                                "Začiatočný stav musí predchádzať pohybom v pokladnici.");
                    }
                }
                else if (input.Date != fiscalYear.To)
                    throw ApiException.BadRequest(
                        $"Uzávierkovú operáciu zadajte ku dňu závierky ({fiscalYear.To:d. M. yyyy}).");
            }
            if (current is not null)
            {
                // Moving a record to another date also requires the year of its old date to be
                // open.
                if (current.Date != input.Date)
                    _ = await FiscalYears.RequireOpenAsync(db, companyId, current.Date);
                JournalHistory history = JournalHistory.Read(current);
                // An unchanged save returns the stored Revision without checking input.Revision
                // and without writing anything.
                if (history.Effective.SequenceEqual(allocations) && current.Date == input.Date &&
                    current.AmountEur == input.AmountEur && current.AccountId == accountId &&
                    current.Number == number && current.Description == description)
                    return Results.Ok(new { current.Revision });
                if (SingleEntryJournal.IsVoucher(source))
                {
                    // For vouchers, date, amount and account come from the source, so a difference
                    // from the stored record means the source document changed after it was
                    // classified.
                    if (current.Date != input.Date || current.AmountEur != input.AmountEur ||
                        current.AccountId != accountId)
                        throw ApiException.Conflict(
                            "Pôvodný pohyb sa zmenil. Skontrolujte jeho zdrojový doklad.");
                    DateOnly todayCorrection = DateOnly.FromDateTime(
                        TimeZoneInfo.ConvertTimeBySystemTimeZoneId(
                            DateTime.UtcNow, "Europe/Bratislava"));
                    // The correction day must fall between the original date and today in
                    // Europe/Bratislava time, and its fiscal year must be open.
                    if (input.CorrectionDate is not { } correctionDay ||
                        correctionDay < current.Date || correctionDay > todayCorrection)
                        throw ApiException.BadRequest(
                            "Zadajte deň vykonania opravy od dátumu pôvodného dokladu najneskôr do dneška.");
                    _ = await FiscalYears.RequireOpenAsync(db, companyId, correctionDay);
                    // Here the JSON to store is the result of history.Correct, not the plain
                    // serialized list.
                    allocationsJson = history.Correct(correctionDay, input.CorrectionReason, allocations);
                }
            }
            // A new record needs input.Revision to be null, and an existing one needs the stored
            // value; for example, a null revision sent for an existing record ends in Conflict.
            if (current?.Revision != input.Revision)
                throw ApiException.Conflict(
                    "Zápis sa medzitým zmenil. Obnovte denník a skontrolujte údaje.");
            if (current is null)
            {
                current = new CashJournalRecord { Source = source, SourceId = id, CompanyId = companyId };
                _ = db.Add(current);
            }
            current.AccountId = accountId;
            current.Date = input.Date;
            current.Number = number;
            current.Description = description;
            current.AmountEur = input.AmountEur;
            current.AllocationsJson = allocationsJson;
            // A fresh Revision on every save makes any client still holding the old value get
            // Conflict on its next PUT.
            current.Revision = Guid.NewGuid();
            _ = await db.SaveChangesAsync(ct);
            // The commit comes after SaveChangesAsync, and the returned Revision is the value the
            // client must send with its next change.
            await transaction.CommitAsync(ct);
            return Results.Ok(new { current.Revision });
        }).WithSummary("Zaradenie pohybu alebo uloženie začiatočného a uzávierkového zápisu");
    }
}
