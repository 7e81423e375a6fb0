namespace Briremex.Api.Features.Vat;

/// <summary>
/// Akumulácia riadkov daňového priznania k DPH: riadky <see cref="SumType.DpRows"/>
/// a základ odpočtov podľa sadzby. Čisté doménové pravidlá — žiadne DB.
/// </summary>
public sealed class VatReturnRows
{
    /// <summary>Riadky dane, ktoré tvoria daňovú povinnosť.</summary>
    public static readonly string[] PayableTaxRows =
    [
        "02","02a","04",
        "06","06a","08","10","10a","10b","12","12a","12b","12c","12d","12e",
        "16",
    ];

    /// <summary>
    /// Ordinal keys, so "18a" and "18A" are different rows.
    /// </summary>
    private readonly Dictionary<string, decimal> _rows = new(StringComparer.Ordinal);
    /// <summary>
    /// Keyed by the rate percent, for example 23 → deduction base at 23 %.
    /// </summary>
    private readonly Dictionary<decimal, decimal> _deductionBase = [];
    private readonly Dictionary<string, decimal> _coefficient = new(StringComparer.Ordinal);

    /// <summary>
    /// A row never added reads as 0.
    /// </summary>
    public decimal this[string row] => _rows.GetValueOrDefault(row);

    /// <summary>Základ odpočtov dane sadzby <paramref name="rate"/>.</summary>
    public decimal DeductionBase(decimal rate) => _deductionBase.GetValueOrDefault(rate);

    public void Add(string row, decimal amount)
    {
        // Zero amounts never create a key.
        if (amount == 0) return;
        _rows[row] = this[row] + amount;
    }

    /// <summary>
    /// Súčasť pre pomerový koeficient: započítavajú sa len riadky odpočtov a opráv odpočtov.
    /// </summary>
    private void AddCoefficient(string row, decimal amount)
    {
        // Only deduction rows and deduction corrections (28, 29) feed the coefficient.
        if (amount == 0 || (!IsDeductionRow(row) && !IsDeductionCorrectionRow(row))) return;
        _coefficient[row] = CoefficientPart(row) + amount;
    }

    /// <summary>Súčasť koeficientu pre daný riadok.</summary>
    public decimal CoefficientPart(string row) => _coefficient.GetValueOrDefault(row);

    /// <summary>Či existuje aspoň jedna nenulová súčasť koeficientu.</summary>
    public bool HasCoefficientPart => _coefficient.Values.Any(v => v != 0);

    /// <summary>Riadky odpočtu dane.</summary>
    public static bool IsDeductionTotalRow(string row) => row is "18" or "18a" or "19";
    /// <summary>
    /// This includes the total rows 18, 18a and 19 as well as the other deduction rows.
    /// </summary>
    public static bool IsDeductionRow(string row) => row is "18" or "19" or "20" or "21" or "22"
        or "23" or "18a" or "20a" or "22a" or "23a" or "23b" or "23c";
    public static bool IsDeductionCorrectionRow(string row) => row is "28" or "29";

    /// <summary>Riadok odpočtu tuzemského plnenia prijatého podľa sadzby.</summary>
    public static string? DeductionRowOf(decimal? rate) => rate switch
    {
        5m => "18a",
        19m => "18",
        23m => "19",
        _ => null,
    };

    /// <summary>Druhý riadok odpočtu podľa sadzby.</summary>
    public static string? SupplierDeductionRowOf(decimal rate) => rate switch
    {
        5m => "20a",
        19m => "20",
        23m => "21",
        _ => null,
    };

    /// <summary>Riadky tuzemského zdaniteľného plnenia: základ a daň.</summary>
    public static (string Net, string Vat)? SupplyRowsOf(decimal rate) => rate switch
    {
        5m => ("01a", "02a"),
        19m => ("01", "02"),
        23m => ("03", "04"),
        _ => null,
    };

