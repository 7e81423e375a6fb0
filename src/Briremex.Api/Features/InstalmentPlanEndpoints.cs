/*
 * Serves the HTTP endpoints for instalment plans: listing, create, read, update and delete, plus
 * posting, unposting, paying and unpaying single instalments and bulk posting of due ones. A
 * plan's three totals are split by Generate and Split into equal instalments with monthly or
 * quarterly due dates. These instalments are rebuilt on update only while none is posted or paid.
 * Posting writes a journal entry through DocumentService and stores its id on the instalment;
 * paying can book a second entry, and unpost or unpay delete those entries through
 * RemoveEntryAsync. Each handler changes tracked entities and calls SaveChangesAsync once at the
 * end.
 */
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class InstalmentPlanEndpoints
{
    /// <summary>
    /// Fixed ledger accounts. Posting uses the first three for the interest, VAT and credit lines.
    /// Payment booking falls back to the fourth when no money account is given.
    /// </summary>
    public const string InterestAccount = "562.000";
    public const string VatInputAccount = "343.100";
    public const string PayableAccount = "321.000";
    public const string DefaultMoneyAccount = "221.000";

    /// <summary>
    /// Used both by Apply and by the PUT change check, so a blank input account resolves the same
    /// way in both places.
    /// </summary>
    public static string DefaultAccount(InstalmentKind kind) => kind == InstalmentKind.Loan
        ? "461.000"
        : "479.000";

    /// <summary>
    /// Registers every route below under /instalment-plans on the given group.
    /// </summary>
    public static void MapInstalmentPlans(this RouteGroupBuilder g)
    {
        var p = g.MapGroup("/instalment-plans");

        // Filters run in the database, but sorting and paging run in memory after ToDto, because
        // keys such as Total, Count and Remaining are only computed there.
        p.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var q = ListQuery.From(req);

            IQueryable<InstalmentPlan> query = db.InstalmentPlans.Include(p => p.Instalments);
            // Enum.TryParse ignores case. A missing or unknown value adds no filter.
            if (Enum.TryParse<InstalmentPlanStatus>(req.Query["status"], true, out var status))
                query = query.Where(p => p.Status == status);
            if (Enum.TryParse<InstalmentKind>(req.Query["kind"], true, out var kind))
                query = query.Where(p => p.Kind == kind);
            if (!string.IsNullOrWhiteSpace(q.Search))
            {
                var s = q.Search.Trim();
                // PartnerName and ContractNumber are optional, so they are null-checked before
                // Contains.
                query = query.Where(p => p.Number.Contains(s) || p.Name.Contains(s) || (p.PartnerName != null && p.PartnerName.Contains(s)) || (p.ContractNumber != null && p.ContractNumber.Contains(s)));
            }

            var plans = await query.ToListAsync();
            var rows = plans.Select(p => ToDto(p, false)).ToList();

            // Any Dir other than exactly "desc" sorts ascending.
            var desc = q.Dir == "desc";
            // An unknown or missing sort key falls back to Number.
            IOrderedEnumerable<InstalmentPlanDto> ordered = q.Sort switch
            {
                "name" => desc ? rows.OrderByDescending(p => p.Name) : rows.OrderBy(p => p.Name),
                "partnerName" => desc ? rows.OrderByDescending(p => p.PartnerName) : rows.OrderBy(p => p.PartnerName),
                "kind" => desc ? rows.OrderByDescending(p => p.Kind) : rows.OrderBy(p => p.Kind),
                "startDate" => desc ? rows.OrderByDescending(p => p.StartDate) : rows.OrderBy(p => p.StartDate),
                "total" => desc ? rows.OrderByDescending(p => p.Total) : rows.OrderBy(p => p.Total),
                "count" => desc ? rows.OrderByDescending(p => p.Count) : rows.OrderBy(p => p.Count),
                "remaining" => desc ? rows.OrderByDescending(p => p.Remaining) : rows.OrderBy(p => p.Remaining),
                "status" => desc ? rows.OrderByDescending(p => p.Status) : rows.OrderBy(p => p.Status),
                _ => desc ? rows.OrderByDescending(p => p.Number) : rows.OrderBy(p => p.Number),
            };
            // The total count is rows.Count, taken before Skip/Take, so clients can page through
            // the whole filtered set.
            return Results.Ok(new Paged<InstalmentPlanDto>(ordered.Skip(q.Skip).Take(q.Take).ToList(), rows.Count, q.Page, q.Take));
        });

        // The detail view includes the instalment rows, unlike the list.
        p.MapGet("/{id:guid}", async (Guid id, AppDbContext db) =>
            Results.Ok(ToDto(await Load(db, id), true)));

        // Apply must run before Generate, because Generate reads the totals, count, frequency and
        // start date from the plan, not from the input.
        p.MapPost("", async (InstalmentPlanInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            await Validate(db, input, null);
            var plan = new InstalmentPlan { CompanyId = companyId };
            await Apply(db, plan, input);
            // A blank number is generated from the start date's year. A given number is trimmed,
            // and Validate has already checked it is unique.
            plan.Number = string.IsNullOrWhiteSpace(input.Number)
                ? await NextNumberAsync(db, input.StartDate.Year)
                : input.Number.Trim();
            plan.Instalments = Generate(plan);
            db.InstalmentPlans.Add(plan);
            await db.SaveChangesAsync();
            return Results.Created($"/api/instalment-plans/{plan.Id}", ToDto(plan, true));
        });

        // Validate gets the plan id so that the plan's own number is not reported as a duplicate.
        p.MapPut("/{id:guid}", async (Guid id, InstalmentPlanInput input, AppDbContext db) =>
        {
            var plan = await Load(db, id);
            await Validate(db, input, id);

            // Once any instalment is posted or paid, its amounts are tied to journal entries.
            var touched = plan.Instalments.Any(i => i.IsPosted || i.IsPaid);
            var account = string.IsNullOrWhiteSpace(input.Account) ? DefaultAccount(input.Kind) : input.Account.Trim();
            // Input values are rounded and the account is resolved to its default before
            // comparing, so resubmitting unchanged data is not a change. Name, kind, partner,
            // note, number and VAT code are not compared and stay editable.
            var changed = plan.TotalPrincipal != Money.R2(input.TotalPrincipal)
                || plan.InterestTotal != Money.R2(input.InterestTotal) || plan.VatTotal != Money.R2(input.VatTotal)
                || plan.StartDate != input.StartDate || plan.Count != input.Count || plan.Frequency != input.Frequency || plan.Account != account;
            if (touched && changed)
                throw ApiException.Conflict("Kalendár má zaúčtované alebo uhradené splátky – sumy, počet splátok, dátumy a účet už nemožno meniť.");

            await Apply(db, plan, input);
            if (!string.IsNullOrWhiteSpace(input.Number)) plan.Number = input.Number.Trim();

            // The schedule is rebuilt only when nothing is posted or paid. Otherwise the existing
            // rows are kept, and the check above guarantees the amounts they were built from are
            // unchanged.
            if (!touched)
            {
                // The old rows are removed explicitly before the collection is replaced with
                // freshly generated ones.
                db.Instalments.RemoveRange(plan.Instalments);
                plan.Instalments = Generate(plan);
            }

            await db.SaveChangesAsync();

            return Results.Ok(ToDto(plan, true));
        });

        // Deletion is refused while any instalment still has a posting or payment; those must be
        // undone first.
        p.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var plan = await Load(db, id);
            if (plan.Instalments.Any(i => i.IsPosted || i.IsPaid))
                throw ApiException.Conflict("Kalendár má zaúčtované alebo uhradené splátky – najprv zrušte ich zaúčtovanie a úhrady.");
            db.InstalmentPlans.Remove(plan);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        // The optional body date overrides the due date as the posting date.
        p.MapPost("/{id:guid}/instalments/{n:int}/post", async (Guid id, int n, InstalmentPostInput? input, AppDbContext db, DocumentService docs) =>
        {
            var plan = await Load(db, id);
            await PostInstalmentAsync(db, docs, plan, Find(plan, n), input?.Date);
            await db.SaveChangesAsync();
            return Results.Ok(ToDto(plan, true));
        });

        p.MapPost("/{id:guid}/instalments/{n:int}/unpost", async (Guid id, int n, AppDbContext db) =>
        {
            var plan = await Load(db, id);
            await UnpostInstalmentAsync(db, Find(plan, n));
            await db.SaveChangesAsync();
            return Results.Ok(ToDto(plan, true));
        });

        p.MapPost("/{id:guid}/instalments/{n:int}/pay", async (Guid id, int n, InstalmentPayInput? input, AppDbContext db, DocumentService docs) =>
        {
            var plan = await Load(db, id);
            // With no body, the instalment is marked paid today without booking an entry.
            await PayInstalmentAsync(db, docs, plan, Find(plan, n), input ?? new InstalmentPayInput(null, false, null));
            await db.SaveChangesAsync();
            return Results.Ok(ToDto(plan, true));
        });

        p.MapPost("/{id:guid}/instalments/{n:int}/unpay", async (Guid id, int n, AppDbContext db) =>
        {
            var plan = await Load(db, id);
            await UnpayInstalmentAsync(db, plan, Find(plan, n));
            await db.SaveChangesAsync();
            return Results.Ok(ToDto(plan, true));
        });

        // Finds active plans that have at least one unposted instalment due on or before asOf. It
        // posts them per plan and returns a count per plan plus the grand total.
        p.MapPost("/post-due", async (InstalmentPostDueInput? input, AppDbContext db, DocumentService docs, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // With no asOf given, the server's local current date is used.
            var asOf = input?.AsOf ?? DateOnly.FromDateTime(DateTime.Today);
            var plans = await db.InstalmentPlans
                .Include(p => p.Instalments)
                .Where(p => p.Status == InstalmentPlanStatus.Active && p.Instalments.Any(
                    i => !i.IsPosted && i.DueDate <= asOf))
                .OrderBy(p => p.Number)
                .ToListAsync();

            var result = new List<InstalmentPostDuePlan>();
            foreach (var plan in plans)
            {
                // The same predicate is applied again in memory, because Include loaded every
                // instalment of the plan, not just the due ones. Sequence order keeps the posting
                // order stable.
                var due = plan.Instalments.Where(i => !i.IsPosted && i.DueDate <= asOf).OrderBy(i => i.SequenceNo).ToList();
                foreach (var i in due)
                    await PostInstalmentAsync(db, docs, plan, i, null);
                result.Add(new InstalmentPostDuePlan(plan.Id, plan.Number, plan.Name, due.Count));
            }
            await db.SaveChangesAsync();

            return Results.Ok(new InstalmentPostDueAllResult(result.Sum(x => x.Posted), result));
        });

        // Unlike the bulk route, this one does not filter on plan status.
        p.MapPost("/{id:guid}/post-due", async (Guid id, InstalmentPostDueInput? input, AppDbContext db, DocumentService docs) =>
        {
            var plan = await Load(db, id);
            var asOf = input?.AsOf ?? DateOnly.FromDateTime(DateTime.Today);
            var due = plan.Instalments.Where(i => !i.IsPosted && i.DueDate <= asOf).OrderBy(i => i.SequenceNo).ToList();
            foreach (var i in due)
                await PostInstalmentAsync(db, docs, plan, i, null);
            await db.SaveChangesAsync();
            return Results.Ok(new InstalmentPostDueResult(due.Count, ToDto(plan, true)));
        });
    }

    /// <summary>Rovnomerné rozdelenie; posledná splátka nesie zaokrúhľovaciu odchýlku.</summary>
    public static List<Instalment> Generate(InstalmentPlan p)
    {
        // Math.Max keeps Split from dividing by zero even if Count is below 1. Quarterly steps
        // three months; any other frequency steps one.
        var count = Math.Max(1, p.Count);
        var step = p.Frequency == InstalmentFrequency.Quarterly ? 3 : 1;
        var principal = Split(p.TotalPrincipal, count);
        var interest = Split(p.InterestTotal, count);
        var vat = Split(p.VatTotal, count);
        // AddMonths clamps to the month's end, so a start on day 31 falls on the last day of
        // shorter months.
        return Enumerable.Range(0, count).Select(i => new Instalment
        {
            PlanId = p.Id,
            SequenceNo = i + 1,
            DueDate = p.StartDate.AddMonths(i * step),
            Principal = principal[i],
            Interest = interest[i],
            Vat = vat[i],
            Total = Money.R2(principal[i] + interest[i] + vat[i]),
        }).ToList();
    }

    /// <summary>
    /// Each share is total/n rounded by R2, and the last share absorbs the remainder so the shares
    /// add back to total. If R2 rounds to cents, 100 over 3 gives 33.33, 33.33 and 33.34. n must be
    /// at least 1.
    /// </summary>
    public static decimal[] Split(decimal total, int n)
    {
        var each = Money.R2(total / n);
        var parts = Enumerable.Repeat(each, n).ToArray();
        parts[n - 1] = Money.R2(total - each * (n - 1));
        return parts;
    }

    /// <summary>
    /// Refuses double posting. The entry date defaults to the due date, and the accounting period
    /// must be open. The VAT closing lock is checked only when the instalment carries VAT.
    /// </summary>
    public static async Task PostInstalmentAsync(AppDbContext db, DocumentService docs, InstalmentPlan plan, Instalment x, DateOnly? date)
    {
        if (x.IsPosted)
            throw ApiException.Conflict($"Splátka č. {x.SequenceNo} je už zaúčtovaná.");

        var postDate = date ?? x.DueDate;
        await docs.EnsureOpenPeriodAsync(postDate);

        if (x.Vat != decimal.Zero && await VatClosingEndpoints.LockedClosingAtAsync(db, postDate) is { } locked)
            throw VatClosingEndpoints.Locked(locked, "date");

        var text = $"Splátka {x.SequenceNo}/{plan.Count} – {plan.Name}";

        // Zero components are skipped, but the payable line is always added. The three components
        // sit in one amount column and the payable line puts Total in the other, so the entry
        // balances because Total is their rounded sum.
        var lines = new List<JournalLine>();
        if (x.Principal != decimal.Zero)
            lines.Add(DocumentService.Line(plan.Account, x.Principal, decimal.Zero, plan.PartnerId, "Istina – " + text, null, null, null));
        if (x.Interest != decimal.Zero)
            lines.Add(DocumentService.Line(InterestAccount, x.Interest, decimal.Zero, plan.PartnerId, "Úrok – " + text, null, null, null));
        if (x.Vat != decimal.Zero)
            lines.Add(DocumentService.Line(VatInputAccount, x.Vat, decimal.Zero, plan.PartnerId, "DPH – " + text,
                plan.VatRateCode ?? await StandardRateCodeAsync(db), null, null));
        lines.Add(DocumentService.Line(PayableAccount, decimal.Zero, x.Total, plan.PartnerId, text, null, null, null));

        await ValuableEndpoints.EnsureAccounts(db, plan.CompanyId, lines);
        var je = await docs.CreateEntryAsync(
            postDate, "Splátkový kalendár " + plan.Number + " – " + text, lines,
            null, plan.Number + " " + plan.PartnerName + " " + plan.ContractNumber, true);
        // Partner and symbol data are copied onto the entry header. Storing the entry id lets
        // UnpostInstalmentAsync find and delete the entry later.
        je.PartnerId = plan.PartnerId;
        je.PartnerName = plan.PartnerName;
        je.VariableSymbol = plan.ContractNumber;
        x.IsPosted = true;
        x.JournalEntryId = je.Id;
    }

    /// <summary>
    /// Returns the code of the highest rate, or "23" when no VAT rates exist.
    /// </summary>
    public static async Task<string> StandardRateCodeAsync(AppDbContext db) =>
        await db.VatRates.OrderByDescending(r => r.Rate).Select(r => r.Code).FirstOrDefaultAsync() ?? "23";

    /// <summary>
    /// Guesses whether VAT was charged on principal plus interest by checking which base gives a
    /// VAT nearer the stored total. Example: principal 1000, interest 100, rate 20, VAT 220 gives
    /// differences 0 and 20, so the result is true. Ties, zero interest or a non-positive rate give
    /// false.
    /// </summary>
    public static bool InterestInVatBase(InstalmentPlan p, decimal rate)
    {
        if (p.InterestTotal == decimal.Zero || rate <= decimal.Zero)
            return false;
        var withInterest = Math.Abs(p.VatTotal - (p.TotalPrincipal + p.InterestTotal) * rate / 100m);
        var principalOnly = Math.Abs(p.VatTotal - p.TotalPrincipal * rate / 100m);
        return withInterest < principalOnly;
    }

    /// <summary>
    /// Reports the VAT of posted instalments whose journal entry date falls within from..to, both
    /// ends inclusive. Each row's base is either principal or principal plus interest, as
    /// InterestInVatBase decides per plan.
    /// </summary>
    public static async Task<List<DocumentService.AdvanceVatRow>> VatRowsAsync(AppDbContext db, DateOnly from, DateOnly to)
    {
        // e.Id is cast to Guid? so that the join key type matches the nullable JournalEntryId.
        var rows = await db.Instalments
            .Where(i => i.IsPosted && i.Vat != 0 && i.JournalEntryId != null)
            .Join(db.JournalEntries.Where(e => e.Date >= from && e.Date <= to), i => i.JournalEntryId, e => (Guid?)e.Id, (i, e) => new { i, Date = e.Date })
            .Join(db.InstalmentPlans, x => x.i.PlanId, p => p.Id, (x, p) => new { x.i, x.Date, p })
            .ToListAsync();
        // An early return skips the rate, standard-code and partner queries when nothing matches.
        if (rows.Count == 0)
            return [];
        var rates = await db.VatRates.ToDictionaryAsync(r => r.Code, r => r.Rate);
        var standard = await StandardRateCodeAsync(db);
        // Partner tax ids are fetched in one query for all distinct partners rather than one per
        // row.
        var partnerIds = rows.Where(r => r.p.PartnerId.HasValue).Select(r => r.p.PartnerId!.Value).Distinct().ToList();
        var icDph = await db.Partners.Where(x => partnerIds.Contains(x.Id)).ToDictionaryAsync(x => x.Id, x => x.IcDph);
        return rows.Select(r =>
        {
            var code = r.p.VatRateCode ?? standard;
            // An unknown code yields rate 0, and the Where below drops such rows.
            var rate = rates.GetValueOrDefault(code, 0m);
            var basis = InterestInVatBase(r.p, rate) ? Money.R2(r.i.Principal + r.i.Interest) : r.i.Principal;
            return new DocumentService.AdvanceVatRow(r.i.Id, r.p.Number, DocumentType.Invoice, false, r.p.PartnerName, r.p.PartnerId is { } pid ? icDph.GetValueOrDefault(pid) : null, r.Date, code, rate, basis, r.i.Vat);
        }).Where(r => r.Rate > 0).OrderBy(r => r.Date).ThenBy(r => r.DocumentNumber).ToList();
    }

    /// <summary>
    /// Only a posted, unpaid instalment can be unposted; a payment must be undone first.
    /// </summary>
    public static async Task UnpostInstalmentAsync(AppDbContext db, Instalment x)
    {
        if (!x.IsPosted)
            throw ApiException.Conflict($"Splátka č. {x.SequenceNo} nie je zaúčtovaná.");
        if (x.IsPaid)
            throw ApiException.Conflict("Uhradenú splátku nemožno odúčtovať – najprv zrušte jej úhradu.");

        // The lock is checked against the journal entry's actual date, which can differ from the
        // due date. If the entry no longer exists, the check is skipped.
        if (x.Vat != decimal.Zero && x.JournalEntryId is { } jid
            && await db.JournalEntries.Where(e => e.Id == jid).Select(e => (DateOnly?)e.Date).FirstOrDefaultAsync() is { } posted
            && await VatClosingEndpoints.LockedClosingAtAsync(db, posted) is { } locked)
            throw VatClosingEndpoints.Locked(locked, "date");

        await RemoveEntryAsync(db, x.JournalEntryId);
        x.IsPosted = false;
        x.JournalEntryId = null;
    }

    /// <summary>
    /// Without Book, the instalment is only marked paid with its date. With Book, the money account
    /// is validated and the instalment is posted first if needed. A second entry then moves Total
    /// from the payable account to the money account.
    /// </summary>
    public static async Task PayInstalmentAsync(AppDbContext db, DocumentService docs, InstalmentPlan plan, Instalment x, InstalmentPayInput input)
    {
        if (x.IsPaid)
            throw ApiException.Conflict($"Splátka č. {x.SequenceNo} je už uhradená.");

        var date = input.Date ?? DateOnly.FromDateTime(DateTime.Today);
        if (input.Book)
        {
            var money = string.IsNullOrWhiteSpace(input.MoneyAccount) ? DefaultMoneyAccount : input.MoneyAccount.Trim();
            if (!IsAccount(money)) throw ApiException.Validation(new() { ["moneyAccount"] = ["Účet zadajte v tvare 221.000."] });

            // Posts at the earlier of the due date and the payment date. An instalment paid before
            // it falls due is therefore posted on the payment date, not after settlement.
            if (!x.IsPosted)
                await PostInstalmentAsync(db, docs, plan, x, x.DueDate <= date ? x.DueDate : date);

            await docs.EnsureOpenPeriodAsync(date);
            var text = $"Úhrada splátky {x.SequenceNo}/{plan.Count} – {plan.Name}";
            var lines = new List<JournalLine>
            {
                DocumentService.Line(PayableAccount, x.Total, decimal.Zero, plan.PartnerId, text, null, null, null),
                DocumentService.Line(money, decimal.Zero, x.Total, plan.PartnerId, text, null, null, null),
            };
            await ValuableEndpoints.EnsureAccounts(db, plan.CompanyId, lines);
            var je = await docs.CreateEntryAsync(date, "Splátkový kalendár " + plan.Number + " – " + text, lines, null, plan.Number + " " + plan.PartnerName + " " + plan.ContractNumber, true);
            je.PartnerId = plan.PartnerId;
            je.PartnerName = plan.PartnerName;
            je.VariableSymbol = plan.ContractNumber;
            x.PaymentEntryId = je.Id;
        }

        x.IsPaid = true;
        x.PaidDate = date;
        // The plan becomes Finished only when every instalment is paid.
        if (plan.Instalments.All(i => i.IsPaid)) plan.Status = InstalmentPlanStatus.Finished;
    }

    /// <summary>
    /// Only the payment entry is removed; the posting entry stays. The status is reset to Active
    /// whatever it was before.
    /// </summary>
    public static async Task UnpayInstalmentAsync(AppDbContext db, InstalmentPlan plan, Instalment x)
    {
        if (!x.IsPaid)
            throw ApiException.Conflict($"Splátka č. {x.SequenceNo} nie je uhradená.");

        await RemoveEntryAsync(db, x.PaymentEntryId);
        x.IsPaid = false;
        x.PaidDate = null;
        x.PaymentEntryId = null;
        plan.Status = InstalmentPlanStatus.Active;
    }

    /// <summary>Generuje číslo SK{rok}{poradové}.</summary>
    public static async Task<string> NextNumberAsync(AppDbContext db, int year)
    {
        var prefix = $"SK{year}";
        var last = (await db.InstalmentPlans
                .Where(p => p.Number.StartsWith(prefix))
                .Select(p => p.Number).ToListAsync())
            .Select(n => int.TryParse(n[prefix.Length..], out var x) ? x : 0)
            .DefaultIfEmpty(0).Max();
        return $"{prefix}{last + 1:000}";
    }

    /// <summary>
    /// Total adds the three plan totals. Paid and remaining sums come from instalment totals. The
    /// next due date is the lowest-sequence unpaid instalment, or null when all are paid. With
    /// includeInstalments false, the list of instalments is left empty.
    /// </summary>
    public static InstalmentPlanDto ToDto(InstalmentPlan p, bool includeInstalments)
    {
        var all = p.Instalments.OrderBy(i => i.SequenceNo).ToList();
        var open = all.Where(i => !i.IsPaid).ToList();
        return new InstalmentPlanDto(
            p.Id, p.Number, p.Name, p.PartnerId, p.PartnerName, p.Kind, p.ContractNumber,
            p.TotalPrincipal, p.InterestTotal, p.VatTotal, Money.R2(p.TotalPrincipal + p.InterestTotal + p.VatTotal),
            p.StartDate, p.Count, p.Frequency, p.Account, p.Status, p.Note,
            all.Count(i => i.IsPosted), all.Count(i => i.IsPaid),
            Money.R2(all.Where(i => i.IsPaid).Sum(i => i.Total)),
            Money.R2(open.Sum(i => i.Total)),
            open.Select(i => (DateOnly?)i.DueDate).FirstOrDefault(),
            p.CreatedAt,
            includeInstalments
                ? all.Select(i => new InstalmentDto(i.Id, i.SequenceNo, i.DueDate, i.Principal, i.Interest, i.Vat, i.Total, i.IsPosted, i.JournalEntryId, i.IsPaid, i.PaidDate, i.PaymentEntryId)).ToList()
                : [],
            p.VatRateCode);
    }

    /// <summary>
    /// A null id or an already missing entry is a no-op. A locked entry raises a conflict, so the
    /// instalment's flags stay as they were. Lines are loaded so they are tracked together with the
    /// entry being removed.
    /// </summary>
    private static async Task RemoveEntryAsync(AppDbContext db, Guid? entryId)
    {
        if (entryId is null) return;
        var je = await db.JournalEntries.Include(e => e.Lines).FirstOrDefaultAsync(e => e.Id == entryId);
        if (je is null) return;
        if (je.IsLocked) throw ApiException.Conflict("Zápis je v uzavretom období – nemožno ho zrušiť.");
        db.JournalEntries.Remove(je);
    }

    /// <summary>
    /// n is the 1-based SequenceNo, not a list index.
    /// </summary>
    private static Instalment Find(InstalmentPlan p, int n) =>
        p.Instalments.FirstOrDefault(i => i.SequenceNo == n) ?? throw ApiException.NotFound($"Splátka č. {n}");

    private static async Task<InstalmentPlan> Load(AppDbContext db, Guid id) =>
        await db.InstalmentPlans.Include(p => p.Instalments).FirstOrDefaultAsync(p => p.Id == id)
            ?? throw ApiException.NotFound("Splátkový kalendár");

    /// <summary>
    /// Accepts three digits optionally followed by a dot and three digits, such as 221 or 221.000.
    /// Something like 22.10 is rejected.
    /// </summary>
    private static bool IsAccount(string s) => Regex.IsMatch(s, @"^\d{3}(\.\d{3})?$");

    /// <summary>
    /// Collects every field error and throws a single validation exception, so clients see all
    /// problems at once.
    /// </summary>
    private static async Task Validate(AppDbContext db, InstalmentPlanInput i, Guid? id)
    {
        var errors = new Dictionary<string, string[]>();
        if (string.IsNullOrWhiteSpace(i.Name)) errors["name"] = ["Názov je povinný."];
        if (i.TotalPrincipal <= 0) errors["totalPrincipal"] = ["Istina musí byť kladná."];
        if (i.InterestTotal < 0) errors["interestTotal"] = ["Úrok nesmie byť záporný."];
        if (i.VatTotal < 0) errors["vatTotal"] = ["DPH nesmie byť záporná."];
        if (i.Count < 1 || i.Count > 600) errors["count"] = ["Počet splátok musí byť 1 až 600."];
        if (i.StartDate == default) errors["startDate"] = ["Zadajte dátum prvej splátky."];
        if (!string.IsNullOrWhiteSpace(i.Account) && !IsAccount(i.Account.Trim()))
            errors["account"] = ["Účet zadajte v tvare 479.000."];

        if (!string.IsNullOrWhiteSpace(i.Number))
        {
            var num = i.Number.Trim();
            // On create there is no id, so Guid.Empty excludes nothing.
            var exclude = id ?? Guid.Empty;
            if (await db.InstalmentPlans.AnyAsync(p => p.Number == num && p.Id != exclude))
                errors["number"] = [$"Splátkový kalendár s číslom {num} už existuje."];
        }
        if (i.PartnerId is { } pid && !await db.Partners.AnyAsync(p => p.Id == pid))
            errors["partnerId"] = ["Partner neexistuje."];
        if (!string.IsNullOrWhiteSpace(i.VatRateCode) && !await db.VatRates.AnyAsync(v => v.Code == i.VatRateCode.Trim()))
            errors["vatRateCode"] = ["Neznáma sadzba DPH."];
        if (errors.Count > 0) throw ApiException.Validation(errors);
    }

    /// <summary>
    /// Amounts are rounded on write. A blank account takes the kind's default. PartnerName is a
    /// copy of the partner's current name, stored on the plan.
    /// </summary>
    private static async Task Apply(AppDbContext db, InstalmentPlan p, InstalmentPlanInput i)
    {
        p.Name = i.Name.Trim();
        p.Kind = i.Kind;
        p.ContractNumber = N(i.ContractNumber);
        p.Note = N(i.Note);
        p.TotalPrincipal = Money.R2(i.TotalPrincipal);
        p.InterestTotal = Money.R2(i.InterestTotal);
        p.VatTotal = Money.R2(i.VatTotal);
        p.StartDate = i.StartDate;
        p.Count = i.Count;
        p.Frequency = i.Frequency;
        p.Account = string.IsNullOrWhiteSpace(i.Account) ? DefaultAccount(i.Kind) : i.Account.Trim();
        p.PartnerId = i.PartnerId;
        p.PartnerName = i.PartnerId is { } pid
            ? await db.Partners.Where(x => x.Id == pid).Select(x => x.Name).FirstOrDefaultAsync()
            : null;
        var vatCode = N(i.VatRateCode);
        // When the plan carries VAT, a blank code defaults to the standard code. With no VAT, the
        // code stays as given or null.
        p.VatRateCode = i.VatTotal > 0 ? vatCode ?? await StandardRateCodeAsync(db) : vatCode;
    }

    /// <summary>
    /// Turns blank strings into null and trims everything else.
    /// </summary>
    private static string? N(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
