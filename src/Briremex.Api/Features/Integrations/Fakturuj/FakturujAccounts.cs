/*
 * Chooses the ledger account for each item of an invoice being imported, using the firm's active
 * chart of accounts, its posting-rule defaults and the accounts already booked on earlier
 * invoices. LoadAsync reads all of that once and builds three per-partner lookups: expense
 * corrections, expense accounts and revenue accounts. Expense and Revenue check those lookups in a
 * fixed order, then fall back to keyword matching or item kind. Every answer passes through Count,
 * so the counters build up across calls on one instance and Summary reports how many items each
 * source decided.
 */
namespace Briremex.Api.Features.Integrations.Fakturuj;

using System.Globalization;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;

/// <summary>
/// The firm's own plan of accounts plus what each supplier has been assigned before.
/// Built once per import, because deciding the account means reading every document.
/// </summary>
public sealed class FakturujAccounts
{
    // An item written this long after its document counts as saved again by hand.
    private static readonly TimeSpan ResavedAfter = TimeSpan.FromSeconds(30);

    /// <summary>
    /// This is taken as the firm's revenue default when no issued-invoice posting rule sets one,
    /// and only then may service items go to ServiceRevenueAccount.
    /// </summary>
    public const string FactoryRevenueAccount = "604.000";
    public const string ServiceRevenueAccount = "602.000";

    // First match wins, and the order is the whole policy.
    private static readonly (string Account, string[] Keywords)[] ExpenseKeywords =
    {
        ("568.000", new[] { "bankov", "poplatok za vedenie", "poplatky banke" }),
        ("548.000", new[] { "poisten", "poistn" }),
        ("513.000", new[] { "reprezent", "obcerstven", "pohosten", "restaurac", "catering" }),
        ("512.000", new[] { "cestovn", "letenk", "ubytovan", "hotel" }),
        ("518.000", new[] { "softver", "software", "licenc", "predplatn", "subscription", "hosting", "domen",
            "cloud", "saas", "webov", "najom", "prenajom", "leasing", "lizing" }),
        ("511.000", new[] { "oprav", "udrzb", "servis", "autoservis", "pneuservis" }),
        ("502.000", new[] { "energi", "elektrin", "plyn", "teplo", "vodne", "stocne" }),
        ("501.000", new[] { "pohonn", "phm", "benzin", "nafta", "tankovan" }),
        ("518.000", new[] { "telefon", "mobiln", "internet", "telekom", "uctovn", "audit", "pravn", "advokat",
            "notar", "poradenst", "konzultac", "reklam", "marketing", "inzer", "skolen", "kurz", "postovn",
            "kurier", "preprav", "doprav", "upratovan", "parkovn", "dialnic", "prevadzk", "sluzb" }),
        ("501.000", new[] { "kancelarske potreby", "kancelarsky material", "papier", "toner", "material",
            "naradie", "drobny majetok", "hardware", "hardver" }),
    };

    /// <summary>
    /// Holds active account numbers only, so an account from history or from a keyword is used only
    /// if it appears here.
    /// </summary>
    private readonly HashSet<string> _chart;
    /// <summary>
    /// Maps a partner and the keyword suggestion for an imported invoice to the account a person
    /// saved instead; the key holds an empty string when no keyword matched.
    /// </summary>
    private readonly Dictionary<(Guid Partner, string Keyword), string> _expenseCorrections;
    /// <summary>
    /// History is walked oldest first and later rows overwrite earlier ones, so both partner maps
    /// keep the most recent account.
    /// </summary>
    private readonly Dictionary<Guid, string> _expenseByPartner;
    private readonly Dictionary<Guid, string> _revenueByPartner;
    /// <summary>
    /// True when the firm has no revenue default or its default is FactoryRevenueAccount.
    /// </summary>
    private readonly bool _factoryRevenueDefault;
    private readonly string _companyItemKind;

    // Indexed by FakturujAccountSource.
    private readonly int[] _used = new int[3];

    private FakturujAccounts(
        HashSet<string> chart,
        Dictionary<(Guid, string), string> expenseCorrections,
        Dictionary<Guid, string> expenseByPartner,
        Dictionary<Guid, string> revenueByPartner,
        bool factoryRevenueDefault,
        string companyItemKind)
    {
        _chart = chart;
        _expenseCorrections = expenseCorrections;
        _expenseByPartner = expenseByPartner;
        _revenueByPartner = revenueByPartner;
        _factoryRevenueDefault = factoryRevenueDefault;
        _companyItemKind = companyItemKind;
    }

