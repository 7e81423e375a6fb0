// Automatic BANK RECONCILIATION: movements downloaded from a bank feed provider
// (IBankFeedSource) are written into synthetic bank statements — one per bank account,
// day and source — and go through the same matching and posting pipeline a manual
// statement import uses.
//
// Design decisions:
//   * duplicates are prevented on a STABLE external id (ExternalId): a re-run finds the
//     existing line and reconciles it instead of adding a second one;
//   * a movement on a posted statement or a posted line is never rebooked: a changed
//     amount, date or document match is reported in the messages;
//   * a movement whose line was stored without an external id (an earlier manual import of
//     the same account and day) is adopted in place when amount and reference agree, and
//     the balances of the feed's statements are rebuilt from the earliest changed day;
//   * automatic matching covers unmatched lines only; card processor payouts and lines the
//     feed marks as ignored are kept out of it, and a document is claimed by at most one line;
//   * with auto-posting every line is posted in its own transaction, and a line whose
//     document is already paid is left unposted for the operator.
//
// Logs carry the source name, counts, statement numbers and masked IBANs, never an amount
// or a counterparty name.
using System.Security.Cryptography;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Bank.Feed;

public sealed partial class BankFeedImporter(AppDbContext db, DocumentService docs, Guid companyId, ILogger log)
{
    private const int Chunk = 500;
    private const int MaxPostErrors = 10;

    // ExternalId holds at most 64 characters. A longer id becomes its first 40 characters
    // and a hash of the whole value, a pure function of the source value.
    //
    // Idempotent: a value ≤ 64 is returned unchanged, and Key(Key(x)) == Key(x), so the ids
    // already stored are recognised on the next run.
    public const int ExternalIdMaxLength = 64;

