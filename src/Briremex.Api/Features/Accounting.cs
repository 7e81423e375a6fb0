using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Typed classification of saldo accounts read from the account plan. A known account is matched
/// by its own number. An unknown one falls back to matching on the account's first 3 digits.
/// When no account in the plan is flagged, the defaults apply: 311/315/335/378 receivable and
/// 321/325/379/479 payable.
/// </summary>
public sealed class SaldoAccounts
{
    /// <summary>
    /// _known holds every account in the plan. The prefix match applies only to numbers not in it,
    /// so a known account that is not flagged is never picked up through its 3-digit group.
    /// </summary>
    private readonly HashSet<string> _known, _rec, _pay, _recSyn, _paySyn;
    private readonly bool _recFallback, _payFallback;

    public SaldoAccounts(IEnumerable<string> known, IEnumerable<string> receivable, IEnumerable<string> payable)
    {
        _known = new HashSet<string>(known, StringComparer.Ordinal);
        _rec = new HashSet<string>(receivable, StringComparer.Ordinal);
        _pay = new HashSet<string>(payable, StringComparer.Ordinal);
        _recSyn = new HashSet<string>(_rec.Select(Syn), StringComparer.Ordinal);
        _paySyn = new HashSet<string>(_pay.Select(Syn), StringComparer.Ordinal);
        // The fallback is decided per side. If only receivables are flagged, payables still use
        // the default prefixes.
        _recFallback = _rec.Count == 0;
        _payFallback = _pay.Count == 0;
    }

    /// <summary>Prefixes used when no account in the plan is flagged as receivable or payable.</summary>
    public static readonly string[] DefaultReceivablePrefixes = ["311", "315", "335", "378"];
    public static readonly string[] DefaultPayablePrefixes = ["321", "325", "379", "479"];

    /// <summary>
    /// With an empty plan, both sides use the default prefixes.
    /// </summary>
    public static SaldoAccounts Default { get; } = new([], [], []);

    public static async Task<SaldoAccounts> LoadAsync(AppDbContext db)
    {
        var accs = await db.Accounts.Select(a => new { a.Number, a.IsSaldoReceivable, a.IsSaldoPayable }).ToListAsync();
        return new SaldoAccounts(accs.Select(a => a.Number),
            accs.Where(a => a.IsSaldoReceivable).Select(a => a.Number),
            accs.Where(a => a.IsSaldoPayable).Select(a => a.Number));
    }

    /// <summary>
    /// Example: with 311100 flagged, an unknown 311200 matches through "311". A known but unflagged
    /// 311300 does not match.
    /// </summary>
    public bool IsReceivable(string number) => _recFallback
        ? DefaultReceivablePrefixes.Any(number.StartsWith)
        : _rec.Contains(number) || (!_known.Contains(number) && _recSyn.Contains(Syn(number)));

    public bool IsPayable(string number) => _payFallback
        ? DefaultPayablePrefixes.Any(number.StartsWith)
        : _pay.Contains(number) || (!_known.Contains(number) && _paySyn.Contains(Syn(number)));

    /// <summary>
    /// A number of 3 characters or fewer is its own group, so "31" stays "31".
    /// </summary>
    private static string Syn(string n) => n.Length > 3 ? n[..3] : n;
}