    /// <summary>
    /// Položka s typom sumy: základ do riadkov typu, daň do riadkov párového typu;
    /// pri samozdanení s odpočtom aj riadok odpočtu.
    /// </summary>
    public void AddItem(SumType t, decimal net, decimal vat, bool deducts)
    {
        // A deduction half is replaced by its liability twin, so the base lands in the liability
        // rows. The deduction itself is added below from the rate.
        t = VatSumTypes.OutputTwinOf(t) ?? t;
        var paired = t.PairCode is null ? null : SumTypeCatalog.Find(t.PairCode);
        var deductionVat = vat;
        var selfAssessed = IsSelfAssessed(t.Regime);
        // The amount is proportional if either the type or its pair is.
        var proportional = VatSumTypes.IsProportional(t) || VatSumTypes.IsProportional(paired);
        foreach (var row in t.DpRows)
            Add(row, net);

        if (paired is not null)
        {
            foreach (var row in paired.DpRows)
            {
                // Correction rows 28 and 29 take the tax with the opposite sign.
                var amount = IsDeductionCorrectionRow(row) ? -deductionVat : deductionVat;
                Add(row, amount);
                if (proportional) AddCoefficient(row, amount);
            }

            // The deduction base is added only when the paired tax rows include a total row (18,
            // 18a or 19).
            if (t.RatePercent is { } rate
                && paired.DpRows.Any(IsDeductionTotalRow))
                AddDeductionBase(rate, net);
        }

        // The self-assessed deduction is booked only when the item deducts.
        if (!deducts || !selfAssessed)
            return;
        // A self-assessment correction reduces row 28 and adds no deduction base.
        if (t.Regime == SumTypeRegime.SelfAssessmentCorrection)
        {
            Add("28", -deductionVat);
            return;
        }
        // A rate other than 5, 19 or 23, or a missing rate, books no deduction and no base.
        var deductionRow = DeductionRowOf(t.RatePercent);
        if (deductionRow is not null)
        {
            Add(deductionRow, deductionVat);
            AddDeductionBase(t.RatePercent!.Value, net);
        }
    }

    /// <summary>Doklad bez typu sumy: riadky podľa sadzby, smeru a dobropisu.</summary>
    public void AddByRate(bool output, bool creditNote, decimal rate, decimal net, decimal vat)
    {
        if (output)
        {
            // At 0 %, output goes only to row 13 with the net amount. The vat argument is ignored.
            if (rate == 0)
            {
                Add("13", net);
                return;
            }
            // An issued credit note goes to 24 and 25 whatever its nonzero rate.
            if (creditNote)
            {
                Add("24", net);
                Add("25", vat);
                return;
            }
            // Output at a rate other than 5, 19 or 23 is not booked at all.
            if (SupplyRowsOf(rate) is { } rows)
            {
                Add(rows.Net, net);
                Add(rows.Vat, vat);
            }
            return;
        }

        // Received documents at 0 % or below book nothing.
        if (rate <= 0) return;
        if (creditNote)
        {
            // A received credit note only reduces row 28 by its tax.
            Add("28", -vat);
            return;
        }
        // Both rows must exist. For 23 %, the vat goes to 19 and to 21, while the base is added
        // once.
        if (DeductionRowOf(rate) is { } deductionRow && SupplierDeductionRowOf(rate) is { } supplierRow)
        {
            Add(deductionRow, vat);
            Add(supplierRow, vat);
            AddDeductionBase(rate, net);
        }
    }

    public void AddDeductionBase(decimal rate, decimal amount)
    {
        if (amount == 0) return;
        _deductionBase[rate] = DeductionBase(rate) + amount;
    }

    private static bool IsSelfAssessed(SumTypeRegime regime)
        => VatSumTypes.IsSelfAssessedRegime(regime);

    /// <summary>
    /// Účtovný riadok s typom sumy: riadky podľa strany zápisu (kreditná = kredit − debet,
    /// debetná = debet − kredit); pri registri s párovým typom odpočtu aj základ odpočtov.
    /// </summary>
    public void AddJournalLine(SumType t, decimal debit, decimal credit)
    {
        if (t.Role == SumTypeRole.Base)
        {
            // Base sign follows the side: output is credit − debit, input is debit − credit.
            var amount = t.Side == SumTypeSide.Output ? credit - debit : debit - credit;
            foreach (var row in t.DpRows) Add(row, amount);
            if (t.RatePercent is { } rate && t.PairCode is { } paired
                && SumTypeCatalog.Find(paired) is { } p && p.DpRows.Any(IsDeductionTotalRow))
                AddDeductionBase(rate, amount);
        }
        else if (t.Role == SumTypeRole.Tax)
        {
            foreach (var row in t.DpRows)
            {
                // Tax sign follows the row: deduction rows are debit − credit, all others credit −
                // debit.
                var amount = IsDeductionRow(row) ? debit - credit : credit - debit;
                Add(row, amount);
                if (VatSumTypes.IsProportional(t)) AddCoefficient(row, amount);
            }
        }
    }
}
