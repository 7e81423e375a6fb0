/*
 * Writes an already analysed text import of documents to the database as one unit of work and
 * returns a summary of what was created. RunAsync puts the new documents in order, keeps only the
 * new accounts and partners that those documents use, and serialises runs per company. It checks
 * for duplicates that appeared in the meantime, then saves accounts and partners and saves each
 * document, optionally posting it. After that it records payments and offsets, advances number
 * series and writes an audit entry before committing. Warnings and notes collect in one issues
 * list that the helpers append to and the result returns. A posting failure aborts the whole
 * import, while a payment failure only adds a warning.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Npgsql;
using System.Globalization;
using System.Text.Json;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Import;

/// <summary>
/// Zápis pripraveného textového importu EÚD: v jednej transakcii založí
/// potrebné účty a partnerov, uloží nové doklady, podľa voľby ich zaúčtuje
/// a zaeviduje úhrady a zápočty, posunie číselné rady a zapíše audit.
/// </summary>
public static class TextImportRunner
{
    /// <summary>Zapíše nové doklady z <paramref name="prepared"/> a vráti súhrn importu.</summary>
    public static async Task<TextImportResult> RunAsync(
        AppDbContext db, DocumentService svc, Guid companyId,
        TextImportPrepared prepared)
    {
        var options = prepared.Options;
        var analysis = prepared.Analysis;
        // The analysis issues are copied into a new list, so the warnings added below never change
        // the analysis object itself.
        var issues = new List<ImportIssue>(analysis.Issues);
        foreach (var p in prepared.Documents) issues.AddRange(p.Issues);

        // Zálohové faktúry idú prvé, dobropisy posledné, ostatné doklady medzi nimi.
        var order = prepared.Documents.Where(p => p.IsNew)
            .OrderBy(p => p.Plan.Type is DocumentType.AdvanceInvoice or DocumentType.ReceivedProforma ? 0
                       : p.Plan.Type is DocumentType.CreditNote or DocumentType.ReceivedCreditNote ? 2 : 1)
            .ThenBy(p => p.Document.IssueDate)
            .ThenBy(p => p.Plan.LineNo)
            .ToList();

        // Skipped total: for example 3 existing plus 1 blocked plus 2 documents with status
        // "skipped" reports 6.
        var blocked = analysis.ExistingDocuments + analysis.BlockedDocuments +
                      prepared.Documents.Count(p => p.Status == "skipped");
        // Nothing new to write: every tracked entity is detached so that a later SaveChanges on
        // this context writes nothing from preparation, and the result carries zero counts and no
        // audit id.
        if (order.Count == 0)
        {
            db.ChangeTracker.Clear();
            return new TextImportResult(0, 0, 0, 0, 0, blocked, [], issues, Guid.Empty, analysis.Sha256);
        }

        // Whether the company books VAT changes which accounts a document requires, so it is read
        // once before filtering.
        var booksVat = (await VatPolicy.OfAsync(db, companyId)).BooksVat;
        // Len účty, ktoré importované doklady naozaj potrebujú, nie každý nový účet v súbore.
        var neededAccounts = order.SelectMany(p => TextImportAnalyzer.RequiredAccounts(p.Plan, p.Document, booksVat))
            .ToHashSet(StringComparer.Ordinal);
        // Account numbers match with ordinal comparison, so numbers that differ only in case or
        // culture count as different.
        var createdAccounts = prepared.NewAccounts.Where(a => neededAccounts.Contains(a.Number)).ToList();
        // Partner, na ktorého neodkazuje žiaden importovaný doklad, sa nezakladá.
        var createdPartners = prepared.NewPartners.Where(p => order.Any(o => ReferenceEquals(o.Partner, p))).ToList();
        // The previous flag value is kept and restored in the finally block, even when the import
        // throws.
        var auditSkipAdded = db.AuditSkipAdded;
        db.AuditSkipAdded = true;
        // With no outer transaction a new one is opened and committed at the end, and disposing it
        // uncommitted rolls it back. Inside a caller's transaction the caller decides on commit.
        // On PostgreSQL a transaction-scoped advisory lock keyed by the first eight bytes of the
        // company id makes a second import of the same company wait until the first commits or
        // rolls back.
        try
        {
            // V už otvorenej transakcii sa nová nezakladá ani nepotvrdzuje.
            await using var tx = db.Database.CurrentTransaction is null
                ? await db.Database.BeginTransactionAsync()
                : null;
            // Súbežné importy tej istej firmy sa zoradia za sebou.
            if (db.Database.IsNpgsql())
                await db.Database.ExecuteSqlAsync(
                    $"SELECT pg_advisory_xact_lock({BitConverter.ToInt64(companyId.ToByteArray(), 0)})");
            // This check runs after the lock, so a run that waited sees the documents the other
            // run committed and fails with 409 instead of inserting duplicates.
            await EnsureNotImportedMeanwhileAsync(db, order);
            if (createdAccounts.Count > 0) db.Accounts.AddRange(createdAccounts);
            if (createdPartners.Count > 0) db.Partners.AddRange(createdPartners);
            // Accounts and partners are saved before any document, because the documents in order
            // reference these partner objects.
            await db.SaveChangesAsync();
            List<TextImportCreatedDocument> createdDocuments = new(order.Count);
            var posted = 0;
            foreach (var pd in order)
            {
                var doc = pd.Document;
                // A credit note looks for a non-cancelled Invoice (or ReceivedInvoice for a
                // received credit note) with the number from field 55. Credit notes are ordered
                // last, so an original from the same file is already saved and can be found here.
                if (doc.Type is DocumentType.CreditNote or DocumentType.ReceivedCreditNote
                    && doc.CreditedDocumentNumber is { } cn)
                {
                    // Dobropis sa viaže na pôvodnú faktúru podľa jej čísla (pole 55).
                    var originalType = doc.Type == DocumentType.CreditNote
                        ? DocumentType.Invoice : DocumentType.ReceivedInvoice;
                    var hit = await db.Documents.Where(x => x.Type == originalType
                            && x.Number == cn && x.Status != DocumentStatus.Cancelled)
                        .Select(x => (Guid?)x.Id).FirstOrDefaultAsync();
                    // When nothing matches, the id stays null and only a warning is added; the
                    // import continues.
                    doc.CreditedDocumentId = hit;
                    if (doc.CreditedDocumentId is null)
                        issues.Add(new("warning", "import_credit_original_missing",
                            $"Doklad {doc.Number}: pôvodná faktúra {cn} (pole 55) nie je v databáze – dobropis nesie len jej číslo.",
                            pd.Plan.LineNo, doc.Number));
                }
                db.Documents.Add(doc);
                // Each document is saved on its own, so it has an id before posting and before
                // later credit notes search for it.
                await db.SaveChangesAsync();
                // Posting needs the PostDocuments option and applies neither to proformas nor to
                // opening items; the same flag is stored per document in the result.
                var postAfterImport = options.PostDocuments && !pd.Plan.IsProforma
                                      && !doc.IsOpeningItem;
                if (postAfterImport)
                {
                    try
                    {
                        await svc.PostAsync(doc);
                        posted++;
                    }
                    catch (ApiException ex)
                    {
                        // The error is rethrown with the document number prefixed, and its status,
                        // title and errors are kept; the code defaults to import_posting_failed.
                        // Leaving here skips the commit, so an own transaction rolls back the
                        // whole import.
                        throw new ApiException(ex.Status, ex.Title,
                            $"Doklad {doc.Number}: {ex.Detail ?? ex.Title}",
                            ex.Errors is null ? null : new(ex.Errors), ex.Code ?? "import_posting_failed");
                    }
                }
                createdDocuments.Add(new(doc.Id, doc.Type, doc.Number, postAfterImport));
            }

            // Payments run only after every document is saved and posted, because they attach to
            // those documents and may look them up.
            var paymentCount = options.ImportPayments ? await PaymentsAsync(db, svc, order, options, issues) : 0;
            await BumpNumberSeriesAsync(db, order, issues);

            // Only issues with severity "warning" are counted; "info" notes are not.
            var warnings = issues.Count(i => i.Severity == "warning");
            var audit = Audit(db, companyId, analysis.FileName, analysis.Sha256,
                new Dictionary<string, int>
                {
                    ["Documents"] = order.Count,
                    ["Posted"] = posted,
                    ["Payments"] = paymentCount,
                    ["Partners"] = createdPartners.Count,
                    ["Accounts"] = createdAccounts.Count,
                    ["Skipped"] = blocked,
                }, warnings);
            // This save writes the number series changes and the audit entry together before the
            // commit.
            await db.SaveChangesAsync();
            if (tx is not null) await tx.CommitAsync();

            var result = new TextImportResult(
                createdPartners.Count,
                createdAccounts.Count,
                order.Count,
                posted,
                paymentCount,
                blocked,
                createdDocuments,
                issues,
                audit?.Id ?? Guid.Empty,
                analysis.Sha256);
            return result;
        }
        finally
        {
            db.AuditSkipAdded = auditSkipAdded;
        }
    }

    /// <summary>Pred zápisom overí, či medzitým nepribudol doklad s rovnakým importným kľúčom
    /// alebo rovnakým typom a číslom (napr. súbežným behom toho istého importu).</summary>
    private static async Task EnsureNotImportedMeanwhileAsync(
        AppDbContext db, List<PreparedDocument> order)
    {
        var keys = order.Where(p => p.Document.ImportKey is not null).Select(p => p.Document.ImportKey!).ToList();
        var numbers = order.Select(p => p.Document.Number).ToList();
        // Existing rows are fetched by import key or by number of any type. The test below counts
        // a collision only on an equal import key or on equal type and number, so the same number
        // under another type is allowed.
        var existing = await db.Documents
            .Where(d => d.ImportKey != null && keys.Contains(d.ImportKey!)
                     || numbers.Contains(d.Number))
            .Select(d => new { d.Type, d.Number, d.ImportKey })
            .ToListAsync();
        var collisions = order.Select(p => p.Document).Where(d =>
                existing.Any(e => e.ImportKey != null && e.ImportKey == d.ImportKey
                               || e.Type == d.Type && e.Number == d.Number))
            .Select(d => d.Number).Distinct().ToList();
        // At most five numbers are listed; with 7 collisions the message names five and appends
        // the total of 7.
        if (collisions.Count > 0)
            throw new ApiException(StatusCodes.Status409Conflict, "Doklady medzitým pribudli",
                $"Doklady {string.Join(", ", collisions.Take(5))}" +
                (collisions.Count > 5 ? $" a ďalšie ({collisions.Count})" : "") +
                " už v databáze sú – súbor zrejme naimportoval súbežný beh. Spustite analýzu znova.",
                errorCode: "import_duplicate_number");
    }

    /// <summary>
    /// Returns how many payments were recorded, and an offset pair counts as 2. Failures become
    /// warnings and are not counted.
    /// </summary>
    private static async Task<int> PaymentsAsync(
        AppDbContext db, DocumentService svc, List<PreparedDocument> order,
        TextImportOptions options, List<ImportIssue> issues)
    {
        var count = 0;
        var handled = new HashSet<EudPaymentPlan>();

        // Vnútorný zápočet: dva doklady opačných strán s rovnakým číslom a sumou zápočtu
        // sa vyrovnajú spolu.
        foreach (var g in order.SelectMany(p => p.Plan.Payments.Select(x => (p, x)))
                     .Where(x => x.x.Source == EudPaymentSource.OffsetInternal && x.x.Number != null)
                     .GroupBy(x => x.x.Number, StringComparer.OrdinalIgnoreCase))
        {
            var pair = g.ToList();
            // Only a group of exactly two entries with equal amounts forms a pair; a group of
            // three with the same number is left to the loop below, where each entry is reported
            // as unpaired.
            if (pair.Count != 2 || pair[0].x.Amount != pair[1].x.Amount) continue;

            var a = pair[0].p.Document;
            var b = pair[1].p.Document;
            var sideA = OffsetAgreementEndpoints.SideOf(a.Type);
            // Both documents must map to a known side and to opposite sides, otherwise they are
            // not offset against each other.
            if (sideA is null || sideA == OffsetAgreementEndpoints.SideOf(b.Type)) continue;

            // Date precedence: the first entry's date, then the second's, then the later of the
            // two issue dates.
            var date = pair[0].x.Date ?? pair[1].x.Date ?? (a.IssueDate > b.IssueDate ? a.IssueDate : b.IssueDate);
            // Both entries are marked handled before the attempt, so a failed pair only warns and
            // is not retried as two single payments below.
            handled.Add(pair[0].x);
            handled.Add(pair[1].x);
            try
            {
                // When posting, one offset pair call settles both documents with the shared number
                // as key; otherwise each document gets a plain Offset payment carrying that
                // number.
                if (options.PostDocuments)
                    await svc.AddOffsetPairAsync(a, b, pair[0].x.Amount, date, g.Key!);
                else
                    foreach (var (p, pay) in pair)
                        await svc.AddPaymentAsync(p.Document, new PaymentInput(date, pay.Amount, PaymentMethod.Offset, null, null),
                            bankStatementNumber: g.Key, moneyAccountOverride: null);
                count += 2;
            }
            catch (ApiException ex)
            {
                issues.Add(new("warning", "import_payment_skipped",
                    $"Zápočet {g.Key} ({a.Number} ↔ {b.Number}) sa nezaúčtoval: {ex.Detail ?? ex.Title}",
                    pair[0].x.LineNo, a.Number));
            }
        }

        // Ostatné úhrady sa zaevidujú na svojom doklade.
        var advances = order.Where(p => p.Plan.IsProforma).Select(p => p.Document).ToList();
        foreach (var pd in order)
        {
            var doc = pd.Document;
            foreach (var p in pd.Plan.Payments)
            {
                // Entries already paired, duplicates and unknown sources are not recorded.
                if (handled.Contains(p) || p.Source is EudPaymentSource.SkippedDuplicate or EudPaymentSource.Unknown) continue;
                var date = p.Date ?? doc.IssueDate;
                try
                {
                    if (p.Source == EudPaymentSource.OffsetAdvance)
                    {
                        // Zápočet zálohy: preddavková faktúra sa hľadá v súbore, potom v databáze.
                        var hasAdvance = advances.Any(x => (x.ImportKey != null && x.ImportKey == p.AdvanceRecordId) || x.Number == p.Number)
                            || await db.Documents.AnyAsync(x =>
                                   (p.AdvanceRecordId != null && x.ImportKey == p.AdvanceRecordId)
                                || (p.Number != null && x.Number == p.Number
                                    && (x.Type == DocumentType.AdvanceInvoice || x.Type == DocumentType.ReceivedProforma)));
                        // A missing advance invoice does not stop the payment; it is still
                        // recorded from the entry's money account without a link.
                        if (!hasAdvance)
                            issues.Add(new("warning", "import_advance_not_found",
                                $"Doklad {doc.Number}: preddavková faktúra {p.Number ?? p.AdvanceRecordId} zápočtu nie je v súbore ani v databáze – zápočet sa zaúčtuje z účtu {p.MoneyAccount} bez väzby.",
                                p.LineNo, doc.Number));
                        await svc.AddPaymentAsync(doc, new PaymentInput(date, p.Amount, PaymentMethod.Offset, null, null),
                            bankStatementNumber: p.Number, moneyAccountOverride: p.MoneyAccount);
                    }
                    else if (p.Source == EudPaymentSource.OffsetInternal)
                    {
                        // This branch receives internal offsets that failed the pairing checks
                        // above; the money account falls back from the payment's counter account
                        // to the document's.
                        issues.Add(new("warning", "import_offset_unpaired",
                            $"Doklad {doc.Number}: zápočet {p.Number} nemá v súbore protistranu – úhrada Zápočet sa zaúčtuje len na tomto doklade ({p.CounterAccount ?? doc.CounterAccount ?? "311"}).",
                            p.LineNo, doc.Number));
                        await svc.AddPaymentAsync(doc, new PaymentInput(date, p.Amount, PaymentMethod.Offset, null, null),
                            bankStatementNumber: p.Number, moneyAccountOverride: p.CounterAccount ?? doc.CounterAccount);
                    }
                    else
                    {
                        await svc.AddPaymentAsync(doc, new PaymentInput(date, p.Amount, p.Method, null, null),
                            bankStatementNumber: p.Number, moneyAccountOverride: p.MoneyAccount);
                    }
                    count++;
                }
                catch (ApiException ex)
                {
                    // A failed payment is reported with its amount in invariant "0.00" form, and
                    // the loop continues with the next entry.
                    issues.Add(new("warning", "import_payment_skipped",
                        $"Doklad {doc.Number}: úhrada {p.Amount.ToString("0.00", CultureInfo.InvariantCulture)} z {date:d. M. yyyy} sa nezaúčtovala: {ex.Detail ?? ex.Title} Doplňte ju ručne.",
                        p.LineNo, doc.Number));
                }
            }
            // Bez zaúčtovania dokladov sa úhrady len zaevidujú.
            if (!options.PostDocuments)
            {
                // When documents are not posted, a non-proforma document with at least one
                // recordable payment gets this note even if some of those payments failed.
                if (pd.Plan.Payments.Any(x => x.Source is not EudPaymentSource.SkippedDuplicate and not EudPaymentSource.Unknown)
                    && !pd.Plan.IsProforma)
                    issues.Add(new("info", "import_payment_deferred",
                        $"Doklad {doc.Number}: úhrady sú zaevidované, zaúčtujú sa pri zaúčtovaní dokladu z predvolených účtov predpisu.",
                        pd.Plan.LineNo, doc.Number));
            }
        }
        return count;
    }

    /// <summary>Posunie číselný rad dokladov za najvyššie importované číslo, ktoré zodpovedá
    /// formátu radu; čísla mimo formátu sa len nahlásia.</summary>
    private static async Task BumpNumberSeriesAsync(
        AppDbContext db, List<PreparedDocument> order, List<ImportIssue> issues)
    {
        // Documents are grouped by type and issue year, because a series is looked up per type and
        // year.
        foreach (var g in order.GroupBy(p => (p.Document.Type, p.Document.IssueDate.Year)))
        {
            // When several series match, a default series wins, then an active one, then the
            // lowest code.
            var series = await db.NumberSeries
                .Where(s => s.DocumentType == g.Key.Type && s.Year == g.Key.Year)
                .OrderByDescending(s => s.IsDefault).ThenByDescending(s => s.IsActive).ThenBy(s => s.Code)
                .FirstOrDefaultAsync();
            if (series is null) continue;
            var off = new List<string>();
            var maxUsed = 0;
            foreach (var m in g)
            {
                var n = m.Document.Number;
                var trailing = TrailingNumber(n);
                // A number counts toward the series only if rendering the series format with its
                // trailing number and the document's month reproduces exactly the same string; any
                // other number is listed as off-format.
                if (trailing is null || NumberSeries.Render(series.Format, series.Prefix, g.Key.Year,
                        m.Document.IssueDate.Month, trailing.Value) != n)
                    off.Add(n);
                else
                    maxUsed = Math.Max(maxUsed, trailing.Value);
            }
            // The series only moves forward: with NextNumber 10, a highest used number of 12 sets
            // it to 13, while 8 leaves it unchanged.
            if (maxUsed >= series.NextNumber)
            {
                series.NextNumber = maxUsed + 1;
                series.Version++;
            }
            // The note lists up to five off-format numbers with an ellipsis after them, and shows
            // the prefix when the series code is empty.
            if (off.Count > 0)
                issues.Add(new("info", "import_number_series",
                    $"Čísla dokladov {string.Join(", ", off.Take(5))}" +
                    (off.Count > 5 ? " …" : "") +
                    $" nezodpovedajú formátu radu {(series.Code == "" ? series.Prefix : series.Code)}/{g.Key.Year} ({series.Format}) – rad sa neposunul, ďalšie natívne číslo s nimi nekoliduje."));
        }
    }

    /// <summary>Číslice na konci čísla dokladu ako číslo; <c>null</c>, ak tam nie sú
    /// alebo ich je viac ako deväť.</summary>
    private static int? TrailingNumber(string number)
    {
        // Scans back over the digits at the end: "FA2024/0042" yields 42, "ABC" yields null, and
        // more than nine digits also yield null so that int.Parse stays in range.
        var end = number.Length;
        var start = end;
        while (start > 0 && char.IsDigit(number[start - 1])) start--;
        return start == end || end - start > 9 ? null
            : int.Parse(number.AsSpan(start, end - start), CultureInfo.InvariantCulture);
    }

    /// <summary>Auditný záznam importu so zdrojovým súborom, jeho odtlačkom a počtami.</summary>
    public static AuditEntry? Audit(AppDbContext db, Guid companyId, string fileName, string sha256,
        IReadOnlyDictionary<string, int> counts, int warnings)
    {
        var inv = CultureInfo.InvariantCulture;
        // The fields hold the source file name, its SHA-256, each count under its label and the
        // warning count.
        var fields = new Dictionary<string, string> { ["Zdroj"] = fileName, ["SHA-256"] = sha256 };
        foreach (var (key, value) in counts)
            fields[CountLabel(key)] = value.ToString(inv);
        fields["Upozornenia"] = warnings.ToString(inv);
        // Each import gets a fresh version-7 Guid as its entity id, and the returned entry may be
        // null.
        var entry = db.Audit("Import", "TextImport", Guid.CreateVersion7().ToString(),
            "Import textového exportu EUD – " + fileName, fields, companyId);
        if (entry is not null)
            entry.Changes = JsonSerializer.Serialize(
                fields.ToDictionary(kv => kv.Key, kv => new string?[] { null, kv.Value }));
        return entry;
    }

    /// <summary>
    /// Maps count keys to the labels used in the audit fields; an unknown key is used unchanged.
    /// </summary>
    private static string CountLabel(string key) => key switch
    {
        "Documents" => "Doklady",
        "Posted" => "Zaúčtované",
        "Payments" => "Úhrady",
        "Partners" => "Partneri",
        "Accounts" => "Účty",
        "Skipped" => "Preskočené",
        _ => key,
    };
}