    public static string Key(string externalId)
    {
        // Trimmed before the length check, so ids that differ only in surrounding whitespace give
        // the same key.
        var key = externalId.Trim();
        if (key.Length <= ExternalIdMaxLength) return key;
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))).ToLowerInvariant();
        // 40 characters, "~" and 23 hex digits make exactly 64, so a second call returns the key
        // unchanged.
        return key[..40] + "~" + hash[..23];
    }

    public async Task<BankFeedImportResult> ImportAsync(
        IBankFeedSource source, DateOnly from, bool autoPost, CancellationToken ct)
    {
        // Fetch everything BEFORE any write: a movement that arrives during the run is
        // picked up on the next one.
        var remote = await source.ListAsync(from, ct);
        // Movements before from, or without an id or IBAN, are dropped. When two source ids reduce
        // to the same key, only the first movement is kept.
        var lines = remote
            .Where(l => l.Date >= from && !string.IsNullOrWhiteSpace(l.ExternalId)
                     && !string.IsNullOrWhiteSpace(l.AccountIban))
            .Select(l => l with
            {
                ExternalId = Key(l.ExternalId),
                AccountIban = Iban(l.AccountIban),
                Currency = string.IsNullOrWhiteSpace(l.Currency) ? "EUR" : l.Currency.Trim().ToUpperInvariant()
            })
            .GroupBy(l => l.ExternalId)
            .Select(g => g.First())
            .ToList();

        var errors = new List<string>();
        var messages = new List<string>();
        if (lines.Count == 0)
            return new BankFeedImportResult(0, 0, 0, 0, 0, errors, messages, 0);

        log.LogInformation("bank feed {Source}: company {Company} – {Count} movements since {From}",
            source.Name, companyId, lines.Count, from);

        // One bank account per observed IBAN — the movements carry the account they belong
        // to. Created on the first import (IsDefault when the company has none).
        var accounts = new Dictionary<string, Guid>();
        foreach (var group in lines.GroupBy(l => l.AccountIban))
        {
            try
            {
                accounts[group.Key] = await EnsureAccountAsync(
                    group.Key, group.First().Currency, ct);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                errors.Add($"{source.Name} – účet {group.Key}: {Msg(ex)}");
                // Pending changes of the failed account are discarded. Its movements are then
                // skipped, because the IBAN never enters accounts.
                db.ChangeTracker.Clear();
            }
        }

        var ctx = await BankEndpoints.AutoMatchContext.LoadAsync(db);

        // Documents already matched by any bank line stay claimed, so a document is
        // matched at most once.
        var state = new RunState(ctx,
            (await db.BankLines.Where(l => l.MatchedDocumentId != null)
                .Select(l => l.MatchedDocumentId!.Value).ToListAsync(ct))
            .ToHashSet());

        var touched = new HashSet<Guid>();
        var rechainFrom = new Dictionary<Guid, DateOnly>();
        // Days go in date order, so the previous day's statement is already saved when a new
        // statement takes its opening balance from the last closing.
        foreach (var dayGroup in lines.Where(l => accounts.ContainsKey(l.AccountIban))
                     .GroupBy(l => (acc: accounts[l.AccountIban], day: l.Date))
                     .OrderBy(g => g.Key.day).ThenBy(g => g.Key.acc))
        {
            try
            {
                var dayStatementIds = new HashSet<Guid>();
                var imported = await ImportDayAsync(
                    source, dayGroup.Key.acc, dayGroup.Key.day, dayGroup.ToList(), dayStatementIds, messages, state, ct);
                // Saved per day, so a failure only discards that day's changes. Touched ids are
                // added only after a successful save.
                await db.SaveChangesAsync(ct);
                touched.UnionWith(dayStatementIds);
                if (imported)
                {
                    // A reconciled or adopted line can sit on a statement dated before the
                    // movement day. The rechain starts at the earliest of those statement dates
                    // and the day itself.
                    var since = (await db.BankStatements.Where(s => dayStatementIds.Contains(s.Id))
                        .Select(s => s.StatementDate).ToListAsync(ct)).Append(dayGroup.Key.day).Min();
                    if (!rechainFrom.TryGetValue(dayGroup.Key.acc, out var earliest) || since < earliest)
                        rechainFrom[dayGroup.Key.acc] = since;
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                log.LogWarning(ex, "bank feed {Source}: company {Company} day {Day} failed",
                    source.Name, companyId, dayGroup.Key.day);
                errors.Add($"{source.Name} {dayGroup.Key.day:d. M. yyyy}: {Msg(ex)}");
                // Discards every pending change of the failed day, including entities loaded for
                // it.
                db.ChangeTracker.Clear();
            }
        }

        // The balance chain is rebuilt from the earliest day that changed through every
        // statement after it.
        foreach (var (id, day) in rechainFrom)
        {
            try
            {
                await RechainAsync(source, id, day, messages, ct);
                await db.SaveChangesAsync(ct);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                errors.Add($"{source.Name} – zostatky výpisov: {Msg(ex)}");
                db.ChangeTracker.Clear();
            }
        }

        var posted = 0;
        if (autoPost)
        {
            var partialCount = 0;
            var partialLines = 0;
            var postErrors = 0;
            var paidDocumentLines = new List<string>();
            foreach (var id in touched)
            {
                var st = await db.BankStatements.AsNoTracking()
                    .Include(s => s.Lines)
                    .FirstOrDefaultAsync(s => s.Id == id, ct);
                if (st is null || st.Status == BankStatementStatus.Posted || st.Lines.Count == 0)
                    continue;
                // Only unposted lines with a document or a counter account are posted, in line
                // order.
                var linesToPost = st.Lines.Where(l => l.Status != BankLineStatus.Posted
                    && (l.MatchedDocumentId != null || l.AccountNumber != null))
                    .OrderBy(l => l.LineNo).ToList();
                if (linesToPost.Count == 0) continue;
                var partiallyDone = 0;
                var done = false;
                foreach (var line in linesToPost)
                {
                    // A line matched to a document that is already paid is left unposted:
                    // posting it would pay the document twice. It stays on the bank line
                    // for the operator.
                    var lineDoc = line.MatchedDocumentId is { } docId
                        ? await db.Documents.AsNoTracking()
                            .Where(d => d.Id == docId)
                            .Select(d => new { d.Number, d.TotalGross, d.PaidAmount })
                            .FirstOrDefaultAsync(ct)
                        : null;
                    if (lineDoc is not null
                        && lineDoc.TotalGross - lineDoc.PaidAmount <= 0.004m)
                    {
                        paidDocumentLines.Add($"{st.Number} r. {line.LineNo} ({lineDoc.Number})");
                        continue;
                    }
                    try
                    {
                        // One bank line is one posting: its journal voucher and its
                        // settlement commit together.
                        var postMessages = new List<string>();
                        // If posting throws, the transaction is disposed without a commit, so the
                        // voucher and settlement of that line roll back together.
                        await using var tx = await db.Database.BeginTransactionAsync(ct);
                        var afterPost = await BankEndpoints.PostAsync(
                            db, docs, st.Id, postMessages, onlyLine: line.Id);
                        await tx.CommitAsync(ct);
                        if (afterPost.Lines.Any(l => l.Id == line.Id
                            && l.Status == BankLineStatus.Posted))
                            partiallyDone++;
                        // Overwritten after every successful line, so after a later failure it
                        // keeps the status seen at the last success.
                        done = afterPost.Status == BankStatementStatus.Posted;
                        messages.AddRange(postMessages.Select(w => $"Výpis {st.Number} – {w}"));
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        log.LogWarning(ex, "bank feed {Source}: posting statement {Number} line {Line} failed",
                            source.Name, st.Number, line.LineNo);
                        // A failure early in a large statement usually rejects every remaining
                        // line too; one error per line would crowd the messages out.
                        if (++postErrors <= MaxPostErrors)
                            errors.Add($"Výpis {st.Number} r. {line.LineNo}: {Msg(ex)}");
                        // Drops the rolled-back entities so they are not saved along with the next
                        // line's posting.
                        db.ChangeTracker.Clear();
                    }
                }
                // A fully posted statement counts as posted. Otherwise, a statement with some
                // lines posted counts as partial.
                if (done) posted++;
                else if (partiallyDone > 0)
                {
                    partialCount++;
                    partialLines += partiallyDone;
                }
            }
            // Failures beyond the first ten are reported as a single count.
            if (postErrors > MaxPostErrors)
                errors.Add($"Nezaúčtovalo sa ďalších {postErrors - MaxPostErrors} riadkov výpisov – "
                    + "príčinu ukáže „Zaúčtovať výpis“ v knihe účtov v banke");
            // Lines matched to an already paid document stay unposted and are dealt with
            // by hand.
            if (paidDocumentLines.Count > 0)
            {
                // At most five lines are listed, and "…" marks that more follow.
                messages.Add($"Riadky spárované s dokladom, ktorý je už uhradený, ostávajú nezaúčtované ({paidDocumentLines.Count}): " +
                             $"{string.Join(", ", paidDocumentLines.Take(5))}{(paidDocumentLines.Count > 5 ? ", …" : "")} – rozhodnite v knihe účtov v banke (preplatok alebo iný doklad)");
            }
            if (partialCount > 0)
                // Counted per statement, rather than one message per line.
                messages.Add($"Čiastočne zaúčtované výpisy: {partialCount} ({partialLines} riadkov zaúčtovaných, " +
                             "ostatné riadky čakajú na dorovnanie)");
        }

        // Counts only this run's movements on the touched statements.
        var (total, matched) = await CountAsync(touched,
            lines.Select(l => l.ExternalId).ToHashSet(StringComparer.Ordinal), ct);
        return new BankFeedImportResult(touched.Count, total, matched,
            total - matched, posted, errors, messages, state.Adopted);
    }

    // The bank account with this IBAN; otherwise an active placeholder without an IBAN in
    // the same currency is adopted (the default one first); otherwise a new account with
    // the next free 221.xxx number and its ledger account is created.
    private async Task<Guid> EnsureAccountAsync(string iban, string currency, CancellationToken ct)
    {
        var known = await db.BankAccounts.FirstOrDefaultAsync(a => a.Iban == iban, ct);
        if (known is not null) return known.Id;

        var accounts = await db.BankAccounts.ToListAsync(ct);

        // A placeholder is adopted ONLY when its currency matches the feed's: the import must
        // not silently retarget an existing placeholder to a different currency's account.
        var placeholder = accounts
            .Where(a => a.IsActive && string.IsNullOrWhiteSpace(a.Iban) && a.Currency == currency)
            .OrderByDescending(a => a.IsDefault)
            .ThenBy(a => a.SequenceNo)
            .FirstOrDefault();
        if (placeholder is not null)
        {
            placeholder.Iban = iban;
            SkBanks.FillFromIban(placeholder);
            await db.SaveChangesAsync(ct);
            log.LogInformation("bank feed: company {Company} – bank account {BankAccount} adopted IBAN {Iban}",
                companyId, placeholder.Id, LogMask.Iban(iban));
            return placeholder.Id;
        }

        var taken = accounts.Select(a => a.AccountNumber).ToHashSet(StringComparer.Ordinal);
        var number = "221.000";
        // Takes the first free number: 221.000, then 221.001 and so on. For example, with 221.000
        // and 221.001 taken, the result is 221.002.
        for (var i = 1; taken.Contains(number); i++) number = $"221.{i:000}";

        var acc = new BankAccount
        {
            CompanyId = companyId,
            Name = "Účet " + Pretty(iban),
            Iban = iban,
            Currency = currency,
            AccountNumber = number,
            IsDefault = accounts.Count == 0 || accounts.All(a => !a.IsDefault),
            SequenceNo = (accounts.Count == 0 ? 0 : accounts.Max(a => a.SequenceNo)) + 1
        };
        SkBanks.FillFromIban(acc);
        db.BankAccounts.Add(acc);
        // An existing ledger account with that number is reused, not duplicated.
        if (!await db.Accounts.AnyAsync(a => a.Number == number, ct))
            db.Accounts.Add(Seed.ApplyAccountDefaults(new Account
            {
                CompanyId = companyId,
                Number = number,
                Name = "Bankové účty – " + Pretty(iban),
                Type = AccountType.Asset,
                IsAnalytic = true
            }));
        // Saved at once, so a ChangeTracker.Clear after a failed day cannot drop the new account
        // or its ledger account.
        await db.SaveChangesAsync(ct);
        log.LogInformation("bank feed: company {Company} – bank account {Iban} ({Currency}) created as {Number}",
            companyId, LogMask.Iban(iban), currency, number);
        return acc.Id;
    }

    // One day's movements of one account: known lines are reconciled, lines stored without
    // an external id are adopted, the rest is added to the source's statement of that day.
    // Returns whether anything changed.
    private async Task<bool> ImportDayAsync(
        IBankFeedSource source, Guid accountId, DateOnly day, List<BankFeedLine> lines,
        HashSet<Guid> touched, List<string> messages, RunState state, CancellationToken ct)
    {
        var acc = await db.BankAccounts.FirstAsync(a => a.Id == accountId, ct);
        var known = await KnownLinesAsync(lines.Select(l => l.ExternalId).ToList(), ct);
        var statements = await StatementsAsync(known.Select(l => l.BankStatementId).Distinct().ToList(), ct);
        var docsByKey = await DocumentsAsync(
            lines.Select(l => l.MatchedDocumentImportKey).OfType<string>().Distinct().ToList(), ct);
        // External ids are unique here because the lines were grouped by ExternalId on import. A
        // duplicate would make ToDictionary throw.
        var byExternal = lines.ToDictionary(l => l.ExternalId, StringComparer.Ordinal);

        var changed = false;
        var fresh = new List<BankFeedLine>();
        foreach (var fl in lines)
        {
            var line = known.FirstOrDefault(k => k.ExternalId == fl.ExternalId);
            if (line is null)
            {
                fresh.Add(fl);
                continue;
            }
            var st = statements[line.BankStatementId];
            touched.Add(st.Id);
            changed |= await ReconcileAsync(source, acc, st, line, fl, docsByKey, state, messages);
        }

        // A movement already imported by hand (a line of the same account and day without an
        // external id, with the same amount and reference) is adopted instead of duplicated.
        if (fresh.Count > 0)
        {
            // Matched on the line date, not the statement date, across every statement of this
            // account, posted ones included.
            var orphans = await db.BankLines
                .Where(l => l.ExternalId == null && l.Date == day
                    && db.BankStatements.Any(s => s.Id == l.BankStatementId && s.BankAccountId == acc.Id))
                .ToListAsync(ct);
            if (orphans.Count > 0)
            {
                var more = await StatementsAsync(orphans.Select(c => c.BankStatementId).Distinct()
                    .Where(id => !statements.ContainsKey(id)).ToList(), ct);
                foreach (var pair in more)
                    statements[pair.Key] = pair.Value;

                foreach (var fl in fresh.ToList())
                {
                    // Each orphan is adopted at most once, because it is removed on a match. The
                    // loop iterates over a copy, so fresh can shrink during it.
                    var line = orphans.FirstOrDefault(c => c.Amount == Money.R2(fl.Amount) && SameReference(c, fl));
                    if (line is null) continue;
                    orphans.Remove(line);
                    fresh.Remove(fl);
                    // With the external id stored, the next run finds this line through
                    // KnownLinesAsync instead of adopting it again.
                    line.ExternalId = fl.ExternalId;
                    var st = statements[line.BankStatementId];
                    touched.Add(st.Id);
                    state.Adopted++;
                    log.LogInformation("bank feed {Source}: movement {ExternalId} adopted existing line {Statement} r. {Line}",
                        source.Name, fl.ExternalId, st.Number, line.LineNo);
                    changed |= await ReconcileAsync(source, acc, st, line, fl, docsByKey, state, messages);
                }
            }
        }

        if (fresh.Count > 0)
        {
            // The source's unposted statement of that day takes the new lines; when every
            // one of them is posted, a new one continues their number.
            var sameDay = await db.BankStatements.Include(s => s.Lines)
                .Where(s => s.BankAccountId == acc.Id && s.StatementDate == day && s.SourceFileName == source.Name)
                .OrderBy(s => s.Number)
                .ToListAsync(ct);
            var st = sameDay.FirstOrDefault(s => s.Status != BankStatementStatus.Posted);
            if (st is null)
            {
                await docs.EnsureOpenPeriodAsync(day);
                var number = sameDay.Count == 0
                    ? await BankEndpoints.NextNumber(db, acc.Id, day)
                    : $"{sameDay[0].Number}/{sameDay.Count + 1}";
                st = new BankStatement
                {
                    CompanyId = companyId,
                    BankAccountId = acc.Id,
                    StatementDate = day,
                    Number = number,
                    SourceFileName = source.Name,
                    OpeningBalance = await BankEndpoints.LastClosing(db, acc, day)
                };
                db.BankStatements.Add(st);
            }
            // Registered so that the balance and auto-match loop below also covers this statement.
            statements[st.Id] = st;
            // Lines continue at the next free number of the statement.
            var next = st.Lines.Count == 0 ? 1 : st.Lines.Max(l => l.LineNo) + 1;
            // Ordered by external id, so line numbers are assigned in the same order whatever
            // order the feed delivers.
            foreach (var fl in fresh.OrderBy(l => l.ExternalId, StringComparer.Ordinal))
            {
                var line = new BankLine
                {
                    BankStatementId = st.Id,
                    LineNo = next++,
                    Date = fl.Date,
                    Amount = Money.R2(fl.Amount),
                    ExternalId = fl.ExternalId,
                    CounterpartyName = N(fl.CounterpartyName),
                    CounterpartyIban = N(fl.CounterpartyIban)?.Replace(" ", "").ToUpperInvariant(),
                    VariableSymbol = N(fl.VariableSymbol),
                    SpecificSymbol = N(fl.SpecificSymbol),
                    Message = N(fl.Message)
                };
                await BankLineRates.ApplyAsync(db, acc, line);
                if (fl.MatchedDocumentImportKey is { } key && docsByKey.TryGetValue(key, out var doc))
                    ApplyFeedMatch(line, doc, source, state);
                st.Lines.Add(line);
            }
            touched.Add(st.Id);
            changed = true;
        }

        // The source's unposted statements get their closing balance recomputed, and those
        // with unmatched lines go through the automatic match and the bank rules. Lines the
        // feed marks as ignored and card processor payouts stay out of the automatic match.
        foreach (var statement in statements.Values.Where(s => s.Status != BankStatementStatus.Posted))
        {
            // Only the source's own statements get a recomputed balance. Adopting a line on a
            // manually imported statement leaves that statement's balances as they are.
            if (statement.SourceFileName == source.Name)
                statement.ClosingBalance = Money.R2(statement.OpeningBalance + statement.Lines.Sum(l => l.Amount));
            // Skipped when every line already has a status or a counter account.
            if (!statement.Lines.Any(l => l.Status == BankLineStatus.Unmatched && l.AccountNumber == null))
                continue;
            var candidates = statement.Lines
                .Where(l => (l.ExternalId == null || !byExternal.TryGetValue(l.ExternalId, out var fl) || !fl.Ignored)
                            && !IsCardPayout(l))
                .ToList();
            // A detached statement holding only the candidate lines. The lines are the same
            // tracked objects, so matches made on the scope land on the real lines, while excluded
            // lines are never offered.
            var scope = candidates.Count != statement.Lines.Count
                ? new BankStatement { BankAccountId = statement.BankAccountId, Lines = candidates }
                : statement;
            // The claimed-document set is shared across all statements of the run, so a document
            // matched here is not matched again on another statement.
            BankEndpoints.AutoMatch(scope, state.Ctx, state.Used);
            await BankRules.ApplyAsync(db, statement);
        }
        return changed;
    }

    // An incoming card processor payout: one sum for many sales, never a single document.
    public static bool IsCardPayout(BankLine line) =>
        line.Amount > 0
        && (SearchText.Normalize(line.CounterpartyName).Contains("stripe", StringComparison.Ordinal)
            || SearchText.Normalize(line.Message).Contains("stripe", StringComparison.Ordinal));

    // The operator's decision on a posted statement or line stands: a later change of the
    // movement or of its document match is reported, not rebooked. Otherwise a changed amount
    // or date is applied, and the feed's document match replaces a match the feed made itself
    // or fills an unclaimed line. Returns whether the line changed.
    private async Task<bool> ReconcileAsync(
        IBankFeedSource source, BankAccount acc, BankStatement st, BankLine line,
        BankFeedLine fl, Dictionary<string, MatchedDoc> docsByKey, RunState state, List<string> messages)
    {
        var doc = fl.MatchedDocumentImportKey is { } key && docsByKey.TryGetValue(key, out var found)
            ? found
            : null;
        var amount = Money.R2(fl.Amount);
        var label = $"Výpis {st.Number} r. {line.LineNo} ({line.Date:d. M. yyyy}, {line.Amount:0.00} {acc.Currency})";
        var current = line.MatchedDocumentNumber
            ?? (line.AccountNumber != null ? "protiúčtom " + line.AccountNumber : "bez dokladu");
        if (st.Status == BankStatementStatus.Posted || line.Status == BankLineStatus.Posted)
        {
            if (doc is not null && line.MatchedDocumentId != doc.Id)
                messages.Add($"{label} je zaúčtovaný s {current}, {source.Name} ho medzitým spároval s {doc.Number} – nemení sa");
            else if (doc is null && line.MatchedBy == source.Name && line.MatchedDocumentId is not null)
                messages.Add($"{label} je zaúčtovaný s {current}, {source.Name} párovanie zrušil – nemení sa");
            // Compared against the amount after rounding to cents, so a difference below half a
            // cent is not reported.
            if (line.Amount != amount || line.Date != fl.Date)
                messages.Add($"{label} je zaúčtovaný, {source.Name} má teraz {amount:0.00} {acc.Currency} " +
                             $"k {fl.Date:d. M. yyyy} – nemení sa");
            return false;
        }

        var changed = false;
        if (line.Amount != amount || line.Date != fl.Date)
        {
            messages.Add($"{label}: {source.Name} zmenil pohyb na {amount:0.00} {acc.Currency} " +
                         $"k {fl.Date:d. M. yyyy} – riadok upravený");
            line.Amount = amount;
            line.Date = fl.Date;
            // The amount or date changed, so the line's rates are applied again.
            await BankLineRates.ApplyAsync(db, acc, line);
            changed = true;
        }
        // A line nobody has claimed yet: no document, no counter account, no rule.
        var unclaimed = line.MatchedDocumentId == null && line.AccountNumber == null && line.RuleId == null;
        // The match was made by this same source, so the feed may replace or drop it.
        var byFeed = line.MatchedBy == source.Name;
        if (doc is not null)
        {
            // The same document is already matched, so only an amount or date change counts.
            if (line.MatchedDocumentId == doc.Id) return changed;
            if (unclaimed || byFeed)
            {
                ApplyFeedMatch(line, doc, source, state);
                return true;
            }
            messages.Add($"{label}: {source.Name} páruje na doklad {doc.Number}, ponechaný ručný stav ({current})");
        }
        else if (byFeed && line.MatchedDocumentId is not null)
        {
            // The feed dropped the match it made itself: the line is open for matching again.
            messages.Add($"{label}: {source.Name} zrušil párovanie s {current} – riadok je znova na dorovnanie");
            line.MatchedDocumentId = null;
            line.MatchedDocumentNumber = null;
            line.MatchedBy = null;
            line.Status = BankLineStatus.Unmatched;
            changed = true;
        }
        return changed;
    }

    // Matches the line to the feed's document and claims the document for this run.
    private static void ApplyFeedMatch(BankLine line, MatchedDoc doc, IBankFeedSource source, RunState state)
    {
        line.MatchedDocumentId = doc.Id;
        line.MatchedDocumentNumber = doc.Number;
        line.Status = BankLineStatus.Matched;
        line.MatchedBy = source.Name;
        // A counter account or rule placement does not outlive the document match.
        line.AccountNumber = null;
        line.RuleId = null;
        line.RuleName = null;
        line.Text = null;
        line.PartnerId = null;
        // Claimed so the automatic match does not give this document to another line.
        state.Used.Add(doc.Id);
    }

    // Same movement when the variable symbols (without leading zeros) or the counterparty
    // IBANs agree; a transfer carrying neither is recognised by its message.
    private static bool SameReference(BankLine c, BankFeedLine fl)
    {
        // Leading zeros are ignored: "0012345" and "12345" agree.
        var vs = N(fl.VariableSymbol)?.TrimStart('0');
        var lineVs = N(c.VariableSymbol)?.TrimStart('0');
        if (!string.IsNullOrEmpty(vs) && vs == lineVs) return true;
        var iban = Iban(fl.CounterpartyIban ?? "");
        var lineIban = Iban(c.CounterpartyIban ?? "");
        if (iban.Length > 0 && iban == lineIban) return true;
        // The message is compared only when neither side has a variable symbol or an IBAN. Empty
        // messages never match.
        if (string.IsNullOrEmpty(vs) && string.IsNullOrEmpty(lineVs)
            && iban.Length == 0 && lineIban.Length == 0)
        {
            var message = SearchText.Normalize(fl.Message);
            return message.Length > 0 && message == SearchText.Normalize(c.Message);
        }
        return false;
    }

    // Lines already stored under these external ids, looked up in chunks.
    private async Task<List<BankLine>> KnownLinesAsync(List<string> externalIds, CancellationToken ct)
    {
        var found = new List<BankLine>();
        foreach (var ids in externalIds.Chunk(Chunk))
            found.AddRange(await db.BankLines
                .Where(l => l.ExternalId != null && ids.Contains(l.ExternalId))
                .ToListAsync(ct));
        return found;
    }

    // Statements with their lines, loaded in chunks and keyed by id.
    private async Task<Dictionary<Guid, BankStatement>> StatementsAsync(
        List<Guid> ids, CancellationToken ct)
    {
        var result = new Dictionary<Guid, BankStatement>();
        foreach (var chunk in ids.Distinct().Chunk(Chunk))
        {
            var part = await db.BankStatements.Where(s => chunk.Contains(s.Id))
                .Include(s => s.Lines)
                .ToListAsync(ct);
            foreach (var s in part) result[s.Id] = s;
        }
        return result;
    }

    // Opening and closing balances of the source's unposted statements of the account from
    // the given day on, continuing the chain; a posted statement whose opening balance no
    // longer fits is reported.
    private async Task RechainAsync(
        IBankFeedSource source, Guid accountId, DateOnly since, List<string> messages, CancellationToken ct)
    {
        var acc = await db.BankAccounts.FirstAsync(a => a.Id == accountId, ct);
        var statements = await db.BankStatements.Include(s => s.Lines)
            .Where(s => s.BankAccountId == accountId && s.StatementDate >= since)
            .ToListAsync(ct);
        // The chain starts from the last closing balance before since.
        var balance = await BankEndpoints.LastClosing(db, acc, since.AddDays(-1));
        foreach (var statement in statements.OrderBy(s => s.StatementDate).ThenBy(s => s.Number, StringComparer.Ordinal))
        {
            if (statement.Status != BankStatementStatus.Posted && statement.SourceFileName == source.Name)
            {
                statement.OpeningBalance = balance;
                statement.ClosingBalance = Money.R2(balance + statement.Lines.Sum(l => l.Amount));
            }
            else if (statement.Status == BankStatementStatus.Posted && statement.OpeningBalance != balance)
            {
                // Reports the stored opening balance minus the chained one. For example, a stored
                // 1000.00 against a chained 950.00 gives 50.00.
                messages.Add($"Výpis {statement.Number} ({statement.StatementDate:d. M. yyyy}): otvárací stav nesedí o " +
                             $"{statement.OpeningBalance - balance:0.00} {acc.Currency} – doplniť ručne");
            }
            // Every statement's closing balance carries the chain on, so posted and other-source
            // statements pass it through unchanged.
            balance = statement.ClosingBalance;
        }
    }

    private sealed record MatchedDoc(Guid Id, string Number);

    private sealed class RunState(BankEndpoints.AutoMatchContext ctx, HashSet<Guid> used)
    {
        public BankEndpoints.AutoMatchContext Ctx { get; } = ctx;
        public HashSet<Guid> Used { get; } = used;
        public int Adopted { get; set; }
    }

    private static string Iban(string iban) => iban.Replace(" ", "").ToUpperInvariant();
    private static string Pretty(string iban) =>
        string.Join(" ", Enumerable.Range(0, (iban.Length + 3) / 4)
            .Select(i => iban.Substring(i * 4, Math.Min(4, iban.Length - i * 4))));
    /// <summary>
    /// Blank becomes null, anything else is trimmed.
    /// </summary>
    private static string? N(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
    private static string Msg(Exception ex) => ex is ApiException a ? $"{a.Title}: {a.Detail}" : ex.Message;
}
