/*
 * Manages service job orders, each recording the customer, the item being repaired, the defect,
 * the outcome and priced labour and part lines. Validate checks the raw input first, collecting
 * every field error. ApplyAsync then checks references against the database, rebuilds the lines
 * with their amounts, recalculates totals and sets the status through ApplyStatus.
 * SaveNumberedAsync assigns the yearly number at save time and retries when two saves collide on
 * the unique index. The remaining helpers read orders, filter and sort order lists, map orders to
 * DTOs with a VAT summary, and build invoice input from a finished order.
 */
using System.Globalization;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace Briremex.Api.Features;

/// <summary>
/// Zákaznícke zákazkové listy – servisná/opravárska evidencia. Tu sa eviduje
/// čo, komu, kedy, závada, práca a materiál. Hodiny/minúty sa nepoužívajú.
///
/// Z hotovej zákazky sa dá pripraviť vstup pre faktúru (InvoiceInput);
/// fakturovaný príznak sa odvodzuje z InvoiceId a stavu tej faktúry.
/// </summary>
public static class JobOrders
{
    /// <summary>
    /// Length limits are counted after trimming. Validate uses them both in its checks and in its
    /// error messages.
    /// </summary>
    public const int MaxSubjectLength = 300;
    public const int MaxDefectLength = 2000;
    public const int MaxResolutionLength = 4000;
    public const int MaxNoteLength = 2000;
    public const int MaxDescriptionLength = 500;
    public const int MaxLines = 500;

    /// <summary>
    /// IsSequenceConflict looks for this name in exception messages to tell a numbering collision
    /// apart from other save failures.
    /// </summary>
    public const string IndexName = "IX_JobOrders_CompanyId_Year_Sequence";

    /// <summary>
    /// Shared by Validate and ApplyStatus so that both report an invalid status with the same text.
    /// </summary>
    private const string StatusMessage =
        "Stav musí byť Received, InProgress, WaitingForPart, Completed, Issued alebo Cancelled.";

    /// <summary>
    /// Slovak display labels, one per status value.
    /// </summary>
    public static readonly IReadOnlyDictionary<JobOrderStatus, string> StatusLabels = new Dictionary<JobOrderStatus, string>
    {
        [JobOrderStatus.Received] = "Prijatá",
        [JobOrderStatus.InProgress] = "V práci",
        [JobOrderStatus.WaitingForPart] = "Čaká na diel",
        [JobOrderStatus.Completed] = "Hotová",
        [JobOrderStatus.Issued] = "Vydaná",
        [JobOrderStatus.Cancelled] = "Zrušená",
    };

    /// <summary>
    /// Display labels for the two line kinds.
    /// </summary>
    public static readonly IReadOnlyDictionary<JobOrderLineKind, string> KindLabels = new Dictionary<JobOrderLineKind, string>
    {
        [JobOrderLineKind.Labour] = "Práca",
        [JobOrderLineKind.Part] = "Diel",
    };

    /// <summary>
    /// The current date taken from the server's local clock. ApplyStatus uses it for default dates,
    /// and Filter and ToDto use it for overdue checks.
    /// </summary>
    public static DateOnly Today() => DateOnly.FromDateTime(DateTime.Today);

    /// <summary>
    /// Pads the sequence to at least four digits. Year Y with sequence 7 gives "Y/0007", while
    /// sequence 12345 gives "Y/12345" because the padding never truncates.
    /// </summary>
    public static string FormatNumber(int year, int sequence) =>
        year.ToString(CultureInfo.InvariantCulture) + "/" + sequence.ToString("0000", CultureInfo.InvariantCulture);

    /// <summary>Číslo bez lomky – použiteľné v názve súboru.</summary>
    public static string FileSafe(string number) => number.Replace('/', '-');

    /// <summary>
    /// Received, InProgress and WaitingForPart count as open. Filter repeats this same set inline
    /// as query expressions.
    /// </summary>
    public static bool IsOpen(JobOrderStatus s) =>
        s == JobOrderStatus.Received || s == JobOrderStatus.InProgress || s == JobOrderStatus.WaitingForPart;

