/*
 * Builds the two single-entry statements (income and expenses, and assets and liabilities) from
 * category amounts and row balances, and checks entered balance rows. Rows are keyed by two-digit
 * strings from Number, so ValidateBalances, InventoryRowNumbers and Column share the keys "01" to
 * "21". Amounts are rounded to whole euros before totals are computed. Totals come from code,
 * never from input. Income and Balances return one row per label, with total rows flagged.
 */
using System.Globalization;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.SingleEntry;

/// <summary>
/// Combines both statements with their periods, company, the input they were built from and
/// readiness data; Snapshot defaults to null.
/// </summary>
public sealed record SingleEntryStatementsDto(
    int Year,
    DateOnly From,
    DateOnly To,
    DateOnly? PreviousFrom,
    DateOnly? PreviousTo,
    SingleEntryCompany Company,
    IReadOnlyList<SingleEntryStatementRow> IncomeExpenses,
    IReadOnlyList<SingleEntryStatementRow> AssetsLiabilities,
    SingleEntryReportInput Input,
    Guid? Revision,
    IReadOnlyList<string> Issues,
    bool Ready,
    IReadOnlyDictionary<string, decimal> Suggestions,
    string? Snapshot = null);

public static class SingleEntryStatements
{
    /// <summary>
    /// Zero-pads to two digits, so row 5 becomes "05". Balance keys must use this exact form, or
    /// they are rejected by ValidateBalances and not found by Column.
    /// </summary>
    static string Number(int row) => row.ToString("00", CultureInfo.InvariantCulture);

    /// <summary>
    /// These rows are computed in Column rather than entered. They are left out of
    /// InventoryRowNumbers and flagged as totals in Balances.
    /// </summary>
    static bool IsBalanceTotal(int row) => row is 4 or 9 or 15 or 20 or 21;

    public static void ValidateBalances(Dictionary<string, decimal>? balances)
    {
        if (balances is null)
            throw ApiException.BadRequest("Pošlite stavy majetku a záväzkov ako zoznam riadkov.");
        foreach (var (row, amount) in balances)
        {
            if (!InventoryRowNumbers.Contains(row))
                throw ApiException.BadRequest("Stav možno zadať iba na nesúčtovom riadku výkazu o majetku a záväzkoch.");
            // Only row 13, the pending items, may be negative. Every other entered row must be
            // zero or above.
            var mayBeNegative = row == "13";
            if (!mayBeNegative && amount < 0)
                throw ApiException.BadRequest($"Riadok {row} nesmie byť záporný. Debet na kontokorentnom účte patrí medzi úvery na riadku 18.");
            // The range check uses the rounded value because the form holds whole euros. The
            // second condition rejects a third decimal: 10.005 rounds to 10.00, which differs, so
            // it fails.
            var rounded = Whole(amount);
            if (rounded > 999_999_999_999m || rounded < -999_999_999_999m
                || decimal.Round(amount, 2) != amount)
                throw ApiException.BadRequest($"Na riadku {row} uveďte sumu v eurách s najviac dvoma desatinnými miestami v rozsahu tlačiva.");
        }
    }

    /// <summary>Tlačivo 1-01 vyplňuje euro alebo celé euro, nie centy.</summary>
    static decimal Whole(decimal value) =>
        decimal.Round(value, 0, MidpointRounding.AwayFromZero);

    static readonly string[] IncomeLabels =
    [
        "Predaj tovaru", "Predaj výrobkov a služieb", "Ostatné príjmy", "Príjmy celkom",
        "Zásoby", "Služby", "Mzdy", "Platby poistného a príspevkov",
        "Tvorba sociálneho fondu", "Ostatné výdavky", "Výdavky celkom",
        "Rozdiel príjmov a výdavkov"
    ];

