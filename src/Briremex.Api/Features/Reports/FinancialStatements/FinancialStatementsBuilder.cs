/*
 * Builds a Slovak financial statement, meaning a balance sheet and an income statement, for one
 * company and fiscal year straight from journal balances and turnovers, and also returns the
 * account-to-row mapping behind it. BuildAsync loads balances and turnovers for the current and
 * previous periods. Leaves maps each account to a template row through Resolve and the cached
 * pattern index. Evaluate then fills the sum rows by formula, taking the balance-sheet profit row
 * from the income statement. Plug recomputes that profit independently for a consistency check,
 * and SettleRounding absorbs the assets-versus-liabilities gap caused by rounding to whole euros.
 * Every result comes back with a list of ok, info, warning and error checks.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Reports.FinancialStatements;

/// <summary>
/// Zostavenie účtovnej závierky (Úč POD / Úč MÚJ) z denníka.
/// Údaje sa neukladajú – každé volanie prepočíta súvahu a výkaz ziskov a strát
/// z aktuálnych položiek denníka, takže opravy ostávajú automaticky zohľadnené.
///
/// Položkové riadky sa plnia zo zostatkov účtov tried 0–4 a z obratov účtov tried 5 a 6,
/// zaokrúhlené na centy (voliteľne na celé eurá); súčtové riadky sa počítajú vzorcami
/// vzoru zo zaokrúhlených položiek. Výsledok hospodárenia v súvahe sa preberá z výkazu
/// ziskov a strát a nezávisle sa porovnáva s hodnotou dopočítanou zo súvahy.
/// </summary>
public static class FinancialStatementsBuilder
{
    /// <summary>
    /// Rounding-mode labels written into the returned statement, chosen by the whole flag of
    /// BuildAsync.
    /// </summary>
    public const string RoundingCents = "cents"; // eurá a centy (predvolené)
    public const string RoundingWhole = "whole"; // celé eurá

    // ---------- stavy syntetických účtov vs. riadky vzoru ------------------

    // Index: vzor závierky → (vzor syntetického účtu, cieľový riadok)
    private static readonly Dictionary<StatementSet, List<(string Pattern, Target Target)>> Index = new();

    /// <summary>
    /// Returns the pattern list for a template's set, building it on first use and caching it per
    /// StatementSet. The lock guards the shared static dictionary, because concurrent requests may
    /// build it at the same time. The cache assumes a set's template rows never change while the
    /// process runs.
    /// </summary>
    private static List<(string Pattern, Target Target)> IndexOf(FsTemplate t)
    {
        lock (Index)
        {
            if (Index.TryGetValue(t.Set, out var existing))
                return existing;
            var list = new List<(string Pattern, Target Target)>();
            foreach (var row in t.All)
            {
                // Each gross pattern and each correction pattern of every row becomes its own
                // entry. One row can therefore be reached from several synthetic accounts, and one
                // account can match several rows; Resolve settles those ties.
                foreach (var p in row.Gross)
                    list.Add((p, new Target(row.Part, row, false, Priority(p))));
                foreach (var p in row.Correction)
                    list.Add((p, new Target(row.Part, row, true, Priority(p))));
            }
            Index[t.Set] = list;
            return list;
        }
    }

    /// <summary>Špecifickosť vzoru: 0 = presný syntetický účet, 1 = vzor s jedným „X“,
    /// 2 = vzor „XX“; nižšia hodnota má prednosť.</summary>
    private static int Priority(string pattern)
    {
        // The "XX" check must come before the single-X check, since "XX" also ends with 'X'.
        if (pattern.EndsWith("XX")) return 2;
        if (pattern.EndsWith('X')) return 1;
        return 0;
    }

    /// <summary>
    /// Only three-character patterns can match. The first digit must be equal, while positions two
    /// and three accept 'X' as a wildcard. For example, "3XX" matches "311" and "01X" matches
    /// "013", but "01X" does not match "023".
    /// </summary>
    private static bool Matches(string pattern, string synthetic)
    {
        if (pattern.Length != 3 || synthetic.Length < 3 || pattern[0] != synthetic[0])
            return false;
        return (pattern[1] == 'X' || pattern[1] == synthetic[1]) && (pattern[2] == 'X' || pattern[2] == synthetic[2]);
    }

    /// <summary>
    /// One possible destination for a synthetic account. Correction marks the asset correction
    /// column, and Priority comes from Priority(pattern), so a lower value means a more specific
    /// match.
    /// </summary>
    internal sealed record Target(FsPart Part, FsRowDef Row, bool Correction, int Priority);

    /// <summary>
    /// Priradenie syntetického účtu k riadku vzoru. Účty tried 5 a 6 sa hľadajú len
    /// vo výkaze ziskov a strát, ostatné len v súvahe. Platí najšpecifickejší vzor;
    /// ak ich je viac s rovnakou špecifickosťou, kladný zostatok patrí do aktív
    /// a záporný do pasív.
    /// </summary>
    internal static Target? Resolve(FsTemplate t, string accountNumber, decimal balance)
    {
        // Account numbers that are shorter than three characters or do not start with a digit are
        // never mapped. Callers then report them as unmapped when their amount is non-zero.
        if (accountNumber.Length < 3 || !char.IsDigit(accountNumber[0]))
            return null;
        var synthetic = accountNumber[..3];
        var income = synthetic[0] is '5' or '6';
        var candidates = IndexOf(t)
            .Where(x => Matches(x.Pattern, synthetic) && (income
                         ? x.Target.Part == FsPart.Income : x.Target.Part != FsPart.Income))
            .Select(x => x.Target)
            .ToList();

        if (candidates.Count == 0)
            return null;

        // Example: for account 013 with candidates "013" (priority 0) and "01X" (priority 1), only
        // "013" survives.
        var best = candidates.Min(c => c.Priority);
        var winners = candidates.Where(c => c.Priority == best).ToList();
        if (winners.Count == 1)
            return winners[0];

        // Rovnako špecifické vzory v aktívach aj pasívach: kladný zostatok → aktíva,
        // záporný zostatok → pasíva.
        var preferred = balance < 0 ? FsPart.Liabilities : FsPart.Assets;
        // A zero balance counts as non-negative and prefers Assets. If the preferred part has no
        // winner, as happens with income-statement ties, the first winner in template order is
        // taken.
        return winners.FirstOrDefault(c => c.Part == preferred) ?? winners[0];
    }

    // ---------- výpočet riadkov -------------------------------------------

    private sealed record Leaf(decimal Gross, decimal Correction)
    {
        /// <summary>
        /// Net is what the statement shows. For assets, gross 1000 with correction 300 gives a net
        /// of 700; other parts keep Correction at 0.
        /// </summary>
        public decimal Net => Gross - Correction;
    }

    /// <summary>
    /// Row values keyed by (part, row number); a row number alone is not unique across parts. The
    /// copy constructor lets Evaluate seed its memo without changing the caller's leaves.
    /// </summary>
    private sealed class Values : Dictionary<(FsPart, string), Leaf>
    {
        public Values()
        {
        }

        public Values(IDictionary<(FsPart, string), Leaf> src) : base(src)
        {
        }
    }

    /// <summary>Hodnoty položkových riadkov zo zostatkov (triedy 0–4) a obratov (triedy 5, 6),
    /// zaokrúhlené na centy. Účty bez riadku s nenulovou hodnotou sa zapíšu do <paramref name="unmapped"/>.</summary>
    private static Values Leaves(FsTemplate t, Dictionary<string, decimal> balances,
        Dictionary<string, decimal> turnover, List<FsAccountMapping>? unmapped)
    {
        // Unrounded per-row sums. Rounding happens only once, after all accounts of a row have
        // been added, so cent errors don't pile up per account.
        var acc = new Dictionary<(FsPart, string), (decimal Gross, decimal Correction)>();

        void Add(FsPart part, string row, decimal g, decimal c)
        {
            var key = (part, row);
            var current = acc.GetValueOrDefault(key);
            acc[key] = (current.Gross + g, current.Correction + c);
        }

        // Balance-sheet classes 0–4 take the closing balance and income classes 5 and 6 take
        // period turnover. Classes 7 and above never enter the statement.
        var sources = balances.Where(b => b.Key.Length >= 3 && b.Key[0] is >= '0' and <= '4')
            .Concat(turnover.Where(b => b.Key.Length >= 3 && b.Key[0] is '5' or '6'));
        foreach (var (account, amount) in sources)
        {
            var target = Resolve(t, account, amount);
            if (target is null)
            {
                // Zero-amount accounts without a row are dropped silently. Callers pass null for
                // the previous period, so only current-year unmapped accounts are reported.
                if (amount != 0)
                    unmapped?.Add(new FsAccountMapping(account, "", amount, null, null, null, "value"));
                continue;
            }

            switch (target.Part)
            {
                case FsPart.Assets:
                    // Correction accounts carry negative balances, so the sign is flipped to store
                    // a positive correction. A balance of -300 becomes a correction of 300, which
                    // lowers net.
                    if (target.Correction)
                        Add(FsPart.Assets, target.Row.Number, 0, -amount);
                    else
                        Add(FsPart.Assets, target.Row.Number, amount, 0);
                    break;
                case FsPart.Liabilities:
                    // A negative balance on the liabilities side becomes a positive liability
                    // figure: -5000 becomes 5000.
                    Add(FsPart.Liabilities, target.Row.Number, -amount, 0);
                    break;
                default:
                    // Revenue accounts in class 6 are negated so that revenue shows as positive,
                    // while cost accounts in class 5 keep their positive turnover.
                    Add(FsPart.Income, target.Row.Number, account[0] == '6' ? -amount : amount, 0);
                    break;
            }
        }

        var values = new Values();
        // Every non-sum row gets an entry, zero when no account maps to it. Evaluate, Plug and
        // SettleRounding can then index the dictionary directly without missing keys.
        foreach (var row in t.All.Where(r => !r.IsSum))
        {
            var (g, c) = acc.GetValueOrDefault((row.Part, row.Number));
            values[(row.Part, row.Number)] = new Leaf(Money.R2(g), Money.R2(c));
        }
        return values;
    }

    /// <summary>
    /// Midpoint values are rounded away from zero, so 2.5 becomes 3 and -2.5 becomes -3, where
    /// banker's rounding would give 2.
    /// </summary>
    private static decimal Round0(decimal v) => Math.Round(v, 0, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Gross and correction are rounded separately, so net can drift. Gross 100.6 with correction
    /// 40.4 becomes 101 and 40, a net of 61, while the unrounded net of 60.2 would round to 60.
    /// SettleRounding exists to absorb these drifts.
    /// </summary>
    private static Values RoundWhole(Values leaves)
    {
        var rounded = new Values();
        foreach (var (key, leaf) in leaves)
            rounded[key] = new Leaf(Round0(leaf.Gross), Round0(leaf.Correction));
        return rounded;
    }

    /// <summary>Dopočíta súčtové riadky zo vzorcov vzoru (rekurzívne, s kontrolou cyklov).
    /// Riadok výsledku hospodárenia v pasívach sa preberá z výkazu ziskov a strát.</summary>
    private static Values Evaluate(FsTemplate t, Values leaves)
    {
        // Leaf rows are already in the memo, so the recursion stops at them. Each sum row is
        // computed once and cached.
        var memo = new Values(leaves);
        var visiting = new HashSet<(FsPart, string)>();

        Leaf Value(FsPart part, string number)
        {
            if (memo.TryGetValue((part, number), out var hit))
                return hit;
            // A row that is re-entered while it is still being computed means the template's
            // formulas form a cycle. Without this check the recursion would overflow the stack.
            if (!visiting.Add((part, number)))
                throw new InvalidOperationException($"Cyklický vzorec riadku {part}/{number} vo vzore {t.FormCode}.");

            Leaf leaf;
            if (part == FsPart.Liabilities && number == t.ProfitRowBalance)
            {
                // The balance-sheet profit row is not summed from liabilities but copied from the
                // income-statement profit row, with no correction. This keeps the liabilities
                // total tied to the income statement.
                leaf = new Leaf(Value(FsPart.Income, t.ProfitRowIncome).Net, 0); // plug
            }
            else
            {
                var row = t.Row(part, number);
                decimal g = 0, c = 0;
                // A formula's operands are looked up in the same part as the row being computed.
                // Plus rows add both gross and correction, and Minus rows subtract both.
                foreach (var n in FsRowDef.Expand(row.Plus))
                {
                    var v = Value(part, n);
                    g += v.Gross;
                    c += v.Correction;
                }
                foreach (var n in FsRowDef.Expand(row.Minus))
                {
                    var v = Value(part, n);
                    g -= v.Gross;
                    c -= v.Correction;
                }
                leaf = new Leaf(g, c);
            }

            memo[(part, number)] = leaf;
            // The row leaves the visiting set only after it is memoized, so later references hit
            // the cache and are not mistaken for cycles.
            visiting.Remove((part, number));
            return leaf;
        }

        // Every template row is forced here, so the returned map covers all rows, sum rows
        // included, for RowsFor and the total lookups.
        foreach (var row in t.All)
            Value(row.Part, row.Number);
        return memo;
    }

    /// <summary>
    /// Výsledok hospodárenia dopočítaný zo súvahy podľa vzorca riadku výsledku
    /// v pasívach: riadok súčtu aktív mínus ostatné pasíva.
    /// </summary>
    private static decimal Plug(FsTemplate t, Values values)
    {
        // The profit row's own formula is evaluated from balance-sheet values instead of taking
        // the copied income figure. Only the total-assets row is read from the Assets part; all
        // other operands come from Liabilities. Example: total assets 10000 minus other
        // liabilities 9200 gives a plug of 800.
        var row = t.Row(FsPart.Liabilities, t.ProfitRowBalance);
        decimal total = 0;
        foreach (var n in FsRowDef.Expand(row.Plus))
            total += values[(n == t.TotalAssetsRow ? FsPart.Assets : FsPart.Liabilities, n)].Net;
        foreach (var n in FsRowDef.Expand(row.Minus))
            total -= values[(FsPart.Liabilities, n)].Net;
        return total;
    }

    /// <summary>
    /// Rozdiel aktív a pasív vzniknutý zaokrúhlením na celé eurá sa pripočíta k položkovému
    /// riadku pasív (mimo výsledku hospodárenia) s najväčšou absolútnou hodnotou a hodnoty
    /// sa prepočítajú. Vráti riadok a vyrovnaný rozdiel, alebo null, ak nie je čo vyrovnať.
    /// </summary>
    private static (string Row, decimal Delta)? SettleRounding(FsTemplate t, Values leaves, ref Values values)
    {
        // This difference arises only from rounding to whole euros; in cents the two totals
        // already agree through the copied profit row.
        var diff = values[(FsPart.Assets, t.TotalAssetsRow)].Net
                   - values[(FsPart.Liabilities, t.TotalLiabilitiesRow)].Net;
        if (diff == 0)
            return null;

        // Sum rows, the profit row and zero rows are excluded. The largest absolute net wins, and
        // equal values are ordered by row number so the choice is stable.
        var candidate = t.Liabilities
            .Where(r => !r.IsSum && r.Number != t.ProfitRowBalance)
            .Select(r => (r.Number, Net: leaves[(FsPart.Liabilities, r.Number)].Net))
            .Where(x => x.Net != 0)
            .OrderByDescending(x => Math.Abs(x.Net))
            .ThenBy(x => x.Item1)
            .FirstOrDefault();
        // FirstOrDefault on an empty sequence yields a default tuple whose Number is null, which
        // signals that no row can take the difference.
        if (candidate.Number is null)
            return null;

        var key = (FsPart.Liabilities, candidate.Number);
        // The caller's leaves are changed in place and the values are replaced through ref.
        // Example: assets 10001 against liabilities 10000 adds 1 to the chosen row's gross, and
        // the totals are then re-evaluated.
        leaves[key] = new Leaf(leaves[key].Gross + diff, leaves[key].Correction);
        values = Evaluate(t, leaves);
        return (candidate.Number, diff);
    }

    // ---------- zostavenie závierky ---------------------------------------

    public static async Task<Briremex.Api.Domain.Company> RequireDoubleEntryAsync(AppDbContext db, Guid companyId)
    {
        // A missing company becomes a not-found error, and a single-entry company becomes a
        // conflict, because these templates are only for double-entry books.
        var company = await db.Companies.FindAsync(companyId)
            ?? throw ApiException.NotFound("Firma");
        if (company.AccountingSystem == AccountingSystem.SingleEntry)
            throw ApiException.Conflict(
                "Firma vedie jednoduché účtovníctvo. V ponuke Jednoduché účtovníctvo otvorte účtovnú závierku Úč FO.");
        return company;
    }

    /// <summary>„auto“ (alebo prázdna hodnota) vyberá vzor podľa veľkostnej skupiny firmy;
    /// inak „POD“ alebo „MUJ“/„MÚJ“.</summary>
    public static StatementSet ParseSet(string? set, Domain.Company company) => (set ?? "auto").Trim().ToUpperInvariant() switch
    {
        "" or "AUTO" => FsTemplate.SetFor(company.AccountingUnitType),
        "POD" => StatementSet.POD,
        "MUJ" or "MÚJ" => StatementSet.MUJ,
        _ => throw ApiException.BadRequest("Parameter set musí byť auto, POD alebo MUJ.")
    };

    /// <summary>
    /// Every set other than MUJ gets the POD label.
    /// </summary>
    public static string SetLabel(StatementSet set) => set == StatementSet.MUJ
        ? "Úč MÚJ 1-01 / 2-01 – mikro účtovná jednotka (opatrenie MF SR č. MF/15464/2013-74)"
        : "Úč POD 1-01 / 2-01 – malá a veľká účtovná jednotka (opatrenia MF SR č. MF/23378/2014-74 a MF/23377/2014-74)";

    public static async Task<FinancialStatements> BuildAsync(AppDbContext db, Domain.Company company,
        int year, StatementSet set, bool whole)
    {
        var t = FsTemplate.For(set);
        var (from, to) = await FiscalYears.RangeForAsync(db, company.Id, year);
        var prevTo = from.AddDays(-1);
        // The previous period ends on the day before this year starts. Its start comes from the
        // previous fiscal-year record when there is one; otherwise it is set exactly one year
        // before this year's start.
        var prevFrom = (await FiscalYears.ByYearAsync(db, company.Id, year - 1))?.From ?? prevTo.AddDays(1).AddYears(-1);
        // Closing-period entries are ignored, so a prior year that contains only closing entries
        // still counts as having no previous data.
        var hasPrevious = await db.JournalEntries.AnyAsync(e => e.Date >= prevFrom && e.Date <= prevTo && e.Period != JournalPeriod.Closing);

        var balances = await StatementEndpoints.Balances(db, to);
        // Without prior entries, empty dictionaries give all-zero previous-period rows and skip
        // the database queries.
        var previousBalances = hasPrevious
            ? await StatementEndpoints.Balances(db, prevTo)
            : new Dictionary<string, decimal>();
        var turnover = await StatementEndpoints.Turnover(db, from, to);
        var previousTurnover = hasPrevious
            ? await StatementEndpoints.Turnover(db, prevFrom, prevTo)
            : new Dictionary<string, decimal>();

        var unmapped = new List<FsAccountMapping>();
        var leaves = Leaves(t, balances, turnover, unmapped);
        var raw = Evaluate(t, leaves);
        // Kontrola výsledku hospodárenia sa robí na hodnotách v centoch: dopočet zo súvahy
        // sa musí zhodovať s výsledkom vo výkaze ziskov a strát.
        var plug = Plug(t, raw);
        var profit = raw[(FsPart.Income, t.ProfitRowIncome)].Net;
        // The half-cent tolerance absorbs decimal noise only; any real difference of a cent or
        // more fails.
        var profitMatches = Math.Abs(plug - profit) < 0.005m;
        var cur = raw;

        // Pri celých eurách sa položky zaokrúhlia a rozdiel aktív a pasív sa vyrovná
        // v pasívach – len ak je závierka v centoch konzistentná.
        (string Row, decimal Delta)? rounding = null;
        var wholeDiffLeft = 0m;
        if (whole)
        {
            var wholeLeaves = RoundWhole(leaves);
            cur = Evaluate(t, wholeLeaves);
            // The rounding gap is settled only when the cent figures are consistent; otherwise the
            // true imbalance would be hidden in a liabilities row.
            if (profitMatches)
            {
                rounding = SettleRounding(t, wholeLeaves, ref cur);
                // Whatever gap remains after settlement, which is non-zero when no liabilities row
                // could take it, is reported by the ROUNDING error check below.
                wholeDiffLeft = cur[(FsPart.Assets, t.TotalAssetsRow)].Net - cur[(FsPart.Liabilities, t.TotalLiabilitiesRow)].Net;
            }
        }
        // Previous-period rows are rounded the same way as the current ones but never settled, and
        // their unmapped accounts are not collected.
        var prev = Evaluate(t, whole
            ? RoundWhole(Leaves(t, previousBalances, previousTurnover, null))
            : Leaves(t, previousBalances, previousTurnover, null));

        // Riadky jednej časti; brutto a korekcia sa uvádzajú len v aktívach Úč POD.
        List<FsRowValue> RowsFor(FsPart part) => t.Rows(part)
            .Select(r =>
            {
                var l = cur[(part, r.Number)];
                var p = prev[(part, r.Number)];
                // Only the POD assets section shows gross and correction columns; every other
                // section carries null there and shows net values only.
                var showGrossColumns = part == FsPart.Assets && set == StatementSet.POD;
                return new FsRowValue(r.Number, r.Mark, r.Label, r.Level, r.IsSum,
                    showGrossColumns ? l.Gross : null, showGrossColumns ? l.Correction : null, l.Net, p.Net);
            })
            .ToList();
        var assetRows = RowsFor(FsPart.Assets);
        var liabilityRows = RowsFor(FsPart.Liabilities);
        var incomeRows = RowsFor(FsPart.Income);

        var names = await db.Accounts
            .Select(a => new { a.Number, a.Name })
            .ToDictionaryAsync(a => a.Number, a => a.Name);
        // The unmapped entries were created with empty names in Leaves and get their account names
        // here. They are sorted by number, and an account missing from the chart keeps an empty
        // name.
        unmapped = unmapped.Select(u => u with { Name = names.GetValueOrDefault(u.Account, "") })
            .OrderBy(u => u.Account).ToList();

        var assets = cur[(FsPart.Assets, t.TotalAssetsRow)].Net;
        var liabilities = cur[(FsPart.Liabilities, t.TotalLiabilitiesRow)].Net;
        var profitRow = cur[(FsPart.Liabilities, t.ProfitRowBalance)].Net;
        var incomeRow = cur[(FsPart.Income, t.ProfitRowIncome)].Net;
        // This is checked on the figures actually shown, so after whole-euro rounding it reflects
        // the settled totals.
        var balancedOk = Math.Abs(assets - liabilities) < 0.005m;

        var money = (Func<decimal, string>)Money.Format;
        var checks = new List<FsCheck>();
        checks.Add(new FsCheck("SET", "info",
            $"Veľkostná skupina firmy: {UnitLabel(company.AccountingUnitType)} → vzor {t.FormCode} " +
            $"({t.FormBalance}, {t.FormIncome})."));
        // An explicitly chosen set that differs from the company's size group is allowed, but it
        // is flagged with a warning.
        if (set != FsTemplate.SetFor(company.AccountingUnitType))
            checks.Add(new FsCheck("SET_OVERRIDE", "warning",
                $"Zvolený vzor {t.FormCode} nezodpovedá veľkostnej skupine firmy " +
                $"({UnitLabel(company.AccountingUnitType)}); podať treba vzor podľa § 2 ods. 5 až 8 " +
                "zákona č. 431/2002 Z. z."));
        checks.Add(balancedOk
            ? new FsCheck("BALANCED", "ok",
                $"Aktíva (r. {t.TotalAssetsRow}: {money(assets)}) = pasíva (r. {t.TotalLiabilitiesRow}: {money(liabilities)}) " +
                "spočítané nezávisle s výsledkom hospodárenia z výkazu ziskov a strát.")
            : new FsCheck("BALANCED", "error",
                $"Aktíva (r. {t.TotalAssetsRow}: {money(assets)}) sa nerovnajú pasívam " +
                $"(r. {t.TotalLiabilitiesRow}: {money(liabilities)}) – rozdiel {money(assets - liabilities)}."));
        checks.Add(profitMatches
            ? new FsCheck("PROFIT", "ok",
                $"Výsledok hospodárenia dopočítaný zo súvahy (r. {t.TotalAssetsRow} − ostatné pasíva) = " +
                $"výsledok vo výkaze ziskov a strát (r. {t.ProfitRowIncome}): {money(profit)}.")
            : new FsCheck("PROFIT", "error",
                $"Výsledok hospodárenia dopočítaný zo súvahy (r. {t.TotalAssetsRow} − ostatné pasíva: {money(plug)}) " +
                $"sa nerovná výsledku vo výkaze ziskov a strát (r. {t.ProfitRowIncome}: {money(profit)}); rozdiel {money(plug - profit)}. " +
                "Skontrolujte nevyrovnané zápisy denníka, účty 431 / 701 / 702 / 710 " +
                "a účty bez priradeného riadku."));
        // The info message appears only when a liabilities row actually absorbed a rounding
        // difference.
        if (rounding is { } r0)
        {
            var rowDesc = t.Row(FsPart.Liabilities, r0.Row);
            checks.Add(new FsCheck("ROUNDING", "info",
                $"Rozdiel {money(r0.Delta)} € zo zaokrúhlenia položiek na celé eurá je vyrovnaný v r. {r0.Row} " +
                $"({rowDesc.Mark} {rowDesc.Label}) na strane pasív; " +
                $"výsledok hospodárenia {money(incomeRow)} € je prevzatý z výkazu ziskov a strát."));
        }
        if (whole && profitMatches && wholeDiffLeft != 0)
            checks.Add(new FsCheck("ROUNDING", "error",
                $"Rozdiel {money(wholeDiffLeft)} € zo zaokrúhlenia na celé eurá sa nedá vyrovnať – " +
                "na strane pasív nie je položkový riadok mimo výsledku hospodárenia s hodnotou."));
        foreach (var u in unmapped)
            checks.Add(new FsCheck("UNMAPPED", "warning",
                $"Účet {u.Account} {u.Name} (zostatok {money(u.Balance)}) nemá riadok vo vzore {t.FormCode} – do výkazu nevstupuje."));
        // Warns about closing accounts 701, 702 and 710 that have a non-zero balance at the period
        // end.
        foreach (var b in balances.Where(b => b.Key.StartsWith("701") || b.Key.StartsWith("702") || b.Key.StartsWith("710"))
                                  .Where(b => b.Value != 0))
            checks.Add(new FsCheck("CLOSING_ACCOUNT", "warning",
                $"Účet {b.Key} má mimo obdobia Zatvorenie zostatok {money(b.Value)} – uzávierkové účty 701 / 702 / 710 " +
                "majú byť v obratoch roka nulové."));
        // Explains why the previous-period column is zero when the previous period has no entries.
        if (!hasPrevious)
            checks.Add(new FsCheck("PREVIOUS", "info",
                $"Za bezprostredne predchádzajúce účtovné obdobie ({prevFrom:d. M. yyyy} – {prevTo:d. M. yyyy}) " +
                "nie sú zápisy – stĺpec predchádzajúceho obdobia je nulový."));

        var legalForm = company.LegalForm;
        // The template is still built for these legal forms, but a warning is added.
        if (legalForm is LegalForms.NonProfit or "Rozpočtová organizácia")
            checks.Add(new FsCheck("NUJ", "warning",
                "Nezisková účtovná jednotka zostavuje závierku Úč NUJ 1-01 / 2-01 " +
                "(opatrenie MF SR č. MF/17616/2011-74 v zn. n. p.) – vzor Úč POD / MÚJ je len orientačný; " +
                "Úč NUJ zatiaľ nie je k dispozícii."));
        if (string.IsNullOrWhiteSpace(company.SkNace))
            checks.Add(new FsCheck("SKNACE", "warning",
                "Firma nemá vyplnený SK NACE – v XML pre podanie bude kód 00.00.0; doplňte ho v nastaveniach firmy."));

        var fsCompany = new FsCompany(company.Name, company.Ico, company.Dic, company.SkNace, company.Street,
            company.City, company.Zip, company.RegisterEntry, company.Phone, company.Email,
            company.AccountingUnitType.ToString(), company.LegalForm);

        return new FinancialStatements(year, from, to, prevFrom, prevTo, hasPrevious,
            set.ToString(), SetLabel(set), t.FormBalance, t.FormIncome, t.FormCode,
            whole ? RoundingWhole : RoundingCents, fsCompany,
            assetRows, liabilityRows, incomeRows, checks,
            new FsTotals(assets, liabilities, profitRow, incomeRow, plug - profit, balancedOk,
                profitMatches), unmapped);
    }

    // ---------- register účtov zo zostatkov -------------------------------

    public static async Task<List<FsAccountMapping>> MappingAsync(AppDbContext db, Domain.Company company,
        int year, StatementSet set)
    {
        // The same template and period as BuildAsync, but without previous-period data or checks;
        // this lists how each account maps.
        var t = FsTemplate.For(set);
        var (from, to) = await FiscalYears.RangeForAsync(db, company.Id, year);
        var balances = await StatementEndpoints.Balances(db, to);
        var turnover = await StatementEndpoints.Turnover(db, from, to);

        var accounts = await db.Accounts.OrderBy(a => a.Number)
            .Select(a => new { a.Number, a.Name })
            .ToListAsync();
        // Accounts from the chart are merged with those that only appear in balances or turnover.
        // Union removes duplicates, and only numbers starting with a digit below 7, meaning
        // classes 0–6, are kept.
        var numbers = accounts.Select(a => a.Number)
            .Union(balances.Keys).Union(turnover.Keys)
            .Where(n => n.Length >= 3 && char.IsDigit(n[0]) && n[0] < '7')
            .Order().ToList();
        var names = accounts.ToDictionary(a => a.Number, a => a.Name);

        var result = new List<FsAccountMapping>();
        foreach (var n in numbers)
        {
            // The amount shown follows the same rule as Leaves: turnover for classes 5 and 6,
            // closing balance otherwise, and zero when the account has no activity.
            var bal = n[0] is '5' or '6' ? turnover.GetValueOrDefault(n) : balances.GetValueOrDefault(n);
            var target = Resolve(t, n, bal);
            // Unmapped accounts get null part, row and label with kind "value"; mapped ones get
            // "correction", or "gross" for other asset rows, or "value".
            result.Add(new FsAccountMapping(n, names.GetValueOrDefault(n, ""), bal,
                target is null ? null : target.Part.ToString().ToLowerInvariant(),
                target?.Row.Number,
                target is null ? null : $"{target.Row.Mark} {target.Row.Label}".Trim(),
                target?.Correction == true ? "correction" : target?.Part == FsPart.Assets ? "gross" : "value"));
        }
        return result;
    }

    /// <summary>
    /// Every type other than Micro and Large is labelled as a small accounting unit.
    /// </summary>
    private static string UnitLabel(AccountingUnitType type) => type switch
    {
        AccountingUnitType.Micro => "mikro účtovná jednotka",
        AccountingUnitType.Large => "veľká účtovná jednotka",
        _ => "malá účtovná jednotka"
    };
}