    /// <summary>
    /// Po termíne = termín minulý, no zákazka ešte nie je hotová. Hotová,
    /// vydaná či zrušená zákazka sa po termíne nepovažuje.
    /// </summary>
    public static bool IsOverdue(JobOrder x, DateOnly today) =>
        IsOpen(x.Status) && x.PromisedAt is { } d && d < today;

    /// <summary>
    /// Súbeh rieši UNIQUE index, nie aplikácia – dva paralelné save môžu cez
    /// MaxAsync+1 dostať rovnaké číslo a SaveNumberedAsync to zachytí a zopakuje.
    /// </summary>
    public static async Task<int> NextSequenceAsync(AppDbContext db, int year) =>
        (await db.JobOrders.Where(x => x.Year == year).MaxAsync(x => (int?)x.Sequence)) + 1 ?? 1;

    /// <summary>Prehľadáva reťazec inner exceptions.</summary>
    public static bool IsSequenceConflict(DbUpdateException ex)
    {
        // Walks the whole InnerException chain, because the database error is usually wrapped
        // inside the EF Core exception.
        for (Exception? e = ex; e != null; e = e.InnerException)
        {
            string m = e.Message;
            if (m.Contains(IndexName, StringComparison.Ordinal)) return true;
            // SQLite hlási konflikt menom stĺpca, nie názvom indexu.
            if (m.Contains("UNIQUE constraint failed", StringComparison.Ordinal)
                && m.Contains("JobOrders.Sequence", StringComparison.Ordinal)) return true;
        }
        // Any other failure, such as a different constraint, is not treated as a numbering
        // conflict, so the caller does not retry it.
        return false;
    }

    /// <summary>
    /// Uloží zákazku s novým číslom v danom roku. Pri duplikáte (súbeh) sa
    /// číslo prepočíta a uloží znovu.
    /// </summary>
    public static async Task SaveNumberedAsync(AppDbContext db, JobOrder x, int year)
    {
        // Year, sequence and number are recomputed on every pass. A retry therefore reads the
        // maximum again, which now includes the competing order that was just saved.
        for (int attempt = 0; ; attempt++)
        {
            x.Year = year;
            x.Sequence = await NextSequenceAsync(db, year);
            x.Number = FormatNumber(year, x.Sequence);
            try
            {
                // Any other pending changes tracked on the same context are saved in this same
                // call.
                await db.SaveChangesAsync();
                return;
            }
            catch (DbUpdateException ex) when (attempt < SequenceRetry.Attempts && IsSequenceConflict(ex))
            {
                // The when filter stops retrying once the attempt count reaches
                // SequenceRetry.Attempts or the error is not a numbering conflict. In either case
                // the exception propagates to the caller.
                await SequenceRetry.BackoffAsync(attempt + 1);
            }
        }
    }

    /// <summary>
    /// Fakturovaná aktívnym dokladom. Stornovaná faktúra sa ráta ako nie,
    /// takže zákazku možno opätovne vyfakturovať.
    /// </summary>
    public static async Task<bool> IsInvoicedAsync(AppDbContext db, JobOrder x)
    {
        // With no InvoiceId the order is not invoiced. If the linked document no longer exists,
        // AnyAsync also returns false.
        if (x.InvoiceId is { } iid)
            return await db.Documents.AnyAsync(d => d.Id == iid && d.Status != DocumentStatus.Cancelled);
        return false;
    }

    /// <summary>
    /// Callers use this guard before editing, deleting or invoicing again. It throws a conflict
    /// with the code job_order_invoiced.
    /// </summary>
    public static async Task EnsureNotInvoicedAsync(AppDbContext db, JobOrder x)
    {
        if (await IsInvoicedAsync(db, x))
            throw ApiException.Conflict(
                $"Zákazka {x.Number} je vyfakturovaná faktúrou {x.InvoiceNumber} – nedá sa meniť, zmazať ani znova fakturovať; najprv faktúru zmažte (rozpracovanú) alebo stornujte.",
                "job_order_invoiced");
    }