    public static IReadOnlyList<SingleEntryStatementRow> Income(
        IReadOnlyDictionary<string, decimal> allocations)
    {
        // A missing category counts as zero. Each category is rounded before summing, so 1.5 and
        // 1.5 give 2 + 2 = 4, not 3.
        decimal Category(string category) => Whole(allocations.GetValueOrDefault(category));

        var amounts = new decimal[]
        {
            0,
            Category("GoodsSales"),
            Category("ProductsServices"),
            Category("OtherIncome"),
            0,
            Category("Inventory"),
            Category("Services"),
            Category("Wages"),
            Category("Insurance"),
            Category("SocialFund"),
            Category("OtherExpense"),
            0,
            0
        };
        // Row 4 totals income, row 11 totals expenses and row 12 is their difference. Index 0 is
        // padding, so the array index equals the row number.
        amounts[4] = amounts[1] + amounts[2] + amounts[3];
        amounts[11] = amounts[5] + amounts[6] + amounts[7] + amounts[8] + amounts[9] + amounts[10];
        amounts[12] = amounts[4] - amounts[11];
        return IncomeLabels
            .Select((label, i) => new SingleEntryStatementRow(
                Number(i + 1), label, amounts[i + 1], null,
                i + 1 is 4 or 11 or 12))
            .ToList();
    }

    static readonly string[] BalanceLabels =
    [
        "Dlhodobý nehmotný majetok", "Dlhodobý hmotný majetok", "Dlhodobý finančný majetok",
        "Zásoby celkom", "Materiál", "Tovar", "Nedokončená výroba, výrobky, zvieratá, ostatné",
        "Pohľadávky", "Krátkodobý finančný majetok", "Peniaze a ceniny", "Účty v bankách",
        "Ostatný krátkodobý finančný majetok", "Priebežné položky (+/-)",
        "Opravná položka k nadobudnutému majetku (aktívna)", "Majetok celkom", "Rezervy",
        "Záväzky", "Úvery", "Opravná položka k nadobudnutému majetku (pasívna)",
        "Záväzky celkom", "Rozdiel majetku a záväzkov"
    ];

    /// <summary>
    /// This must stay below BalanceLabels, because static initializers run in text order and
    /// BalanceLabels would otherwise still be null here. It yields the 16 enterable rows.
    /// </summary>
    public static IReadOnlyList<string> InventoryRowNumbers { get; } =
        Enumerable.Range(1, BalanceLabels.Length)
            .Where(n => !IsBalanceTotal(n))
            .Select(Number)
            .ToArray();

    static decimal?[] Column(IReadOnlyDictionary<string, decimal> balances)
    {
        // Index 0 is unused so indexes match row numbers. Rows absent from the input stay null.
        var raw = new decimal?[BalanceLabels.Length + 1];
        for (var i = 1; i < raw.Length; i++)
            if (balances.TryGetValue(Number(i), out var value)) raw[i] = Whole(value);
        // With nullable values, a total is null when any of its parts is missing: without row 7,
        // row 4 is null, and so are rows 15 and 21.
        raw[4] = raw[5] + raw[6] + raw[7];
        raw[9] = raw[10] + raw[11] + raw[12];
        raw[15] = raw[1] + raw[2] + raw[3] + raw[4] + raw[8] + raw[9] + raw[13] + raw[14];
        raw[20] = raw[16] + raw[17] + raw[18] + raw[19];
        raw[21] = raw[15] - raw[20];
        return raw;
    }

    public static IReadOnlyList<SingleEntryStatementRow> Balances(SingleEntryReportInput input)
    {
        var current = Column(input.Current);
        // With no previous period the comparison column is all nulls, so every previous value in
        // the result is null.
        var previous = input.PreviousMode == "none"
            ? new decimal?[BalanceLabels.Length + 1]
            : Column(input.Previous);
        return BalanceLabels.Select((label, i) => new SingleEntryStatementRow(
            Number(i + 1), label, current[i + 1], previous[i + 1], IsBalanceTotal(i + 1))).ToList();
    }
}