    /// <summary>
    /// expenseTexts maps an import key to the item texts of that imported invoice, so the
    /// suggestion a person overrode can be worked out again.
    /// </summary>
    public static async Task<FakturujAccounts> LoadAsync(
        AppDbContext db, string companyItemKind,
        IReadOnlyDictionary<string, string[]> expenseTexts, CancellationToken ct)
    {
        var chart = (await db.Accounts.AsNoTracking().Where(a => a.IsActive)
            .Select(a => a.Number).ToListAsync(ct)).ToHashSet();

        var rules = await db.PostingRules.AsNoTracking()
                .Where(r => r.DocumentType == DocumentType.IssuedInvoice || r.DocumentType == DocumentType.ReceivedInvoice)
                .ToListAsync(ct);
        string? firmRevenue = rules.FirstOrDefault(r => r.DocumentType == DocumentType.IssuedInvoice)?.DefaultRevenueAccount;
        string? firmExpense = rules.FirstOrDefault(r => r.DocumentType == DocumentType.ReceivedInvoice)?.DefaultExpenseAccount;
        // For example, a rule with "604.000" or no rule gives true, and a rule with "602.000"
        // gives false.
        bool factoryRevenueDefault = firmRevenue is null || firmRevenue == FactoryRevenueAccount;

        // Only the fields these two maps need are projected.
        var invoices = await db.Documents.AsNoTracking()
            .Where(d => (d.Type == DocumentType.ReceivedInvoice || d.Type == DocumentType.IssuedInvoice)
                && d.PartnerId != null && d.Status != DocumentStatus.Cancelled
                && d.Status != DocumentStatus.Draft)
            .SelectMany(d => d.Items, (d, i) => new { d, i })
            .Where(x => x.i.AdvanceDocumentId == null && x.i.AccountNumber != null)
            .Select(x => new { DocumentId = x.d.Id, x.d.Type, PartnerId = x.d.PartnerId!.Value, x.d.IssueDate, x.d.CreatedAt, x.d.ImportKey, ItemId = x.i.Id, x.i.Net, x.i.AccountNumber })
            .ToListAsync(ct);

        var expenseCorrections = new Dictionary<(Guid, string), string>();
        var expenseByPartner = new Dictionary<Guid, string>();
        var revenueByPartner = new Dictionary<Guid, string>();

        // Keeps one item per document, the one with the largest absolute net and the lowest ItemId
        // on a tie: nets 100 and -250 pick the -250 row. Documents are then sorted oldest first,
        // so later ones overwrite earlier entries.
        var latest = invoices
            .GroupBy(r => r.DocumentId)
            .Select(g => g.OrderByDescending(r => Math.Abs(r.Net)).ThenBy(r => r.ItemId).First())
            .OrderBy(r => r.IssueDate).ThenBy(r => r.CreatedAt).ThenBy(r => r.DocumentId);

        foreach (var row in latest)
        {
            string account = row.AccountNumber!;
            if (account.Length == 0 || !chart.Contains(account)) continue;

            bool fakturuj = row.ImportKey is not null && row.ImportKey.StartsWith("fakturuj:", StringComparison.Ordinal);
            // An imported item that was never saved again still holds the importer's own choice,
            // so it counts only if it was written more than 30 seconds after its document.
            if (fakturuj && !Resaved(row.ItemId, row.CreatedAt)) continue;

            // Expense history takes only accounts starting with 5 that differ from the firm
            // default.
            if (row.Type == DocumentType.ReceivedInvoice && account[0] == '5' && account != firmExpense)
            {
                // A manually entered invoice teaches the partner's account. An imported one that
                // was saved again records a correction only when its texts suggest a different
                // account.
                if (!fakturuj) expenseByPartner[row.PartnerId] = account;
                else if (expenseTexts.TryGetValue(row.ImportKey!, out var texts) && Suggest(chart, texts) is var match && match != account)
                    expenseCorrections[(row.PartnerId, match ?? "")] = account;
            }
            else if (row.Type == DocumentType.IssuedInvoice && account[0] == '6' && account != firmRevenue
                && (!fakturuj || !factoryRevenueDefault || account != ServiceRevenueAccount))
            {
                revenueByPartner[row.PartnerId] = account;
            }
        }

        return new FakturujAccounts(chart, expenseCorrections, expenseByPartner, revenueByPartner,
            factoryRevenueDefault, companyItemKind);
    }

    /// <summary>Which text inside one invoice fixes its account. Null when none does.</summary>
    private static string? Suggest(HashSet<string> chart, IEnumerable<string> texts)
    {
        foreach (string text in texts)
        {
            // The first text whose keyword account is in the chart wins; a hit outside the chart
            // moves on to the next text.
            if (ByKeyword(text) is { } match && chart.Contains(match)) return match;
        }

        return null;
    }

    /// <summary>
    /// Matching works on the normalized text. For example, "Servis softvéru" gives 518.000 rather
    /// than 511.000, because "softver" is a prefix of "softveru" and its group comes first.
    /// </summary>
    public static string? ByKeyword(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        string key = Normalize(text);
        // The text is split on each separator character it actually contains, so words keep only
        // letters and digits.
        string[] words = key.Split(key.Where(c => !char.IsLetterOrDigit(c)).Distinct().ToArray(),
            StringSplitOptions.RemoveEmptyEntries);
        foreach (var (account, keywords) in ExpenseKeywords)
        {
            // A keyword with a space must appear as a phrase anywhere in the text. Any other
            // keyword must start some word, so "poisten" matches "poistenie".
            if (keywords.Any(k =>
                    k.Contains(' ') ? key.Contains(k, StringComparison.Ordinal)
                    : words.Any(w => w.StartsWith(k, StringComparison.Ordinal))))
                return account;
        }

        return null;
    }

