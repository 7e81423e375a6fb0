/*
 * Assigns ledger accounts to bank statement lines by matching them against user-defined rules, and
 * manages those rules. ApplyAsync loads the active rules and the active account numbers once. For
 * each unbooked line of a statement, it takes the first rule in SequenceNo/Name order that Matches
 * accepts and whose target account is active. If no rule fits, it treats the line as a transfer
 * between own accounts when the counterparty IBAN belongs to another of the company's bank
 * accounts. ValidateAsync checks rule input before Apply copies it onto an entity, Defaults builds
 * starter rules, and ListAsync builds display rows with resolved names.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Pravidlá automatického zaúčtovania riadkov bankového výpisu.</summary>
public static class BankRules
{
    /// <summary>Účet pre prevody medzi vlastnými účtami (261).</summary>
    public const string TransferAccount = "261.000";

    /// <summary>
    /// Decides whether one rule fits one line, and any failed check returns false at once.
    /// Direction is tested on the sign of the amount: an Outgoing rule fits only negative amounts
    /// such as -10, never 0 or +10, and an Incoming rule fits only positive ones.
    /// </summary>
    public static bool Matches(BankRule r, BankLine line, Guid bankAccountId)
    {
        if (!r.IsActive) return false;
        // A rule bound to a bank account applies only to statements of that account; a rule with
        // no bank account applies to every account.
        if (r.BankAccountId is { } ba && ba != bankAccountId) return false;
        if (r.Direction == BankRuleDirection.Incoming && line.Amount <= 0) return false;
        if (r.Direction == BankRuleDirection.Outgoing && line.Amount >= 0) return false;
        // The rule value and every line field go through the same SearchText.Normalize, so all
        // comparisons are between normalized forms. A value that normalizes to empty would satisfy
        // any Contains test, so it is rejected here.
        var value = SearchText.Normalize(r.Value);
        if (value.Length == 0) return false;
        // A specific field yields a one-element array; any other Field value, such as Any,
        // searches all six text fields of the line.
        var fields = r.Field switch
        {
            BankRuleField.Message => [line.Message],
            BankRuleField.CounterpartyName => [line.CounterpartyName],
            BankRuleField.CounterpartyIban => [line.CounterpartyIban],
            BankRuleField.VariableSymbol => [line.VariableSymbol],
            BankRuleField.ConstantSymbol => [line.ConstantSymbol],
            BankRuleField.SpecificSymbol => [line.SpecificSymbol],
            _ => new[] { line.Message, line.CounterpartyName, line.CounterpartyIban,
                         line.VariableSymbol, line.ConstantSymbol, line.SpecificSymbol },
        };
        foreach (var f in fields)
        {
            var v = SearchText.Normalize(f);
            // Empty or missing fields are skipped, so a line whose chosen field is blank can never
            // match.
            if (v.Length == 0) continue;
            // Comparisons are ordinal, and any operator other than Equals or StartsWith falls back
            // to substring containment. The first field that hits ends the search with true.
            var hit = r.Operator switch
            {
                BankRuleOperator.Equals => v == value,
                BankRuleOperator.StartsWith => v.StartsWith(value, StringComparison.Ordinal),
                _ => v.Contains(value, StringComparison.Ordinal),
            };
            if (hit) return true;
        }
        return false;
    }

    /// <summary>Zaúčtuje nespárované riadky podľa pravidiel, prípadne ako prevod medzi vlastnými účtami.
    /// Vráti počet dodatočne zaúčtovaných riadkov.</summary>
    public static async Task<int> ApplyAsync(AppDbContext db, BankStatement st)
    {
        // The loop below takes the first rule that matches, so a lower SequenceNo wins and Name
        // only breaks ties.
        var rules = await db.BankRules.Where(r => r.IsActive).OrderBy(r => r.SequenceNo).ThenBy(r => r.Name).ToListAsync();
        // Holds only active chart-of-accounts numbers. A matching rule whose AccountNumber is
        // absent from this set is passed over and the next rule is tried.
        var accounts = await db.Accounts.Where(a => a.IsActive).Select(a => a.Number).ToHashSetAsync();
        // Collects the IBANs of the company's other bank accounts with spaces removed and
        // uppercased; the statement's own account is left out. The counterparty IBAN gets the same
        // treatment before lookup, so "sk12 3456" and "SK123456" compare equal.
        var ownIbans = (await db.BankAccounts.Where(b => b.Id != st.BankAccountId && b.Iban != "").Select(b => b.Iban).ToListAsync())
            .Select(i => i.Replace(" ", "").ToUpperInvariant()).ToHashSet();

        int applied = 0;
        // Touches only lines that are still Unmatched, have no paired document and have no
        // account, so running this again over the same statement leaves earlier bookings alone.
        foreach (var line in st.Lines.Where(l => l.Status == BankLineStatus.Unmatched && l.MatchedDocumentId is null && l.AccountNumber is null))
        {
            var rule = rules.FirstOrDefault(r => accounts.Contains(r.AccountNumber) && Matches(r, line, st.BankAccountId));
            if (rule is not null)
            {
                // Copies the rule's booking onto the line and marks it Matched, with blank rule
                // text stored as null. Nothing here saves, so the changes stay on the loaded
                // entities until the caller persists them.
                line.AccountNumber = rule.AccountNumber;
                line.RuleId = rule.Id;
                line.RuleName = rule.Name;
                line.Text = string.IsNullOrWhiteSpace(rule.Text) ? null : rule.Text.Trim();
                line.PartnerId = rule.PartnerId;
                line.Status = BankLineStatus.Matched;
                applied++;
            }
            else if (line.CounterpartyIban is { } iban && ownIbans.Contains(iban.Replace(" ", "").ToUpperInvariant()) && accounts.Contains(TransferAccount))
            {
                // Prevod medzi vlastnými bankovými účtami.
                line.AccountNumber = TransferAccount;
                // The own-account fallback runs only when no rule matched and account 261.000 is
                // active. It leaves RuleId and PartnerId unset, so the line carries only this
                // fixed name and text.
                line.RuleName = "Vlastný účet";
                line.Text = "Prevod medzi vlastnými účtami";
                line.Status = BankLineStatus.Matched;
                applied++;
            }
        }
        // Counts the lines booked by either path in this run; lines excluded by the filter are not
        // counted.
        return applied;
    }

    /// <summary>Vzorové pravidlá – daň z finančných transakcií, bankové poplatky, kreditné úroky,
    /// odvody (SP, zdravotné poisťovne, preddavkové dane), výber z bankomatu.</summary>
    public static List<BankRule> Defaults(Guid companyId) =>
    [
        new()
        {
            // Returns new, unsaved rule objects for the given company, with gaps in SequenceNo
            // that leave room for rules in between. Order matters: the constant-symbol and
            // bank-specific tax rules (10–30) run before the Any-field tax rule (40), and a line
            // matching both rule 40 and the fee rule (50) is booked by rule 40. The ATM rule books
            // to TransferAccount.
            CompanyId = companyId,
            Name = "Transakčná daň – Slovenská sporiteľňa (KS 0960)",
            SequenceNo = 10, Field = BankRuleField.ConstantSymbol, Operator = BankRuleOperator.Equals, Value = "0960",
            Direction = BankRuleDirection.Outgoing, AccountNumber = "538.000", Text = "Daň z finančných transakcií",
            Note = "SLSP uvádza pri transakčnej dani konštantný symbol 0960.",
        },
        new()
        {
            CompanyId = companyId,
            Name = "Transakčná daň – Tatra banka (popis)",
            SequenceNo = 20, Field = BankRuleField.Message, Operator = BankRuleOperator.Contains, Value = "Transakčná daň",
            Direction = BankRuleDirection.Outgoing, AccountNumber = "538.000", Text = "Daň z finančných transakcií",
            Note = "Tatra banka uvádza v popise transakcie text „Transakčná daň“.",
        },
        new()
        {
            CompanyId = companyId,
            Name = "Transakčná daň – Prima banka (poznámka)",
            SequenceNo = 30, Field = BankRuleField.Message, Operator = BankRuleOperator.Contains, Value = "Dan z financnych transakcii",
            Direction = BankRuleDirection.Outgoing, AccountNumber = "538.000", Text = "Daň z finančných transakcií",
            Note = "Prima banka uvádza v poznámke „Dan z financnych transakcii“.",
        },
        new()
        {
            CompanyId = companyId,
            Name = "Transakčná daň – ostatné banky (popis)",
            SequenceNo = 40, Field = BankRuleField.Any, Operator = BankRuleOperator.Contains, Value = "financnych transakcii",
            Direction = BankRuleDirection.Outgoing, AccountNumber = "538.000", Text = "Daň z finančných transakcií",
            Note = "Zachytí „daň z finančných transakcií“ v ľubovoľnom poli výpisu.",
        },
        new()
        {
            CompanyId = companyId,
            Name = "Bankové poplatky",
            SequenceNo = 50, Field = BankRuleField.Message, Operator = BankRuleOperator.Contains, Value = "poplatok",
            Direction = BankRuleDirection.Outgoing, AccountNumber = "568.000", Text = "Bankové poplatky",
        },
        new()
        {
            CompanyId = companyId,
            Name = "Kreditné úroky",
            SequenceNo = 60, Field = BankRuleField.Message, Operator = BankRuleOperator.Contains, Value = "úrok",
            Direction = BankRuleDirection.Incoming, AccountNumber = "662.000", Text = "Úroky z bankového účtu",
        },
        new()
        {
            CompanyId = companyId,
            Name = "Sociálna poisťovňa – poistné",
            SequenceNo = 70, Field = BankRuleField.Any, Operator = BankRuleOperator.Contains, Value = "soc. poist",
            Direction = BankRuleDirection.Outgoing, AccountNumber = "336.000", Text = "Poistné – Sociálna poisťovňa",
        },
        new()
        {
            CompanyId = companyId,
            Name = "Sociálna poisťovňa – poistné (celý názov)",
            SequenceNo = 71, Field = BankRuleField.Any, Operator = BankRuleOperator.Contains, Value = "socialna poistovna",
            Direction = BankRuleDirection.Outgoing, AccountNumber = "336.000", Text = "Poistné – Sociálna poisťovňa",
        },
        new()
        {
            CompanyId = companyId,
            Name = "Zdravotná poisťovňa Union",
            SequenceNo = 72, Field = BankRuleField.Any, Operator = BankRuleOperator.Contains, Value = "union zp",
            Direction = BankRuleDirection.Outgoing, AccountNumber = "336.000", Text = "Poistné – zdravotná poisťovňa",
        },
        new()
        {
            CompanyId = companyId,
            Name = "Všeobecná zdravotná poisťovňa",
            SequenceNo = 73, Field = BankRuleField.Any, Operator = BankRuleOperator.Contains, Value = "vszp",
            Direction = BankRuleDirection.Outgoing, AccountNumber = "336.000", Text = "Poistné – zdravotná poisťovňa",
        },
        new()
        {
            CompanyId = companyId,
            Name = "Zdravotná poisťovňa Dôvera",
            SequenceNo = 74, Field = BankRuleField.Any, Operator = BankRuleOperator.Contains, Value = "dovera",
            Direction = BankRuleDirection.Outgoing, AccountNumber = "336.000", Text = "Poistné – zdravotná poisťovňa",
        },
        new()
        {
            CompanyId = companyId,
            Name = "Preddavok na daň z príjmov právnickej osoby",
            SequenceNo = 78, Field = BankRuleField.Any, Operator = BankRuleOperator.Contains, Value = "z prijmov pravnick",
            Direction = BankRuleDirection.Outgoing, AccountNumber = "341.000", Text = "Preddavok na daň z príjmov právnickej osoby",
        },
        new()
        {
            CompanyId = companyId,
            Name = "Preddavok na daň zo závislej činnosti",
            SequenceNo = 79, Field = BankRuleField.Any, Operator = BankRuleOperator.Contains, Value = "zavislej cinnosti",
            Direction = BankRuleDirection.Outgoing, AccountNumber = "342.000", Text = "Preddavok na daň zo závislej činnosti",
        },
        new()
        {
            CompanyId = companyId,
            Name = "Preddavková daň zo mzdy",
            SequenceNo = 80, Field = BankRuleField.Any, Operator = BankRuleOperator.Contains, Value = "preddavkovej dane",
            Direction = BankRuleDirection.Outgoing, AccountNumber = "342.000", Text = "Preddavok na daň zo závislej činnosti",
            Note = "Mesačná úhrada preddavkov na daň zo mzdy zamestnancov (342). Ak týmto textom platíte preddavok na daň z príjmov firmy, zmeňte účet na 341.",
        },
        new()
        {
            CompanyId = companyId,
            Name = "Výber z bankomatu",
            SequenceNo = 90, Field = BankRuleField.Any, Operator = BankRuleOperator.Contains, Value = "bankomat",
            Direction = BankRuleDirection.Outgoing, AccountNumber = TransferAccount, Text = "Výber hotovosti z bankomatu",
            Note = "Do pokladnice hotovosť prijme príjmový pokladničný doklad proti 261.",
        },
    ];

    /// <summary>
    /// Overwrites every editable rule field from the input; Id and CompanyId are not touched. Name,
    /// Value and AccountNumber are trimmed directly. ValidateAsync rejects null or blank values for
    /// these three, so running it first guarantees Trim gets a string. Blank Text and Note are
    /// stored as null.
    /// </summary>
    public static void Apply(BankRule x, BankRuleInput i)
    {
        x.Name = i.Name.Trim();
        x.IsActive = i.IsActive;
        x.SequenceNo = i.SequenceNo;
        x.BankAccountId = i.BankAccountId;
        x.Field = i.Field;
        x.Operator = i.Operator;
        x.Value = i.Value.Trim();
        x.Direction = i.Direction;
        x.AccountNumber = i.AccountNumber.Trim();
        x.Text = string.IsNullOrWhiteSpace(i.Text) ? null : i.Text.Trim();
        x.PartnerId = i.PartnerId;
        x.Note = string.IsNullOrWhiteSpace(i.Note) ? null : i.Note.Trim();
    }

    /// <summary>
    /// Gathers every problem into one dictionary keyed by input field name and throws a single
    /// validation error. The caller therefore sees all faults at once rather than only the first.
    /// </summary>
    public static async Task ValidateAsync(AppDbContext db, BankRuleInput i)
    {
        var errors = new Dictionary<string, string[]>();
        if (string.IsNullOrWhiteSpace(i.Name)) errors["name"] = ["Názov pravidla je povinný."];
        if (string.IsNullOrWhiteSpace(i.Value)) errors["value"] = ["Zadajte hodnotu podmienky (text, symbol alebo IBAN)."];
        // The account must exist and be active after trimming, which matches how Apply stores the
        // number and how ApplyAsync filters accounts. A blank number skips the database lookup.
        if (string.IsNullOrWhiteSpace(i.AccountNumber)) errors["accountNumber"] = ["Účet pre zaúčtovanie je povinný."];
        else if (!await db.Accounts.AnyAsync(a => a.Number == i.AccountNumber.Trim() && a.IsActive))
            errors["accountNumber"] = [$"Účet {i.AccountNumber} nie je v účtovom rozvrhu."];
        // Bank account and partner are optional, so each is looked up only when a value is given.
        if (i.BankAccountId is { } ba && !await db.BankAccounts.AnyAsync(b => b.Id == ba)) errors["bankAccountId"] = ["Bankový účet neexistuje."];
        if (i.PartnerId is { } pid && !await db.Partners.AnyAsync(p => p.Id == pid)) errors["partnerId"] = ["Partner neexistuje."];
        if (errors.Count > 0) throw ApiException.Validation(errors);
    }

    public static async Task<List<BankRuleDto>> ListAsync(AppDbContext db)
    {
        // Unlike ApplyAsync, this includes inactive rules.
        var rules = await db.BankRules.OrderBy(r => r.SequenceNo).ThenBy(r => r.Name).ToListAsync();
        var banks = await db.BankAccounts.ToDictionaryAsync(b => b.Id, b => b.Name);
        var accounts = await db.Accounts.ToDictionaryAsync(a => a.Number, a => a.Name);
        // Partner names are fetched only for partners referenced by rules, and that query is
        // skipped when there are none. Bank and account names are loaded in full.
        var pids = rules.Where(r => r.PartnerId is not null).Select(r => r.PartnerId!.Value).Distinct().ToList();
        var partners = pids.Count == 0 ? new Dictionary<Guid, string>() :
            await db.Partners.Where(p => pids.Contains(p.Id)).ToDictionaryAsync(p => p.Id, p => p.Name);
        // Names missing from the lookups come back as null instead of failing; for example, a rule
        // whose account number is not in the chart is still listed, with a null account name.
        return rules.Select(r => new BankRuleDto(
            r.Id, r.Name, r.IsActive, r.SequenceNo, r.BankAccountId,
            r.BankAccountId is { } bid ? banks.GetValueOrDefault(bid) : null,
            r.Field, r.Operator, r.Value, r.Direction, r.AccountNumber, accounts.GetValueOrDefault(r.AccountNumber),
            r.Text, r.PartnerId, r.PartnerId is { } ppid ? partners.GetValueOrDefault(ppid) : null, r.Note)).ToList();
    }
}
