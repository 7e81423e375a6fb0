/*
 * Turns an uploaded EUD text export into an import preview without writing anything to the
 * database here. The bytes are parsed and mapped to document plans, then checked against the
 * loaded VAT rates, accounts, partners and matching existing documents. Each plan then becomes a
 * PreparedDocument: the code matches or creates a partner, builds an unsaved Document, checks
 * duplicates, fiscal years and currency, and gives it a status. Missing accounts are resolved only
 * after every document is built, and the posting comparison (FidelityAsync) runs after that, so
 * accounts about to be created are not reported as missing. The result carries the analysis DTO
 * plus the new partners, accounts and changed rates.
 */
using System.Globalization;
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Import;

/// <summary>
/// Rozbor textového súboru EUD pred importom – plán dokladov, partnerov, chýbajúcich účtov
/// a návrhov účtov DPH, vrátane porovnania zaúčtovania so súborom.
/// </summary>
public static class TextImportAnalyzer
{
    /// <summary>
    /// Order matters here: VAT proposals, then per-document checks, then missing accounts, then
    /// posting comparison, then a final pass that blocks documents still marked new but now
    /// carrying errors.
    /// </summary>
    public static async Task<TextImportPrepared> AnalyzeAsync(AppDbContext db, DocumentService svc, Guid companyId,
        string fileName, byte[] bytes, TextImportOptions options)
    {
        // The parser reports problems as issues instead of throwing, so the fatal ones are picked
        // out right after parsing.
        var file = EudTextParser.Parse(bytes);
        // Only an error whose code is import_file_encoding or import_file_empty stops the
        // analysis, and both are reported under the single code import_file_encoding; other parse
        // errors go on as issues.
        if (file.Issues.FirstOrDefault(i => i.Severity == EudIssueSeverity.Error &&
                                            i.Code is "import_file_encoding" or "import_file_empty") is { } bad)
            throw ApiException.BadRequest(bad.Message, "import_file_encoding");
        // Also fires when the file has no blocks at all, because Any over an empty list is false.
        if (!file.Blocks.Any(b => !b.Skipped))
            throw ApiException.BadRequest("Súbor neobsahuje blok T00 (účtovné doklady EUD) – exportujte z referenčného programu doklady účtovníctva, nie fakturáciu alebo partnerov.", "import_file_encoding");

        // Lower-case hex SHA-256 of the raw bytes, so the same file always gives the same hash
        // regardless of its encoding.
        var fileHash = Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
        // File-level parse issues go into the analysis list; per-document issues are copied later
        // into each PreparedDocument.
        var plans = EudDocumentMapper.Map(file);
        var issues = file.Issues.Select(ToIssue).ToList();

        var allRates = await VatRates.AllAsync(db);
        // Keyed by account number; NewAccount adds to this same dictionary.
        var accounts = await db.Accounts.ToDictionaryAsync(a => a.Number);
        var partners = await db.Partners.ToListAsync();

        // existujúce doklady – kľúč IDCislo aj „číslo + typ“
        var keys = plans.Where(p => p.ImportKey is not null).Select(p => p.ImportKey!).Distinct().ToList();
        // Numbers are matched regardless of type in the query; the type is compared later in
        // memory when a duplicate is chosen.
        var numbers = plans.Select(p => p.Number).Distinct().ToList();
        // One query fetches every candidate duplicate, matched either by import key or by number,
        // and projects only the fields the duplicate check reads.
        var existing = await db.Documents
            .Where(d => (d.ImportKey != null && keys.Contains(d.ImportKey)) || numbers.Contains(d.Number))
            .Select(d => new { d.Id, d.Type, d.Number, d.ImportKey })
            .ToListAsync();

        var policy = await VatPolicy.OfAsync(db, companyId);
        var booksVat = policy.BooksVat;
        // A null set means every plan is analysed; a non-empty list limits the run to those import
        // keys, compared case-insensitively.
        var onlyKeys = options.OnlyImportKeys is { Count: > 0 } ? options.OnlyImportKeys.ToHashSet(StringComparer.OrdinalIgnoreCase) : null;
        // — návrh prepisu účtov DPH podľa účtov, na ktoré idú riadky dane v súbore
        var vatProposals = new List<VatAccountProposal>();
        // Holds each rate object whose account was rewritten. A rate is added only once, even when
        // both its input and output accounts change.
        var vatProposalRates = new List<VatRate>();
        // Collects each tax line with a positive rate as (rate, account, date, side) and groups
        // them by rate and side, so for example all 23 % lines on received documents form one
        // group. A plan without a tax date uses today's date.
        foreach (var g in plans.SelectMany(p => p.TaxLines.Where(t => t.RatePercent is > 0).Select(t => (t.RatePercent!.Value, Account: t.Account, Date: p.TaxDate ?? DateOnly.FromDateTime(DateTime.Today), Received: DocumentService.IsReceivedSide(p.Type))))
                     .GroupBy(t => (t.Value, t.Received)))
        {
            var taxAccounts = g.Select(t => t.Account).Distinct().ToList();
            // A proposal needs exactly one target account per group; if the file posts the same
            // rate and side to several accounts, only a warning is raised.
            if (taxAccounts.Count != 1)
            {
                issues.Add(new ImportIssue("warning", "import_vat_account_mixed",
                    $"riadky dane sadzby {g.Key.Value.ToString("0.##", CultureInfo.InvariantCulture)} % {(g.Key.Received ? "na vstupe" : "na výstupe")} idú v súbore na rôzne účty ({string.Join(", ", taxAccounts)}) – analytiku 343 nastavte ručne."));
                continue;
            }
            // The rate code and the dated rate record are looked up using the first line's date of
            // the group. Among records with that code, one valid at that date is preferred, then
            // the newest ValidFrom.
            var code = VatRates.CodeFor(allRates, g.Key.Value, g.First().Date);
            var rate = code is null ? null : allRates.Where(r => r.Code == code)
                .OrderByDescending(r => VatRates.IsValidAt(r, g.First().Date)).ThenByDescending(r => r.ValidFrom)
                .FirstOrDefault();
            // A rate with no matching record in the code list yields no proposal, and the same
            // goes for a group whose account already matches the configured one.
            if (rate is null) continue;
            var target = g.Key.Received ? rate.InputAccount : rate.OutputAccount;
            if (target == taxAccounts[0]) continue;
            var applied = false;
            if (options.ApplyVatAccounts)
            {
                // Writes the file's account directly onto the loaded rate object: the input
                // account for received documents, the output account otherwise.
                if (g.Key.Received) rate.InputAccount = taxAccounts[0]; else rate.OutputAccount = taxAccounts[0];
                if (!vatProposalRates.Contains(rate)) vatProposalRates.Add(rate);
                applied = true;
            }
            // When applied, the current-account field is null because the old value was
            // overwritten; otherwise it shows the account the rate uses now.
            vatProposals.Add(new VatAccountProposal(rate.Code, rate.Rate, taxAccounts[0], applied ? null : target, applied, g.Key.Received ? "input" : "output"));
        }

        var outputs = new List<PreparedDocument>();
        var newPartners = new List<Partner>();
        var requiredAccounts = new HashSet<string>(StringComparer.Ordinal);
        // Caches the fiscal-year check per date: a null value means the year is open, so each
        // distinct date is checked against the database only once.
        var yearIssue = new Dictionary<DateOnly, ImportIssue?>();
        // Tracks (type, number) pairs already seen in this file, so a second plan with the same
        // pair is an error.
        var duplicateNumbers = new HashSet<(DocumentType type, string number)>();

        foreach (var plan in plans)
        {
            // Every plan gets a PreparedDocument, including skipped ones, so the preview lists the
            // whole file; skipped entries have no Document.
            var pd = new PreparedDocument { Plan = plan };
            outputs.Add(pd);
            pd.Issues.AddRange(plan.Source.Issues.Select(ToIssue));
            pd.Issues.AddRange(plan.Issues.Select(ToIssue));
            // With a key filter, plans without an import key are skipped too.
            if (onlyKeys is not null && (plan.ImportKey is null || !onlyKeys.Contains(plan.ImportKey)))
            {
                pd.Status = "skipped"; continue;
            }

            // A match on import key wins over a match on type and number.
            var dup = existing.FirstOrDefault(e => plan.ImportKey is not null && e.ImportKey == plan.ImportKey)
                      ?? existing.FirstOrDefault(e => e.Type == plan.Type && e.Number == plan.Number);
            if (dup is not null)
            {
                pd.ExistingId = dup.Id;
                if (options.SkipExisting)
                {
                    pd.Status = "exists";
                    // The message says which rule matched: the same IDCislo only when both keys
                    // are present and equal, otherwise the same number and type.
                    pd.Issues.Add(new("info", "import_duplicate_number", $"Doklad {plan.Number} už v databáze je ({(dup.ImportKey == plan.ImportKey && plan.ImportKey is not null ? "rovnaké IDCislo" : "rovnaké číslo a typ")}) – preskočí sa.", plan.LineNo, plan.Number));
                    continue;
                }
                // Without SkipExisting the duplicate stays in the run but carries an error, so it
                // ends up blocked.
                pd.Issues.Add(new("error", "import_duplicate_number", $"Doklad {plan.Number} už v databáze je.", plan.LineNo, plan.Number));
            }
            // Plans skipped as existing never reach this line, so they do not count as in-file
            // duplicates.
            if (!duplicateNumbers.Add((plan.Type, plan.Number)))
                pd.Issues.Add(new("error", "import_duplicate_number", $"Doklad {plan.Number} je v súbore viackrát.", plan.LineNo, plan.Number));

            // účtovný rok – chýbajúci či zatvorený rok zablokuje doklad; výsledok overenia sa pamätá pre každý dátum
            if (plan.IssueDate is { } issueDate)
                foreach (var on in new[] { issueDate, plan.AccountingDate ?? plan.TaxDate ?? issueDate }.Distinct())
                {
                    if (!yearIssue.TryGetValue(on, out var yi))
                    {
                        // Only ApiException is turned into an issue; the cached issue uses the
                        // exception's code, or import_no_fiscal_year when it has none.
                        try { await FiscalYears.RequireOpenAsync(db, companyId, on); yi = null; }
                        catch (ApiException ex) { yi = new ImportIssue("error", ex.Code ?? "import_no_fiscal_year", ex.Detail ?? ex.Title); }
                        yearIssue[on] = yi;
                    }
                    if (yi is not null)
                        pd.Issues.Add(yi with { LineNo = plan.LineNo, Document = plan.Number, Message = $"Doklad {plan.Number}: {yi.Message}" });
                }

            // A foreign currency only warns; the amounts are converted at the document's own rate.
            if (plan.Currency != "EUR")
                pd.Issues.Add(new("warning", "import_currency", $"Doklad {plan.Number} je v mene {plan.Currency} (kurz {plan.ExchangeRate.ToString("0.####", CultureInfo.InvariantCulture)}) – sumy v denníku sa prepočítajú kurzom dokladu.", plan.LineNo, plan.Number));

            // Partners created earlier in this run are searched as well, so a partner repeated in
            // the file is created once and reused.
            var partner = FindPartner(partners, newPartners, plan);
            // A partner is created only when the option is on and the file gives a non-blank name.
            if (partner is null && options.CreatePartners && !string.IsNullOrWhiteSpace(plan.PartnerName))
            {
                partner = NewPartner(companyId, plan, partners, newPartners);
                newPartners.Add(partner);
                pd.PartnerIsNew = true;
                pd.Issues.Add(new("info", "import_partner_missing", $"Partner „{plan.PartnerName}“ sa založí{(partner.IsNaturalPerson ? " ako fyzická osoba (bez IČO a IČ DPH)" : "")}.", plan.LineNo, plan.Number));
            }
            pd.Partner = partner;

            // BuildDocument adds its VAT rate and sum type issues straight into this document's
            // issue list.
            var doc = BuildDocument(companyId, plan, partner, allRates, pd.Issues);
            pd.Document = doc;

            // doklad bez IČ DPH partnera pri položkách, ktoré ho vyžadujú
            if (doc.PartnerIcDph is null)
            {
                // Reverse charge, intra-community supply and EU service lines need the partner's
                // IČ DPH; the section check below runs only when none of these regimes applies and
                // the document is not an opening item.
                if (plan.Items.Any(i => i.SumType?.Regime is SumTypeRegime.ReverseChargeA2 or SumTypeRegime.IntraCommunitySupply or SumTypeRegime.EuService))
                {
                    pd.Issues.Add(new("warning", "import_partner_missing", $"Doklad {plan.Number}: partner nemá IČ DPH, kontrolný výkaz A.2 / súhrnný výkaz ho vyžadujú.", plan.LineNo, plan.Number));
                }
                else if (!doc.IsOpeningItem && plan.Items.Any(i => i.KvSection is "A1" or "A2" or "C1"))
                    pd.Issues.Add(new("warning", "import_partner_missing",
                        $"Doklad {plan.Number}: riadky súboru patria do oddielu {plan.Items.First(i => i.KvSection is "A1" or "A2" or "C1").KvSection} kontrolného výkazu, hlavička však nemá IČ DPH partnera – u nás pôjde doklad do D.2; doplňte IČ DPH partnerovi (alebo ho založte pred importom) a importujte znova.", plan.LineNo, plan.Number));
            }

            // zoznam potrebných účtov
            foreach (var a in RequiredAccounts(plan, doc, booksVat)) requiredAccounts.Add(a);
            // Any error-severity issue so far blocks the document; required accounts are still
            // collected for it.
            if (pd.HasErrors) pd.Status = "blocked";
        }

        // účty – chýbajúce sa podľa voľby založia ako analytika pod existujúcou syntetikou
        var missingAccounts = requiredAccounts.Where(a => !accounts.ContainsKey(a)).Order(StringComparer.Ordinal).ToList();
        var newAccounts = new List<Account>();
        var couldNot = new List<string>();
        foreach (var a in missingAccounts)
        {
            // With the option off, or when no synthetic account is found, the number goes to
            // couldNot and blocks every new document that uses it.
            var created = options.CreateMissingAccounts ? NewAccount(companyId, a, accounts) : null;
            if (created is null) couldNot.Add(a); else newAccounts.Add(created);
        }
        if (couldNot.Count > 0)
            foreach (var pd in outputs.Where(p => p.Status == "new" && p.Document is not null))
            {
                // Required accounts are recomputed per document because the global set does not
                // record which document needed which account.
                var missing = RequiredAccounts(pd.Plan, pd.Document!, booksVat).Where(couldNot.Contains).ToList();
                if (missing.Count == 0) continue;
                pd.Issues.Add(new("error", "import_account_missing", $"Doklad {pd.Plan.Number}: účty {string.Join(", ", missing)} nie sú v účtovej osnove{(options.CreateMissingAccounts ? " a nemajú syntetiku, z ktorej by sa založili" : " – zapnite voľbu „založiť chýbajúce účty“ alebo ich doplňte")}.", pd.Plan.LineNo, pd.Plan.Number));
                pd.Status = "blocked";
            }
        foreach (var a in newAccounts)
            issues.Add(new("info", "import_account_missing", $"Účet {a.Number} ({a.Name}) sa založí ako analytika."));
        // Passed to FidelityAsync so accounts that will be created are not reported again as
        // missing from the posting.
        var createdAccounts = newAccounts.Select(a => a.Number).ToHashSet(StringComparer.Ordinal);

        // Blocked documents are compared too, so their preview still shows the expected posting
        // lines; skipped and existing ones are not.
        var toCompare = outputs.Where(p => p.Document is not null && p.Status is "new" or "blocked");
        foreach (var pd in toCompare)
            await FidelityAsync(svc, pd, createdAccounts, booksVat);
        // FidelityAsync can add errors, so documents still marked new are checked again and
        // blocked.
        foreach (var pd in outputs.Where(p => p.Status == "new" && p.HasErrors)) pd.Status = "blocked";

        // Groups by the matched partner's id, or by the trimmed upper-case name when none matched.
        // The first document of each group supplies the shown data, its status (none, new or
        // match) and the count of documents in the group.
        var partnerPlans = outputs.Where(p => p.Partner is not null || !string.IsNullOrWhiteSpace(p.Plan.PartnerName))
            .GroupBy(p => (p.Partner?.Id.ToString() ?? "name:" + (p.Plan.PartnerName ?? "").Trim().ToUpperInvariant()))
            .Select(g => new TextImportPartnerPlan(g.First().Partner?.Name ?? g.First().Plan.PartnerName ?? "",
                g.First().Partner?.Ico ?? g.First().Plan.PartnerIco, g.First().Partner?.IcDph ?? g.First().Plan.PartnerIcDph,
                g.First().Partner?.Code ?? g.First().Plan.PartnerCode, g.First().Partner?.IsNaturalPerson ?? g.First().Plan.PartnerIsNaturalPerson,
                g.First().Partner is null ? "none" : g.First().PartnerIsNew ? "new" : "match", g.First().Partner?.Id, g.Count())).ToList();

        // The counts of new, existing and blocked documents are taken from the DTOs, after the
        // final status pass.
        var docPlans = outputs.Select(ToDto).ToList();
        var analysis = new TextImportAnalysis(fileName, fileHash, bytes.Length, file.Encoding,
            file.Blocks.Count, docPlans, missingAccounts, options.CreateMissingAccounts, vatProposals, partnerPlans, issues,
            docPlans.Any(d => d.Status == "new"), docPlans.Count(d => d.Status == "new"), docPlans.Count(d => d.Status == "exists"), docPlans.Count(d => d.Status == "blocked"));

        return new TextImportPrepared
        {
            Analysis = analysis, Options = options, File = file, Documents = outputs, NewAccounts = newAccounts,
            NewPartners = newPartners, ChangedRates = vatProposalRates
        };
    }

    // ---------------------------------------------------------------- partneri

    public static ImportIssue ToIssue(EudIssue i) => new(i.Severity switch { EudIssueSeverity.Warning => "warning", EudIssueSeverity.Error => "error", _ => "info" },
        i.Code, i.Message, i.LineNo, i.Document);

    /// <summary>
    /// Removes all spaces and upper-cases, so " sk 2020 " becomes "SK2020"; blank input gives null.
    /// </summary>
    private static string? Norm(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Replace(" ", "").Trim().ToUpperInvariant();
    /// <summary>
    /// Keeps only digits, so "FP/0815" gives "0815"; a string without digits gives null, not an
    /// empty string.
    /// </summary>
    private static string? Digits(string? s) => s == null ? null : new string(s.Where(char.IsDigit).ToArray()) is { Length: > 0 } d ? d : null;
    /// <summary>
    /// Trimmed, case-insensitive name match; it is false when either name is null.
    /// </summary>
    private static bool SameName(string? a, string? b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Tries the identifiers from strongest to weakest and returns the first partner found.
    /// </summary>
    private static Partner? FindPartner(List<Partner> existing, List<Partner> created, EudDocumentPlan plan)
    {
        var all = existing.Concat(created).ToList();
        // The stored IČO is reduced to digits before comparing; the plan's IČO is compared as it
        // stands.
        if (plan.PartnerIco is { } ico && all.FirstOrDefault(p => Digits(p.Ico) == ico) is { } byIco) return byIco;
        // IČ DPH is compared after Norm on both sides, so spaces and letter case do not matter.
        if (Norm(plan.PartnerIcDph) is { } ic && all.FirstOrDefault(p => Norm(p.IcDph) == ic) is { } byIc) return byIc;
        // A code match counts only if the name matches too, since codes can repeat across sources.
        if (plan.PartnerCode is { } code && all.FirstOrDefault(p => string.Equals(p.Code, code, StringComparison.OrdinalIgnoreCase) && SameName(p.Name, plan.PartnerName)) is { } byCode) return byCode;
        // A name-only match is allowed only when the plan has neither IČO nor IČ DPH, or the
        // stored partner has neither; this keeps two firms with the same name and different IDs
        // apart.
        return all.FirstOrDefault(p => SameName(p.Name, plan.PartnerName) && (plan.PartnerIco is null && plan.PartnerIcDph is null || (p.Ico is null && p.IcDph is null)));
    }

    /// <summary>
    /// The name is trimmed with a null-forgiving operator; the caller creates a partner only after
    /// checking that the name is not blank.
    /// </summary>
    private static Partner NewPartner(Guid companyId, EudDocumentPlan plan, List<Partner> existing, List<Partner> created)
    {
        // Codes already used by stored partners and by partners created earlier in this run,
        // compared case-insensitively.
        var taken = existing.Concat(created).Select(p => p.Code).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Falls back from the file's code to the IČO and then to a running number: with 3 stored
        // and 1 created partner the code is IMP005.
        var baseCode = (plan.PartnerCode ?? plan.PartnerIco ?? $"IMP{existing.Count + created.Count + 1:000}").Trim();
        var code = baseCode; var n = 2;
        while (taken.Contains(code)) code = $"{baseCode}-{n++}";
        var p = new Partner
        {
            // the documents of the plan point at the partner before it is saved
            Id = Guid.CreateVersion7(), CompanyId = companyId, Code = code, Name = plan.PartnerName!.Trim(),
            Ico = plan.PartnerIco, Dic = plan.PartnerDic, IcDph = plan.PartnerIcDph,
            Country = plan.PartnerCountry, IsVatPayer = plan.PartnerIcDph != null,
            DefaultDueDays = plan.DueDays is > 0 and <= 365 ? plan.DueDays.Value : 14,
            IsNaturalPerson = plan.PartnerIsNaturalPerson, IsActive = true
        };
        // The search key is built after the object is set up, from the fields it now holds.
        p.SearchKey = SearchText.Key(p.Code, p.Name, p.Ico, p.IcDph, p.City, p.Email);
        return p;
    }

    // ---------------------------------------------------------------- účty

    private static Account? NewAccount(Guid companyId, string number, Dictionary<string, Account> accounts)
    {
        // syntetika = časť čísla pred bodkou; názov a typ sa prevezmú z nej alebo zo vzorovej osnovy
        var synthetic = number.Split('.')[0];
        // For example 518.100 takes its name and type from 518.000 in the chart, or failing that
        // from the seeded Slovak chart entry 518; with neither, null is returned.
        string name; AccountType type;
        if (accounts.TryGetValue(synthetic + ".000", out var syn)) { name = syn.Name; type = syn.Type; }
        else if (Seed.ChartOfAccountsSk().FirstOrDefault(a => a.no == synthetic) is { no: not null } seeded)
        { name = seeded.name; type = seeded.type; }
        else return null;
        // The new account is an active analytic account with the defaults from Seed applied.
        var acct = Seed.ApplyAccountDefaults(new Account { CompanyId = companyId, Number = number, Name = name, Type = type, IsAnalytic = true, IsActive = true });
        // Registers the account in the shared dictionary so that later lookups in this run see it.
        accounts[number] = acct;
        return acct;
    }

    /// <summary>Účty, ktoré sa budú pri tomto doklade v denníku používať (vrátane platieb).</summary>
    public static IEnumerable<string> RequiredAccounts(EudDocumentPlan plan, Document doc, bool booksVat)
    {
        // Yields may repeat the same account; callers collect the result into a set or filter it.
        foreach (var i in doc.Items)
            if (i.AccountNumber is { } a)
                yield return a;
        // The document's counter account, then the money and counter accounts of payments, except
        // skipped duplicates and payments of unknown source.
        if (doc.CounterAccount is { } counter)
            yield return counter;
        foreach (var p in plan.Payments.Where(p => p.Source is not EudPaymentSource.SkippedDuplicate and not EudPaymentSource.Unknown))
        {
            if (p.MoneyAccount is { } money)
                yield return money;
            if (p.CounterAccount is { } paymentCounter)
                yield return paymentCounter;
        }
        // Tax line accounts count only when the company books VAT.
        if (booksVat)
            foreach (var t in plan.TaxLines)
                yield return t.Account!;
    }

    // ---------------------------------------------------------------- doklady

    private static Document BuildDocument(Guid companyId, EudDocumentPlan plan, Partner? partner, List<VatRate> allRates, List<ImportIssue> issues)
    {
        // The document is created as issued and is not saved here; the fields come from the plan,
        // with partner data filling gaps.
        var header = plan.Source.Header;
        var issueDate = plan.IssueDate ?? DateOnly.FromDateTime(DateTime.Today);
        var taxDate = plan.TaxDate ?? issueDate;
        var received = DocumentService.IsReceivedSide(plan.Type);
        var doc = new Document
        {
            CompanyId = companyId, Type = plan.Type, Number = plan.Number, Status = DocumentStatus.Issued,
            ImportKey = plan.ImportKey, CounterAccount = plan.CounterAccount,
            PartnerId = partner?.Id, PartnerCode = partner?.Code ?? plan.PartnerCode, PartnerName = plan.PartnerName,
            PartnerIco = plan.PartnerIco ?? partner?.Ico, PartnerDic = plan.PartnerDic ?? partner?.Dic,
            PartnerIcDph = plan.PartnerIcDph ?? (partner?.IsNaturalPerson == true ? null : partner?.IcDph),
            PartnerStreet = partner?.Street, PartnerCity = partner?.City, PartnerZip = partner?.Zip,
            PartnerCountry = partner?.Country ?? plan.PartnerCountry,
            IssueDate = issueDate, DueDate = plan.DueDate, TaxDate = taxDate, AccountingDate = plan.AccountingDate,
            DeliveryDate = plan.DeliveryDate, Currency = plan.Currency, ExchangeRate = plan.ExchangeRate,
            ConstantSymbol = plan.ConstantSymbol, SpecificSymbol = plan.SpecificSymbol, Note = plan.Note,
            PaymentMethod = PaymentMethod.Transfer, VatOnPayment = plan.VatOnPayment, ExternalNumber = plan.ExternalNumber,
            ReceivedDate = received ? header.ReceiptDate : null,
            IsOpeningItem = plan.OpeningItem, CreditedDocumentNumber = plan.CreditedDocumentNumber, Rounding = plan.Rounding
        };
        // Received documents take the digits of the supplier's number as the variable symbol,
        // falling back to the digits of our number; issued ones use our number.
        doc.VariableSymbol = (received ? Digits(doc.ExternalNumber) : null) ?? Digits(doc.Number);

        // Without item lines, items are built from the header sums.
        var source = plan.Items.Count > 0 ? plan.Items : HeaderItems(plan);
        var lineNo = 1;
        // Non-synthetic lines come first, because false sorts before true, then lines follow file
        // order; our own line numbers are renumbered from 1.
        foreach (var item in source.OrderBy(i => i.Synthetic).ThenBy(i => i.LineNo))
        {
            string? code = null;
            var percent = item.RatePercent ?? 0;
            // A line without a Slovak rate is an error and keeps rate 0; OSS lines get their own
            // issue code.
            if (item.RatePercent is null)
                issues.Add(new("error", item.SumType?.Regime == SumTypeRegime.Oss ? "import_oss_unsupported" : "import_rate_not_valid",
                    $"Doklad {plan.Number}, riadok {item.LineNo}: typ sumy {item.SumTypeCode} nemá slovenskú sadzbu DPH – položku nemožno zaradiť do číselníka sadzieb.", item.LineNo, plan.Number));
            else
            {
                code = VatRates.CodeFor(allRates, percent, taxDate);
                // The rate is an error when no code is found, or when no record with this code and
                // exactly this percent is valid at the tax date.
                if (code is null || !allRates.Any(r => r.Code == code && r.Rate == percent && VatRates.IsValidAt(r, taxDate)))
                {
                    // A credit note with a known code only warns, because it keeps the rate of the
                    // document it corrects.
                    if (code is not null && plan.IsCreditNote)
                        issues.Add(new("warning", "import_rate_not_valid",
                            $"Doklad {plan.Number}, riadok {item.LineNo}: sadzba {percent.ToString("0.##", CultureInfo.InvariantCulture)} % neplatí k dátumu {taxDate:d. M. yyyy} – dobropis si ju ponecháva (§ 25 ods. 7).", item.LineNo, plan.Number));
                    else
                        issues.Add(new("error", "import_rate_not_valid",
                            $"Doklad {plan.Number}, riadok {item.LineNo}: sadzba DPH {percent.ToString("0.##", CultureInfo.InvariantCulture)} % nie je v číselníku sadzieb platná k dátumu {taxDate:d. M. yyyy}.", item.LineNo, plan.Number));
                }
            }

            // A sum type code warns when the catalogue lacks it or when it belongs to the other
            // side; the code is still kept on the item.
            if (!string.IsNullOrWhiteSpace(item.SumTypeCode) &&
                (item.SumType is null || VatSumTypes.SideOf(doc.Type) is { } side && !item.SumType.AppliesTo(side)))
                issues.Add(new("warning", "import_sum_type_unknown",
                    $"Doklad {plan.Number}, riadok {item.LineNo}: typ sumy „{item.SumTypeCode}“ {(item.SumType is null ? "nie je v katalógu typov súm" : "patrí druhej strane dokladov")} – položka ho ponesie tak, ako je v súbore; pri úprave dokladu vyberte kód z číselníka alebo „predvoliť“.", item.LineNo, plan.Number));

            var description = item.Description.Trim();
            doc.Items.Add(new DocumentItem
            {
                DocumentId = doc.Id, LineNo = lineNo++,
                Description = description.Length > 500 ? description[..500] : description,
                Quantity = 1, Unit = "ks", UnitPrice = item.Net,
                VatRateCode = code ?? (percent == 0 ? "0" : percent.ToString("0.##", CultureInfo.InvariantCulture)),
                VatRate = percent, DiscountPercent = 0, AccountNumber = item.Account,
                Net = item.Net, Vat = item.Vat, Gross = item.Net + item.Vat,
                VatSumType = string.IsNullOrWhiteSpace(item.SumTypeCode) ? null : item.SumTypeCode
            });
        }
        doc.TotalNet = doc.Items.Sum(i => i.Net);
        doc.TotalVat = doc.Items.Sum(i => i.Vat);
        // With posting lines or for a proforma, the file's total is kept; otherwise it is the sum
        // plus rounding, so 100 net, 23 VAT and 0.01 rounding give 123.01.
        doc.TotalGross = plan.Source.PostingLines.Count > 0 || plan.IsProforma ? plan.TotalGross : Money.R2(doc.TotalNet + doc.TotalVat + doc.Rounding);
        // The header text goes above the items only when it differs from the first item's text, so
        // it is not shown twice.
        if (plan.HeaderText is { } headerText && doc.Items.Count > 0 && !string.Equals(doc.Items[0].Description, headerText, StringComparison.Ordinal))
            doc.TextAbove = headerText;
        doc.SearchKey = SearchText.Key(doc.Number, doc.PartnerName, doc.PartnerIco, doc.VariableSymbol, doc.OrderNumber, doc.ExternalNumber);
        return doc;
    }

    /// <summary>Položky dokladu zostavené zo súm hlavičky, keď súbor nemá riadky položiek.</summary>
    private static List<EudItemPlan> HeaderItems(EudDocumentPlan plan)
    {
        var h = plan.Source.Header;
        var list = new List<EudItemPlan>();
        // Every generated item shares one text and the plan's line number.
        var text = h.HeaderText ?? (plan.IsProforma ? "Preddavok" : "Doklad");
        // Credit notes get negative amounts even when the header holds them as positive values.
        var sign = plan.IsCreditNote ? -1M : 1M;
        void Add(decimal? net, decimal? vat, decimal? rate, string code)
        {
            // A rate band with zero or missing base and VAT adds no item.
            if ((net ?? 0) == 0 && (vat ?? 0) == 0) return;
            list.Add(new EudItemPlan { LineNo = plan.LineNo, Description = text,
                Account = DocumentService.IsIssued(plan.Type) ? "604.000" : "504.000",
                Net = (net ?? 0) * sign, Vat = (vat ?? 0) * sign, RatePercent = rate ?? 0, SumTypeCode = code });
        }
        // Bands are added in a fixed order: the three VAT rates, zero rate, then the non-VAT base
        // coded V.
        Add(h.BaseReduced2, h.VatReduced2, h.RateReduced2, "");
        Add(h.BaseLower, h.VatLower, h.RateLower, "");
        Add(h.BaseHigher, h.VatHigher, h.RateHigher, "");
        Add(h.BaseZero, 0, 0, "");
        Add(h.BaseNoVat, 0, 0, "V");
        // When every band is empty, the domestic total alone becomes one non-VAT item.
        if (list.Count == 0 && (h.TotalDomestic ?? 0) != 0) Add(h.TotalDomestic, 0, 0, "V");
        // výsledná suma položiek sa nesmie odpútať od hlavičky
        var total = Math.Abs(h.TotalDomestic ?? 0) * sign;
        var sum = list.Sum(i => i.Net + i.Vat);
        // A gap over half a cent goes into the last item's VAT: items of 100 + 23 against a total
        // of 123.02 make that VAT 23.02.
        if (list.Count > 0 && total != 0 && Math.Abs(sum - total) > 0.005M) list[^1].Vat += total - sum;
        return list;
    }

    // ---------------------------------------------------------------- porovnanie zaúčtovania

    private static async Task FidelityAsync(DocumentService svc, PreparedDocument pd, HashSet<string> newAccounts, bool booksVat)
    {
        var plan = pd.Plan;
        var doc = pd.Document!;
        // Each R02 posting line from the file adds one debit or credit preview line per account it
        // names, with the amount in domestic currency.
        foreach (var line in plan.Source.PostingLines)
        {
            if (line.DebitAccount is not null)
                pd.Expected.Add(new JournalLinePreview(line.DebitAccount, line.AmountDomestic, 0, line.Text));
            if (line.CreditAccount is not null)
                pd.Expected.Add(new JournalLinePreview(line.CreditAccount, 0, line.AmountDomestic, line.Text));
        }
        // For proformas, opening items and documents already in error, no posting of ours is
        // built, so the whole expected posting counts as the difference.
        if (plan.IsProforma || doc.IsOpeningItem || pd.HasErrors)
        {
            pd.PostingDifference = Diff(pd.Expected, pd.Ours);
            return;
        }
        try
        {
            var posting = await svc.BuildPostingLinesAsync(doc);
            // Zero lines are dropped so they do not appear in the preview.
            pd.Ours.AddRange(posting.Lines.Where(l => l.Debit != 0 || l.Credit != 0)
                .Select(l => new JournalLinePreview(l.AccountNumber, l.Debit, l.Credit, l.Text)));
            // Accounts that NewAccount will create are ignored here, since the missing-account
            // list is built before they exist.
            var missing = posting.MissingAccounts.Where(a => !newAccounts.Contains(a)).ToList();
            if (missing.Count > 0)
                pd.Issues.Add(new("error", "import_account_missing", $"Doklad {plan.Number}: účty {string.Join(", ", missing)} nie sú v účtovej osnove.", plan.LineNo, plan.Number));
        }
        catch (ApiException ex)
        {
            pd.Issues.Add(new("error", ex.Code ?? "import_posting_failed", $"Doklad {plan.Number}: {ex.Detail ?? ex.Title}", plan.LineNo, plan.Number));
        }

        var issued = DocumentService.IsIssued(doc.Type);
        // An offset advance is not part of our own posting, so it is added here: issued documents
        // debit the money account and credit the receivable (311.000 by default); received ones
        // swap the sides and default to 321.000.
        foreach (var payment in plan.Payments.Where(p => p.Source == EudPaymentSource.OffsetAdvance && p.MoneyAccount is not null))
        {
            var counter = doc.CounterAccount ?? (issued ? "311.000" : "321.000");
            pd.Ours.Add(new JournalLinePreview(payment.MoneyAccount!, issued ? payment.Amount : 0, issued ? 0 : payment.Amount, "Zápočet preddavku"));
            pd.Ours.Add(new JournalLinePreview(counter, issued ? 0 : payment.Amount, issued ? payment.Amount : 0, "Zápočet preddavku"));
        }

        pd.PostingDifference = Diff(pd.Expected, pd.Ours);
        // The difference is detailed only for documents without errors, listing each account whose
        // net amounts differ after rounding, in ordinal order.
        if (pd.PostingDifference != 0 && !pd.HasErrors)
        {
            var expected = Net(pd.Expected);
            var ours = Net(pd.Ours);
            var differences = expected.Keys.Union(ours.Keys)
                .Where(a => Money.R2(expected.GetValueOrDefault(a) - ours.GetValueOrDefault(a)) != 0)
                .Order(StringComparer.Ordinal)
                .Select(a => $"{a}: súbor {expected.GetValueOrDefault(a).ToString("0.00", CultureInfo.InvariantCulture)}, my {ours.GetValueOrDefault(a).ToString("0.00", CultureInfo.InvariantCulture)}");
            pd.Issues.Add(new("warning", "import_posting_difference",
                $"Doklad {plan.Number}: zaúčtovanie sa líši od riadkov R02 ({string.Join("; ", differences)}){(booksVat ? "" : " – firma neúčtuje DPH")}.", plan.LineNo, plan.Number));
        }
    }

    /// <summary>
    /// Nets debit minus credit per account and drops accounts that round to zero. For example 311
    /// debit 123, 604 credit 100 and 343 credit 23 give 311: 123, 604: -100 and 343: -23.
    /// </summary>
    public static Dictionary<string, decimal> Net(IEnumerable<JournalLinePreview> lines)
    {
        var net = new Dictionary<string, decimal>(StringComparer.Ordinal);
        foreach (var l in lines)
            net[l.Account] = net.GetValueOrDefault(l.Account) + l.Debit - l.Credit;
        return net.Where(kv => Money.R2(kv.Value) != 0)
            .ToDictionary(kv => kv.Key, kv => Money.R2(kv.Value), StringComparer.Ordinal);
    }

    /// <summary>
    /// Adds the absolute per-account gaps over the union of accounts, so the result is never
    /// negative and zero only on a full match.
    /// </summary>
    public static decimal Diff(IEnumerable<JournalLinePreview> expected, IEnumerable<JournalLinePreview> ours)
    {
        var e = Net(expected);
        var o = Net(ours);
        // With 343 at -23 against -20 and 604 at -100 against -103, the result is 3 + 3 = 6, since
        // one misplaced amount counts on both accounts.
        return Money.R2(e.Keys.Union(o.Keys).Sum(a => Math.Abs(e.GetValueOrDefault(a) - o.GetValueOrDefault(a))));
    }

    // ---------------------------------------------------------------- výstup

    private static TextImportDocumentPlan ToDto(PreparedDocument pd)
    {
        var plan = pd.Plan;
        var doc = pd.Document;
        // Skipped documents have no Document and so show no items and zero net and VAT totals.
        var items = doc is null ? new List<TextImportItemPlan>() : doc.Items.Select(i =>
        {
            var sumType = SumTypeCatalog.Find(i.VatSumType);
            return new TextImportItemPlan(i.LineNo, i.Description, i.AccountNumber ?? "", i.Net, i.Vat, i.VatSumType ?? "",
                i.VatRateCode, i.VatRate, (sumType?.Regime ?? SumTypeRegime.None).ToString(),
                plan.Items.FirstOrDefault(p => p.SumTypeCode == i.VatSumType && p.Account == i.AccountNumber && p.Net == i.Net)?.KvSection ?? sumType?.KvSection,
                sumType?.SvCode);
        }).ToList();
        // Payment sources are turned into the fixed strings of the DTO; unlisted values become
        // "unknown".
        var payments = plan.Payments.Select(p => new TextImportPaymentPlan(p.Date, p.Amount, p.Method, p.MoneyAccount, p.Number,
            p.Source switch
            {
                EudPaymentSource.Bank => "bank",
                EudPaymentSource.Cash => "cash",
                EudPaymentSource.Gateway => "gateway",
                EudPaymentSource.OffsetAdvance => "offset-advance",
                EudPaymentSource.OffsetInternal => "offset-internal",
                EudPaymentSource.SkippedDuplicate => "skipped-duplicate",
                _ => "unknown"
            }, p.Reason)).ToList();
        var kind = plan.Kind switch
        {
            EudPlanKind.Advance => "advance",
            EudPlanKind.PaymentInvoice => "payment-invoice",
            EudPlanKind.Final => "final",
            EudPlanKind.CreditNote => "credit-note",
            _ => "invoice"
        };
        // The posting flag is true only for documents that are neither proformas nor opening
        // items; the gross total falls back to the file's value when there is no Document.
        return new TextImportDocumentPlan(plan.LineNo, plan.ImportKey, plan.Type, plan.Number, plan.ExternalNumber, kind,
            plan.PartnerName, plan.PartnerIco, plan.PartnerIcDph, plan.IssueDate, plan.TaxDate,
            doc?.TotalNet ?? 0, doc?.TotalVat ?? 0, doc?.TotalGross ?? plan.TotalGross, plan.CounterAccount,
            !plan.IsProforma && !plan.OpeningItem, items, payments, pd.Expected, pd.Ours, pd.PostingDifference, pd.Status, pd.Issues);
    }
}
