/*
 * Holds the data shapes and settings for a richer set of demo content. The four positional records
 * describe single items: fixed assets, employees, cash sales and bank income entries. DemoProfile
 * gathers a random seed, per-month count ranges, catalogue lists and opening finance amounts into
 * one object, set only through init, with a default for most settings.
 */
namespace Briremex.Api.Features.Demo
{
    // ---------- Richer demo: more entity types + per-company profiles ----------

    public sealed record DemoAssetDef(string Inv, string Name, int Group, decimal Price, int YearsAgo, int Month, string AssetAccount, string DepAccount);
    public sealed record DemoEmployeeDef(string Name, string Position, decimal Gross);
    public sealed record DemoCashSaleDef(string Text, decimal Min, decimal Max, string Vat, string Account);
    /// <summary>
    /// Chance and PerMonth are optional, so a definition that leaves them out gets 1.0 and 1.
    /// </summary>
    public sealed record DemoBankIncomeDef(string Text, decimal Min, decimal Max, string Account, double Chance = 1.0, int PerMonth = 1);

    public sealed class DemoProfile
    {
        // Volume & seed
        public int Seed { get; init; }
        public int AssetSupplier { get; init; }
        /// <summary>
        /// Each range is a named tuple; with no value given, IssuedPerMonth is 6 to 10 and
        /// CashSalesPerMonth is 0 to 0.
        /// </summary>
        public (int Min, int Max) IssuedPerMonth { get; init; } = (6, 10);
        public (int Min, int Max) CashSalesPerMonth { get; init; } = (0, 0);
        public (int Min, int Max) LinesPerInvoice { get; init; } = (1, 3);

        // Counterparties / catalogue subsets
        public System.Collections.Generic.List<DemoPartnerDef> Customers { get; init; } = new();
        public System.Collections.Generic.List<DemoPartnerDef> Suppliers { get; init; } = new();
        public System.Collections.Generic.List<DemoSupplyDef> Supplies { get; init; } = new();
        public System.Collections.Generic.List<DemoRevenueDef> Revenues { get; init; } = new();
        public System.Collections.Generic.List<DemoStockDef> Stock { get; init; } = new();
        public System.Collections.Generic.List<DemoAssetDef> Assets { get; init; } = new();
        public System.Collections.Generic.List<DemoEmployeeDef> Employees { get; init; } = new();
        public System.Collections.Generic.List<DemoCashSaleDef> CashSales { get; init; } = new();
        public System.Collections.Generic.List<DemoBankIncomeDef> BankIncomes { get; init; } = new();

        // Finance setup
        public decimal OpeningBank { get; init; } = 10_000;
        public decimal OpeningCash { get; init; } = 500;
        public decimal ShareCapital { get; init; } = 5_000;
        public decimal CashDepositAbove { get; init; } = 1_500;
        public bool EkasaCashSales { get; init; } = false;
        public bool Extras { get; init; } = false;

        /// <summary>
        /// Array.Empty gives shared zero-length arrays as defaults for CostCenters and Projects.
        /// </summary>
        public string[] CostCenters { get; init; } = System.Array.Empty<string>();
        public (string Code, int ProjectId)[] Projects { get; init; } = System.Array.Empty<(string, int)>();

        public decimal BankFee { get; init; } = 7.90m;
        /// <summary>
        /// The initializer runs per instance, so every profile gets its own array of months 3 and
        /// 8.
        /// </summary>
        public int[] CreditNoteMonths { get; init; } = new[] { 3, 8 };
        public int ProformaMonth { get; init; } = 2;

        public string TextBelow { get; init; }
        /// <summary>
        /// The vehicle fields stay null unless a profile sets them.
        /// </summary>
        public string? VehiclePlate { get; init; }
        public string? VehicleName { get; init; }
    }
}
