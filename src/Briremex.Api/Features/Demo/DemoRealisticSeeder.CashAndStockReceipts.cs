/*
 * Generates demo cash and stock records for one seeding run. It covers stock receipts for purchase
 * invoices, production issues from a material warehouse, monthly cash sales, cash payments to
 * suppliers, cash top-ups from the bank, deposits of surplus cash, and credit notes against recent
 * domestic invoices. All methods share the running cash balance `cash`: receipts raise it and
 * expenses lower it, so later calls react to earlier ones. Bank-side counterparts are queued in
 * `pending` for later statements. Documents go through the documents service and are then posted
 * under double entry or only issued; an ApiException removes the record from the context and is
 * logged at debug level.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Bank;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Partners;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Demo;

public sealed partial class DemoRealisticSeeder
{
    private sealed partial class Run
    {
        /// <summary>
        /// Only invoice items linked to a stock item become receipt lines; the material warehouse
        /// is used when one exists, otherwise the general warehouse.
        /// </summary>
        private async Task StockReceiptAsync(Document inv)
        {
            var wh = materialWarehouse ?? warehouse!;
            var receipt = new StockMovement
            {
                CompanyId = def.Id, Type = StockMovementType.Receipt, WarehouseId = wh.Id,
                Date = inv.IssueDate, PartnerId = inv.PartnerId, PartnerName = inv.PartnerName,
                DocumentId = inv.Id, DocumentNumber = inv.Number, InvoiceNumber = inv.ExternalNumber,
                Note = $"Príjemka k dokladu {inv.Number}",
                Number = await documents.NextNumberAsync(DocumentType.StockReceipt, year)
            };
            // Line numbers count only stock-linked items, so they stay contiguous when service
            // lines are skipped.
            var ln = 1;
            foreach (var i in inv.Items.Where(i => i.StockItemId is not null))
                receipt.Lines.Add(new StockMovementLine
                {
                    StockMovementId = receipt.Id, LineNo = ln++, StockItemId = i.StockItemId!.Value,
                    Quantity = i.Quantity, UnitPrice = i.UnitPrice, Value = Money.R2(i.Quantity * i.UnitPrice)
                });
            db.StockMovements.Add(receipt);
            // The movement is saved only after PostMovement succeeds; if posting throws
            // ApiException, the receipt is dropped from the context and seeding carries on.
            try
            {
                await StockEndpoints.PostMovement(receipt, db, documents);
                await db.SaveChangesAsync();
            }
            catch (ApiException e)
            { db.StockMovements.Remove(receipt); logger?.LogDebug("Demo {Key}: príjemka – {Error}", def.Key, e.Message); }

            // A material issue is generated only when a separate material warehouse exists, and it
            // takes from the same warehouse the receipt went into.
            if (materialWarehouse is not null)
            {
                // rnd.Next excludes its upper bound, so the issue falls 5 to 14 days after the
                // invoice; the next statement clamps it to today to avoid future movements.
                var issueDate = inv.IssueDate.AddDays(rnd.Next(5, 15));
                var issue = new StockMovement
                {
                    CompanyId = def.Id, Type = StockMovementType.Issue, WarehouseId = wh.Id,
                    Date = issueDate <= today ? issueDate : today, Note = "Výdaj materiálu do výroby",
                    Number = await documents.NextNumberAsync(DocumentType.StockIssue, year)
                };
                // Spotreba 80 % prijatého materiálu, v celých kusoch
                var ln2 = 1;
                // Each quantity is 80 % rounded down, e.g. 7 received gives 5 issued (5.6
                // floored), while 1 received gives 0.
                foreach (var l in receipt.Lines)
                    issue.Lines.Add(new StockMovementLine
                    {
                        StockMovementId = issue.Id, LineNo = ln2++, StockItemId = l.StockItemId,
                        Quantity = Math.Floor(l.Quantity * 0.8m)
                    });
                db.StockMovements.Add(issue);
                try
                {
                    await StockEndpoints.PostMovement(issue, db, documents);
                    await db.SaveChangesAsync();
                }
                catch (ApiException e)
                { db.StockMovements.Remove(issue); logger?.LogDebug("Demo {Key}: výdajka materiálu – {Error}", def.Key, e.Message); }
            }
        }

        private async Task CashAsync(int m)
        {
            var rate = 1;
            // The +1 makes the profile's maximum reachable, because Next excludes its upper bound.
            var count = rnd.Next(profile.CashSalesPerMonth.Item1, profile.CashSalesPerMonth.Item2 + 1);
            // The sorted set yields distinct days in ascending order, and days 1 to 28 exist in
            // every month.
            var days = new SortedSet<int>();
            while (days.Count < count) days.Add(rnd.Next(1, 29));               // náhodné, navzájom rôzne dni predaja
            foreach (var day in days)
            {
                var date = D(m, day);
                // Days are ascending, so the first date after today ends the loop for the rest of
                // the month.
                if (date > today) break;
                // One item per configured cash-sale line with quantity 1; the step passed to
                // Amount is 1 when the maximum is at least 100, otherwise 0.10, and account
                // 648.000 gets VatSumType "V".
                var items = profile.CashSales.Select((s, i) => new DocumentItemDto(null, i + 1, s.Text, 1m, "ks",
                    Amount(s.Min, s.Max, s.Max >= 100 ? 1m : 0.10m), Vat(s.Vat, vatPayer), 0m, s.Account,
                    null, null, null, VatSumType: s.Account == "648.000" ? "V" : null)).ToList();
                // With probability 0.3 the last item is dropped, but only when at least two lines
                // are configured, so a receipt is never left empty.
                if (profile.CashSales.Count > 1 && Chance(0.3)) items.RemoveAt(items.Count - 1);   // mix sortimentu (niektorý deň posledná položka chýba)
                var doc = await documents.CreateAsync(new DocumentInput(DocumentType.CashReceipt, null, null, date, null, date,
                    date, "EUR", rate, null, null, null, null, null, null, null, PaymentMethod.Cash, items,
                    null, null, null, false, null, null, null, null, null, false, false, null, null, profile.EkasaCashSales));
                if (doubleEntry) await documents.PostAsync(doc, false); else await documents.IssueAsync(doc);
                // The balance grows by the document's computed gross total.
                cash += doc.TotalGross;
            }
        }

        /// <summary>Pokladničný výdavok dodávateľovi. Pri nedostatku hotovosti v pokladni sa preskakuje.</summary>
        private async Task CashExpenseAsync(DateOnly date, Partner supplier, string text, decimal amount, string vat, string account)
        {
            var rate = 1;
            // Example: amount 100 with code "23" gives 123.00; an unknown code counts as 0 %.
            var gross = Money.R2(amount * (1 + VatPercent(vat) / 100m));
            // The payment is skipped when it would leave less than 30 in the till, e.g. cash 150
            // and gross 123 leave 27.
            if (cash - gross < 30) return;
            var doc = await documents.CreateAsync(new DocumentInput(DocumentType.CashExpense, null, supplier.Id, date, null, date,
                date, "EUR", rate, null, null, null, null, null, null, null, PaymentMethod.Cash,
                [new DocumentItemDto(null, 1, text, 1, "ks", amount, vat, 0, account, null, null, null)]));
            try
            {
                if (doubleEntry) await documents.PostAsync(doc, false); else await documents.IssueAsync(doc);
            }
            catch (ApiException e)
            { db.Documents.Remove(doc); logger?.LogDebug("Demo {Key}: VPD – {Error}", def.Key, e.Message); return; }
            // The balance is reduced only after posting or issuing succeeded.
            cash -= doc.TotalGross;
        }

        /// <summary>
        /// Any other code, including "0", yields 0 %.
        /// </summary>
        private static decimal VatPercent(string code) => code switch { "23" => 23, "19" => 19, "5" => 5, _ => 0 };

        /// <summary>U neplátcu DPH je nákladom suma s daňou, ak je dodávateľ platiteľom DPH.</summary>
        private decimal GrossForNonPayer(decimal net, string vat, DemoPartnerDef supplier) =>
            !vatPayer && supplier.IcDph is not null ? Money.R2(net * (1 + VatPercent(vat) / 100m)) : net;

        /// <summary>Dotácia pokladnice z bankového účtu v prvom mesiaci a dopĺňanie
        /// pri poklese zostatku – inak hrozí schodok a žiadne pokladničné výdavky.</summary>
        private async Task CashOpeningAsync(int m)
        {
            var rate = 1;
            // Month 1 always deposits OpeningCash; later months top up only when the balance is
            // below 150, by at least 300, e.g. OpeningCash 200 and cash 120 give 300.
            var amount = m == 1 ? profile.OpeningCash
                : cash < 150 ? Math.Max(profile.OpeningCash, 300m) : 0m;
            if (amount <= 0m) return;
            // The first month uses day 2; later months a day from 1 to 4.
            var date = D(m, m == 1 ? 2 : rnd.Next(1, 5));
            if (date > today) return;
            var doc = await documents.CreateAsync(new DocumentInput(DocumentType.CashReceipt, null, null, date, null, date,
                date, "EUR", rate, null, null, null, null, null, null, null, PaymentMethod.Cash,
                [new DocumentItemDto(null, 1, "Dotácia pokladnice z bankového účtu", 1, "ks", amount, "0", 0, "261.000", null, null, null, VatSumType: "V")]));
            if (doubleEntry) await documents.PostAsync(doc, false); else await documents.IssueAsync(doc);
            cash += amount;
            // A negative bank line records the matching withdrawal; the 261.000 account is set
            // only under double entry.
            this.pending.Add(new PendingLine(date, -amount, def.Name, def.Iban, null, "Výber hotovosti", doubleEntry ? "261.000" : null, null));
        }

        /// <summary>Odvod prebytočnej hotovosti na bankový účet výpisom z banky.</summary>
        private async Task CashDepositAsync(int m)
        {
            var rate = 1;
            // Nothing is deposited unless the balance exceeds the profile threshold.
            if (cash <= profile.CashDepositAbove) return;
            var date = MonthEnd(m);
            if (date > today) date = today;
            // In the last seeded month no deposit is made when the date, after clamping to today,
            // is before the 20th.
            if (date.Day < 20 && m == Months) return;
            // About half the threshold stays in the till and the rest is rounded down to tens,
            // e.g. cash 1237 and threshold 500 give floor(987 / 10) * 10 = 980.
            var amount = Money.R2(Math.Floor((cash - profile.CashDepositAbove / 2) / 10) * 10);
            // Amounts under 100 are not worth a deposit and are skipped.
            if (amount < 100) return;
            var doc = await documents.CreateAsync(new DocumentInput(DocumentType.CashExpense, null, null, date, null, date,
                date, "EUR", rate, null, null, null, null, null, null, null, PaymentMethod.Cash,
                [new DocumentItemDto(null, 1, "Odvod hotovosti na bankový účet", 1, "ks", amount, "0", 0, "261.000", null, null, null, VatSumType: "V")]));
            try
            {
                if (doubleEntry) await documents.PostAsync(doc, false); else await documents.IssueAsync(doc);
            }
            catch (ApiException e)
            { db.Documents.Remove(doc); logger?.LogDebug("Demo {Key}: odvod hotovosti – {Error}", def.Key, e.Message); return; }
            cash -= amount;
            // A positive bank line records the cash arriving on the account.
            this.pending.Add(new PendingLine(date, amount, def.Name, def.Iban, null, "Vklad hotovosti", doubleEntry ? "261.000" : null, null));
        }

        /// <summary>Dobropis na časť dodávky z nedávnej tuzemskej faktúry (reklamácia / vrátený tovar).</summary>
        private async Task CreditNoteAsync(int m)
        {
            var rate = 1;
            var date = Day(m, 2, 20);
            // A null from Day means no credit note this month.
            if (date is null) return;
            // Candidates are issued, paid or posted Slovak invoices issued before the date, newest
            // first; the most recent one is skipped and at most 8 are loaded.
            var candidates = await db.Documents.Include(d => d.Items)
                .Where(d => d.Type == DocumentType.Invoice
                    && (d.Status == DocumentStatus.Issued || d.Status == DocumentStatus.Paid || d.Status == DocumentStatus.Posted)
                    && d.IssueDate < date && d.PartnerCountry == "SK")
                .OrderByDescending(d => d.IssueDate).Skip(1).Take(8).ToListAsync();
            // Invoices with OA2 lines or lines tied to an advance document are not credited.
            var inv = candidates.FirstOrDefault(d => d.Items.All(i => i.VatSumType != "OA2" && i.AdvanceDocumentId is null));
            if (inv is null) return;
            var item = inv.Items.OrderBy(i => i.LineNo).First();
            // A quarter of the first line is credited, rounded down but at least 1, e.g. 10 gives
            // 2 and 3 gives 1.
            var qty = Math.Max(1m, Math.Floor(item.Quantity * 0.25m));
            var cn = await documents.CreateAsync(new DocumentInput(DocumentType.CreditNote, null, inv.PartnerId,
                date.Value, date.Value.AddDays(14), date.Value, date.Value, "EUR", rate, null, "0308", null, null,
                $"Dobropis k faktúre č. {inv.Number} – reklamácia / vrátené množstvo.", null, null, PaymentMethod.Transfer,
                [new DocumentItemDto(null, 1, $"{item.Description} – dobropis", qty, item.Unit, item.UnitPrice, item.VatRateCode, 0, item.AccountNumber, null, null, null)]));
            // The link to the credited invoice is set before IssueAsync runs.
            cn.CreditedDocumentId = inv.Id; cn.CreditedDocumentNumber = inv.Number;
            await documents.IssueAsync(cn);
            if (doubleEntry) await documents.PostAsync(cn, false);
            var settled = date.Value.AddDays(rnd.Next(5, 15));
            // The refund to the customer is queued as a negative bank line only when its
            // settlement date is not in the future.
            if (settled <= today)
                pending.Add(new PendingLine(settled, -cn.TotalGross, cn.PartnerName ?? "", null, cn.VariableSymbol, $"Vrátenie – dobropis {cn.Number}", null, cn.Id));
        }
    }
}
