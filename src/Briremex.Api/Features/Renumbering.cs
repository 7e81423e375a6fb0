/*
 * Renumbers the documents of one number series for one year. RenumberAsync validates the input and
 * picks the series, then uses the regex from PatternOf to select the series' documents. It refuses
 * to continue if any of them is VAT-locked or has a locked journal entry. It orders the documents
 * and assigns consecutive numbers from FromNumber, restarting each month for monthly series, and
 * rejects new numbers already used elsewhere. A dry run returns only the plan; otherwise the new
 * numbers are copied into linked records and their texts, the series counter is advanced, and
 * everything is saved with one SaveChangesAsync call.
 */
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Výsledok prečíslovania.</summary>
public sealed record RenumberResultDto(bool DryRun, string Series, int DocumentsScanned, int DocumentsChanged,
    List<RenumberChange> Changes, int JournalEntries, int BankLines, int Reminders, int PaymentOrderLines,
    int StockMovements, int OffsetLines, int LinkedDocuments);

/// <summary>Prečíslovanie dokladov v číselnom rade – od zvoleného čísla, v poradí podľa dátumu alebo pôvodného čísla.</summary>
public static class Renumbering
{
    /// <summary>
    /// Without a month this renders month 1, so a monthly template always shows January here.
    /// </summary>
    public static string FormatNumber(NumberSeries s, int n) => FormatNumber(s, n, month: 1);
    /// <summary>Formátuje číslo – {month} dopĺňa podľa mesiaca.</summary>
    public static string FormatNumber(NumberSeries s, int n, int month) => NumberSeries.Render(s.Format, s.Prefix, s.Year, month, n);

    /// <summary>Číselný rad číslujúci doklady MESIAČNE ({month} alebo {m} v šablóne, alebo príznak ResetMonthly).</summary>
    public static bool IsMonthly(NumberSeries s) => s.ResetMonthly || s.Format.Contains("{month}") || s.Format.Contains("{m}");

    /// <summary>Regex rozpoznávajúci doklady tohto radu a vyčítajúci ich poradové číslo (skupina "n").
    /// Text medzi {} tokenmi je fixný prefix/separátor → escape.</summary>
    public static Regex PatternOf(NumberSeries s)
    {
        // The pattern is anchored at both ends, so a document number must match the whole
        // template. For example, "{prefix}{year}{number:0000}" with prefix FA and year 2024 gives
        // ^FA2024(?<n>\d{4,})$.
        var sb = new System.Text.StringBuilder("^");
        var fmt = s.Format;
        int i = 0;
        while (i < fmt.Length)
        {
            // Text before the next '{' is literal; with no '{' left, the rest is escaped and the
            // loop ends.
            int open = fmt.IndexOf('{', i);
            if (open < 0) { sb.Append(Regex.Escape(fmt[i..])); break; }
            sb.Append(Regex.Escape(fmt[i..open]));
            int close = fmt.IndexOf('}', open);
            // A '{' without a closing '}' is kept literally from there to the end.
            if (close < 0) { sb.Append(Regex.Escape(fmt[open..])); break; }
            string token = fmt[(open + 1)..close];
            // For "number:" tokens the minimum digit count is the number of characters after the
            // colon, at least 1, so "number:0000" requires four or more digits.
            sb.Append(token switch
            {
                "prefix" => Regex.Escape(s.Prefix),
                "year" => s.Year.ToString(),
                "yy" => (s.Year % 100).ToString("00"),
                "month" => @"(?<month>\d{2})",         // mesiac na dve číslice
                "m" => @"(?<month>\d{1,2})",           // mesiac na jednu alebo dve číslice
                "number" => @"(?<n>\d+)",
                _ when token.StartsWith("number:", StringComparison.Ordinal) => $@"(?<n>\d{{{Math.Max(1, token.Length - "number:".Length)},}})",
                _ => Regex.Escape(fmt[open..(close + 1)]),  // neznámy token zostane doslovne
            });
            // Scanning continues after the closing brace.
            i = close + 1;
        }
        sb.Append('$');
        return new Regex(sb.ToString(), RegexOptions.CultureInvariant);
    }

    /// <summary>
    /// Keeps only the digits of a number, for example "FA2024/0012" becomes "20240012"; a null
    /// input or one with no digits gives null.
    /// </summary>
    private static string? Digits(string? s) =>
        s == null ? null : new string(s.Where(char.IsDigit).ToArray()) is { Length: > 0 } d ? d : null;