    // ---------- validácia / zápis ----------

    public static void Validate(JobOrderInput i)
    {
        // Errors are collected under camelCase field keys and thrown together at the end, so the
        // client gets every problem at once.
        var errors = new Dictionary<string, string[]>();

        // A default date means the field was missing. The year range rejects obvious typos.
        if (i.ReceivedAt == default || i.ReceivedAt.Year is < 1990 or > 2100)
            errors["receivedAt"] = ["Dátum prijatia je povinný (rok 1990 – 2100)."];

        if (i.PartnerId == Guid.Empty)
            errors["partnerId"] = ["Vyberte zákazníka (partnera)."];

        if (string.IsNullOrWhiteSpace(i.SubjectDescription))
            errors["subjectDescription"] = ["Predmet opravy (zariadenie, vozidlo…) je povinný."];
        else if (i.SubjectDescription.Trim().Length > MaxSubjectLength)
            errors["subjectDescription"] = [$"Predmet má najviac {MaxSubjectLength} znakov."];

        if (string.IsNullOrWhiteSpace(i.Defect))
            errors["defect"] = ["Opis závady (požiadavka zákazníka) je povinný."];
        else if (i.Defect.Trim().Length > MaxDefectLength)
            errors["defect"] = [$"Opis závady má najviac {MaxDefectLength} znakov."];

        // This check is skipped when ReceivedAt is missing, so that field reports only one error.
        if (i.ReceivedAt != default && i.PromisedAt is { } d && d < i.ReceivedAt)
            errors["promisedAt"] = ["Termín nemôže byť pred dátumom prijatia."];

        if (i.EstimatedPrice is { } p && (p < 0 || p > 100_000_000m))
            errors["estimatedPrice"] = ["Predbežná cena musí byť 0 až 100 000 000 €."];

        // Enum.IsDefined rejects numeric values that map to no named status.
        if (!Enum.IsDefined(i.Status))
            errors["status"] = [StatusMessage];

        if ((i.ContactName?.Trim().Length ?? 0) > 100)
            errors["contactName"] = ["Kontaktná osoba má najviac 100 znakov."];
        if ((i.ContactPhone?.Trim().Length ?? 0) > 50)
            errors["contactPhone"] = ["Telefón má najviac 50 znakov."];
        if ((i.SerialNumber?.Trim().Length ?? 0) > 100)
            errors["serialNumber"] = ["Výrobné číslo má najviac 100 znakov."];

        if ((i.Resolution?.Trim().Length ?? 0) > MaxResolutionLength)
            errors["resolution"] = [$"Výsledok opravy má najviac {MaxResolutionLength} znakov."];
        if ((i.Note?.Trim().Length ?? 0) > MaxNoteLength)
            errors["note"] = [$"Poznámka má najviac {MaxNoteLength} znakov."];

        // Null Lines is treated as an empty list, so an order with no lines is valid.
        var lines = i.Lines ?? [];
        // Each line is still checked even when the count limit is exceeded.
        if (lines.Count > MaxLines)
            errors["lines"] = [$"Zákazka má najviac {MaxLines} riadkov."];
        // Line keys use the index, for example "lines[2].quantity" for the third line.
        for (int idx = 0; idx < lines.Count; idx++)
        {
            var l = lines[idx];
            if (!Enum.IsDefined(l.Kind))
                errors[$"lines[{idx}].kind"] = ["Druh riadku musí byť Labour (práca) alebo Part (diel)."];
            if (string.IsNullOrWhiteSpace(l.Description))
                errors[$"lines[{idx}].description"] = ["Popis riadku je povinný."];
            else if (l.Description.Trim().Length > MaxDescriptionLength)
                errors[$"lines[{idx}].description"] = [$"Popis má najviac {MaxDescriptionLength} znakov."];
            // Zero is rejected as well as negative values, while a unit price of zero is allowed.
            if (l.Quantity <= 0)
                errors[$"lines[{idx}].quantity"] = ["Množstvo musí byť kladné."];
            if (l.UnitPrice < 0)
                errors[$"lines[{idx}].unitPrice"] = ["Cena za MJ nemôže byť záporná."];
            if (string.IsNullOrWhiteSpace(l.VatRateCode))
                errors[$"lines[{idx}].vatRateCode"] = ["Zadajte sadzbu DPH."];
            if ((l.Unit?.Trim().Length ?? 0) > 20)
                errors[$"lines[{idx}].unit"] = ["MJ má najviac 20 znakov."];
        }

        if (errors.Count > 0) throw ApiException.Validation(errors);
    }

