/*
 * Builds a draft Slovak corporate income tax return for one calendar year from ledger turnover of
 * account classes 5 and 6, depreciation plans, a tax-loss register and earlier saved returns, and
 * serves it over HTTP. ReportAsync gathers the data, Compute turns it into numbered form lines,
 * and the pure helpers supply the year-dependent rate, minimum tax and advance schedule. SaveAsync
 * and PostAsync store the loss deductions and minimum-tax credits a report used via
 * PersistCarriesAsync. CarriesAsync reads those stored amounts back for later years, so a year's
 * carry-forwards depend on which earlier returns were saved. PostAsync books the tax due as a
 * journal entry tagged with Origin plus the year, which PostedAsync and UnpostAsync look up by
 * that tag.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Daň z príjmov PO (DPPO), zákon č. 595/2003 Z. z. – koncept priznania za kalendárny rok z účtovného denníka
/// a rozdielu účtovných a daňových odpisov z odpisových plánov. Počíta sadzbu (§ 15), odpočet daňovej straty (§ 30),
/// minimálnu daň a zápočet jej kladného rozdielu (§ 46b) a preddavky na nasledujúce obdobie (§ 41a).
/// </summary>
public static class IncomeTax
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading; every read and write of the
    /// JSON columns here uses these same options, so stored adjustments and applied amounts
    /// round-trip.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public static readonly string[] AddBackLines = ["110", "120", "130", "140", "150", "160", "170", "180"];
    public static readonly string[] DeductLines = ["210", "220", "230", "240", "250", "260", "270", "290"];
    public const string DefaultNonDeductible = "513,528,543,545,546,549,553,554,559";
    public const string NotApplicableCode = "income_tax_not_applicable";
    /// <summary>
    /// The full tag is this prefix plus the year, for example dppo:2024; PostedAsync, PostAsync and
    /// UnpostAsync all match the posting on that exact string.
    /// </summary>
    public const string Origin = "dppo:";
    /// <summary>
    /// PostAsync debits the first account and credits the second with TaxDue.
    /// </summary>
    public const string ExpenseAccount = "591.000", LiabilityAccount = "341.000";
    /// <summary>
    /// Advances compares with strict greater-than, so a tax of exactly 5 000 gives no advances and
    /// exactly 16 600 gives quarterly ones.
    /// </summary>
    public const decimal QuarterlyThreshold = 5_000m, MonthlyThreshold = 16_600m;

    /// <summary>
    /// Exact string match, so a code with surrounding spaces is not recognised.
    /// </summary>
    public static bool IsLine(string line) => AddBackLines.Contains(line) || DeductLines.Contains(line);

    /// <summary>Prah zdaniteľných príjmov pre zníženú sadzbu: 2020 100 000 €, 2021–2023 49 790 €, 2024 60 000 €, od 2025 100 000 €; pred 2020 žiadny.</summary>
    public static decimal RateThreshold(int year) => year switch
    {
        2024 => 60_000m,
        >= 2021 and < 2025 => 49_790m,
        < 2020 => 0m,
        _ => 100_000m
    };

    /// <summary>Horný prah zdaniteľných príjmov mikrodaňovníka v zdaňovacom období (od 2021).</summary>
    public static decimal MicroThreshold(int year) => year switch
    {
        >= 2024 => 60_000m,
        >= 2021 => 49_790m,
        _ => 0m
    };

    /// <summary>Mikrodaňovník: zdaniteľné príjmy neprevyšujú prah platný pre daný rok.</summary>
    public static bool IsMicroTaxpayer(int year, decimal revenues) => MicroThreshold(year) > 0 && revenues <= MicroThreshold(year);

    /// <summary>Sadzba dane podľa § 15: pred 2017 22 %, 2017–2019 21 %, 2020–2024 15 % do prahu príjmov, inak 21 %, od 2025 10 %/21 %/24 % podľa pásiem.</summary>
    public static decimal RatePercent(int year, decimal revenues) => year switch
    {
        >= 2025 => revenues <= 100_000m ? 10m : revenues <= 5_000_000m ? 21m : 24m,
        >= 2020 => revenues <= RateThreshold(year) ? 15m : 21m,
        >= 2017 => 21m,
        _ => 22m
    };

    /// <summary>Minimálna daň na zdaňovacie obdobie: 2014–2017 480 € (960 € platiteľ DPH) alebo 2 880 € nad 500 000 €, 2018–2023 sa neplatí,
    /// 2024–2025 340/960/1 920/3 840 € podľa pásiem príjmov, od 2026 navyše 11 520 € nad 5 000 000 €.</summary>
    public static decimal MinimumTax(int year, decimal revenues, bool vatPayer) => year switch
    {
        >= 2026 => revenues <= 50_000m ? 340m : revenues <= 250_000m ? 960m : revenues <= 500_000m ? 1_920m : revenues <= 5_000_000m ? 3_840m : 11_520m,
        >= 2024 => revenues <= 50_000m ? 340m : revenues <= 250_000m ? 960m : revenues <= 500_000m ? 1_920m : 3_840m,
        >= 2018 => 0m,
        > 2013 => revenues <= 500_000m ? (vatPayer ? 960m : 480m) : 2_880m,
        _ => 0m
    };

    /// <summary>Preddavky na daň na nasledujúce zdaňovacie obdobie (§ 41a): mesačné pri dani nad 16 600 €, štvrťročné pri dani nad 5 000 €, inak žiadne.</summary>
    public static IncomeTaxAdvances Advances(int nextYear, decimal tax)
    {
        // Example: a tax of 20 000 exceeds 16 600, so twelve advances of 1 666.67 fall due on the
        // last day of each month of nextYear. A tax of 6 000 gives four advances of 1 500 at
        // quarter ends.
        if (tax > MonthlyThreshold)
            return new IncomeTaxAdvances("monthly", Money.R2(tax / 12), Enumerable.Range(1, 12).Select(m => new DateOnly(nextYear, m, DateTime.DaysInMonth(nextYear, m))).ToList());
        if (tax > QuarterlyThreshold)
            return new IncomeTaxAdvances("quarterly", Money.R2(tax / 4), [new DateOnly(nextYear, 3, 31), new DateOnly(nextYear, 6, 30), new DateOnly(nextYear, 9, 30), new DateOnly(nextYear, 12, 31)]);
        // Zero, negative or small tax yields kind none with no due dates.
        return new IncomeTaxAdvances("none", 0, []);
    }

    /// <summary>
    /// Splits on commas, semicolons and spaces, trims, and drops empties and duplicates, so "513,
    /// 528;513" becomes 513 and 528. SaveAsync rejoins the result with commas, so the stored list
    /// is normalised.
    /// </summary>
    public static List<string> Prefixes(string s) => s.Split([',', ';', ' '], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Distinct().ToList();

    /// <summary>
    /// Unlisted codes get a generic label ending in the code, so manual adjustments on other lines
    /// still have text; DeductLabel below works the same way.
    /// </summary>
    public static string AddLabel(string code) => code switch
    {
        "110" => "Sumy, ktoré neoprávnene skrátili príjmy",
        "120" => "Sumy podľa § 17 ods. 19 nezaplatené do konca obdobia",
        "130" => "Výdavky (náklady), ktoré nie sú daňovými výdavkami (§ 21)",
        "140" => "Výdavky uplatniteľné až po zaplatení (§ 17 ods. 19)",
        "150" => "Účtovné odpisy prevyšujúce daňové odpisy",
        "160" => "Kurzové rozdiely",
        "170" => "Úprava základu dane pri závislých osobách (§ 17 ods. 5)",
        "180" => "Ostatné pripočítateľné položky",
        _ => "Pripočítateľná položka r. " + code
    };

    public static string DeductLabel(string code) => code switch
    {
        "210" => "Príjmy, ktoré nie sú predmetom dane",
        "220" => "Príjmy oslobodené od dane",
        "230" => "Príjmy zdanené zrážkou",
        "240" => "Sumy podľa § 17 ods. 19 zaplatené v tomto období",
        "250" => "Daňové odpisy prevyšujúce účtovné odpisy",
        "260" => "Kurzové rozdiely",
        "270" => "Sumy zahrnuté do základu dane v predchádzajúcich obdobiach",
        "290" => "Ostatné odpočítateľné položky",
        _ => "Odpočítateľná položka r. " + code
    };

    /// <summary>
    /// Pure calculation with no database access; callers pass class 5/6 totals, account rows
    /// already mapped to lines, and depreciation totals. Lines are appended in form order: 100,
    /// add-backs, 200, deductions, 300, 310, 400, 410, 500, 510, 600, 810, 900, optional 910, 1010
    /// and 1100. The returned record also carries the applied losses and credits that
    /// PersistCarriesAsync stores.
    /// </summary>
    public static IncomeTaxReport Compute(int year, DateOnly from, DateOnly to, decimal revenues, decimal expenses, List<IncomeTaxAccountRow> nonDeductible,
        decimal accDep, decimal taxDep, bool vatPayer, IncomeTaxInput input, decimal? rateOverride = null, IReadOnlyList<LossCarry>? losses = null, IReadOnlyList<CreditCarry>? credits = null)
    {
        var inv = CultureInfo.InvariantCulture;
        var notes = new List<string>();
        var profit = Money.R2(revenues - expenses);
        var lines = new List<IncomeTaxLine> { new("100", "Výsledok hospodárenia pred zdanením", profit, "výnosy (trieda 6) − náklady (trieda 5 bez účtov 59x)") };

        var addBacks = new SortedDictionary<string, decimal> { ["130"] = Money.R2(nonDeductible.Where(r => r.Line == "130").Sum(r => r.Amount)) };
        // Rows on other add-back codes join here. Rows on deduction codes are handled further
        // down, and rows on any other code are ignored.
        foreach (var r in nonDeductible.Where(r => r.Line != "130" && AddBackLines.Contains(r.Line)))
            addBacks[r.Line] = addBacks.GetValueOrDefault(r.Line) + r.Amount;
        foreach (var a in input.Adjustments.Where(a => a.Kind == "AddBack"))
            addBacks[a.Line] = addBacks.GetValueOrDefault(a.Line) + a.Amount;
        var accExcess = Math.Max(0, Money.R2(accDep - taxDep));
        if (accExcess > 0)
            addBacks["150"] = addBacks.GetValueOrDefault("150") + accExcess;
        // SortedDictionary yields codes in string order, which for these three-digit codes is form
        // order.
        foreach (var (code, amount) in addBacks)
        {
            if (amount == 0) continue;
            var accounts = string.Join(", ", nonDeductible.Where(r => r.Line == code).Select(r => r.Account));
            var source = accounts.Length > 0 ? "z účtov " + accounts
                : code == "150" ? "účtovné odpisy " + accDep.ToString("0.00", inv) + " − daňové odpisy " + taxDep.ToString("0.00", inv) : null;
            lines.Add(new(code, AddLabel(code), Money.R2(amount), source));
        }
        var addBackTotal = Money.R2(addBacks.Values.Sum());
        lines.Add(new("200", "Pripočítateľné položky spolu", addBackTotal, null));

        var deducts = new SortedDictionary<string, decimal>();
        var taxExcess = Math.Max(0, Money.R2(taxDep - accDep));
        if (taxExcess > 0)
            deducts["250"] = taxExcess;
        // Includes class-6 rows mapped to deduction lines, whose amounts ReportAsync has already
        // turned positive.
        foreach (var r in nonDeductible.Where(r => DeductLines.Contains(r.Line)))
            deducts[r.Line] = deducts.GetValueOrDefault(r.Line) + r.Amount;
        foreach (var a in input.Adjustments.Where(a => a.Kind == "Deduct"))
            deducts[a.Line] = deducts.GetValueOrDefault(a.Line) + a.Amount;
        foreach (var (code, amount) in deducts)
        {
            if (amount == 0) continue;
            var accounts = string.Join(", ", nonDeductible.Where(r => r.Line == code).Select(r => r.Account));
            var source = accounts.Length > 0 ? "z účtov " + accounts
                : code == "250" ? "daňové odpisy " + taxDep.ToString("0.00", inv) + " − účtovné odpisy " + accDep.ToString("0.00", inv) : null;
            lines.Add(new(code, DeductLabel(code), Money.R2(amount), source));
        }
        var deductTotal = Money.R2(deducts.Values.Sum());
        lines.Add(new("300", "Odpočítateľné položky spolu", deductTotal, null));

        var taxBase = Money.R2(profit + addBackTotal - deductTotal);
        lines.Add(new("310", taxBase < 0 ? "Daňová strata" : "Základ dane", taxBase, "r. 100 + r. 200 − r. 300"));
        lines.Add(new("400", "Základ dane (+) alebo daňová strata (−)", taxBase, null));

        var micro = IsMicroTaxpayer(year, revenues);
        // Limit is zero when the base is not positive, half the base from 2020 for non-micro
        // taxpayers, and otherwise the full base. Example: a base of 43 000 in 2024 for a
        // non-micro firm allows 21 500.
        var lossLimit = taxBase <= 0 ? 0m : year >= 2020 && !micro ? Money.R2(taxBase * 0.5m) : taxBase;
        var applied = new List<LossApplied>();
        decimal lossDeduction;
        // When the register has entries it fully replaces the manually entered LossDeduction.
        if (losses is { Count: > 0 })
        {
            var left = lossLimit;
            // Separate half-of-base budget for losses from 2020, applied on top of the general
            // limit. It holds a 2020 loss to half even when a micro taxpayer's general limit is
            // the full base.
            var halfLeft = taxBase <= 0 ? 0m : Money.R2(taxBase * 0.5m);
            // Eligible losses have a positive remainder, arise in 2020 or later before this year,
            // and are within five following years; a 2020 loss is usable 2021 through 2025. Oldest
            // first, so earlier losses are used before they expire.
            foreach (var l in losses.Where(l => l.Remaining > 0 && l.OriginYear >= 2020 && l.OriginYear < year && year <= l.OriginYear + 5).OrderBy(l => l.OriginYear))
            {
                if (left <= 0) break;
                var cap = l.OriginYear <= 2020 ? Math.Min(left, halfLeft) : left;
                var amount = Math.Min(l.Remaining, cap);
                // Reached when a 2020 loss finds its half budget spent. Continue, not break, lets
                // later losses still use the general limit.
                if (amount <= 0) continue;
                applied.Add(new LossApplied(l.OriginYear, Money.R2(amount)));
                left = Money.R2(left - amount);
                if (l.OriginYear <= 2020)
                    halfLeft = Money.R2(halfLeft - amount);
            }
            // Losses before 2020 are never deducted from the register; they only trigger this note
            // while within four following years.
            if (losses.Any(l => l.Remaining > 0 && l.OriginYear < 2020 && year <= l.OriginYear + 4))
                notes.Add("Straty z období pred rokom 2020 register neodpočítava (rovnomerné štvrtiny podľa § 30 ods. 1 v znení do 31. 12. 2019) – zadajte ich ručne cez odpočet straty bez registra.");
            lossDeduction = Money.R2(applied.Sum(a => a.Amount));
            // Half-cent tolerance: the note appears only when the ignored manual value really
            // differs from the register result.
            if (input.LossDeduction > 0 && Math.Abs(input.LossDeduction - lossDeduction) > 0.004m)
                notes.Add($"Ručne zadaný odpočet straty {input.LossDeduction.ToString("0.00", inv)} € sa nepoužil – odpočet {lossDeduction.ToString("0.00", inv)} € vychádza z registra daňových strát.");
        }
        else
        {
            // Without a register the manual value is clamped to the range zero to lossLimit.
            // Example: 30 000 requested against a 21 500 limit gives 21 500 and a note.
            lossDeduction = Math.Min(Math.Max(0, input.LossDeduction), lossLimit);
            if (input.LossDeduction > lossLimit + 0.004m)
                notes.Add(taxBase <= 0
                    ? "Odpočet daňovej straty nie je možný – základ dane je nulový alebo záporný."
                    : $"Odpočet daňovej straty je obmedzený na {(micro ? "100" : "50")} % základu dane (§ 30) – použité {lossLimit.ToString("0.00", inv)} €.");
        }
        var limitNote = micro ? "mikrodaňovník – do výšky základu dane" : year >= 2020 ? "najviac 50 % základu dane" : null;
        var lossSource = applied.Count > 0
            ? string.Join("; ", applied.Select(a => $"strata {a.OriginYear}: {a.Amount.ToString("0.00", inv)} €")) + (limitNote == null ? "" : " (" + limitNote + ")")
            : limitNote;
        lines.Add(new("410", "Odpočet daňovej straty (§ 30)", lossDeduction, lossSource));
        // A loss is not entered into the register automatically; the note prompts the user to do
        // it.
        if (taxBase < 0)
            notes.Add("Daňová strata " + (-taxBase).ToString("0.00", inv) + " € – zaevidujte ju v registri daňových strát (Daň z príjmov → Straty), aby sa odpočítala v piatich nasledujúcich obdobiach (§ 30).");

        // Clamped at zero, so a loss year gives a zero base and zero computed tax.
        var reducedBase = Math.Max(0, Money.R2(taxBase - lossDeduction));
        lines.Add(new("500", "Základ dane znížený o odpočet daňovej straty", reducedBase, null));
        // A company-level rate replaces the statutory one here and again for next year's advances.
        var rate = rateOverride ?? RatePercent(year, revenues);
        var rateNote = rateOverride.HasValue ? "sadzba nastavená v Nastavení firmy → Účtovníctvo"
            : year >= 2025 ? "10 % do 100 000 € zdaniteľných príjmov, 21 % do 5 000 000 €, 24 % nad"
            : year == 2024 ? "15 % do 60 000 € zdaniteľných príjmov, inak 21 %"
            : year >= 2021 ? "15 % do 49 790 € zdaniteľných príjmov, inak 21 %"
            : year == 2020 ? "15 % do 100 000 € zdaniteľných príjmov, inak 21 %" : null;
        lines.Add(new("510", "Sadzba dane (%)", rate, rateNote));
        // Example: a reduced base of 21 500 at 21 % gives 4 515.
        var tax = Money.R2(reducedBase * rate / 100);
        lines.Add(new("600", "Daň pred uplatnením úľav", tax, "r. 500 × " + rate.ToString("0.##", inv) + " %"));

        // A non-empty exemption zeroes the minimum tax; an unknown exemption code throws a
        // bad-request error here as well.
        var exemption = MinimumTaxExemptionLabel(input.MinimumTaxExemption);
        var minimumTax = exemption != null ? 0m : MinimumTax(year, revenues, vatPayer);
        // Example: 960 becomes 480 when the disabled-employee share flag is set.
        if (input.DisabledEmployeesShare && minimumTax > 0)
            minimumTax = Money.R2(minimumTax / 2);
        var halfNote = input.DisabledEmployeesShare ? "; polovica – aspoň 20 % zamestnancov so zdravotným postihnutím" : "";
        var minimumNote = exemption != null ? "neplatí sa – " + exemption
            : year >= 2026 ? "340 € do 50 000 €, 960 € do 250 000 €, 1 920 € do 500 000 €, 3 840 € do 5 000 000 €, 11 520 € nad 5 000 000 € zdaniteľných príjmov (§ 46b ods. 2 v znení od 1. 1. 2026)" + halfNote
            : year >= 2024 ? "340 € do 50 000 €, 960 € do 250 000 €, 1 920 € do 500 000 €, 3 840 € nad 500 000 € zdaniteľných príjmov" + halfNote
            : "v tomto období sa minimálna daň neuplatňuje";
        lines.Add(new("810", "Minimálna daň (§ 46b)", minimumTax, minimumNote));
        // Example: a tax of 4 515 against a minimum of 1 920 leaves 4 515 due; a tax of 500
        // against 960 makes 960 due.
        var taxDue = Math.Max(tax, minimumTax);
        lines.Add(new("900", "Daň (vyššia z r. 600 a r. 810)", taxDue, null));

        var creditsApplied = new List<LossApplied>();
        // Credits reduce only the amount by which the tax exceeds the minimum tax, so taxDue never
        // drops below the minimum tax. Example: tax 4 515 and minimum 1 920 leave room for 2 595.
        var creditRoom = Math.Max(0, Money.R2(tax - minimumTax));
        // Credits stay usable for three following years and are taken oldest first. The loop stops
        // at the first credit that finds no room left.
        foreach (var c in (credits ?? Array.Empty<CreditCarry>()).Where(c => c.Remaining > 0 && c.OriginYear < year && year <= c.OriginYear + 3).OrderBy(c => c.OriginYear))
        {
            var amount = Math.Min(c.Remaining, creditRoom);
            if (amount <= 0) break;
            creditsApplied.Add(new LossApplied(c.OriginYear, Money.R2(amount)));
            creditRoom = Money.R2(creditRoom - amount);
        }
        var creditTotal = Money.R2(creditsApplied.Sum(c => c.Amount));
        if (creditTotal > 0)
            lines.Add(new("910", "Zápočet kladného rozdielu minimálnej dane z predchádzajúcich období (§ 46b ods. 5)", creditTotal,
                string.Join("; ", creditsApplied.Select(c => $"z roka {c.OriginYear}: {c.Amount.ToString("0.00", inv)} €"))));
        taxDue = Money.R2(taxDue - creditTotal);
        // Excess of the minimum tax over the computed tax becomes this year's credit for later
        // years once PersistCarriesAsync stores it.
        var minimumTaxDifference = Math.Max(0, Money.R2(minimumTax - tax));

        var paid = Money.R2(input.PaidAdvances);
        lines.Add(new("1010", "Zaplatené preddavky na daň", paid, null));
        // A negative balance means advances exceeded the tax, and the line is labelled as an
        // overpayment.
        var balance = Money.R2(taxDue - paid);
        lines.Add(new("1100", balance >= 0 ? "Daň na úhradu" : "Daňový preplatok", balance, null));

        if (minimumTax > 0 && minimumTax > tax)
            notes.Add($"Vypočítaná daň {tax.ToString("0.00", inv)} € je nižšia ako minimálna daň {minimumTax.ToString("0.00", inv)} € – platí sa minimálna daň; kladný rozdiel možno započítať v troch nasledujúcich obdobiach (§ 46b ods. 5). Minimálna daň sa neplatí v prvom zdaňovacom období po vzniku.");
        if (revenues == 0 && expenses == 0)
            notes.Add("Za toto obdobie nie sú v účtovnom denníku žiadne zápisy na účtoch tried 5 a 6.");

        // Next year's advances use this year's reduced base at the following year's rate or the
        // override, not taxDue. Example: a base of 21 500 at 21 % gives 4 515, at or below 5 000,
        // so none.
        var advances = Advances(year + 1, Money.R2(reducedBase * (rateOverride ?? RatePercent(year + 1, revenues)) / 100));
        // Positional construction leaves the detail fields null or zero, and the with expression
        // fills in losses and credits. The filing deadline is set to 31 March of the next year.
        return new IncomeTaxReport(year, from, to, revenues, expenses, profit, nonDeductible, accDep, taxDep, lines, reducedBase, lossDeduction, rate, tax, minimumTax, taxDue, balance,
                advances, new DateOnly(year + 1, 3, 31), input, notes,
                "Koncept priznania DPPO za kalendárny rok: výsledok hospodárenia a neuznané náklady z účtovného denníka, rozdiel odpisov z odpisových plánov dlhodobého majetku; čísla riadkov sú orientačné podľa tlačiva DPPO, pred podaním skontrolujte aktuálne znenie zákona č. 595/2003 Z. z. Lehotu 31. 3. možno oznámením predĺžiť o tri (príjmy zo zahraničia až šesť) mesiace.",
                null, null, null, 0, 0, null)
            with
        {
            LossDeductions = applied,
            MinimumTaxDifference = minimumTaxDifference,
            MinimumTaxCredit = creditTotal,
            MinimumTaxCredits = creditsApplied
        };
    }

    /// <summary>
    /// Without a saved return the defaults apply: the default prefixes, no adjustments, zero
    /// amounts and no exemption. A null adjustment description is replaced with empty text.
    /// </summary>
    public static IncomeTaxInput ToInput(IncomeTaxReturn? x) => x is null
        ? new IncomeTaxInput(DefaultNonDeductible, [], 0, 0, null, null, false)
        : new IncomeTaxInput(x.NonDeductibleAccounts,
            (JsonSerializer.Deserialize<List<IncomeTaxAdjustment>>(x.AdjustmentsJson, Json) ?? []).Select(a => a with { Description = a.Description ?? "" }).ToList(),
            x.LossDeduction, x.PaidAdvances, x.Note, x.MinimumTaxExemption, x.DisabledEmployeesShare);

    /// <summary>Prehľad dane z príjmov PO je len pre právnické osoby v podvojnom účtovníctve.</summary>
    public static async Task RequireCorporateTaxpayerAsync(AppDbContext db, Guid companyId)
    {
        // Query filters are bypassed, so the company row is found by id alone; a missing company
        // passes the check without error.
        var c = await db.Companies.IgnoreQueryFilters().Where(c => c.Id == companyId).Select(c => new { c.LegalForm, c.AccountingSystem }).FirstOrDefaultAsync();
        if (c is null) return;
        // Sole traders and single-entry bookkeeping are refused with a conflict carrying
        // NotApplicableCode, so every caller of this check stops there.
        if (c.LegalForm == LegalForms.Person)
            throw ApiException.Conflict("Firma je fyzická osoba – podnikateľ. Tento prehľad počíta daň z príjmov právnických osôb; pre živnosť v jednoduchom účtovníctve je za rok 2025 k dispozícii čiastočne predvyplnené DPFO typu B.", IncomeTax.NotApplicableCode);
        if (c.AccountingSystem == AccountingSystem.SingleEntry)
            throw ApiException.Conflict("Firma vedie jednoduché účtovníctvo. Prehľad dane z príjmov vychádza z podvojných účtov; pre jednoduché účtovníctvo ho pripravujeme.", IncomeTax.NotApplicableCode);
    }

    /// <summary>
    /// Koncept priznania za kalendárny rok z obratov účtov, neuznaných nákladov, odpisových plánov, registra strát
    /// a zápočtov minimálnej dane, s identifikáciou firmy a prípadným zaúčtovaním dane.
    /// </summary>
    public static async Task<IncomeTaxReport> ReportAsync(AppDbContext db, Guid companyId, int year)
    {
        await RequireCorporateTaxpayerAsync(db, companyId);
        var saved = await db.IncomeTaxReturns.FirstOrDefaultAsync(r => r.Year == year);
        var input = IncomeTax.ToInput(saved);
        var from = new DateOnly(year, 1, 1);
        var to = new DateOnly(year, 12, 31);
        // Revenues are negated so that credit turnover on class 6 counts as positive income.
        var balances = await StatementEndpoints.Turnover(db, from, to);
        var revenues = Money.R2(balances.Where(k => k.Key.Length > 0 && k.Key[0] == '6').Sum(k => -k.Value));
        var expenses = Money.R2(balances.Where(k => k.Key.Length > 0 && k.Key[0] == '5' && !k.Key.StartsWith("59")).Sum(k => k.Value));
        var prefixes = IncomeTax.Prefixes(input.NonDeductibleAccounts);
        var accounts = await db.Accounts.Select(a => new { a.Number, a.Name, a.IncomeTaxLine, a.IsNonTax }).ToListAsync();
        var names = accounts.ToDictionary(a => a.Number, a => a.Name);
        var mapped = accounts.Where(a => a.IncomeTaxLine is not null || (a.IsNonTax && a.Number.StartsWith('5') && !a.Number.StartsWith("59"))).ToDictionary(a => a.Number, a => a.IncomeTaxLine ?? "130");
        var nonDeductible = balances
            .Where(k => k.Key.Length > 0 && k.Value != 0 && mapped.ContainsKey(k.Key))
            .Select(k => new IncomeTaxAccountRow(k.Key, names.GetValueOrDefault(k.Key, ""), Money.R2(k.Key[0] == '6' ? -k.Value : k.Value), mapped[k.Key], "rozvrh"))
            .Concat(balances
                .Where(k => k.Key.Length > 0 && k.Key[0] == '5' && k.Value != 0 && !mapped.ContainsKey(k.Key) && prefixes.Any(k.Key.StartsWith))
                .Select(k => new IncomeTaxAccountRow(k.Key, names.GetValueOrDefault(k.Key, ""), Money.R2(k.Value), "130", "predpona")))
            .OrderBy(r => r.Line).ThenBy(r => r.Account).ToList();
        var assets = await db.Assets.SelectMany(a => a.Plan.Where(p => p.Year == year)).ToListAsync();
        var company = await db.Companies.FindAsync(companyId);
        var carries = await IncomeTax.CarriesAsync(db, year);
        // A company counts as a VAT payer when its IcDph is non-blank; that flag only affects the
        // minimum tax for 2014–2017.
        var report = IncomeTax.Compute(year, from, to, revenues, expenses, nonDeductible,
            Money.R2(assets.Sum(p => p.AccountingAmount)), Money.R2(assets.Sum(p => p.TaxAmount)),
            !string.IsNullOrWhiteSpace(company?.IcDph), input, company?.IncomeTaxRatePercent, carries.Losses, carries.Credits)
            with
        {
            Identification = company is null ? null : new(company.Dic ?? "", company.Ico ?? "", company.IcDph, company.TaxOfficeCode ?? "", company.Name, company.LegalForm, company.SkNace, company.Street ?? "", company.Zip ?? "", company.City ?? "", company.Phone, company.Email),
            Posted = await PostedAsync(db, year)
        };
        return report;
    }

    /// <summary>
    /// Finds the posting by origin tag and reports the sum of its debit lines as the posted amount.
    /// </summary>
    private static async Task<IncomeTaxPosting?> PostedAsync(AppDbContext db, int year)
        => await db.JournalEntries.Include(x => x.Lines).FirstOrDefaultAsync(x => x.Origin == IncomeTax.Origin + year) is { } e
            ? new(e.Id, e.Number, e.Date, Money.R2(e.Lines.Sum(l => l.Debit)), e.IsLocked) : null;

    /// <summary>Zaúčtuje daň z príjmov PO za zdaňovacie obdobie: MD 591.000 / Dal 341.000.</summary>
    public static async Task<IncomeTaxPosting> PostAsync(AppDbContext db, DocumentService docs, Guid companyId, int year)
    {
        await RequireCorporateTaxpayerAsync(db, companyId);
        // One posting per year; an existing one must be unposted first.
        if (await PostedAsync(db, year) is not null)
            throw ApiException.Conflict($"Daň z príjmov za rok {year} je už zaúčtovaná – najprv zaúčtovanie zrušte.");
        var report = await ReportAsync(db, companyId, year);
        if (report.TaxDue <= 0)
            throw ApiException.BadRequest($"Splatná daň z príjmov za rok {year} je nulová – nie je čo zaúčtovať.");
        // Carries are saved before the entry is built, so they stay stored even if a later step
        // throws.
        await PersistCarriesAsync(db, companyId, year, report);
        var fy = await FiscalYears.ByYearAsync(db, companyId, year);
        // The fiscal year end is used when a fiscal year exists, otherwise 31 December.
        var date = fy?.To ?? new DateOnly(year, 12, 31);
        await docs.EnsureOpenPeriodAsync(date);
        var narration = $"Daň z príjmov PO za rok {year}";
        var lines = new List<JournalLine> { DocumentService.Line(IncomeTax.ExpenseAccount, report.TaxDue, 0, null, narration), DocumentService.Line(IncomeTax.LiabilityAccount, 0, report.TaxDue, null, narration) };
        await AssetEndpoints.EnsureAccounts(db, companyId, lines);
        var entry = await docs.CreateEntryAsync(date, narration, lines, null, "DPPO", true);
        // Setting the origin tag and saving makes the entry findable by PostedAsync and
        // UnpostAsync.
        entry.Origin = IncomeTax.Origin + year;
        await db.SaveChangesAsync();
        return new(entry.Id, entry.Number, entry.Date, report.TaxDue, entry.IsLocked);
    }

    public static async Task UnpostAsync(AppDbContext db, int year)
    {
        // A missing entry yields not found and an entry in a locked period a conflict. Stored
        // carries are left unchanged when the entry is removed.
        var e = await db.JournalEntries.Include(x => x.Lines).FirstOrDefaultAsync(x => x.Origin == IncomeTax.Origin + year)
            ?? throw ApiException.NotFound($"Zaúčtovanie dane z príjmov za rok {year}");
        if (e.IsLocked) throw ApiException.Conflict("Zápis dane z príjmov je v uzamknutom období.");
        db.JournalEntries.Remove(e);
        await db.SaveChangesAsync();
    }

    /// <summary>Interný účtovný prehľad v XML; čísla riadkov slúžia na orientáciu, nejde o schému tlačiva DPPO.</summary>
    public static byte[] Xml(IncomeTaxReport r, Company? company)
    {
        var inv = CultureInfo.InvariantCulture;
        // One element per report line, named r plus the code, with amounts in invariant culture to
        // two decimals.
        var doc = new System.Xml.Linq.XDocument(new System.Xml.Linq.XDeclaration("1.0", "utf-8", null),
            new System.Xml.Linq.XElement("DPPOv24",
                new System.Xml.Linq.XComment(" Interný účtovný prehľad. Čísla riadkov slúžia na orientáciu v aplikácii. "),
                new System.Xml.Linq.XElement("Identifikacia",
                    new System.Xml.Linq.XElement("DIC", company?.Dic ?? ""), new System.Xml.Linq.XElement("ICO", company?.Ico ?? ""),
                    new System.Xml.Linq.XElement("Nazov", company?.Name ?? ""), new System.Xml.Linq.XElement("ObdobieOd", r.From.ToString("yyyy-MM-dd")),
                    new System.Xml.Linq.XElement("ObdobieDo", r.To.ToString("yyyy-MM-dd")), new System.Xml.Linq.XElement("Druh", "R")),
                new System.Xml.Linq.XElement("Telo", r.Lines.Select(l => new System.Xml.Linq.XElement("r" + l.Code, l.Amount.ToString("0.00", inv)))),
                new System.Xml.Linq.XElement("Preddavky", new System.Xml.Linq.XAttribute("druh", r.Advances.Kind), r.Advances.Amount.ToString("0.00", inv))));
        return System.Text.Encoding.UTF8.GetBytes(doc.ToString());
    }

    /// <summary>
    /// A missing or non-numeric year parameter falls back to the previous calendar year.
    /// </summary>
    static int Year(HttpRequest req) => int.TryParse((string?)req.Query["year"], out var y) ? y : DateTime.Today.Year - 1;

    /// <summary>
    /// Returns null for an absent or blank code and a label for a known code; anything else throws
    /// a bad request. SaveAsync calls it only for that check.
    /// </summary>
    public static string? MinimumTaxExemptionLabel(string? code) => (code ?? "").Trim() switch
    {
        "" => null,
        "firstPeriod" => "prvé zdaňovacie obdobie od vzniku daňovníka",
        "nonProfit" => "daňovník nezaložený alebo nezriadený na podnikanie",
        "liquidation" => "daňovník v likvidácii alebo v konkurze",
        "shelteredWorkshop" => "chránená dielňa alebo chránené pracovisko",
        "other" => "iná výnimka podľa § 46b ods. 7",
        _ => throw ApiException.BadRequest("Výnimka z minimálnej dane: firstPeriod, nonProfit, liquidation, shelteredWorkshop alebo other.")
    };

    /// <summary>Zostatky daňových strát z registra a kladných rozdielov minimálnej dane po odpočtoch v uložených priznaniach za predchádzajúce roky.</summary>
    public static async Task<IncomeTaxCarries> CarriesAsync(AppDbContext db, int year)
    {
        // Only returns of earlier years count. A loss's remainder is its registered amount minus
        // all deductions recorded against its origin year, floored at zero. Example: a 2021 loss
        // of 10 000 with 4 000 used in 2022 and 3 000 in 2023 leaves 3 000.
        var returns = await db.IncomeTaxReturns.Where(r => r.Year < year).ToListAsync();
        var appliedLoss = returns.SelectMany(r => ParseApplied(r.LossDeductionsJson)).GroupBy(a => a.OriginYear).ToDictionary(g => g.Key, g => g.Sum(a => a.Amount));
        var registeredLosses = await db.IncomeTaxLosses.OrderBy(l => l.Year).ToListAsync();
        var losses = registeredLosses.Select(l => new LossCarry(l.Year, l.Amount, Money.R2(Math.Max(0, l.Amount - appliedLoss.GetValueOrDefault(l.Year))))).ToList();
        var usedCredit = returns.SelectMany(r => ParseApplied(r.MinimumTaxCreditsJson)).GroupBy(a => a.OriginYear).ToDictionary(g => g.Key, g => g.Sum(a => a.Amount));
        // Each earlier return with a positive minimum-tax difference becomes a credit, reduced by
        // the credits later returns recorded against that year.
        var credits = returns.Where(r => r.MinimumTaxDifference > 0).OrderBy(r => r.Year)
            .Select(r => new CreditCarry(r.Year, r.MinimumTaxDifference, Money.R2(Math.Max(0, r.MinimumTaxDifference - usedCredit.GetValueOrDefault(r.Year))))).ToList();
        return new IncomeTaxCarries(losses, credits);
    }

    /// <summary>Register daňových strát s čerpaním a zostatkom po rokoch vzniku a zápočty minimálnej dane.</summary>
    public static async Task<IncomeTaxLossRegister> LossesAsync(AppDbContext db, int year)
    {
        var carries = await CarriesAsync(db, year);
        var losses = (await db.IncomeTaxLosses.OrderBy(l => l.Year).ToListAsync())
            .Select(l =>
            {
                // CarriesAsync builds one carry per register row from the same table, so the
                // lookup by origin year finds a match.
                var carry = carries.Losses.First(x => x.OriginYear == l.Year);
                // Used is the amount minus the remainder. Expiry is origin plus five, flagged once
                // the report year is later; a 2020 loss is expired from 2026.
                return new IncomeTaxLossDto(l.Id, l.Year, l.Amount, l.Note, Money.R2(l.Amount - carry.Remaining), carry.Remaining, l.Year + 5, year > l.Year + 5);
            }).ToList();
        // Credits expire three years after their origin year.
        var credits = carries.Credits.Select(c => new IncomeTaxCreditDto(c.OriginYear, c.Amount, c.Remaining, c.OriginYear + 3, year > c.OriginYear + 3)).ToList();
        return new IncomeTaxLossRegister(year, losses, credits);
    }

    /// <summary>Uloží celý register daňových strát – riadok sa nedá vymazať ani stiahnuť pod sumu, ktorá sa už odpočítala v uložených priznaniach.</summary>
    public static async Task<IncomeTaxLossRegister> SaveLossesAsync(AppDbContext db, Guid companyId, List<IncomeTaxLossInput> input, int year)
    {
        await RequireCorporateTaxpayerAsync(db, companyId);
        if (input.Any(l => l.Year is < 2020 or > 2100)) throw ApiException.BadRequest("Rok vzniku straty musí byť 2020 až 2100 – straty z období pred rokom 2020 sa odpočítavajú rovnomerne v štvrtinách (§ 30 ods. 1 v znení do 31. 12. 2019, § 52zza ods. 16) a zadávajú sa ručne cez odpočet straty v priznaní bez registra.");
        if (input.Any(l => l.Amount <= 0)) throw ApiException.BadRequest("Daňová strata musí byť kladná suma.");
        // One row per origin year, matching the year-keyed lookups elsewhere.
        if (input.GroupBy(l => l.Year).Any(g => g.Count() > 1)) throw ApiException.BadRequest("Každý rok vzniku straty môže byť v registri iba raz.");
        var existing = await db.IncomeTaxLosses.ToListAsync();
        var kept = new List<IncomeTaxLoss>();
        // Deductions already recorded across all saved returns, per origin year; they bound how
        // low an amount may be set.
        var savedApplied = (await db.IncomeTaxReturns.ToListAsync()).SelectMany(r => JsonSerializer.Deserialize<List<LossApplied>>(string.IsNullOrWhiteSpace(r.LossDeductionsJson) ? "[]" : r.LossDeductionsJson, Json) ?? []).GroupBy(a => a.OriginYear).ToDictionary(g => g.Key, g => g.Sum(a => a.Amount));
        foreach (var x in input.OrderBy(l => l.Year))
        {
            // Half-cent tolerance: lowering a loss below what was already deducted is refused.
            if (savedApplied.GetValueOrDefault(x.Year) > x.Amount + 0.004m)
                throw ApiException.Conflict($"Zo straty roku {x.Year} sa už odpočítalo {savedApplied[x.Year]:0.00} € v uložených priznaniach – nižšiu sumu nemožno zadať.");
            var row = existing.FirstOrDefault(e => e.Year == x.Year);
            if (row is null)
            {
                row = new IncomeTaxLoss { CompanyId = companyId, Year = x.Year };
                db.IncomeTaxLosses.Add(row);
            }
            row.Amount = Money.R2(x.Amount);
            row.Note = string.IsNullOrWhiteSpace(x.Note) ? null : x.Note.Trim();
            kept.Add(row);
        }
        // Register rows absent from the input are deleted unless a saved return deducted from
        // them. Any conflict throws before SaveChangesAsync, so this call saves nothing in that
        // case.
        foreach (var e in existing.Where(e => !kept.Contains(e)))
        {
            if (savedApplied.GetValueOrDefault(e.Year) > 0)
                throw ApiException.Conflict($"Stratu roku {e.Year} nemožno zmazať – odpočítala sa v uložených priznaniach.");
            db.IncomeTaxLosses.Remove(e);
        }
        await db.SaveChangesAsync();
        return await LossesAsync(db, year);
    }

    /// <summary>Uloží do priznania za rok odpočty straty, kladný rozdiel minimálnej dane a jeho zápočty, z ktorých vychádzajú nasledujúce roky.</summary>
    public static async Task PersistCarriesAsync(AppDbContext db, Guid companyId, int year, IncomeTaxReport report)
    {
        var saved = await db.IncomeTaxReturns.FirstOrDefaultAsync(r => r.Year == year);
        if (saved is null)
        {
            saved = new IncomeTaxReturn { CompanyId = companyId, Year = year };
            db.IncomeTaxReturns.Add(saved);
        }
        // Null lists are stored as empty JSON arrays, which ParseApplied reads back as empty.
        saved.LossDeductionsJson = JsonSerializer.Serialize(report.LossDeductions ?? [], Json);
        saved.MinimumTaxDifference = report.MinimumTaxDifference;
        saved.MinimumTaxCreditsJson = JsonSerializer.Serialize(report.MinimumTaxCredits ?? [], Json);
        saved.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync();
    }

    public static async Task<IncomeTaxReport> SaveAsync(AppDbContext db, Guid companyId, int year, IncomeTaxInput input)
    {
        await RequireCorporateTaxpayerAsync(db, companyId);
        if (year is < 2000 or > 2100) throw ApiException.BadRequest("Neplatné zdaňovacie obdobie.");
        if (input.LossDeduction < 0 || input.PaidAdvances < 0) throw ApiException.BadRequest("Odpočet straty a zaplatené preddavky nesmú byť záporné.");
        // Called only so an unknown exemption code throws.
        IncomeTax.MinimumTaxExemptionLabel(input.MinimumTaxExemption);
        var adjustments = input.Adjustments ?? [];
        if (adjustments.Any(a => a.Kind is not ("AddBack" or "Deduct") || string.IsNullOrWhiteSpace(a.Line))) throw ApiException.BadRequest("Každá položka musí mať druh (pripočítateľná / odpočítateľná) a riadok priznania.");
        if (adjustments.Any(a => a.Amount < 0)) throw ApiException.BadRequest("Sumy položiek zadávajte kladné – druh položky určuje, či sa pripočíta alebo odpočíta.");
        var saved = await db.IncomeTaxReturns.FirstOrDefaultAsync(r => r.Year == year);
        if (saved is null)
        {
            saved = new IncomeTaxReturn { CompanyId = companyId, Year = year };
            db.IncomeTaxReturns.Add(saved);
        }
        // A null or empty list is stored as empty text. ToInput then passes that on, so it matches
        // no prefix rather than restoring DefaultNonDeductible.
        saved.NonDeductibleAccounts = string.Join(",", IncomeTax.Prefixes(input.NonDeductibleAccounts ?? ""));
        saved.AdjustmentsJson = JsonSerializer.Serialize(adjustments.Select(a => a with { Line = a.Line.Trim(), Description = (a.Description ?? "").Trim() }).ToList(), Json);
        saved.LossDeduction = input.LossDeduction;
        saved.PaidAdvances = input.PaidAdvances;
        saved.MinimumTaxExemption = string.IsNullOrWhiteSpace(input.MinimumTaxExemption) ? null : input.MinimumTaxExemption.Trim();
        saved.DisabledEmployeesShare = input.DisabledEmployeesShare;
        saved.Note = string.IsNullOrWhiteSpace(input.Note) ? null : input.Note.Trim();
        saved.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync();
        // The report is recomputed from the just-saved inputs, and its applied losses and credits
        // are stored so later years' carries reflect this save.
        var report = await ReportAsync(db, companyId, year);
        await PersistCarriesAsync(db, companyId, year, report);
        return report;
    }

    public static void MapIncomeTax(this RouteGroupBuilder g)
    {
        g.MapGet("/reports/income-tax", async (HttpRequest req, AppDbContext db, ICompanyContext cc) => Results.Ok(await ReportAsync(db, cc.RequireCompany(), Year(req))));
        g.MapGet("/reports/income-tax/xml", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var year = Year(req);
            var report = await ReportAsync(db, companyId, year);
            var company = await db.Companies.FindAsync(companyId);
            return Results.File(Xml(report, company), "application/xml", $"interny-prehlad-dppo-{year}.xml");
        });
        g.MapPost("/income-tax/{year:int}/post", async (int year, AppDbContext db, ICompanyContext cc, DocumentService docs) => Results.Ok(await PostAsync(db, docs, cc.RequireCompany(), year)));
        // Delete only checks that a company is selected; UnpostAsync takes no company id.
        g.MapDelete("/income-tax/{year:int}/post", async (int year, AppDbContext db, ICompanyContext cc) => { cc.RequireCompany(); await UnpostAsync(db, year); return Results.NoContent(); });
        g.MapPut("/income-tax/{year:int}", async (int year, IncomeTaxInput input, AppDbContext db, ICompanyContext cc) => Results.Ok(await SaveAsync(db, cc.RequireCompany(), year, input)));
        g.MapGet("/income-tax/losses", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            // The loss register GET applies the corporate-taxpayer check itself, since LossesAsync
            // does not.
            await RequireCorporateTaxpayerAsync(db, cc.RequireCompany());
            return Results.Ok(await LossesAsync(db, Year(req)));
        });
        g.MapPut("/income-tax/losses", async (List<IncomeTaxLossInput> input, HttpRequest req, AppDbContext db, ICompanyContext cc) =>
            Results.Ok(await SaveLossesAsync(db, cc.RequireCompany(), input, Year(req))));
    }

    /// <summary>
    /// Blank JSON is read as an empty list.
    /// </summary>
    internal static List<LossApplied> ParseApplied(string json)
        => JsonSerializer.Deserialize<List<LossApplied>>(string.IsNullOrWhiteSpace(json) ? "[]" : json, Json) ?? [];
}