    /// <summary>Nahradí číslo dokladu v texte len ako samostatné slovo – nie ako časť dlhšieho čísla či slova.</summary>
    public static string? ReplaceNumber(string text, string oldNumber, string newNumber) =>
        string.IsNullOrEmpty(text) ? text
            : Regex.Replace(text, @"(?<![\p{L}\p{N}])" + Regex.Escape(oldNumber) + @"(?![\p{L}\p{N}])", newNumber);

    /// <summary>Prepíše číslo dokladu aj v textových stĺpcoch záznamu (popis, kľúč hľadania, texty riadkov) –
    /// inak zostanú po starom v tlači a hľadaní.</summary>
    private static void Retext(JournalEntry e, string oldNumber, string newNumber)
    {
        e.Description = ReplaceNumber(e.Description, oldNumber, newNumber) ?? e.Description;
        // The search key is changed by plain substring replacement of the normalized forms, not by
        // the whole-word rule used for the texts.
        e.SearchKey = e.SearchKey.Replace(SearchText.Normalize(oldNumber), SearchText.Normalize(newNumber));
        foreach (var l in e.Lines) l.Text = ReplaceNumber(l.Text, oldNumber, newNumber);  // Text = string? – retext null-tolerantne
    }

    public static async Task<RenumberResultDto> RenumberAsync(AppDbContext db, RenumberInput input)
    {
        // ── validácia ──
        var errors = new Dictionary<string, string[]>();
        // Both checks run before throwing, so all validation errors are reported together.
        if (input.FromNumber < 1) errors["fromNumber"] = ["Číslo, od ktorého sa prečísluje, musí byť aspoň 1."];
        if (input.Year is < 1990 or > 2100) errors["year"] = ["Neplatný rok."];
        if (errors.Count > 0) throw ApiException.Validation(errors);

        // A given code matches the series Code or, for series with an empty Code, its Prefix.
        var code = string.IsNullOrWhiteSpace(input.SeriesCode) ? null : input.SeriesCode.Trim().ToUpperInvariant();
        // With no code, the default series for the type and year is chosen, with ties broken by
        // Code.
        var s = code != null
            ? await db.NumberSeries.FirstOrDefaultAsync(x => x.DocumentType == input.DocumentType && x.Year == input.Year
                && (x.Code == code || (x.Code == "" && x.Prefix == code)))
            : await db.NumberSeries.Where(x => x.DocumentType == input.DocumentType && x.Year == input.Year)
                .OrderByDescending(x => x.IsDefault).ThenBy(x => x.Code).FirstOrDefaultAsync();
        if (s == null) throw ApiException.NotFound($"Číselný rad {code ?? ""} pre rok {input.Year}");

        var rx = PatternOf(s);
        // Without a year token the regex cannot tell years apart, so documents are also filtered
        // by issue year.
        var hasYear = s.Format.Contains("{year}") || s.Format.Contains("{yy}");
        // All documents of the type are loaded; the full list is used again below to find number
        // clashes outside the series.
        var all = await db.Documents.Where(d => d.Type == input.DocumentType).ToListAsync();
        var docs = all.Where(d => rx.IsMatch(d.Number) && (hasYear || d.IssueDate.Year == input.Year)).ToList();
        if (docs.Count == 0)
            throw ApiException.BadRequest($"V číselnom rade {(s.Code == "" ? s.Prefix : s.Code)} ({input.Year}) nie sú žiadne doklady.");

        var ids = docs.Select(d => d.Id).ToList();
        var locked = docs.Where(d => d.VatLocked).Select(d => d.Number).ToList();

        // uzavreté účtovné obdobie
        var lockedEntries = await db.JournalEntries.Where(e => e.DocumentId != null && ids.Contains(e.DocumentId!.Value) && e.IsLocked)
            .Select(e => e.DocumentNumber ?? "")
            .ToListAsync();
        // Entries without a document number arrive as "" and are dropped here; the list is then
        // deduplicated and sorted for the message.
        locked.AddRange(lockedEntries);
        locked = locked.Where(n => n != "").Distinct().OrderBy(n => n, StringComparer.Ordinal).ToList();
        if (locked.Count > 0)
            throw ApiException.Conflict("Prečíslovanie nie je možné – doklady v uzavretom období: " + string.Join(", ", locked) + ".");

        // Reads the sequence from group "n"; if the value cannot be parsed as int, for example on
        // overflow, the document sorts as 0.
        int Num(Document d) => int.TryParse(rx.Match(d.Number).Groups["n"].Value, out var v) ? v : 0;

        // Any value other than "number", including null, sorts by issue date.
        var sortBy = (input.SortBy ?? "date").Trim().ToLowerInvariant();
        List<Document> ordered = sortBy == "number"
            ? docs.OrderBy(d => Num(d)).ThenBy(d => d.IssueDate).ThenBy(d => d.CreatedAt).ToList()
            : docs.OrderBy(d => d.IssueDate).ThenBy(d => Num(d)).ThenBy(d => d.CreatedAt).ToList();
        var changes = new List<RenumberChange>();
        var map = new Dictionary<Guid, (string Old, string New)>();

        var monthly = IsMonthly(s);
        // Monthly series are always ordered by date so that each month forms one run, which the
        // counter reset below depends on.
        if (monthly) ordered = ordered.OrderBy(d => d.IssueDate).ThenBy(d => Num(d)).ThenBy(d => d.CreatedAt).ToList();   // mesačný rad: poradie podľa dátumu
        int next = input.FromNumber;
        int curMonth = 0;
        foreach (var d in ordered)
        {
            // With FromNumber 1, three January documents get 1, 2 and 3, and the first February
            // document gets 1 again.
            if (monthly && d.IssueDate.Month != curMonth) { curMonth = d.IssueDate.Month; next = input.FromNumber; }   // každý mesiac začína od zvoleného čísla
            var nn = FormatNumber(s, next++, d.IssueDate.Month);
            changes.Add(new RenumberChange(d.Id, d.Number, nn, d.IssueDate));
            // Unchanged documents still appear in changes but not in map, so nothing is written
            // for them.
            if (nn != d.Number) map[d.Id] = (d.Number, nn);
        }
        // Only documents outside the series count as clashes; documents inside it may swap numbers
        // because all of them are rewritten.
        var idSet = ids.ToHashSet();
        var newNumbers = map.Values.Select(v => v.New).ToHashSet(StringComparer.Ordinal);
        var conflict = all.Where(d => !idSet.Contains(d.Id) && newNumbers.Contains(d.Number))
            .Select(d => d.Number).OrderBy(n => n, StringComparer.Ordinal).ToList();
        if (conflict.Count > 0)
            throw ApiException.Conflict("Nové čísla už používajú iné doklady: " + string.Join(", ", conflict.Take(10)) + ".");

        // The linked-record counts are zero here and are filled in after the writes.
        var result = new RenumberResultDto(input.DryRun, s.Code == "" ? s.Prefix : s.Code, docs.Count, map.Count, changes, 0, 0, 0, 0, 0, 0, 0);
        // Returns before any entity is modified.
        if (input.DryRun || map.Count == 0) return result;   // náhľad nemení dáta

        var now = DateTime.UtcNow;
        foreach (var d in docs)
        {
            if (!map.TryGetValue(d.Id, out var m)) continue;
            d.Number = m.New;
            // The variable symbol follows the number only when it equals the digits of the old
            // number.
            if (d.VariableSymbol != null && d.VariableSymbol == Digits(m.Old)) d.VariableSymbol = Digits(m.New);
            // The search key is rebuilt after the number and variable symbol have changed.
            d.SearchKey = SearchText.Key(d.Number, d.PartnerName, d.PartnerIco, d.VariableSymbol, d.OrderNumber, d.ExternalNumber);
            d.UpdatedAt = now;
        }
        // Už existujúce účtovné záznamy sa neprepočítavajú – aktualizujú sa len ich odkazy
        var changedIds = map.Keys.ToList();
        // účtovné záznamy dokladov nesú číslo aj v texte (popis, texty riadkov) – treba ho prepísať
        var entries = await db.JournalEntries.Include(e => e.Lines)
            .Where(e => e.DocumentId != null && changedIds.Contains(e.DocumentId!.Value)).ToListAsync();
        foreach (var e in entries)
        {
            // Entries were loaded only for changed document ids, so this map lookup always finds a
            // value.
            var m = map[e.DocumentId!.Value];
            e.DocumentNumber = m.New;
            Retext(e, m.Old, m.New);
        }
        // Doklady uhrádzajúce prečíslovaný doklad (PaysDocumentId) evidujú jeho číslo a ich účtovný
        // záznam ho nesie v texte.
        var paying = await db.Documents.Include(d => d.Payments)
            .Where(d => d.PaysDocumentId != null && changedIds.Contains(d.PaysDocumentId!.Value)).ToListAsync();
        // Paying documents carry the paid document's number in their own journal entries as well.
        var payingEntryIds = paying.Where(d => d.JournalEntryId.HasValue).Select(d => d.JournalEntryId!.Value).ToList();
        var payingEntries = payingEntryIds.Count == 0 ? new List<JournalEntry>()
            : await db.JournalEntries.Include(e => e.Lines).Where(e => payingEntryIds.Contains(e.Id)).ToListAsync();
        foreach (var d in paying)
        {
            var m = map[d.PaysDocumentId!.Value];
            d.PaysDocumentNumber = m.New;
            // The text is rewritten with the paid document's old and new numbers, not the paying
            // document's.
            foreach (var pe in payingEntries.Where(e => e.Id == d.JournalEntryId))
                Retext(pe, m.Old, m.New);
        }
        // Documents converted into a renumbered document keep a copy of its number.
        var children = await db.Documents.Where(d => d.ConvertedToId != null && changedIds.Contains(d.ConvertedToId!.Value)).ToListAsync();
        foreach (var d in children) d.ConvertedToNumber = map[d.ConvertedToId!.Value].New;
        // Záznamy viazané cez DocumentId (spárovanie výpisu, upomienky, príkazy na úhradu, skladové pohyby,
        // zápočty) evidujú číslo dokladu denormalizované – bez tohto kroku by ostalo po starom.
        var bls = await db.BankLines.Where(l => l.MatchedDocumentId != null && changedIds.Contains(l.MatchedDocumentId!.Value)).ToListAsync();
        // Each query below is filtered by changedIds, so the map lookups cannot miss.
        foreach (var bl in bls) bl.MatchedDocumentNumber = map[bl.MatchedDocumentId!.Value].New;
        var rms = await db.ReminderDocuments.Where(r => changedIds.Contains(r.DocumentId)).ToListAsync();
        foreach (var r in rms) r.DocumentNumber = map[r.DocumentId].New;
        var pls = await db.PaymentOrderLines.Where(l => l.DocumentId != null && changedIds.Contains(l.DocumentId!.Value)).ToListAsync();
        // číslo v správe pre príjemcu sa prepíše tiež
        foreach (var l in pls) { var m = map[l.DocumentId!.Value]; l.DocumentNumber = m.New; l.Message = ReplaceNumber(l.Message, m.Old, m.New); }
        var sms = await db.StockMovements.Where(x => x.DocumentId != null && changedIds.Contains(x.DocumentId!.Value)).ToListAsync();
        // Stock movement notes are rewritten the same way.
        foreach (var sm in sms) { var m = map[sm.DocumentId!.Value]; sm.DocumentNumber = m.New; sm.Note = ReplaceNumber(sm.Note, m.Old, m.New); }
        var ols = await db.OffsetAgreementLines.Where(l => changedIds.Contains(l.DocumentId)).ToListAsync();
        foreach (var l in ols) l.DocumentNumber = map[l.DocumentId].New;

        // For monthly series the counter continues in the month of the last document; with
        // FromNumber 1 and three documents in that month, NextNumber becomes 4.
        if (monthly)  // rad pokračuje v poslednom mesiaci nasledujúcim číslom
        {
            var lastMonth = ordered[^1].IssueDate.Month;
            s.CounterPeriod = $"{s.Year}-{lastMonth:00}";
            s.NextNumber = input.FromNumber + ordered.Count(d => d.IssueDate.Month == lastMonth);
        }
        else
        {
            // With FromNumber 5 and 10 documents the highest number used is 14, so NextNumber is
            // raised to at least 15 and never lowered.
            var maxUsed = input.FromNumber + docs.Count - 1;
            if (s.NextNumber <= maxUsed) s.NextNumber = maxUsed + 1;                     // budúce číslovanie nenarazí
        }
        // One save persists the documents, linked records and series counter together.
        await db.SaveChangesAsync();
        // Linked documents count both paying documents and documents converted into a renumbered
        // one.
        return result with { JournalEntries = entries.Count + payingEntries.Count, BankLines = bls.Count, Reminders = rms.Count, PaymentOrderLines = pls.Count, StockMovements = sms.Count, OffsetLines = ols.Count, LinkedDocuments = paying.Count + children.Count };
    }
}
