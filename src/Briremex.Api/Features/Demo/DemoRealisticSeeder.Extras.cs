/*
 * Builds extra demo records for a seeded company: payment reminders for overdue invoices, a
 * payment order for unpaid received invoices, small assets, a vehicle with monthly trip logs and,
 * optionally, a quote → order → delivery note chain. ExtrasAsync runs these steps in order. It
 * saves reminders one at a time, saves the rest in one batch, and then calls CommercialAsync. The
 * helpers build projects, cost centers, document lines and document inputs from the run's shared
 * state (company, year, customers, random generator).
 */
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Demo;

public sealed partial class DemoRealisticSeeder
{
    private sealed partial class Run
    {
        private static readonly string[] DonorNames =
        [
            "Martina Veselá", "Ing. Jozef Krnáč", "Katarína Petrášová",
            "Peter a Lucia Bielikovci", "Mgr. Daniel Hric", "Anna Trnková",
            "Drevovýroba Hriňová, s. r. o.", "Lekáreň Zvolen, s. r. o."
        ];

        /// <summary>
        /// The code is zero-padded to two digits from the index (i = 0 gives "Z-{year}-01"), and
        /// the partner is taken from customers by the tuple's Customer index.
        /// </summary>
        private Project NewProject((string Name, int Customer) z, int i) => new()
        {
            CompanyId = def.Id,
            Code = $"Z-{year}-{i + 1:00}",
            Name = z.Name,
            PartnerId = customers[z.Customer].Id,
            DateFrom = D(1, 10)
        };

        /// <summary>
        /// Codes are the 1-based position prefixed with S, so i = 2 gives "S3".
        /// </summary>
        private CostCenter NewCostCenter(string name, int i) => new()
        {
            CompanyId = def.Id,
            Code = $"S{i + 1}",
            Name = name
        };

        /// <summary>
        /// Whole-unit items use half of QtyMax truncated, but never less than 1 (QtyMax 5 gives 2,
        /// QtyMax 1 gives 1); other items use QtyMax unchanged. The price is the midpoint of the
        /// range rounded by Money.R2, e.g. 10 and 15 give 12.5.
        /// </summary>
        private DocumentItemDto LineOf(DemoRevenueDef x, int line) => new(
            null, line, Text(x.Text, Months), x.WholeQty ? Math.Max(1, (int)x.QtyMax / 2) : x.QtyMax, x.Unit,
            Money.R2((x.PriceMin + x.PriceMax) / 2m), Vat(x.Vat, vatPayer), 0m, x.Account,
            null, null, null, null, null, null, null);

        /// <summary>
        /// Every document built here is in EUR at rate 1, paid by transfer, with the due date 30
        /// days after the given date. All other dates equal that date.
        /// </summary>
        internal static DocumentInput Input(
            DocumentType t, Partner partner, DateOnly date, string? orderNo, string? note,
            params DocumentItemDto[] lines) => new(
                t, null, partner.Id, date, date.AddDays(30), date, date, "EUR", 1m,
                null, null, null, orderNo, note, null, null,
                PaymentMethod.Transfer, [.. lines],
                null, null, null, false, null, null, null, null, null,
                false, false, null, null, false, null,
                null, null, null, null, null, null, null, false);

