using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Assets;

/// <summary>
/// The computed proposal for a disposal: the depreciation amounts, the residual value,
/// and the draft lines of the disposal. Pure calculation, no effects —
/// so the endpoint can return a preview and then execute exactly the
/// computed batch, which keeps both numbers and lines identical.
/// </summary>
public sealed record DisposalComputation(
    DateOnly Date,
    DisposalReason Reason,
    decimal AcquisitionPrice,
    decimal DepreciatedBefore,
    decimal ProRataDepreciation,
    decimal DepreciatedTotal,
    decimal ResidualValue,
    decimal? Proceeds,
    string ResidualAccount,
    IReadOnlyList<DisposalLine> Lines,
    decimal TaxProRataDepreciation = 0m)
{
    public decimal DebitTotal => Lines.Sum(l => l.Debit);
    public decimal CreditTotal => Lines.Sum(l => l.Credit);
}

/// <summary>
/// Disposal of a tangible asset by sale / liquidation / donation / damage.
/// Step 1 — pro-rata depreciation up to the disposal: debit the expense account, credit
/// the depreciation account. Step 2 — the undepreciated residual through the appropriate
/// account (541 sale, 551 liquidation, 543 donation, 549 damage), credited to the
/// depreciation account. Step 3 — debit the depreciation account and credit the asset
/// account, which removes the acquisition cost. Step 4 — a sale books its proceeds
/// as a receivable on 315 against revenue on 641.
/// </summary>
public static class AssetDisposal
{
    public const string SaleResidualAccount = "541.000";
    public const string LiquidationResidualAccount = "551.000";
    public const string DonationResidualAccount = "543.000";
    public const string DamageResidualAccount = "549.000";
    public const string SaleReceivableAccount = "315.000";
    public const string SaleRevenueAccount = "641.000";

    /// <summary>
    /// Undefined enum values throw here, while ReasonLabel falls back to the enum name.
    /// </summary>
    public static string ResidualAccount(DisposalReason reason) => reason switch
    {
        DisposalReason.Sale => SaleResidualAccount,
        DisposalReason.Liquidation => LiquidationResidualAccount,
        DisposalReason.Donation => DonationResidualAccount,
        DisposalReason.Damage => DamageResidualAccount,
        _ => throw new ArgumentOutOfRangeException(nameof(reason)),
    };

    /// <summary>Label of the reason for document texts ("Vyradenie … (predaj)").</summary>
    public static string ReasonLabel(DisposalReason reason) => reason switch
    {
        DisposalReason.Sale => "predaj",
        DisposalReason.Liquidation => "likvidácia",
        DisposalReason.Donation => "darovanie",
        DisposalReason.Damage => "škoda",
        _ => reason.ToString(),
    };

    /// <summary>Accepts the English reason name or common Slovak spellings.</summary>
    public static DisposalReason ParseReason(string? code)
    {
        if (!TryParseReason(code, out var reason))
        {
            throw ApiException.BadRequest(
                "Dôvod vyradenia musí byť predaj (sale), likvidácia (liquidation), darovanie (donation) alebo škoda (damage).");
        }
        return reason;
    }

