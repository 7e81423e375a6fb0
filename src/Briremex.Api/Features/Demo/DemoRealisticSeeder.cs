/*
 * Seeds an already created demo company with one year of realistic bookkeeping data driven by its
 * profile. SeedAsync points the shared DemoCompanyScope at the company and hands the work to a new
 * Run object. Run holds the inputs, a seeded random generator and the state the steps share: the
 * created partners, stock, bank account and the payments waiting for a bank statement. The helpers
 * turn profile values into dates bounded by today, rounded random amounts, and partner, stock and
 * asset rows. Each step shown saves its own changes; MonthAsync saves once, after all of a month's
 * documents.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Assets;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Demo;

/// <summary>
/// Jadro realistického seedera: vstup (firma, rok, profil), stav behu a pomocné funkcie, ktoré
/// používajú jednotlivé kroky (partneri, sklad, začiatočné stavy, majetok, mesiace, výpisy, SZČP).
/// </summary>
public sealed partial class DemoRealisticSeeder
{
    private readonly AppDbContext _db;
    private readonly DocumentService _docs;
    private readonly DemoCompanyScope _scope;

    public DemoRealisticSeeder(AppDbContext db, DocumentService docs, DemoCompanyScope scope)
    {
        _db = db;
        _docs = docs;
        _scope = scope;
    }

    /// <summary>Naplní už založenú firmu <paramref name="def"/> dátami roka <paramref name="year"/> podľa jej profilu.</summary>
    public async Task SeedAsync(DemoCompanyDef def, int year, ILogger? log)
    {
        // The scope is set before Run is built because Run receives the same object as its
        // ICompanyContext.
        _scope.CompanyId = def.Id;
        var run = new Run(_db, _docs, _scope, def, DemoProfiles.For(def), year, log);
        await run.ExecuteAsync();
    }

    private sealed partial class Run
    {
        private const string ClosedBy = "demo";

        private readonly AppDbContext db;
        private readonly DocumentService documents;
        private readonly ICompanyContext company;
        private readonly DemoCompanyDef def;
        private readonly DemoProfile profile;
        private readonly int year;
        private readonly ILogger? logger;
        private readonly Random rnd;
        /// <summary>
        /// Today is captured once, so every date check in one run compares against the same day.
        /// </summary>
        private readonly DateOnly today;
        /// <summary>
        /// Both flags come from the company definition and switch VAT rates and double-entry-only
        /// steps for the whole run.
        /// </summary>
        private readonly bool vatPayer;
        private readonly bool doubleEntry;

        /// <summary>Platby, ktoré sa objavia na bankovom výpise mesiaca, do ktorého padnú.</summary>
        private readonly List<PendingLine> pending = [];
        private List<Partner> customers = [];
        private List<Partner> suppliers = [];
        private List<StockItem> stock = [];
        private Warehouse warehouse = null!;
        private Warehouse? materialWarehouse;
        private BankAccount acc = null!;
        private decimal cash;
        private int extNo;
        private int badCount;
        private bool overdueShown;
        private Guid? proformaId;
        private decimal proformaPaid;

        public Run(AppDbContext db, DocumentService documents, ICompanyContext company,
            DemoCompanyDef def, DemoProfile profile, int year, ILogger? logger)
        {
            this.db = db;
            this.documents = documents;
            this.company = company;
            this.def = def;
            this.profile = profile;
            this.year = year;
            this.logger = logger;
            // Seeding with profile seed plus year gives the same random sequence for the same
            // profile and year, as long as the steps draw numbers in the same order.
            rnd = new Random(profile.Seed + year);
            today = DateOnly.FromDateTime(DateTime.Today);
            vatPayer = def.IsVatPayer;
            doubleEntry = def.AccountingSystem == AccountingSystem.DoubleEntry;
        }

        /// <summary>Riadok budúceho bankového výpisu: úhrada, príjem alebo výdaj s protiúčtom.</summary>
        private sealed record PendingLine(DateOnly Date, decimal Amount, string Counterparty, string? Iban,
            string? VariableSymbol, string Message, string? Account = null, Guid? DocumentId = null);

        // --- kalendár a náhoda ---

        /// <summary>Počet mesiacov, za ktoré vznikajú dáta: celý minulý rok, v bežnom roku po dnešok.</summary>
        private int Months => year < today.Year ? 12 : today.Month;

        /// <summary>
        /// The day is clamped to the month's length, so D(2, 31) in 2023 gives 28 February.
        /// </summary>
        private DateOnly D(int m, int day) => new(year, m, Math.Min(day, DateTime.DaysInMonth(year, m)));

        private DateOnly MonthEnd(int m) => new(year, m, DateTime.DaysInMonth(year, m));

        /// <summary>Náhodný deň mesiaca <paramref name="m"/> medzi <paramref name="from"/> a <paramref name="to"/>,
        /// nie neskôr ako dnes; null, ak taký deň ešte nenastal.</summary>
        private DateOnly? Day(int m, int from, int to)
        {
            // Months outside 1–12, and months after the current month, give no day. For example,
            // with today 15 March of the seeding year, Day(3, 10, 25) picks from 10–15, while
            // Day(3, 20, 25) has last 15 < 20 and returns null.
            if (m < 1 || m > 12 || year > today.Year || (year == today.Year && m > today.Month)) return null;
            var last = Math.Min(to, DateTime.DaysInMonth(year, m));
            if (year == today.Year && m == today.Month) last = Math.Min(last, today.Day);
            if (last < from) return null;
            return D(m, rnd.Next(from, last + 1));
        }

        /// <summary>Náhodná suma v rozsahu, zaokrúhlená na krok <paramref name="step"/>.</summary>
        private decimal Amount(decimal min, decimal max, decimal step)
        {
            // An empty or inverted range returns min rounded to cents.
            if (max <= min) return Money.R2(min);
            var v = min + (max - min) * (decimal)rnd.NextDouble();
            // The value is rounded to the step and then clamped back into the range. For example,
            // min 100, max 250, step 50 and a draw of 0.5 give 175, which rounds to 200.
            if (step > 0) v = Math.Round(v / step, MidpointRounding.AwayFromZero) * step;
            return Money.R2(Math.Clamp(v, min, max));
        }

        private bool Chance(double p) => rnd.NextDouble() < p;

        /// <summary>
        /// The list must not be empty, since index 0 of an empty list throws.
        /// </summary>
        private T Pick<T>(IReadOnlyList<T> xs) => xs[rnd.Next(xs.Count)];

        /// <summary>Text z profilu s doplneným mesiacom, rokom a štvrťrokom.</summary>
        private string Text(string text, int m) => text
            .Replace("{MM}", m.ToString("00"))
            .Replace("{YYYY}", year.ToString())
            .Replace("{Q}", ((m - 1) / 3 + 1).ToString());

        /// <summary>Sadzba DPH riadku: neplatiteľ DPH neúčtuje daň.</summary>
        private static string Vat(string code, bool payer) => payer ? code : "0";

        // --- priebeh ---

        /// <summary>Doklady jedného mesiaca: dotácia pokladnice, vydané a došlé faktúry, tržby v hotovosti,
        /// dobropis, zálohová a konečná faktúra, mzdy a odvod hotovosti na účet.</summary>
        private async Task MonthAsync(int m)
        {
            // The order matters within a month: cash opening comes first and the cash deposit
            // last. The proforma falls in ProformaMonth and its final invoice in the following
            // month. One save then covers all of the month's documents.
            await CashOpeningAsync(m);
            await IssuedInvoicesAsync(m);
            await ReceivedInvoicesAsync(m);
            if (profile.CashSales.Count > 0) await CashAsync(m);
            if (profile.CreditNoteMonths.Contains(m)) await CreditNoteAsync(m);
            if (m == profile.ProformaMonth) await ProformaAsync(m);
            else if (m == profile.ProformaMonth + 1) await FinalInvoiceAsync(m);
            if (profile.Employees.Count > 0) await PayrollAsync(m);
            await CashDepositAsync(m);
            await db.SaveChangesAsync();
        }

        /// <summary>Odberatelia a dodávatelia z profilu.</summary>
        private async Task PartnersAsync()
        {
            // Codes run on across both lists, so with two customers the first supplier gets code
            // 00003; ToList forces the numbering in list order.
            var n = 0;
            customers = profile.Customers.Select(p => NewPartner(p, ++n)).ToList();
            suppliers = profile.Suppliers.Select(p => NewPartner(p, ++n)).ToList();
            db.Partners.AddRange(customers);
            db.Partners.AddRange(suppliers);
            await db.SaveChangesAsync();
        }

        private Partner NewPartner(DemoPartnerDef p, int n)
        {
            var x = new Partner
            {
                CompanyId = def.Id, Code = n.ToString("00000"), Name = p.Name,
                Street = p.Street, City = p.City, Zip = p.Zip, Country = p.Country,
                Ico = p.Ico, Dic = p.Dic, IcDph = p.IcDph, Iban = p.Iban,
                IsNaturalPerson = p.NaturalPerson, IsVatPayer = p.IcDph != null,
                DefaultDueDays = p.DueDays, IsActive = true
            };
            x.SearchKey = SearchText.Key(x.Code, x.Name, x.Ico, x.IcDph, x.City);
            return x;
        }

        /// <summary>Skladové položky z profilu, sklad materiálu (ak ho profil má) a počiatočný stav tovaru.</summary>
        private async Task StockAsync()
        {
            // A profile without stock gets no material warehouse, no items and no opening receipt.
            if (profile.Stock.Count == 0) return;
            if (profile.Stock.Any(s => s.Material))
            {
                materialWarehouse = new Warehouse { CompanyId = def.Id, Code = "MAT", Name = "Sklad materiálu", StockAccount = "112.000" };
                db.Warehouses.Add(materialWarehouse);
            }
            stock = profile.Stock.Select(s =>
            {
                var x = new StockItem
                {
                    CompanyId = def.Id, Code = s.Code, Name = s.Name, Unit = s.Unit,
                    PurchasePrice = s.Purchase, SalePrice = s.Sale, VatRateCode = Vat(s.Vat, vatPayer),
                    Kind = StockItemKind.Simple, IsActive = true, CreatedAt = D(1, 1)
                };
                x.SearchKey = SearchText.Key(x.Code, x.Name);
                return x;
            }).ToList();
            db.StockItems.AddRange(stock);
            // Items are saved before the opening receipt that references them is built.
            await db.SaveChangesAsync();

            // počiatočný stav tovaru, aby sa predaj zo skladu mal z čoho vydať
            var opening = new StockMovement
            {
                CompanyId = def.Id, Type = StockMovementType.Receipt, WarehouseId = warehouse.Id,
                Date = D(1, 1), Note = "Počiatočný stav skladu",
                Number = await documents.NextNumberAsync(DocumentType.StockReceipt, year)
            };
            var ln = 1;
            // Profile definitions and created items are paired by position, and material items get
            // no opening stock. Items measured in kg, m or m2 start at 200, others at 60. For
            // example, 60 pieces at 1.25 give a value of 75.00.
            foreach (var (s, x) in profile.Stock.Zip(stock).Where(p => !p.First.Material))
                opening.Lines.Add(new StockMovementLine
                {
                    StockMovementId = opening.Id, LineNo = ln++, StockItemId = x.Id,
                    Quantity = x.Unit is "kg" or "m" or "m2" ? 200 : 60, UnitPrice = x.PurchasePrice,
                    Value = Money.R2((x.Unit is "kg" or "m" or "m2" ? 200 : 60) * x.PurchasePrice)
                });
            // If every item is material, no receipt is added.
            if (opening.Lines.Count == 0) return;
            db.StockMovements.Add(opening);
            try
            {
                // If posting throws an ApiException, the receipt is removed and only a debug
                // message is logged, so seeding continues without opening stock.
                await StockEndpoints.PostMovement(opening, db, documents);
                await db.SaveChangesAsync();
            }
            catch (ApiException e)
            { db.StockMovements.Remove(opening); logger?.LogDebug("Demo {Key}: počiatočný stav skladu – {Error}", def.Key, e.Message); }
        }

        /// <summary>Majetok podľa profilu; starší majetok s oprávkami do konca minulého roka.</summary>
        private Asset NewAsset(DemoAssetDef a)
        {
            // The asset is acquired and put in service on the 10th of its month, YearsAgo years
            // before the seeding year.
            var since = new DateOnly(year - a.YearsAgo, a.Month, 10);
            var x = new Asset
            {
                CompanyId = def.Id, InventoryNumber = a.Inv, Name = a.Name, Group = a.Group,
                AcquisitionPrice = a.Price, AcquisitionDate = since, InServiceDate = since,
                AssetAccount = a.AssetAccount, DepreciationAccount = a.DepAccount, ExpenseAccount = "551.000",
                Method = DepreciationMethod.Straight, Status = AssetStatus.InService, CreatedAt = DateTime.UtcNow
            };
            AssetEndpoints.RebuildPlan(x);
            // For an older asset, the planned amounts of all years before the seeding year become
            // the opening depreciation as of the previous year. The plan is then rebuilt from that
            // point. For example, an asset bought two years ago sums both earlier plan years.
            if (a.YearsAgo > 0)
            {
                x.OpeningDepreciationYear = year - 1;
                x.OpeningAccountingDepreciation = x.Plan.Where(p => p.Year < year).Sum(p => p.AccountingAmount);
                x.OpeningTaxDepreciation = x.Plan.Where(p => p.Year < year).Sum(p => p.TaxAmount);
                DepreciationPlans.Rebuild(x);
            }
            AssetEndpoints.EnsureBaseMovements(x);
            return x;
        }

        /// <summary>Začiatočné stavy (podvojné účtovníctvo): bankový účet, základné imanie, majetok z minulých
        /// rokov s oprávkami a vyrovnanie na výsledok hospodárenia minulých rokov.</summary>
        private async Task OpeningAsync()
        {
            var fy = await db.FiscalYears.FirstOrDefaultAsync(f => f.CompanyId == def.Id && f.Year == year);
            if (fy is null) return;
            // Positive amounts are debit and negative are credit: bank on the debit side, share
            // capital on the credit side.
            var balances = new Dictionary<string, decimal> { ["221.000"] = profile.OpeningBank, ["411.000"] = -profile.ShareCapital };
            // These assets only feed the balances and are not added to the context; AssetsAsync
            // adds its own.
            foreach (var x in profile.Assets.Where(a => a.YearsAgo > 0).Select(NewAsset))
            {
                balances[x.AssetAccount] = balances.GetValueOrDefault(x.AssetAccount) + x.AcquisitionPrice;
                balances[x.DepreciationAccount] = balances.GetValueOrDefault(x.DepreciationAccount) - x.OpeningAccountingDepreciation;
            }
            // The difference is balanced to the prior-year result. For example, bank 10000,
            // capital −5000, asset 20000 and depreciation −8000 give rest 17000, so 428.000 is
            // credited 17000; a negative rest debits 429.000.
            var rest = balances.Values.Sum();
            if (rest > 0) balances["428.000"] = -rest;
            else if (rest < 0) balances["429.000"] = -rest;
            try
            {
                foreach (var (number, amount) in balances.Where(b => b.Value != 0))
                {
                    var account = await db.Accounts.FirstOrDefaultAsync(a => a.CompanyId == def.Id && a.Number == number);
                    // A missing account skips that balance with a debug log; the other balances
                    // are still set.
                    if (account is null) { logger?.LogDebug("Demo {Key}: účet {Account} pre začiatočný stav chýba", def.Key, number); continue; }
                    // The signed amount is split into a debit or a credit column, one of them
                    // zero.
                    await AccountLedger.SetOpeningBalanceAsync(db, def.Id, account, fy,
                        amount > 0 ? amount : 0, amount < 0 ? -amount : 0);
                }
                await db.SaveChangesAsync();
            }
            catch (ApiException e)
            {
                // Only an ApiException is logged and swallowed; other exceptions still stop the
                // seeding.
                logger?.LogWarning("Demo {Key}: začiatočné stavy – {Error}", def.Key, e.Message);
            }
        }

        /// <summary>Majetok z profilu; majetok kúpený v tomto roku prichádza došlou faktúrou od dodávateľa majetku.</summary>
        private async Task AssetsAsync()
        {
            foreach (var a in profile.Assets)
            {
                // Assets from earlier years skip the invoice and are only added as asset rows.
                if (a.YearsAgo == 0)
                {
                    var date = D(a.Month, 10);
                    // Assets dated after today are neither invoiced nor added.
                    if (date > today) continue;
                    // The invoice is created only when the profile's asset supplier index points
                    // at an existing supplier; the asset row is added either way.
                    if (profile.AssetSupplier < suppliers.Count)
                    {
                        var supplier = suppliers[profile.AssetSupplier];
                        var sdef = profile.Suppliers[profile.AssetSupplier];
                        var inv = await ReceivedAsync(supplier, date, "Obstaranie majetku – " + a.Name,
                            GrossForNonPayer(a.Price, "23", sdef), Vat("23", vatPayer), a.AssetAccount, null, null);
                        // Payment falls 5 to DueDays days after the invoice. With DueDays 3 the
                        // range is Next(5, 6), so it is always 5 days.
                        var payDate = date.AddDays(rnd.Next(5, Math.Max(6, sdef.DueDays + 1)));
                        // The payment is queued as a negative, outgoing bank line only if it falls
                        // by today.
                        if (inv is not null && payDate <= today)
                            pending.Add(new PendingLine(payDate, -inv.TotalGross, supplier.Name, supplier.Iban, inv.VariableSymbol,
                                "Úhrada " + inv.ExternalNumber));
                    }
                }
                db.Assets.Add(NewAsset(a));
            }
            await db.SaveChangesAsync();
        }

        /// <summary>Strediská a zákazky (SZČP) podľa profilu; priradia sa k riadkom zaúčtovaných nákladov
        /// a výnosov – zákazka podľa partnera dokladu.</summary>
        private async Task SzcpAsync()
        {
            // Without cost centers, no projects are created either.
            if (profile.CostCenters.Length == 0) return;
            try
            {
                var costCenters = profile.CostCenters.Select(NewCostCenter).ToList();
                var projects = profile.Projects.Select((z, i) => NewProject(z, i)).ToList();
                db.CostCenters.AddRange(costCenters);
                db.Projects.AddRange(projects);
                // Each partner maps to the first of its projects.
                var byPartner = projects.GroupBy(z => z.PartnerId!.Value).ToDictionary(g => g.Key, g => g.First().Id);
                var partnerOfDoc = await db.Documents.Where(d => d.PartnerId != null)
                    .Select(d => new { d.Id, d.PartnerId }).ToDictionaryAsync(d => d.Id, d => d.PartnerId!.Value);
                // With a single cost center, first, second and last are the same center.
                var first = costCenters[0].Id;
                var last = costCenters[^1].Id;
                var second = costCenters.Count > 1 ? costCenters[1].Id : first;
                foreach (var e in await db.JournalEntries.Include(e => e.Lines).ToListAsync())
                {
                    Guid? projectId = e.DocumentId is { } id && partnerOfDoc.TryGetValue(id, out var partner)
                        && byPartner.TryGetValue(partner, out var prj) ? prj : null;
                    foreach (var x in e.Lines)
                    {
                        // Lines are classified by the first three digits of the account. Accounts
                        // 601, 602, 604, 501, 504 and 511 go to the first center, except 604 and
                        // 504, which go to the second. Accounts 521, 524 and 551 go to the first
                        // center; 518, 502, 548, 568 and 538 go to the last. For example, 504.000
                        // goes to the second center.
                        var a = x.AccountNumber.Length >= 3 ? x.AccountNumber[..3] : "";
                        if (a is "601" or "602" or "604" or "501" or "504" or "511")
                            x.CostCenterId = a is "604" or "504" ? second : first;
                        else if (a is "521" or "524" or "518" or "502" or "551" or "548" or "568" or "538")
                            x.CostCenterId = a is "521" or "524" or "551" ? first : last;
                        else
                            continue;
                        // The project is set only on classified lines; other lines keep neither
                        // center nor project.
                        x.ProjectId = projectId;
                    }
                }
                await db.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                // Any failure discards all pending changes, including the new centers and
                // projects, so the demo continues without SZČP.
                db.ChangeTracker.Clear();
                logger?.LogWarning(ex, "Demo {Key}: SZČP sa nepodarilo doplniť", def.Key);
            }
        }
    }
}