    /// <summary>
    /// Whether the item row was written noticeably later than its document, that is,
    /// the document was saved again after it was created. A UUIDv7 id embeds its
    /// creation time, so comparing it to the parent document's own timestamp says how
    /// the row came to exist. Ids of any other version count as not resaved.
    /// </summary>
    public static bool Resaved(Guid itemId, DateTime documentCreatedAt)
        => CreatedAt(itemId) is { } itemAt && itemAt - documentCreatedAt > ResavedAfter;

    /// <summary>
    /// For a version 7 id, the first 48 bits, read big-endian, are milliseconds since the Unix
    /// epoch. Any other version yields null.
    /// </summary>
    public static DateTime? CreatedAt(Guid id)
    {
        if (id.Version != 7) return null;
        Span<byte> bytes = stackalloc byte[16];
        id.TryWriteBytes(bytes, bigEndian: true, out _);
        long milliseconds = ((long)bytes[0] << 40) | ((long)bytes[1] << 32) | ((long)bytes[2] << 24)
            | ((long)bytes[3] << 16) | ((long)bytes[4] << 8) | bytes[5];
        return DateTime.UnixEpoch.AddMilliseconds(milliseconds);
    }

    // Diacritics are stripped so one keyword matches "servisné"/"servis", "tonér"/"toner" and
    // "telefón" alike.
    public static string Normalize(string text)
    {
        var sb = new StringBuilder(text.Length);
        // Decomposing splits each accented letter into a base letter plus combining marks, which
        // are then dropped; "Tonér" becomes "toner".
        string decomposed = text.Normalize(NormalizationForm.FormD);
        foreach (char c in decomposed)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                sb.Append(char.ToLowerInvariant(c));
        }

        return sb.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// Each account decision is routed through here, so the tally stays in step with what callers
    /// receive.
    /// </summary>
    private string Count(FakturujAccountSource source, string account)
    {
        _used[(int)source]++;
        return account;
    }

    /// <summary>
    /// Returns null when nothing was counted. Otherwise it writes one phrase for each source with a
    /// nonzero count, joined by commas.
    /// </summary>
    public string? Summary()
    {
        if (_used.Sum() == 0) return null;
        var parts = new List<string>();
        if (_used[(int)FakturujAccountSource.Partner] > 0) parts.Add($"{_used[(int)FakturujAccountSource.Partner]} podľa opravy alebo histórie partnera");
        if (_used[(int)FakturujAccountSource.Category] > 0) parts.Add($"{_used[(int)FakturujAccountSource.Category]} podľa kategórie, textu alebo druhu položky");
        if (_used[(int)FakturujAccountSource.Default] > 0) parts.Add($"{_used[(int)FakturujAccountSource.Default]} na predvolený účet (Nastavenie → Automatické účtovanie)");
        return "Účty položiek: " + string.Join(", ", parts);
    }

    /// <summary>
    /// The order is a correction for this partner and suggestion, then the partner's learned
    /// account, then the keyword suggestion, then the default.
    /// </summary>
    public string Expense(Guid partnerId, IEnumerable<string> texts)
    {
        string? suggested = Suggest(_chart, texts);
        // When nothing is suggested, the empty-string key finds corrections that LoadAsync stored
        // for imports whose texts matched no keyword.
        if (_expenseCorrections.TryGetValue((partnerId, suggested ?? ""), out string? correction))
            return Count(FakturujAccountSource.Partner, correction);
        if (_expenseByPartner.TryGetValue(partnerId, out string? learned))
            return Count(FakturujAccountSource.Partner, learned);
        return suggested is not null
            ? Count(FakturujAccountSource.Category, suggested)
            : Count(FakturujAccountSource.Default, null);
    }

    /// <summary>
    /// An explicit SERVICE or GOODS kind skips partner history. Any other kind uses the partner's
    /// history first, then the company-wide item kind.
    /// </summary>
    public string Revenue(Guid partnerId, string itemKind)
    {
        if (itemKind == "SERVICE" || itemKind == "GOODS") return ByKind(itemKind);
        if (_revenueByPartner.TryGetValue(partnerId, out string? learned))
            return Count(FakturujAccountSource.Partner, learned);
        return ByKind(_companyItemKind);
    }

    /// <summary>
    /// Gives 602.000 only when the factory default applies, the kind is SERVICE and that account is
    /// active; every other case falls to the default.
    /// </summary>
    private string ByKind(string kind)
        => _factoryRevenueDefault && kind == "SERVICE" && _chart.Contains(ServiceRevenueAccount)
            ? Count(FakturujAccountSource.Category, ServiceRevenueAccount)
            : Count(FakturujAccountSource.Default, null);
}
