/*
 * Seeds a demo company's books. It resets the company's bank account from its IBAN and zeroes
 * cash. Then it runs partners, stock, opening entries, assets, and a month-by-month loop of
 * documents and bank statements. Year-end closings follow for double-entry books, then extras,
 * before a final save. SettleAsync picks each invoice's payment date and queues the bank lines
 * that later statements use.
 */
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Demo;

public sealed partial class DemoRealisticSeeder
{
    private sealed partial class Run
    {
        public async Task ExecuteAsync()
        {
            acc = await db.BankAccounts.IgnoreQueryFilters().FirstAsync(a => a.CompanyId == def.Id);
            acc.Iban = def.Iban;
            acc.Code = "HB";
            // Bank details are cleared so FillFromIban derives them only from the IBAN.
            acc.BankCode = null;
            acc.BankName = null;
            acc.AccountNumberLegacy = null;
            acc.Swift = null;
            SkBanks.FillFromIban(acc);
            // Bic takes the Swift value only when FillFromIban left Bic null.
            acc.Bic ??= acc.Swift;
            acc.OpeningBalance = 0m;

            warehouse = await db.Warehouses.IgnoreQueryFilters().FirstAsync(w => w.CompanyId == def.Id);
            cash = 0m;

            await PartnersAsync();
            await StockAsync();
            // Opening entries and the closings below run only for double-entry books.
            if (doubleEntry) await OpeningAsync();
            await AssetsAsync();

            for (var month = 1; month <= Months; month++)
            {
                await MonthAsync(month);
                await StatementAsync(month);
                // Clearing after each month keeps the change tracker from growing with every month
                // of generated documents.
                db.ChangeTracker.Clear();
            }

            if (doubleEntry)
            {
                await AssetClosingsAsync();
                if (vatPayer) await VatClosingsAsync();
                await SzcpAsync();
            }

            await ExtrasAsync();
            await db.SaveChangesAsync();
            db.ChangeTracker.Clear();
        }

        private async Task SettleAsync(Document d, DemoPartnerDef cdef, DateOnly issue)
        {
            if (cdef.Pay == DemoPayStyle.Cash)
            {
                await PayByCashAsync(d, issue);
                return;
            }

            DateOnly? paid = cdef.Pay switch
            {
                DemoPayStyle.OnTime => issue.AddDays(rnd.Next(2, Math.Max(3, cdef.DueDays + 1))),
                DemoPayStyle.Late => issue.AddDays(cdef.DueDays + rnd.Next(3, 32)),
                _ => ++badCount % 2 != 0 ? default(DateOnly?) : issue.AddDays(cdef.DueDays + rnd.Next(10, 40)),
            };

            var due = issue.AddDays(cdef.DueDays);
            // Keep at least one recent invoice visibly overdue in the current year.
            if (!overdueShown && year == today.Year && (Months - issue.Month) is 1 or 2 && due < today)
                paid = null;

            if ((!paid.HasValue || paid.Value > today) && due < today)
                overdueShown = true;

            // Payments dated after today are dropped, so they never reach a statement.
            if (paid is { } payDate && payDate <= today)
                pending.Add(new PendingLine(payDate, d.TotalGross, d.PartnerName ?? "", cdef.Iban, d.VariableSymbol,
                    "Faktúra " + d.Number, null, null));
        }
    }
}
