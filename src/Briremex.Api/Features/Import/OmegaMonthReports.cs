/*
 * Checks that the caller may run a month check and validates the requested month. It then builds a
 * snapshot of one finished month for the current company, with four keyed sections: trial balance,
 * open items, bank balances and VAT return rows. RequireAccessAsync and ParseMonth guard the input
 * before BuildAsync runs. BuildAsync loads ledger lines once for the month's last day and shares
 * them between the trial and bank sections. Each section holds rows with comparison keys and a
 * list of issue messages, and duplicate keys are reported as issues rather than dropped.
 */
using System.Globalization;
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Filing;
using Briremex.Api.Features.Filing.Models;
using Briremex.Api.Features.Reports;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Import;

public static class OmegaMonthReports
{
    /// <summary>
    /// Throws Forbidden when any check fails. API-key principals are refused, as is any principal
    /// whose identifier claim is not a GUID. The user must be active and hold the Admin, Owner or
    /// Accountant role. A non-admin must belong to the company's organization, and rights from role
    /// and group must allow Read on every listed module.
    /// </summary>
    public static async Task RequireAccessAsync(ClaimsPrincipal me, AppDbContext db, ICompanyContext cc)
    {
        var companyId = cc.RequireCompany();
        // The "sub" claim is read only when the NameIdentifier claim is absent.
        if (ApiKeyPrincipal.IsApiKey(me) || !Guid.TryParse(me.FindFirstValue(ClaimTypes.NameIdentifier) ?? me.FindFirstValue("sub"), out var id))
        {
            throw ApiException.Forbidden("Kontrolu môže vykonať prihlásený účtovník firmy.");
        }

        // Deactivated users are filtered out in the query, so they reach the null branch and are
        // refused like unknown users.
        var user = await db.Users.AsNoTracking()
            .Where(u => u.Id == id && u.DeactivatedAt == null)
            .Select(u => new { u.Role, u.GroupId, u.OrganizationId })
            .SingleOrDefaultAsync();
        if (user is null || user.Role is not (UserRole.Admin or UserRole.Owner or UserRole.Accountant))
        {
            throw ApiException.Forbidden("Kontrola mesiaca je určená pre správcu, vlastníka alebo účtovníka firmy.");
        }
        // Admins skip the organization check; other roles need the company's OrganizationId to
        // equal their own.
        if (user.Role != UserRole.Admin && !await db.Companies.AnyAsync(c => c.Id == companyId && c.OrganizationId == user.OrganizationId))
        {
            throw ApiException.Forbidden("Táto firma nepatrí do vašej organizácie.");
        }

        // A user without a group passes null to Permissions.Effective.
        var group = user.GroupId is { } gid
            ? await db.UserGroups.AsNoTracking().FirstOrDefaultAsync(g => g.Id == gid)
            : null;
        var rights = Permissions.Effective(user.Role, group);
        // A missing Read right on any one of the three modules is enough to refuse.
        if (new[] { "uctovnictvo", "fakturacia", "prehlady" }.Any(module => !Permissions.Allows(rights, module, AccessLevel.Read)))
        {
            throw ApiException.Forbidden("Na kontrolu treba právo čítať účtovníctvo, fakturáciu a prehľady.");
        }
    }

    /// <summary>
    /// Accepts only seven-character year-month text, so a one-digit month fails the length check.
    /// Appending "-01" makes the returned value the first day of that month.
    /// </summary>
    public static DateOnly ParseMonth(string? month)
    {
        // A null month gives a null Length, which is not 7, so null is rejected here as well.
        if (month?.Length != 7
            || !DateOnly.TryParseExact(
                month + "-01",
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var from))
        {
            throw ApiException.BadRequest("Zadajte rok a mesiac vo formáte RRRR-MM.");
        }

        // "Today" is taken in Bratislava local time, so near midnight at a month boundary the
        // local month can differ from the UTC month.
        var today = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTimeOffset.UtcNow, "Europe/Bratislava");
        // Rejects the current and any later month; only months starting before the first day of
        // the local current month pass.
        if (from >= new DateOnly(today.Year, today.Month, 1))
        {
            throw ApiException.BadRequest("Vyberte už skončený kalendárny mesiac.");
        }