        /// <summary>Upomienky k neuhradeným faktúram po splatnosti, príkaz na úhradu dodávateľom,
        /// drobný majetok a kniha jázd firemného vozidla.</summary>
        private async Task ExtrasAsync()
        {
            // Any exception in the steps below, including CommercialAsync, is caught and logged as
            // a warning instead of being rethrown.
            try
            {
                // Only invoices whose due date is before today can match, so their DueDate is
                // never null further down.
                var overdue = await db.Documents.Include(d => d.Payments)
                    .Where(d => d.Type == DocumentType.Invoice && d.DueDate < today
                        && (d.Status == DocumentStatus.Issued || d.Status == DocumentStatus.Posted))
                    .ToListAsync();

                // An open amount above 0.004 counts as unpaid, so 0.003 is ignored while 0.01 is
                // kept. Invoices without a partner are dropped because a reminder needs a
                // PartnerId.
                var groups = overdue.Where(d => d.TotalGross - d.PaidAmount > 0.004m && d.PartnerId != null)
                    .GroupBy(d => d.PartnerId).ToList();
                // At most three partners get a reminder in double-entry mode and two otherwise.
                foreach (var grp in groups.Take(doubleEntry ? 3 : 2))
                {
                    var first = grp.First();
                    // One invoice more than 45 days past due raises the whole reminder to level 2;
                    // for example, due 50 days ago gives 50 > 45.
                    var longOverdue = grp.Where(d => d.DueDate is { } due && today.DayNumber - due.DayNumber > 45).ToList();
                    var level = longOverdue.Count > 0 ? 2 : 1;
                    // rnd.Next(1, 6) dates the reminder 1 to 5 days back. It is due in seven days
                    // and marked sent two days ago.
                    var reminder = new Reminder
                    {
                        CompanyId = def.Id, PartnerId = first.PartnerId!.Value,
                        PartnerName = first.PartnerName ?? "",
                        Level = level,
                        Date = today.AddDays(-rnd.Next(1, 6)),
                        DueDate = today.AddDays(7),
                        Number = await documents.NextNumberAsync(DocumentType.Reminder, year),
                        SentAt = DateTime.UtcNow.AddDays(-2)
                    };
                    // Each unpaid invoice of the partner becomes one line. An invoice due 10 days
                    // ago gets DaysOverdue 10, and interest is always zero.
                    foreach (var d in grp)
                        reminder.Documents.Add(new ReminderDocument
                        {
                            ReminderId = reminder.Id, DocumentId = d.Id, DocumentNumber = d.Number,
                            DueDate = d.DueDate!.Value, Outstanding = Money.R2(d.TotalGross - d.PaidAmount),
                            DaysOverdue = today.DayNumber - d.DueDate!.Value.DayNumber, Interest = 0
                        });
                    // The total is the sum of the already rounded line amounts.
                    reminder.Total = reminder.Documents.Sum(d => d.Outstanding);
                    db.Reminders.Add(reminder);
                    // Saving inside the loop stores each reminder before the next reminder number
                    // is requested.
                    await db.SaveChangesAsync();
                }

                // Received invoices are loaded regardless of due date; only the status filters
                // them.
                var payables = await db.Documents.Include(d => d.Payments)
                    .Where(d => d.Type == DocumentType.ReceivedInvoice && (d.Status == DocumentStatus.Issued
                        || d.Status == DocumentStatus.Posted))
                    .ToListAsync();
                // The same 0.004 tolerance applies here. Payables are sorted by due date, earliest
                // first, and at most eight are kept.
                var unpaid = payables.Where(d => d.TotalGross - d.PaidAmount > 0.004m)
                    .OrderBy(d => d.DueDate).Take(8).ToList();
                if (unpaid.Count > 0)
                {
                    var o = new PaymentOrder
                    {
                        CompanyId = def.Id, BankAccountId = acc.Id,
                        Number = await documents.NextNumberAsync(DocumentType.PaymentOrder, year),
                        Date = today, DueDate = today.AddDays(2),
                        Note = "Úhrady dodávateľov – tento týždeň"
                    };
                    // Line numbers start at 1 and follow the sorted order.
                    var n = 1;
                    // When the supplier IBAN is missing, a fixed IBAN is used. The message falls
                    // back from the external number to the document's own number.
                    foreach (var d in unpaid)
                        o.Lines.Add(new PaymentOrderLine
                        {
                            PaymentOrderId = o.Id, LineNo = n++, DocumentId = d.Id, DocumentNumber = d.Number,
                            PartnerName = d.PartnerName ?? "",
                            Iban = d.SupplierIban ?? "SK3112000000198742637541",
                            Amount = Money.R2(d.TotalGross - d.PaidAmount),
                            VariableSymbol = d.VariableSymbol, ConstantSymbol = "0308",
                            Message = d.ExternalNumber ?? d.Number
                        });
                    db.PaymentOrders.Add(o);
                }

                var assets = new[]
                {
                    ("Mobilný telefón", 329m, "Kancelária"), ("Kancelárska stolička", 189m, "Kancelária"),
                    ("Tlačiareň laserová", 259m, "Kancelária"), ("Kávovar", 219m, "Kuchynka")
                };
                // Double-entry companies get all four assets; others get only the first two.
                // Inventory numbers run K0001, K0002 and so on.
                for (var i = 0; i < (doubleEntry ? 4 : 2); i++)
                    db.SmallAssets.Add(new SmallAsset
                    {
                        CompanyId = def.Id, InventoryNumber = $"K{i + 1:0000}", Name = assets[i].Item1,
                        AcquisitionDate = D(1, 10 + i), Price = assets[i].Item2, Quantity = 1, Location = assets[i].Item3
                    });

                // The vehicle and its trips are created only when the profile has a plate.
                if (profile.VehiclePlate is not null)
                {
                    var vehicle = new Vehicle
                    {
                        CompanyId = def.Id, Plate = profile.VehiclePlate, Brand = "Firemné vozidlo",
                        Model = profile.VehicleName, FuelType = FuelType.Diesel, ConsumptionPer100Km = 7.2m,
                        IsCompanyCar = true, OdometerStart = 61200
                    };
                    db.Vehicles.Add(vehicle);
                    // The odometer chain starts at the same 61200 as the vehicle's OdometerStart.
                    var odo = 61200m;
                    for (var mth = 1; mth <= Months; mth++)
                    {
                        var d = Day(mth, 3, 25);
                        // The loop stops at the first month for which Day returns null.
                        if (d is null)
                            break;
                        // Trips are 60 to 319 km, because the upper bound of Next is exclusive.
                        var km = rnd.Next(60, 320);
                        db.TripLogs.Add(new TripLog
                        {
                            CompanyId = def.Id, VehicleId = vehicle.Id, Date = d.Value,
                            FromPlace = def.City, ToPlace = Pick(profile.Customers).City,
                            Purpose = "Služobná cesta – zákazník", DistanceKm = km,
                            OdometerStart = odo, OdometerEnd = odo + km
                        });
                        // Each trip starts where the previous one ended; 61200 plus 150 km makes
                        // the next trip start at 61350.
                        odo += km;
                    }
                }

                // One save stores the payment order, assets, vehicle and trip logs together.
                await db.SaveChangesAsync();

                if (profile.Extras)
                    await CommercialAsync();
            }
            catch (Exception ex)
            {
                // The logger may be null, in which case the failure passes silently.
                logger?.LogWarning(ex, "Demo {Key}: doplnkové evidencie sa nepodarilo založiť", def.Key);
            }
        }