    /// <summary>
    /// Optional text fields are stored trimmed, and whitespace-only input becomes null.
    /// </summary>
    public static string? Clean(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// Prepíše polia zo vstupu, prestaví riadky, prepočíta súhrn a stav.
    /// Číslo a Year sa tu nemenia – nastavujú sa až pri zápise do DB.
    /// </summary>
    public static async Task ApplyAsync(AppDbContext db, JobOrder x, JobOrderInput i)
    {
        // Checks here need the database: whether the partner, stock items, services and VAT rates
        // exist. Shape and length checks belong to Validate.
        var errors = new Dictionary<string, string[]>();

        var partner = await db.Partners.AsNoTracking().FirstOrDefaultAsync(p => p.Id == i.PartnerId);
        if (partner is null) errors["partnerId"] = ["Partner neexistuje."];

        var lines = i.Lines ?? [];

        // Referenced IDs are deduplicated and checked with one query per table. The query is
        // skipped when no line references that table.
        var stockIds = lines.Where(l => l.StockItemId != null).Select(l => l.StockItemId!.Value).Distinct().ToList();
        var stockCards = stockIds.Count == 0
            ? new HashSet<Guid>()
            : await db.StockItems.AsNoTracking().Where(s => stockIds.Contains(s.Id)).Select(s => s.Id).ToHashSetAsync();

        var serviceIds = lines.Where(l => l.ServiceId != null).Select(l => l.ServiceId!.Value).Distinct().ToList();
        var services = serviceIds.Count == 0
            ? new HashSet<Guid>()
            : await db.ServiceItems.AsNoTracking().Where(s => serviceIds.Contains(s.Id)).Select(s => s.Id).ToHashSetAsync();

        // Rates are resolved as of the received date. A code that exists but is not valid on that
        // date gets a different message from a code that is unknown.
        var allRates = await VatRates.AllAsync(db);
        var byCode = VatRates.At(allRates, i.ReceivedAt);
        var newLines = new List<JobOrderLine>();
        for (int idx = 0; idx < lines.Count; idx++)
        {
            var l = lines[idx];
            if (l.StockItemId is { } sid && !stockCards.Contains(sid))
                errors[$"lines[{idx}].stockItemId"] = ["Skladová karta neexistuje."];
            if (l.ServiceId is { } svd && !services.Contains(svd))
                errors[$"lines[{idx}].serviceId"] = ["Služba neexistuje."];
            // A line with an unusable rate is not built, but errors are thrown before any field is
            // written, so the order is never left partly updated.
            if (!byCode.TryGetValue(l.VatRateCode, out var rate))
                errors[$"lines[{idx}].vatRateCode"] = [allRates.Any(r => r.Code == l.VatRateCode)
                    ? $"Sadzba DPH '{l.VatRateCode}' neplatí k dátumu prijatia."
                    : $"Neznáma sadzba DPH '{l.VatRateCode}'."];
            else
                newLines.Add(Line(idx + 1, l.Kind, l.Description, l.Unit, l.Quantity, l.UnitPrice,
                    l.VatRateCode, rate.Rate, l.ServiceId, l.StockItemId));
        }
        // Field assignment starts only after all reference checks pass.
        if (errors.Count > 0) throw ApiException.Validation(errors);

        x.ReceivedAt = i.ReceivedAt;
        x.PromisedAt = i.PromisedAt;
        // The null-forgiving operator holds because a missing partner already caused the throw
        // above.
        x.PartnerId = partner!.Id;
        // The partner's name is copied onto the order. Filter searches and Sort sorts this stored
        // copy.
        x.PartnerName = partner.Name;
        x.ContactName = Clean(i.ContactName);
        x.ContactPhone = Clean(i.ContactPhone);
        x.SubjectDescription = i.SubjectDescription.Trim();
        x.SerialNumber = Clean(i.SerialNumber);
        x.Defect = i.Defect.Trim();
        x.EstimatedPrice = i.EstimatedPrice;
        x.Resolution = Clean(i.Resolution);
        x.Note = Clean(i.Note);
        // Replaces the whole line collection. Line numbers were reassigned from 1 in input order.
        x.Lines = newLines;
        // Nové riadky sa výslovne označia ako pridané s FK na zákazku.
        foreach (var nl in newLines)
        {
            // Each new line gets the order's Id as its foreign key and is explicitly marked Added,
            // so SaveChanges inserts it.
            nl.JobOrderId = x.Id;
            db.Entry(nl).State = EntityState.Added;
        }

        // Totals are computed from the new lines. ApplyStatus runs last because its date checks
        // compare against the ReceivedAt set above.
        Recalculate(x);
        ApplyStatus(x, i.Status, i.CompletedAt, i.IssuedAt, invoiced: false);
    }

    /// <summary>
    /// Nastaví stav a dátumy ukončenia/vydania (ak ich používateľ nezadá,
    /// doplnia sa automaticky). Cancelled sa nesmie nastaviť na vydanej
    /// zákazke ani na zákazke fakturovanej platným dokladom – ten treba
    /// najprv stornovať.
    /// </summary>
    public static void ApplyStatus(JobOrder x, JobOrderStatus status, DateOnly? completedAt, DateOnly? issuedAt, bool invoiced)
    {
        // This is repeated here because ApplyStatus can also be called without going through
        // Validate.
        if (!Enum.IsDefined(status))
            throw ApiException.Validation(new Dictionary<string, string[]> { ["status"] = [StatusMessage] });
        // The guard applies only when moving into Cancelled, so saving an order that is already
        // cancelled passes.
        if (status == JobOrderStatus.Cancelled && x.Status != JobOrderStatus.Cancelled)
        {
            if (x.Status == JobOrderStatus.Issued)
                throw ApiException.Conflict($"Zákazka {x.Number} je už vydaná zákazníkovi – nedá sa zrušiť.", "job_order_issued");
            if (invoiced) throw ApiException.Conflict(
                $"Zákazka {x.Number} je vyfakturovaná faktúrou {x.InvoiceNumber} – nedá sa zrušiť; najprv faktúru stornujte.",
                "job_order_invoiced");
        }

        // Any status other than Completed or Issued clears both dates, so reopening an order
        // removes its completion and issue dates.
        DateOnly? nextCompletedAt = null;
        DateOnly? nextIssuedAt = null;
        switch (status)
        {
            case JobOrderStatus.Completed:
                // Completion date priority: the input value, then the stored value, then today.
                nextCompletedAt = completedAt ?? x.CompletedAt ?? Today();
                break;
            case JobOrderStatus.Issued:
                // With no input and no stored dates, Issued sets the issue date to today, and the
                // completion date falls back to that same issue date.
                nextIssuedAt = issuedAt ?? x.IssuedAt ?? Today();
                nextCompletedAt = completedAt ?? x.CompletedAt ?? nextIssuedAt;
                break;
        }

        // Ohraničenia dátumov – inak by sa dal uložiť nekonzistentný záznam
        // (hotový pred prijatím, vydaný skôr ako hotový).
        var errors = new Dictionary<string, string[]>();
        // For example, with received on day 10, completed on day 12 and issued on day 11, only
        // issuedAt fails, because issue comes before completion.
        if (nextCompletedAt is { } cAt && cAt < x.ReceivedAt)
            errors["completedAt"] = ["Dátum ukončenia nemôže byť pred dátumom prijatia."];
        // The else-if reports only one issuedAt error, with the check against the received date
        // taking priority.
        if (nextIssuedAt is { } iAt && iAt < x.ReceivedAt)
            errors["issuedAt"] = ["Dátum vydania nemôže byť pred dátumom prijatia."];
        else if (nextIssuedAt is { } iAt2 && nextCompletedAt is { } cAt2 && iAt2 < cAt2)
            errors["issuedAt"] = ["Dátum vydania nemôže byť pred dátumom ukončenia."];
        if (errors.Count > 0) throw ApiException.Validation(errors);

        // Fields are changed only after every check has passed.
        x.Status = status;
        x.CompletedAt = nextCompletedAt;
        x.IssuedAt = nextIssuedAt;
    }

    /// <summary>
    /// Riadok zákazky so sumami: Net = Množstvo × Cena (zaokrúhlené), DPH sa
    /// počíta zo zaokrúhleného základu a Gross = Net + DPH.
    /// </summary>
    public static JobOrderLine Line(int lineNo, JobOrderLineKind kind, string description, string? unit,
        decimal quantity, decimal unitPrice, string vatRateCode, decimal rate,
        Guid? serviceId = null, Guid? stockItemId = null)
    {
        // Both Net and VAT are rounded, and Gross is their sum without extra rounding. For
        // example, 3 × 12.50 gives net 37.50, and at rate 20 VAT is 7.50 and gross 45.00.
        var net = Money.R2(quantity * unitPrice);
        var vat = Money.R2(net * rate / 100m);
        var gross = net + vat;
        // Bez MJ: práca v hodinách, diel v kusoch.
        var u = string.IsNullOrWhiteSpace(unit) ? (kind == JobOrderLineKind.Labour ? "hod" : "ks") : unit.Trim();
        return new JobOrderLine
        {
            LineNo = lineNo, Kind = kind, Description = description.Trim(), Unit = u,
            Quantity = quantity, UnitPrice = unitPrice, VatRateCode = vatRateCode.Trim(),
            VatRate = rate, Net = net, Vat = vat, Gross = gross,
            ServiceId = serviceId, StockItemId = stockItemId,
        };
    }

    /// <summary>Prepočíta súhrn zo všetkých riadkov.</summary>
    public static void Recalculate(JobOrder x)
    {
        // The line amounts are already rounded, and the extra R2 keeps the totals at two decimals.
        // An order with no lines totals 0.
        x.TotalNet = Money.R2(x.Lines.Sum(l => l.Net));
        x.TotalVat = Money.R2(x.Lines.Sum(l => l.Vat));
        x.TotalGross = Money.R2(x.Lines.Sum(l => l.Gross));
    }

    /// <summary>
    /// Vstup pre faktúru z riadkov zákazky. Sadzby DPH sa prekódujú k dátumu
    /// vystavenia, skladová karta riadku sa prenáša na položku faktúry.
    /// </summary>
    public static Documents.DocumentInput InvoiceInput(JobOrder x, IReadOnlyList<VatRate> allRates,
        DateOnly issueDate, DateOnly? dueDate)
    {
        // Items follow LineNo order. Each VAT code is recoded to the rate valid on the issue date,
        // because it may differ from the rate on the received date. Stock item links are carried
        // over.
        var items = x.Lines.OrderBy(l => l.LineNo).Select(l => new Documents.DocumentItemDto(
            null, l.LineNo, l.Description, l.Quantity, l.Unit, l.UnitPrice,
            VatRates.Recode(allRates, l.VatRateCode, issueDate), 0,
            null, null, null, null, l.StockItemId, null, null, null)).ToList();
        // The serial number is appended to the item text only when one was recorded.
        string itemDescription = x.SerialNumber is null
            ? x.SubjectDescription
            : $"{x.SubjectDescription} (v. č. {x.SerialNumber})";
        // Arguments are positional. The order number appears both in the intro text and as its own
        // argument. The completion date, or the issue date when there is none, goes in the slot
        // after the repeated issue date. Currency is EUR at rate 1 with transfer payment.
        return new Documents.DocumentInput(
            DocumentType.Invoice,
            null,
            x.PartnerId,
            issueDate,
            dueDate,
            issueDate,
            x.CompletedAt ?? issueDate,
            "EUR",
            1m,
            null, null, null, null,
            x.Note,
            $"Fakturujeme Vám opravu / servis podľa zákazkového listu č. {x.Number} – {itemDescription}.",
            null,
            PaymentMethod.Transfer,
            items,
            null,
            x.Number,
            null,
            false,
            null,
            null, null, null,
            null,
            false,
            false,
            null,
            null,
            false,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            false);
    }

    // ---------- mapovanie ----------

    public static async Task<JobOrder> LoadAsync(AppDbContext db, Guid id, bool update = true)
    {
        // With update=true the order is tracked so changes can be saved. With update=false it is
        // loaded read-only. Lines are always included. A missing order throws NotFound.
        IQueryable<JobOrder> q = update ? db.JobOrders : db.JobOrders.AsNoTracking();
        return await q.Include(x => x.Lines).FirstOrDefaultAsync(x => x.Id == id)
            ?? throw ApiException.NotFound("Zákazkový list");
    }

    /// <summary>
    /// Each query parameter narrows the query only when it parses, and an unparsable value is
    /// ignored. Conditions are combined with AND.
    /// </summary>
    public static IQueryable<JobOrder> Filter(IQueryable<JobOrder> query, HttpRequest req)
    {
        var today = Today();

        // Matching is case-insensitive, and Enum.TryParse also accepts numeric strings.
        if (Enum.TryParse<JobOrderStatus>(req.Query["status"], true, out var status))
            query = query.Where(x => x.Status == status);

        // open=true keeps open statuses, and open=false keeps only Completed, Issued and
        // Cancelled.
        if (bool.TryParse(req.Query["open"], out var open))
            query = open
                ? query.Where(x => x.Status == JobOrderStatus.Received || x.Status == JobOrderStatus.InProgress || x.Status == JobOrderStatus.WaitingForPart)
                : query.Where(x => x.Status == JobOrderStatus.Completed || x.Status == JobOrderStatus.Issued || x.Status == JobOrderStatus.Cancelled);

        // overdue=false adds no condition. The inline test matches IsOverdue.
        if (bool.TryParse(req.Query["overdue"], out var overdue) && overdue)
            query = query.Where(x => (x.Status == JobOrderStatus.Received || x.Status == JobOrderStatus.InProgress || x.Status == JobOrderStatus.WaitingForPart)
                && x.PromisedAt != null && x.PromisedAt < today);

        if (Guid.TryParse(req.Query["partnerId"], out var partnerId))
            query = query.Where(x => x.PartnerId == partnerId);

        if (int.TryParse(req.Query["year"], out var year))
            query = query.Where(x => x.Year == year);

        // Both bounds are inclusive and filter on the received date.
        if (DateOnly.TryParse(req.Query["from"], out var from))
            query = query.Where(x => x.ReceivedAt >= from);
        if (DateOnly.TryParse(req.Query["to"], out var to))
            query = query.Where(x => x.ReceivedAt <= to);

        // The term is trimmed, and a blank term disables the search.
        var search = req.Query["search"].FirstOrDefault()?.Trim();
        if (!string.IsNullOrEmpty(search))
        {
            string s = search;
            // The term matches if it is contained in any listed text field or in any line
            // description. Nullable columns are checked for null first.
            query = query.Where(x => x.Number.Contains(s)
                || x.PartnerName.Contains(s)
                || x.SubjectDescription.Contains(s)
                || x.Defect.Contains(s)
                || (x.SerialNumber != null && x.SerialNumber.Contains(s))
                || (x.ContactName != null && x.ContactName.Contains(s))
                || (x.InvoiceNumber != null && x.InvoiceNumber.Contains(s))
                || (x.Note != null && x.Note.Contains(s))
                || x.Lines.Any(l => l.Description.Contains(s)));
        }

        return query;
    }

    /// <summary>
    /// Every key breaks ties by Sequence in the same direction. "number" sorts by Year and then
    /// Sequence, so order is numeric rather than by the formatted string.
    /// </summary>
    public static IOrderedQueryable<JobOrder> Sort(IQueryable<JobOrder> query, string? sort, bool desc) =>
        sort switch
        {
            "receivedAt" => desc ? query.OrderByDescending(x => x.ReceivedAt).ThenByDescending(x => x.Sequence)
                                 : query.OrderBy(x => x.ReceivedAt).ThenBy(x => x.Sequence),
            "promisedAt" => desc ? query.OrderByDescending(x => x.PromisedAt).ThenByDescending(x => x.Sequence)
                                 : query.OrderBy(x => x.PromisedAt).ThenBy(x => x.Sequence),
            "partnerName" => desc ? query.OrderByDescending(x => x.PartnerName).ThenByDescending(x => x.Sequence)
                                  : query.OrderBy(x => x.PartnerName).ThenBy(x => x.Sequence),
            "subjectDescription" => desc ? query.OrderByDescending(x => x.SubjectDescription).ThenByDescending(x => x.Sequence)
                                         : query.OrderBy(x => x.SubjectDescription).ThenBy(x => x.Sequence),
            "status" => desc ? query.OrderByDescending(x => x.Status).ThenByDescending(x => x.Sequence)
                             : query.OrderBy(x => x.Status).ThenBy(x => x.Sequence),
            "totalGross" => desc ? query.OrderByDescending(x => x.TotalGross).ThenByDescending(x => x.Sequence)
                                 : query.OrderBy(x => x.TotalGross).ThenBy(x => x.Sequence),
            "number" => desc ? query.OrderByDescending(x => x.Year).ThenByDescending(x => x.Sequence)
                             : query.OrderBy(x => x.Year).ThenBy(x => x.Sequence),
            _ => query.OrderByDescending(x => x.Year).ThenByDescending(x => x.Sequence),
        };

    /// <summary>
    /// The invoiced flag comes from the caller, for example from IsInvoicedAsync. lineCount lets
    /// list views report a count without loading lines.
    /// </summary>
    public static JobOrderDto ToDto(JobOrder x, bool includeLines, bool invoiced, int? lineCount = null)
    {
        var today = Today();
        bool open = IsOpen(x.Status);
        var lines = includeLines ? x.Lines.OrderBy(l => l.LineNo).ToList() : [];
        return new JobOrderDto(
            x.Id, x.Year, x.Sequence, x.Number, x.ReceivedAt, x.PromisedAt,
            x.PartnerId, x.PartnerName, x.ContactName, x.ContactPhone,
            x.SubjectDescription, x.SerialNumber, x.Defect,
            x.Status, x.Resolution, x.CompletedAt, x.IssuedAt,
            x.EstimatedPrice,
            x.InvoiceId, x.InvoiceNumber, invoiced, x.CashDocumentId, x.Note,
            x.TotalNet, x.TotalVat, x.TotalGross,
            lineCount ?? x.Lines.Count,
            open && x.PromisedAt is { } d && d < today,
            open && x.PromisedAt is { } d2 ? d2.DayNumber - today.DayNumber : (int?)null,
            x.CreatedAt, x.UpdatedAt,
            lines.Select(l => new JobOrderLineDto(
                l.Id, l.LineNo, l.Kind, l.ServiceId, l.StockItemId, l.Description, l.Unit, l.Quantity, l.UnitPrice,
                l.VatRateCode, l.VatRate, l.Net, l.Vat, l.Gross)).ToList(),
            includeLines ? VatSummary(x.Lines) : []);
    }

    /// <summary>
    /// Groups by code and rate together, so one code with two different rates stays as two rows.
    /// Rows are ordered from the highest rate down, and each sum is rounded.
    /// </summary>
    public static List<Documents.VatLineDto> VatSummary(IEnumerable<JobOrderLine> lines) =>
        lines.GroupBy(l => new { l.VatRateCode, l.VatRate })
             .OrderByDescending(g => g.Key.VatRate)
             .Select(g => new Documents.VatLineDto(
                 g.Key.VatRateCode,
                 g.Key.VatRate,
                 Money.R2(g.Sum(l => l.Net)),
                 Money.R2(g.Sum(l => l.Vat)),
                 Money.R2(g.Sum(l => l.Gross))))
             .ToList();
}