        return from;
    }

    public static async Task<OmegaMonthSnapshot> BuildAsync(
        AppDbContext db,
        ICompanyContext cc,
        DateOnly from,
        CancellationToken ct)
    {
        // Adding a month and stepping back a day gives the last day for any month length; the
        // first of February in a leap year gives the 29th.
        var to = from.AddMonths(1).AddDays(-1);
        var companyId = cc.RequireCompany();
        var company = await db.Companies.AsNoTracking().SingleOrDefaultAsync(c => c.Id == companyId, ct)
            ?? throw ApiException.NotFound("Firma");
        if (company.AccountingSystem != AccountingSystem.DoubleEntry)
        {
            throw ApiException.BadRequest("Porovnanie vyžaduje firmu s podvojným účtovníctvom.");
        }

        // Only the fiscal year's start is used: Trial drops earlier ledger lines, while BankAsync
        // receives the whole loaded ledger.
        var (_, yearStart, _) = await FiscalYears.RangeForDateAsync(db, company.Id, from);
        var ledger = await AccountingPeriods.BalanceLinesAsync(db, to);
        var trial = Trial(ledger.Where(l => l.Date >= yearStart), from);
        var saldo = await SaldoAsync(db, to);
        var bank = await BankAsync(db, ledger, from, ct);
        // Passing whether the trial balance has rows lets VatAsync flag a return that has neither
        // ledger entries nor documents.
        var vat = await VatAsync(db, cc, company, from, to, trial.Rows.Count > 0);
        // The month is written in the same invariant year-month form that ParseMonth accepts.
        return new OmegaMonthSnapshot(
            company.Id,
            company.Ico,
            company.Dic,
            company.IcDph,
            from.ToString("yyyy-MM", CultureInfo.InvariantCulture),
            new Dictionary<string, OmegaMonthSection>
            {
                ["trial"] = trial,
                ["saldo"] = saldo,
                ["bank"] = bank,
                ["vat"] = vat,
            });
    }

    /// <summary>
    /// Comparison key for an account number, with dots and whitespace removed, so "311.100" becomes
    /// "311100". Because distinct numbers can collapse to one key, Trial checks for duplicates.
    /// </summary>
    private static string AccountKey(string number)
        => new(number.Where(c => c != '.' && !char.IsWhiteSpace(c)).ToArray());

    /// <summary>
    /// Splits on whitespace, rejoins with single spaces and uppercases invariantly, so " fa  12 "
    /// becomes "FA 12".
    /// </summary>
    private static string SaldoPart(string value)
        => string.Join(' ', value.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)).ToUpperInvariant();

    /// <summary>
    /// One row per account with opening, debit, credit and closing values computed relative to the
    /// month start. Rows are ordered by ordinal account number so output order is stable.
    /// </summary>
    private static OmegaMonthSection Trial(IEnumerable<LedgerLine> ledger, DateOnly from)
    {
        var section = new OmegaMonthSection(new List<OmegaMonthRow>(), new List<string>());
        foreach (var (number, row) in AccountTurnovers.ByAccount(ledger, from).OrderBy(pair => pair.Key, StringComparer.Ordinal))
        {
            section.Rows.Add(new OmegaMonthRow(
                AccountKey(number),
                number,
                new Dictionary<string, decimal>
                {
                    ["opening"] = row.Opening,
                    ["debit"] = row.Debit,
                    ["credit"] = row.Credit,
                    ["closing"] = row.Closing,
                }));
        }

        if (section.Rows.Count == 0)
        {
            section.Issues.Add("Vo zvolenom účtovnom roku nie sú k poslednému dňu mesiaca zápisy hlavnej knihy. Predvahu nemožno potvrdiť.");
        }
        // Keys that collide after AccountKey strips separators are reported; the colliding rows
        // stay in the section.
        if (section.Rows.Select(r => r.Key).Distinct().Count() != section.Rows.Count)
        {
            section.Issues.Add("Viac účtov má po odstránení oddeľovačov rovnaké číslo. Overte analytické účty.");
        }

        return section;
    }

    private static async Task<OmegaMonthSection> SaldoAsync(AppDbContext db, DateOnly to)
    {
        var section = new OmegaMonthSection(new List<OmegaMonthRow>(), new List<string>());
        var result = await SaldoItems.ComputeAsync(db, to, side: null, partnerId: null, warehouseId: null, true);
        // An empty result adds an issue, and the loop below then adds no rows.
        if (result.Rows.Count == 0)
        {
            section.Issues.Add("K poslednému dňu mesiaca firma neobsahuje podklady saldokonta. Overte aj počiatočné otvorené položky.");
        }

        // Settled items are skipped; only outstanding ones become rows.
        foreach (var row in result.Rows.Where(r => !r.Settled))
        {
            // The partner is identified by ICO when present, otherwise by name.
            var partner = string.IsNullOrWhiteSpace(row.PartnerIco) ? row.PartnerName : row.PartnerIco;
            // '|' separates key parts below, so a value containing it would make keys ambiguous.
            // Such items, and items missing either part, become issues instead of rows.
            if (string.IsNullOrWhiteSpace(partner)
                || string.IsNullOrWhiteSpace(row.DocumentNumber)
                || partner.Contains('|')
                || row.DocumentNumber.Contains('|'))
            {
                section.Issues.Add($"Doklad {row.DocumentNumber} nemá jednoznačný identifikátor partnera a dokladu.");
                continue;
            }

            // Any side other than "receivables" maps to "P".
            var side = row.Side == "receivables" ? "R" : "P";
            // A receivable from partner ICO "123" on document "fa 7" gives the key "R|123|FA 7".
            var key = $"{side}|{SaldoPart(partner)}|{SaldoPart(row.DocumentNumber)}";
            // Credit notes in either direction are negated, so an outstanding 50 becomes -50.
            var balance = row.Type is DocumentType.CreditNote or DocumentType.ReceivedCreditNote ? -row.OutstandingEur : row.OutstandingEur;
            section.Rows.Add(new OmegaMonthRow(
                key,
                $"{row.DocumentNumber} · {row.PartnerName ?? partner}",
                new Dictionary<string, decimal> { ["balance"] = balance }));
        }

        if (section.Rows.Select(r => r.Key).Distinct().Count() != section.Rows.Count)
        {
            section.Issues.Add("Opakuje sa číslo dokladu pre rovnakú stranu salda a partnera. Overte položky jednotlivo.");
        }
        return section;
    }

    private static async Task<OmegaMonthSection> BankAsync(
        AppDbContext db,
        List<LedgerLine> ledger,
        DateOnly from,
        CancellationToken ct)
    {
        var section = new OmegaMonthSection(new List<OmegaMonthRow>(), new List<string>());
        // Turnovers cover the whole loaded ledger, not only lines from the fiscal year start as in
        // Trial.
        var balances = AccountTurnovers.ByAccount(ledger, from);
        // Ordering by IBAN then Id keeps group order, and so row and issue order, deterministic.
        var accounts = await db.BankAccounts.AsNoTracking()
            .OrderBy(b => b.Iban)
            .ThenBy(b => b.Id)
            .ToListAsync(ct);
        foreach (var group in accounts.GroupBy(a => a.AccountNumber))
        {
            var found = balances.TryGetValue(group.Key, out var balance);
            // Cards without a ledger balance are skipped only when every card in the group is
            // inactive. An active card without postings is reported below.
            if (!found
                && group.All(a => !a.IsActive))
            {
                continue;
            }
            // Several cards on one ledger account make the balance impossible to split, so the
            // group becomes a single issue.
            if (group.Count() != 1)
            {
                section.Issues.Add($"Na účet {group.Key} odkazuje viac bankových účtov. Zostatok nemožno rozdeliť podľa IBAN.");
                continue;
            }

            var account = group.Single();
            var key = new string(account.Iban.Where(c => !char.IsWhiteSpace(c)).ToArray()).ToUpperInvariant();
            // The IBAN and EUR check runs before the missing-ledger check, so a card failing both
            // reports only this issue.
            if (key.Length == 0 || !account.Currency.Equals("EUR", StringComparison.OrdinalIgnoreCase))
            {
                section.Issues.Add($"Bankový účet {account.Name} musí mať pre porovnanie IBAN a menu EUR.");
            }
            else if (!found)
            {
                section.Issues.Add($"Pre {key} chýbajú k poslednému dňu mesiaca účtovné podklady na účte {group.Key}.");
            }
            else section.Rows.Add(new OmegaMonthRow(
                key,
                $"{account.Name} · {account.AccountNumber}",
                new Dictionary<string, decimal>
                {
                    ["opening"] = balance!.Opening,
                    ["closing"] = balance.Closing,
                }));
        }

        // Each ledger account with prefix 221 that no card points to is reported separately.
        foreach (var account in balances.Keys.Where(n => n.StartsWith("221", StringComparison.Ordinal))
            .Except(accounts.Select(a => a.AccountNumber)))
        {
            section.Issues.Add($"K účtu hlavnej knihy {account} nie je priradená karta bankového účtu s IBAN.");
        }

        // This message appears only when nothing else was produced, so it never duplicates a more
        // specific issue.
        if (section.Rows.Count == 0 && section.Issues.Count == 0)
        {
            section.Issues.Add("Vo firme nie je priradený bankový účet s IBAN.");
        }
        if (section.Rows.Select(r => r.Key).Distinct().Count() != section.Rows.Count)
        {
            section.Issues.Add("Rovnaký IBAN je priradený k viacerým analytickým účtom. Overte mapovanie banky.");
        }
        return section;
    }

    private static async Task<OmegaMonthSection> VatAsync(
        AppDbContext db,
        ICompanyContext cc,
        Company company,
        DateOnly from,
        DateOnly to,
        bool hasLedger)
    {
        var section = new OmegaMonthSection(new List<OmegaMonthRow>(), new List<string>());
        // The three checks are chained with else-if, so at most one reason is recorded.
        var policy = await VatPolicy.OfAsync(db, company.Id);
        if (!policy.FilesReturn)
        {
            section.Issues.Add("Firma podľa nastavenia nepodáva priznanie DPH.");
        }
        else if (company.VatPeriod != VatPeriod.Monthly)
        {
            section.Issues.Add("Firma má štvrťročné obdobie DPH. Jediný mesiac nemožno porovnávať so štvrťročným priznaním.");
        }
        else if (XsdCatalog.Resolve(FilingXmlVatReturn.Typ, null, from).Version != FilingXmlVatReturn.SchemaVersion)
        {
            section.Issues.Add("Pre tento mesiac sa používa starší formulár DPH. Porovnanie podporuje riadne priznanie DPHv25.");
        }
        // Any issue ends the section early, so it carries issues and no rows.
        if (section.Issues.Count > 0)
        {
            return section;
        }

        var ret = await VatReturnEndpoints.Compute(from, to, db, cc);
        // The month's computed return is rendered as a regular return dated at the month's last
        // day.
        var form = FilingXmlVatReturn.Build(ret, company, VatReturnKind.Riadne, null, to);
        // Every form row code gets a row, zero amounts included, so the set of keys does not
        // depend on the data.
        foreach (var code in VatReturnForm.RowCodes)
        {
            section.Rows.Add(new OmegaMonthRow(
                code,
                $"Riadok {code}",
                new Dictionary<string, decimal> { ["amount"] = form.Row(code) }));
        }
        // The rows are kept, and an issue records that a return with no documents and no ledger
        // entries cannot be verified.
        if (!hasLedger && ret.Documents == 0)
        {
            section.Issues.Add("Vo firme chýbajú podklady na overenie nulového priznania.");
        }
        return section;
    }
}
