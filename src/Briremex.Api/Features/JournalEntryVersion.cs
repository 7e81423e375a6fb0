/*
 * Builds a plain-text snapshot of a journal entry, header and lines, and packs two such snapshots
 * with a correction reason into an audit record. Describe produces the text that CorrectionAudit
 * takes as its before and after values. CorrectionAudit serializes a JSON map of old/new pairs,
 * with the reason under "CorrectionReason" and the two snapshots under "Version", and tags the
 * record with the "Corrected" action.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Textová verzia zápisu denníka pre audit opravy – pôvodná a nová verzia
/// (hlavička aj riadky).
/// </summary>
public static class JournalEntryVersion
{
    /// <summary>Audit Action opravy – odlíšenie od mazania.</summary>
    public const string CorrectedAction = "Corrected";

    /// <summary>Textový rozpis zápisu pre audit.</summary>
    public static string Describe(JournalEntry e)
    {
        // Invariant culture keeps dates and amounts independent of the server locale, so a debit
        // of 1234.5 always prints as "1234.50" and two snapshots of an unchanged entry produce
        // identical text.
        var inv = CultureInfo.InvariantCulture;
        var sb = new StringBuilder();
        sb.Append("Dátum ").Append(e.Date.ToString("yyyy-MM-dd", inv)).Append("; Text „").Append(e.Description).Append('“');
        if (!string.IsNullOrEmpty(e.PartnerName)) sb.Append("; Partner ").Append(e.PartnerName);
        if (!string.IsNullOrEmpty(e.VariableSymbol)) sb.Append("; VS ").Append(e.VariableSymbol);
        if (!string.IsNullOrEmpty(e.SpecificSymbol)) sb.Append("; ŠS ").Append(e.SpecificSymbol);
        // Currency and exchange rate are written only for a non-EUR currency; an empty currency is
        // treated like EUR and omitted.
        if (!string.IsNullOrEmpty(e.Currency) && e.Currency != "EUR") sb.Append("; Mena ").Append(e.Currency).Append(" kurz ").Append(e.ExchangeRate.ToString(inv));
        // Only Normal is left out. Opening gets its own label, and every other period value prints
        // the closing label.
        if (e.Period != JournalPeriod.Normal)
        {
            sb.Append("; Obdobie ").Append(
                e.Period == JournalPeriod.Opening ? "Otvorenie" : "Zatvorenie");
        }
        if (e.ExcludeFromSaldo) sb.Append("; nezahrnúť do saldokonta");
        // Lines are sorted by LineNo so the text does not depend on load order, and each line
        // starts on a new text line.
        foreach (var l in e.Lines.OrderBy(l => l.LineNo))
        {
            sb.Append('\n').Append(l.LineNo).Append(". ").Append(l.AccountNumber)
              .Append(" MD ").Append(l.Debit.ToString("0.00", inv))
              .Append(" D ").Append(l.Credit.ToString("0.00", inv));
            if (l.PartnerId is Guid part) sb.Append("; partner ").Append(part);
            if (!string.IsNullOrEmpty(l.Text)) sb.Append("; „").Append(l.Text).Append('“');
            if (!string.IsNullOrEmpty(l.VatRateCode)) sb.Append("; DPH ").Append(l.VatRateCode);
            if (!string.IsNullOrEmpty(l.VatSumType)) sb.Append("; typ sumy ").Append(l.VatSumType);
            if (!string.IsNullOrEmpty(l.KvSection)) sb.Append("; KV ").Append(l.KvSection);
            // The four dimensions print as one slash-joined group in a fixed order (cost centre,
            // project, activity, employee), with "-" for each missing one. For example, only a
            // project set gives "-/{projectId}/-/-". The group is skipped when all four are null.
            if (l.CostCenterId != null || l.ProjectId != null || l.ActivityId != null || l.EmployeeId != null)
                sb.Append("; SZČP ").Append(string.Join('/', new Guid?[] { l.CostCenterId, l.ProjectId, l.ActivityId, l.EmployeeId }.Select(x => x?.ToString() ?? "-")));
        }
        return sb.ToString();
    }

    /// <summary>Audit opravy zápisu: pôvodná/nová verzia + dôvod.</summary>
    public static AuditEntry CorrectionAudit(JournalEntry e, string before, string after, string? user, string reason) => new()
    {
        CompanyId = e.CompanyId,
        User = user ?? "",
        Entity = nameof(JournalEntry),
        EntityId = e.Id.ToString(),
        Action = CorrectedAction,
        Label = JournalBulk.Label(e),
        Changes = JsonSerializer.Serialize(new Dictionary<string, string?[]>
        {
            ["CorrectionReason"] = new string?[] { null, reason },
            ["Version"] = new string?[] { before, after },
        }),
    };
}