        /// <summary>Cenová ponuka → objednávka (konverzný reťazec) → dodací list → rozpracovaná ponuka.</summary>
        private async Task CommercialAsync()
        {
            // Only revenue definitions without a stock item are used, at most two.
            var revenues = profile.Revenues.Where(x => x.Stock is null).Take(2).ToList();
            var cust = customers[0];
            var lines = revenues.Select((x, i) => LineOf(x, i + 1)).ToArray();
            // The same lines are reused for quote, order and delivery note. Their dates step
            // forward at 24, 19 and 12 days ago.
            var quote = await documents.CreateAsync(Input(DocumentType.Quote, cust, today.AddDays(-24), null, "Cenová ponuka platí 30 dní.", lines));
            await documents.IssueAsync(quote);
            // The order number uses rnd.Next(100, 999), so it is 100 to 998. The note names the
            // quote's number, which exists only after the quote is issued.
            var order = await documents.CreateAsync(Input(DocumentType.OrderReceived, cust, today.AddDays(-19),
                $"OBJ-{year}-{rnd.Next(100, 999)}", "Objednávka podľa cenovej ponuky " + quote.Number + ".", lines));
            await documents.IssueAsync(order);
            // The link is written after the order exists, because its Id and Number are needed.
            quote.ConvertedToId = order.Id;
            quote.ConvertedToNumber = order.Number;

            // The delivery note takes the order's OrderNumber as its order reference.
            var dispatch = await documents.CreateAsync(Input(DocumentType.DeliveryNote, cust, today.AddDays(-12),
                order.OrderNumber, "Dodané v celom rozsahu.", lines));
            await documents.IssueAsync(dispatch);
            order.ConvertedToId = dispatch.Id;
            order.ConvertedToNumber = dispatch.Number;

            // This quote goes to the second customer when there is one (with one customer,
            // Math.Min(1, 0) picks index 0). It is created but not issued.
            await documents.CreateAsync(Input(DocumentType.Quote, customers[Math.Min(1, customers.Count - 1)],
                today.AddDays(-2), null, "Rozpracovaná ponuka.", LineOf(revenues[0], 1)));
            await db.SaveChangesAsync();
        }
    }
}
