/*
 * Serves a cash book over HTTP for the current company. It loads cash receipt and expense
 * documents, opening-cash journal records and, in single-entry accounting kept in EUR, exchange
 * differences from register closings, and turns them all into uniform book events. Events dated
 * before the period are summed into an opening balance, and the sorted period events are walked to
 * build rows with a running balance. The from, to and registerId query values narrow the period
 * and register, and the register's currency decides whether amounts stay in it or are converted to
 * EUR.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.SingleEntry;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class CashEndpoints
{
    public static void MapCash(this RouteGroupBuilder g)
    {
        // Pokladničná kniha — hotovostné doklady, počiatočné stavy a kurzové rozdiely
        // pokladne ako riadky s priebežným zostatkom.
        g.MapGet("/cash/book", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // Several branches depend on single: whether drafts count, whether opening items are
            // excluded, and whether opening records and FX rows are loaded at all.
            var single = await db.Companies.AnyAsync(c => c.Id == companyId && c.AccountingSystem == AccountingSystem.SingleEntry);

            var today = DateOnly.FromDateTime(DateTime.Today);
            var from = DateOnly.TryParse(req.Query["from"], out var f) ? f : new DateOnly(today.Year, today.Month, 1);
            // A missing or unparseable to falls back to one month after from minus a day, so a
            // from on the 10th gives a to on the 9th of the next month.
            var to = DateOnly.TryParse(req.Query["to"], out var t) ? t : from.AddMonths(1).AddDays(-1);
            // An invalid registerId is treated as no filter, covering all registers.
            var regId = Guid.TryParse(req.Query["registerId"], out var rid) ? rid : (Guid?)null;

            var registers = await db.CashRegisters.AsNoTracking().ToListAsync();
            // reg stays null when no id is given or the id is unknown; foreign is then false and
            // amounts are reported in EUR.
            var reg = regId is { } id ? registers.FirstOrDefault(r => r.Id == id) : null;

            // Hotovostné doklady (prichod/vydaj) podľa pokladne; záznamy so Source=OpeningCash
            // sú počiatočný zostatok, nie pohyb.
            var items = await db.Documents.Include(d => d.Items).Where(d =>
                    (d.Type == DocumentType.CashReceipt || d.Type == DocumentType.CashExpense) &&
                    (d.Status == DocumentStatus.Issued || d.Status == DocumentStatus.Posted || d.Status == DocumentStatus.Paid || (single && d.Status == DocumentStatus.Draft)) &&
                    (!single || !d.IsOpeningItem) && d.IssueDate <= to)
                .ToListAsync();
            // The queries set no lower date bound, because documents before from are still needed
            // for the opening balance.
            var docs = CashBook.OfRegister(items, registers, regId);

            var opening = single
                ? await db.CashJournalRecords.AsNoTracking().Where(r =>
                    r.Source == "OpeningCash" && r.Date <= to && (regId == null || r.AccountId == regId)).ToListAsync()
                : new List<CashJournalRecord>();

            // Pokladňa v cudzej mene sa vedie vo svojej mene, ak žiadny počiatočný stav
            // nemá nenulovú sumu v EUR.
            var foreign = reg is not null && reg.Currency != "EUR"
                && !opening.Any(r => r.AmountEur != 0);

            // The description comes from the item with the lowest LineNo. The gross total becomes
            // income or expense by type, kept in document currency when foreign and converted to
            // EUR otherwise.
            var events = docs.Select(d => new BookEvent(
                d.IssueDate, d.Id, d.Number, d.Type.ToString(), d.PartnerName,
                d.Items.OrderBy(i => i.LineNo).FirstOrDefault()?.Description,
                d.Type == DocumentType.CashReceipt ? (foreign ? d.TotalGross : Money.ToEur(d.TotalGross, d.Currency, d.ExchangeRate)) : 0,
                d.Type == DocumentType.CashExpense ? (foreign ? d.TotalGross : Money.ToEur(d.TotalGross, d.Currency, d.ExchangeRate)) : 0)).ToList();
            // Opening records are flagged Opening and enter as income, with a null AmountEur
            // counted as 0.
            events.AddRange(opening.Select(r => new BookEvent(
                r.Date, r.SourceId, r.Number, r.Source, null, r.Description, r.AmountEur ?? 0, 0, true)));

            // Kurzové rozdiely z uzávierok pokladne — len v jednoduchom účtovníctve
            // a pri vedení v EUR.
            if (single && !foreign)
            {
                var closings = await db.CashRegisterClosings.AsNoTracking().Where(c =>
                    c.FxEvidenceJson != null && c.To <= to && (regId == null || c.CashRegisterId == regId)).ToListAsync();
                foreach (var closing in closings)
                {
                    // First throws if a closing's register is not among the loaded registers.
                    var registerName = registers.First(r => r.Id == closing.CashRegisterId).Name;
                    // The signed AmountEur is split by sign, so -12.50 becomes income 0 and
                    // expense 12.50.
                    foreach (var row in RegisterFx.Rows(closing, registerName))
                        events.Add(new BookEvent(row.Date, row.Id, row.Number, row.Source, null,
                            row.Description, Math.Max(row.AmountEur!.Value, 0), Math.Max(-row.AmountEur!.Value, 0)));
                }
            }

            var openingBalance = events.Where(e => e.Date < from).Sum(e => e.Income - e.Expense);
            // V rámci dňa idú najprv počiatočné stavy, kurzové rozdiely na koniec.
            var periodEvents = events.Where(e => e.Date >= from)
                .OrderBy(e => e.Date).ThenByDescending(e => e.Opening).ThenBy(e => e.Type == "CashFx").ThenBy(e => e.Number, StringComparer.Ordinal).ThenBy(e => e.Id)
                .ToList();
            // Each row's Balance is cumulative: an opening of 100, then a receipt of 50 and an
            // expense of 30, gives 150 then 120.
            var running = openingBalance;
            var rows = new List<object>();
            foreach (var e in periodEvents)
            {
                running += e.Income - e.Expense;
                rows.Add(new { e.Date, e.Id, e.Number, e.Type, e.Partner, e.Description, e.Income, e.Expense, Balance = running });
            }

            // closingBalance equals openingBalance when the period has no events.
            return Results.Ok(new
            {
                from, to,
                openingBalance,
                rows,
                closingBalance = running,
                currency = foreign ? reg!.Currency : "EUR",
                registerId = regId,
                // Počiatočné stavy sa do príjmov nezapočítavajú.
                totalIncome = periodEvents.Where(e => !e.Opening).Sum(e => e.Income),
                totalExpense = periodEvents.Sum(e => e.Expense)
            });
        });
    }

    /// <summary>
    /// Opening defaults to false, so only opening-cash records set it.
    /// </summary>
    private sealed record BookEvent(
        DateOnly Date, Guid Id, string Number, string Type, string? Partner,
        string? Description, decimal Income, decimal Expense, bool Opening = false);
}
