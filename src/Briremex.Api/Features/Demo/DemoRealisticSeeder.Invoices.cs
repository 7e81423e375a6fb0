/*
 * Builds one month of demo sales and purchase invoices for a company run, along with their cash
 * payments, stock movements and queued bank payments. An issued invoice picks a random customer
 * and revenue lines, and is created and issued through the document service. Under double-entry
 * bookkeeping it is also posted and, when it carries stock lines, issued from the warehouse; it is
 * then settled. Received invoices follow each supply's rhythm in the profile, go through
 * ReceivedAsync, may be received into stock, and queue a bank payment once it falls due. Random
 * source, cash balance, external number counter and pending list are shared run state.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Demo;

/// <summary>
/// Realistické demo dáta firiem podľa profilu: zákazníci a dodávatelia, sklad, ceny, rytmus faktúr.
/// Doklady vznikajú cez DocumentService.CreateAsync/IssueAsync/PostAsync, výdaj skladu nad
/// zaúčtovanými dokladmi cez StockEndpoints.CreateIssueFromDocumentAsync.
/// </summary>
public sealed partial class DemoRealisticSeeder
{
    private sealed partial class Run
    {
        // --- doklady: vydané faktúry idú cez DocumentService ---

        private async Task IssuedInvoicesAsync(int m)
        {
            const decimal rate = 1m;
            // Random.Next excludes its upper bound, so adding 1 makes the range inclusive: a range
            // of (3, 6) yields 3 to 6 invoices.
            var count = rnd.Next(profile.IssuedPerMonth.Item1, profile.IssuedPerMonth.Item2 + 1);
            for (var i = 0; i < count; i++)
            {
                var date = Day(m, 1, 31);
                // A null day ends the whole month's issued invoices, not just this one.
                if (date is null) return;
                var ci = rnd.Next(customers.Count);
                var c = customers[ci];
                // customers and profile.Customers are parallel lists, so the same index gives both
                // the partner and its definition.
                var cdef = profile.Customers[ci];
                // Any country other than "SK" is treated as EU.
                var eu = cdef.Country != "SK";
                // zákazníkovi v EÚ nejdú tuzemské položky ani tovar zo skladu
                var revs = profile.Revenues.Where(r => (!eu || !r.DomesticOnly) && (!eu || r.Stock is null)).ToList();
                // If the filter leaves nothing, the full list is used, so an EU customer can still
                // get domestic or stock lines.
                if (revs.Count == 0) revs = profile.Revenues;
                var lines = new List<DocumentItemDto>();
                var nLines = rnd.Next(profile.LinesPerInvoice.Item1, profile.LinesPerInvoice.Item2 + 1);
                var used = new HashSet<int>();
                for (var l = 0; l < nLines; l++)
                {
                    var ri = rnd.Next(revs.Count);
                    // Repeated picks are skipped rather than redrawn, so an invoice can end up
                    // with fewer than nLines lines; with two revenues and nLines 4, there are at
                    // most two.
                    if (!used.Add(ri)) continue;
                    var r = revs[ri];
                    var qty = r.WholeQty ? rnd.Next((int)r.QtyMin, (int)r.QtyMax + 1) : Amount(r.QtyMin, r.QtyMax, 0.5m);
                    // The price step follows magnitude: PriceMax 150 rounds to 10, PriceMax 50 to
                    // 0.50 and PriceMax 15 to 0.01.
                    var price = Amount(r.PriceMin, r.PriceMax, r.PriceMax >= 100 ? 10m : r.PriceMax >= 20 ? 0.50m : 0.01m);
                    var vat = Vat(r.Vat, vatPayer);
                    string? sumType = null;
                    // Platiteľ v EÚ: daň platí príjemca (§ 15 ods. 1); tuzemské prenesenie daňovej
                    // povinnosti (§ 69 ods. 12) len pri známom IČ DPH odberateľa.
                    if (vatPayer && eu) { vat = "0"; }
                    else if (vatPayer && r.ReverseCharge && cdef.IcDph != null && Chance(0.7))
                    { vat = "0"; sumType = "OA2"; }
                    // Numbering from lines.Count keeps line numbers contiguous despite skipped
                    // picks; a stock index outside the stock list gives no stock item.
                    lines.Add(new DocumentItemDto(null, lines.Count + 1, Text(r.Text, m), qty, r.Unit, price, vat, 0, r.Account, null, null, null,
                        r.Stock is { } si && si < stock.Count ? stock[si].Id : null, null, sumType, null));
                }
                // The reverse-charge note takes precedence; EU lines get VAT "0" without the OA2
                // sum type, so reverse is only ever domestic.
                var reverse = lines.Any(cd => cd.VatSumType == "OA2");
                var note = reverse
                    ? "Prenesenie daňovej povinnosti – § 69 ods. 12 písm. j) zákona o DPH."
                    : eu ? "Dodanie služby s miestom dodania v inom členskom štáte – daň platí príjemca (§ 15 ods. 1)." : null;
                var input = new DocumentInput(
                    DocumentType.IssuedInvoice, null, c.Id,
                    date.Value, date.Value.AddDays(cdef.DueDays), date.Value, date.Value, "EUR", rate,
                    null, "0308", null, null, note, "Ďakujeme za Vašu objednávku.", profile.TextBelow,
                    cdef.Pay == DemoPayStyle.Cash ? PaymentMethod.Cash : PaymentMethod.Transfer, lines,
                    null, null, null, false, null, null, null, null, null, false, false, null, null, false,
                    null, null, null, null, null, null, null, null, false);
                Document d;
                // Only ApiException is caught and skips this invoice; other exceptions end the
                // run.
                try { d = await documents.CreateAsync(input); }
                catch (ApiException ex)
                {
                    logger?.LogWarning("Demo {Key}: vydaná faktúra sa nevytvorila – {Error}", def.Key, ex.Message);
                    continue;
                }
                // Issuing comes before posting, and the stock issue needs the posted document.
                await documents.IssueAsync(d);
                if (doubleEntry)
                {
                    await documents.PostAsync(d, false);
                    if (d.Items.Any(ch => ch.StockItemId is not null)) // tovarová faktúra ide z nášho skladu
                        await StockIssueAsync(d);
                }
                // Settlement runs for every created invoice, whether or not it was posted.
                await SettleAsync(d, cdef, date.Value);
            }
        }

        /// <summary>Výdaj predaného tovaru zo skladu podľa zásoby – rovnaká cesta, akou ide ručná výdajka.</summary>
        private async Task StockIssueAsync(Document d)
        {
            // Only ApiException is caught. Rolling back tracked entities matters because a later
            // SaveChanges on the same context would otherwise write a half-finished stock issue.
            try
            {
                // The stock issue and any changes it tracks are saved together right after it is
                // created.
                await StockEndpoints.CreateIssueFromDocumentAsync(db, documents, def.Id, d, warehouse.Id);
                await db.SaveChangesAsync();
            }
            catch (ApiException ex)
            {
                // chyba výdaja doklad nezruší – rozpracované pohyby skladu sa zahodia
                foreach (var e in db.ChangeTracker.Entries<StockMovement>().Where(e => e.State == EntityState.Added).ToList())
                    e.State = EntityState.Detached;
                // stav skladovej zásoby a číselných radov z databázy
                foreach (var e in db.ChangeTracker.Entries<StockItem>().Where(e => e.State == EntityState.Modified).ToList())
                    await e.ReloadAsync();
                // The stock items and number series that the failed issue touched in memory are
                // set back to their stored values.
                foreach (var e in db.ChangeTracker.Entries<NumberSeries>().Where(e => e.State == EntityState.Modified).ToList())
                    await e.ReloadAsync();
                // Logged at debug level; the invoice stays issued and posted.
                logger?.LogDebug("Demo {Key}: výdajka k {Number} – {Error}", def.Key, d.Number, ex.Message);
            }
        }

        /// <summary>Úhrada dokladu v hotovosti: pri podvojnom účtovníctve cez DocumentFunctions.PayByCashAsync,
        /// inak pokladničným dokladom spárovaným s faktúrou.</summary>
        private async Task PayByCashAsync(Document d, DateOnly date)
        {
            // With double entry the payment goes through DocumentFunctions; on failure the method
            // returns before the cash balance changes.
            if (doubleEntry)
            {
                // The outstanding amount is rounded to two decimals: TotalGross 120.00 with
                // PaidAmount 20.00 pays 100.00.
                try { await DocumentFunctions.PayByCashAsync(db, documents, d, new PayByCashInput(date, Money.R2(d.TotalGross - d.PaidAmount), null, null, null)); }
                catch (ApiException ex) { logger?.LogDebug("Demo {Key}: úhrada PD {Number} – {Error}", def.Key, d.Number, ex.Message); return; }
                // The running cash balance moves by the invoice's full gross, up for money-in
                // types and down otherwise.
                cash += DocumentFunctions.MoneyIn(d.Type) ? d.TotalGross : -d.TotalGross;
                return;
            }
            var moneyIn = DocumentFunctions.MoneyIn(d.Type);
            // The cash document is a receipt on account 311.000 for money-in types, otherwise an
            // expense on 321.000, with one line at VAT "0" and sum type "V".
            var amount = Money.R2(d.TotalGross - d.PaidAmount);
            // pokladničný doklad s úhradou faktúry, spárovaný cez PaysDocumentId
            var cashDoc = await documents.CreateAsync(new DocumentInput(
                moneyIn ? DocumentType.CashReceipt : DocumentType.CashExpense,
                null, d.PartnerId, date, null, date, date,
                "EUR", 1, d.VariableSymbol, null, null, null, null, null, null, PaymentMethod.Cash,
                [new DocumentItemDto(null, 1, "Úhrada faktúry č. " + d.Number, 1, "ks", amount, "0", 0,
                    moneyIn ? "311.000" : "321.000", null, null, null, null, null, "V", null)],
                null, null, null, false, null, null, null, null, null, false, false, null, null, false,
                null, null, null, null, null, null, null, null, false));
            // The link to the invoice is set before issuing, so the issued cash document carries
            // it.
            cashDoc.PaysDocumentId = d.Id;
            cashDoc.PaysDocumentNumber = d.Number;
            await documents.IssueAsync(cashDoc);
            // The invoice gets a cash payment of the same amount that references the cash
            // document's number.
            await documents.AddPaymentAsync(d, new PaymentInput(date, amount, PaymentMethod.Cash, null, null), null, cashDoc.Number, null, true);
            // Here the cash balance moves by the amount actually paid.
            cash += moneyIn ? amount : -amount;
        }

        /// <summary>Došlé faktúry podľa rytmu dodávok z profilu; úhrada z banky sa podľa splatnosti
        /// zaradí medzi čakajúce platby.</summary>
        private async Task ReceivedInvoicesAsync(int m)
        {
            foreach (var s in profile.Supplies)
            {
                // s.Supplier indexes suppliers and profile.Suppliers in parallel.
                var supplier = suppliers[s.Supplier];
                var sdef = profile.Suppliers[s.Supplier];
                // Each supply occurs at most once per month. Quarterly ones fall in months 1, 4, 7
                // and 10; other kinds occur with probability s.Chance.
                var occurrences = s.Kind switch
                {
                    DemoSupplyKind.Monthly => 1,
                    DemoSupplyKind.Quarterly => m % 3 == 1 ? 1 : 0,
                    _ => Chance(s.Chance) ? 1 : 0,
                };
                for (var i = 0; i < occurrences; i++)
                {
                    // Monthly and quarterly supplies are dated in the first 12 days; others can
                    // fall anywhere in the month.
                    var date = s.Kind is DemoSupplyKind.Monthly or DemoSupplyKind.Quarterly ? Day(m, 1, 12) : Day(m, 1, 31);
                    if (date is null) break;
                    // sezónne zásoby rastú do Vianoc a na jar klesajú
                    var season = s.Seasonal
                        ? m is 1 or 2 or 12 ? 1.0m : m is 3 or 11 ? 0.8m : m is 4 or 10 ? 0.6m : 0.35m
                        : 0m;
                    // Seasonal example: Min 1000, Max 3000 in month 4 uses factor 0.6, giving
                    // 2200.00; months 5 to 9 use 0.35. Non-seasonal amounts step by 10 when Max is
                    // at least 1000, otherwise by 0.10.
                    var amount = s.Seasonal
                        ? Money.R2(s.Min + (s.Max - s.Min) * season)
                        : Amount(s.Min, s.Max, s.Max >= 1000 ? 10 : 0.10m);
                    var gross = GrossForNonPayer(amount, s.Vat, sdef);
                    // Cash supplies create no received invoice and queue no bank payment.
                    if (s.Kind == DemoSupplyKind.Cash)
                    {
                        // drobné výdavky v hotovosti
                        await CashExpenseAsync(date.Value, supplier, Text(s.Text, m), gross, Vat(s.Vat, vatPayer), s.Account);
                        continue;
                    }
                    // tovarová faktúra: zopár skladových položiek za nákupnú cenu
                    List<DocumentItemDto>? stockLines = null;
                    if (s.StockLines && stock.Count > 0)
                    {
                        stockLines = [];
                        // Shuffling by random keys and taking 2 to min(4, stock.Count) items gives
                        // distinct items; with one stock item, Take simply returns that one.
                        foreach (var si in stock.OrderBy(_ => rnd.Next()).Take(rnd.Next(2, Math.Min(4, stock.Count) + 1)))
                            stockLines.Add(new(null, stockLines.Count + 1, si.Name,
                                si.Unit is "kg" or "m" ? rnd.Next(80, 400) : rnd.Next(40, 160), si.Unit,
                                GrossForNonPayer(si.PurchasePrice, "23", sdef), Vat("23", vatPayer), 0, null, null, null, null, si.Id, null, null, null));
                    }
                    // When stock lines are passed, they replace the single line built from text
                    // and gross.
                    var inv = await ReceivedAsync(supplier, date.Value, Text(s.Text, m), gross, Vat(s.Vat, vatPayer), s.Account, s.SumType, stockLines);
                    if (inv is null) continue;
                    // Receipt into stock only happens under double entry, mirroring the stock
                    // issue on sales.
                    if (stockLines is not null && doubleEntry)
                        await StockReceiptAsync(inv); // príjem na sklad nad zaúčtovaným dokladom
                    // Example with DueDays 14: a prompt payer pays after 3 to 14 days, a late
                    // payer after 16 to 38 days.
                    var due = s.LatePayer ? rnd.Next(sdef.DueDays + 2, sdef.DueDays + 25) : rnd.Next(3, Math.Max(4, sdef.DueDays + 1));
                    var payDate = inv.IssueDate.AddDays(due);
                    // Only payments due by today are queued, as negative outgoing amounts; the
                    // supplier is assumed to have an IBAN.
                    if (payDate <= today) pending.Add(new PendingLine(payDate, -inv.TotalGross, supplier.Name, supplier.Iban!, inv.VariableSymbol, "Úhrada " + inv.ExternalNumber, null, null));
                }
            }
        }

        /// <summary>Došlá faktúra od dodávateľa s externým číslom; pri podvojnom účtovníctve sa hneď zaúčtuje.</summary>
        private async Task<Document?> ReceivedAsync(Partner supplier, DateOnly issue, string text, decimal amount,
            string vat, string account, string? sumType, List<DocumentItemDto>? lines)
        {
            // Future issue dates produce no invoice, and the caller skips it.
            if (issue > today) return null;
            // The received date is 0 to 3 days after issue, capped at today.
            var received = issue.AddDays(rnd.Next(0, 4));
            if (received > today) received = today;
            // The counter is incremented before formatting: if extNo was 41, the number is the
            // year followed by "00042".
            var number = $"{year}{(extNo += 1):00000}";
            lines ??= [new DocumentItemDto(null, 1, text, 1, "ks", amount, vat, 0, account, null, null, null, null, null, sumType, null)];
            // The document's due date uses the partner's DefaultDueDays, while the payment
            // schedule in ReceivedInvoicesAsync uses the profile's DueDays.
            var input = new DocumentInput(
                DocumentType.ReceivedInvoice, null, supplier.Id,
                issue, issue.AddDays(supplier.DefaultDueDays), issue, issue,
                "EUR", 1, null, "0308", null, null, null, null, null,
                PaymentMethod.Transfer, lines,
                null, null, null, false, received, number, supplier.Iban, null, null, false, false, null, null, false,
                null, null, null, null, null, null, null, null, false);
            Document d;
            // On ApiException the warning names the line text, and null tells the caller to skip
            // this supply.
            try { d = await documents.CreateAsync(input); }
            catch (ApiException e)
            {
                logger?.LogWarning("Demo {Key}: došlá faktúra {Text} – {Error}", def.Key, text, e.Message);
                return null;
            }
            await documents.IssueAsync(d);
            // Posting follows issuing, so a stock receipt by the caller works on a posted
            // document.
            if (doubleEntry) await documents.PostAsync(d, false);
            return d;
        }
    }
}