    /// <summary>True when <paramref name="text"/> names a disposal reason.</summary>
    public static bool TryParseReason(string? text, out DisposalReason reason)
    {
        var value = (text ?? string.Empty).Trim().ToLowerInvariant();
        // Callers must ignore this value when the method returns false.
        reason = DisposalReason.Liquidation;
        if (value.Length == 0)
        {
            return false;
        }
        // Checks run in this order and use substrings, so text that contains both "predaj" and
        // "likvid" resolves to Sale.
        if (value == "sale" || value.Contains("predaj"))
        {
            reason = DisposalReason.Sale;
            return true;
        }
        if (value == "liquidation" || value.Contains("likvid"))
        {
            reason = DisposalReason.Liquidation;
            return true;
        }
        // "dar" is matched only exactly, unlike the other stems.
        if (value == "donation" || value.Contains("darov") || value == "dar")
        {
            reason = DisposalReason.Donation;
            return true;
        }
        if (value == "damage" || value.Contains("škod") || value.Contains("skod") || value.Contains("mank")
            || value.Contains("krádež") || value.Contains("kradez"))
        {
            reason = DisposalReason.Damage;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Pro-rata tax depreciation up to the disposal: the plan's tax amount for the disposal
    /// year prorated over the fiscal year's months from the later of the fiscal year start
    /// and the in-service month. Zero when the plan carries no tax amount for the year.
    /// </summary>
    public static decimal TaxProRataDepreciation(
        Asset asset,
        DateOnly date,
        DateOnly? fiscalFrom = null,
        DateOnly? fiscalTo = null)
    {
        var from = fiscalFrom ?? new DateOnly(date.Year, 1, 1);
        var to = fiscalTo ?? new DateOnly(date.Year, 12, 31);
        var inYear = asset.Plan.FirstOrDefault(p => p.Year == date.Year);
        if (inYear is null || inYear.TaxAmount <= 0)
        {
            return 0;
        }
        // The fiscal year's first month may precede the in-service month: the year is measured
        // in whole months from the later of the two.
        var serviceMonth = new DateOnly(asset.InServiceDate.Year, asset.InServiceDate.Month, 1);
        if (serviceMonth > from)
        {
            from = serviceMonth;
        }
        if (date < from)
        {
            return 0;
        }
        // The floor of 1 prevents division by zero when a fiscal end falls before the start month.
        var monthsInYear = Math.Max(1, MonthsBetween(from, to));
        // The disposal month counts only when the disposal falls on its last day.
        var fullMonth = date.Day == DateTime.DaysInMonth(date.Year, date.Month);
        // Unlike the accounting pro-rata, the disposal month itself is dropped unless the date is
        // its last day. For a Jan–Dec year and a tax amount of 1200, a disposal on 15 Mar gives 3
        // − 1 = 2 months, so 200; on 31 Mar it gives 300.
        var monthsInUse = MonthsBetween(from, date) - (fullMonth ? 0 : 1);
        if (monthsInUse <= 0)
        {
            return 0;
        }
        return Math.Min(
            inYear.TaxAmount,
            Money.R2(inYear.TaxAmount * Math.Min(monthsInUse, monthsInYear) / monthsInYear));
    }

    /// <summary>Whole months from one month to another (same month = 1).</summary>
    public static int MonthsBetween(DateOnly from, DateOnly to) =>
        (to.Year - from.Year) * 12 + to.Month - from.Month + 1;

    /// <summary>What the asset has been depreciated so far — posted rows in full, others by their posted part.</summary>
    public static decimal DepreciatedBefore(IEnumerable<DepreciationRow> plan) =>
        Money.R2(plan.Sum(p => p.Posted ? p.AccountingAmount : p.PostedAmount));

    /// <summary>
    /// Pro-rata depreciation for the disposal year: the asset's full-year accounting amount
    /// prorated monthly from the later of the in-service month and the start of the fiscal
    /// year, capped at the year's amount, less what is already posted; zero once the year
    /// is fully posted.
    /// </summary>
    public static decimal ProRataDepreciation(
        Asset asset,
        DateOnly date,
        DateOnly? fiscalFrom = null,
        DateOnly? fiscalTo = null)
    {
        var from = fiscalFrom ?? new DateOnly(date.Year, 1, 1);
        var to = fiscalTo ?? new DateOnly(date.Year, 12, 31);
        var inYear = asset.Plan.FirstOrDefault(p => p.Year == date.Year);
        if (inYear is null || inYear.AccountingAmount <= 0)
        {
            return 0;
        }
        // A fully posted disposal year adds nothing; otherwise only the unposted remainder.
        if (inYear.Posted)
        {
            return 0;
        }
        // The holding period runs in whole months from the month of the later of the
        // in-service period and the start of the fiscal year.
        var serviceMonth = new DateOnly(asset.InServiceDate.Year, asset.InServiceDate.Month, 1);
        if (serviceMonth > from)
        {
            from = serviceMonth;
        }
        if (date < from)
        {
            return 0;
        }
        var monthsInYear = Math.Max(1, MonthsBetween(from, to));
        // Months are counted from the later start, so the full-year amount is spread over the
        // remaining months. With service from 10 Apr in a Jan–Dec year, there are 9 months; a
        // disposal on 15 Jun uses 3, so 900 × 3 / 9 = 300, less 100 already posted = 200.
        var monthsInUse = Math.Min(monthsInYear, MonthsBetween(from, date));
        var earned = Math.Min(
            inYear.AccountingAmount,
            Money.R2(inYear.AccountingAmount * monthsInUse / monthsInYear));
        // The unposted year's PostedAmount is already inside DepreciatedBefore, so it is
        // subtracted here to avoid counting it twice.
        return Math.Max(0, Money.R2(earned - inYear.PostedAmount));
    }

    /// <summary>Computes the disposal proposal and the batch lines executing it.</summary>
    public static DisposalComputation Compute(
        Asset asset,
        DateOnly date,
        DisposalReason reason,
        decimal? proceeds = null,
        DateOnly? fiscalFrom = null,
        DateOnly? fiscalTo = null)
    {
        // A disposed asset is rejected here, so it cannot be disposed of a second time.
        if (asset.Status == AssetStatus.Disposed)
        {
            throw ApiException.Conflict("Majetok je už vyradený.");
        }
        if (date < asset.InServiceDate)
        {
            throw ApiException.BadRequest("Dátum vyradenia nemôže byť pred zaradením.");
        }
        // A null proceeds value passes this check.
        if (proceeds is < 0)
        {
            throw ApiException.BadRequest("Výnos z predaja nemôže byť záporný.");
        }

        var acquisition = Money.R2(asset.AcquisitionPrice);
        // Capping at the acquisition keeps the remainder, the pro-rata and the residual
        // non-negative. For example, acquisition 1000, before 700 and pro-rata 200 give a residual
        // of 100.
        var depreciatedBefore = Math.Min(acquisition, DepreciatedBefore(asset.Plan));
        var remainder = Math.Max(0, acquisition - depreciatedBefore);
        var prorata = Math.Min(remainder, ProRataDepreciation(asset, date, fiscalFrom, fiscalTo));
        var depreciatedTotal = Money.R2(depreciatedBefore + prorata);
        var residual = Money.R2(acquisition - depreciatedTotal);
        var residualAccount = ResidualAccount(reason);
        var reasonLabel = ReasonLabel(reason);
        var number = asset.InventoryNumber;

        var lines = new List<DisposalLine>();
        if (prorata > 0)
        {
            lines.Add(new DisposalLine(asset.ExpenseAccount, prorata, 0,
                $"Odpis do vyradenia {number}"));
            lines.Add(new DisposalLine(asset.DepreciationAccount, 0, prorata,
                $"Odpis do vyradenia {number}"));
        }
        // The credits to the depreciation account (pro-rata and residual) plus what was
        // depreciated before add up to the acquisition, which the next pair debits back out.
        if (residual > 0)
        {
            // The undepreciated remainder leaves through the appropriate residual-value
            // account, bringing the depreciation account up to the acquisition cost.
            lines.Add(new DisposalLine(residualAccount, residual, 0,
                $"Zostatková cena {number} – {reasonLabel}"));
            lines.Add(new DisposalLine(asset.DepreciationAccount, 0, residual,
                $"Zostatková cena {number} – {reasonLabel}"));
        }
        // Each branch adds one balanced debit/credit pair, so DebitTotal always equals
        // CreditTotal.
        if (acquisition > 0)
        {
            lines.Add(new DisposalLine(asset.DepreciationAccount, acquisition, 0,
                $"Vyradenie {number} ({reasonLabel})"));
            lines.Add(new DisposalLine(asset.AssetAccount, 0, acquisition,
                $"Vyradenie {number} ({reasonLabel})"));
        }
        // Proceeds given for any other reason create no lines, and the result carries null for
        // them.
        if (reason == DisposalReason.Sale && proceeds is > 0)
        {
            // The proceeds are booked as a receivable; collecting them is a separate posting.
            var value = Money.R2(proceeds.Value);
            lines.Add(new DisposalLine(SaleReceivableAccount, value, 0, $"Predaj {number}"));
            lines.Add(new DisposalLine(SaleRevenueAccount, 0, value, $"Predaj {number}"));
        }

        return new DisposalComputation(
            date, reason, acquisition, depreciatedBefore, prorata,
            depreciatedTotal, residual,
            reason == DisposalReason.Sale ? proceeds : null, residualAccount, lines,
            TaxProRataDepreciation: TaxProRataDepreciation(asset, date, fiscalFrom, fiscalTo));
    }
}
