using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Closings;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class JournalEntryRules
{
    /// <summary>
    /// IsStorno matches this prefix ordinally against stored Origin values, so changing it stops
    /// existing storno entries from being recognised.
    /// </summary>
    public const string StornoOriginPrefix = "storno:";

    // Pravidlá zápisu v denníku.

    public static async Task EnsurePeriodOpenAsync(AppDbContext db, Guid companyId, DateOnly date)
    {
        // year is null when no fiscal year covers the date; only the closing check below then
        // applies.
        var year = await FiscalYears.ForDateAsync(db, companyId, date);
        if (year != null && year.IsClosed)
            throw ApiException.Conflict(
                $"Účtovný rok {FiscalYears.Label(year)} je uzavretý.", "period_closed");
        // Runs even when no fiscal year was found, so an accounting closing still blocks the date.
        await AccountingClosings.EnsureOpenAsync(db, date);
    }

    /// <summary>Systémové zápisy (závierka, prechod…) sa v denníku nemažú.</summary>
    public static void EnsureDeletable(JournalEntry e)
    {
        if (e.IsSystem)
            throw ApiException.Conflict(
                "Zápis vytvoril program (závierka, prechod, kurzové rozdiely, odpisy, sklad, bankový výpis, zaúčtovanie dane …) – v denníku ho nemožno zmazať; zrušte funkciu, ktorá ho vytvorila.", null);
    }

    /// <summary>Systémový zápis možno upraviť iba popisom (nie dátumom ani sumami).</summary>
    public static void EnsureOnlyTextChanged(JournalEntry e, JournalEntryInput input)
    {
        if (input.Date != e.Date)
            throw ApiException.Conflict(
                "Dátum systémového zápisu nemožno zmeniť.", null);
        // Stored lines are paired in LineNo order with input lines in their given order. Only
        // account, debit and credit must match; text and other line fields may still change.
        var sameLines = input.Lines.Count == e.Lines.Count
            && e.Lines.OrderBy(l => l.LineNo).Zip(input.Lines).All(p =>
                p.First.AccountNumber == p.Second.AccountNumber
                && p.First.Debit == p.Second.Debit
                && p.First.Credit == p.Second.Credit);
        if (!sameLines)
            throw ApiException.Conflict(
                "Riadky systémového zápisu nemožno meniť – upraviť možno iba popis.", null);
    }

    /// <summary>
    /// Pôvod storna je lokalizačne neutrálny – vznikne zo stabilného prefixu + ID originálu.
    /// </summary>
    public static string StornoOrigin(Guid originalId) => $"{StornoOriginPrefix}{originalId}";

    /// <summary>Je zápis storno zápisom (protizápisom stornovaného)?</summary>
    public static bool IsStorno(JournalEntry e) => e.Origin?.StartsWith(StornoOriginPrefix, StringComparison.Ordinal) ?? false;

    /// <summary>Dôvod zmeny/storna zápisu: povinný, trimovaný, do 500 znakov.</summary>
    public static string RequireReason(string? reason, string field, string message)
    {
        var r = reason?.Trim();
        if (string.IsNullOrEmpty(r))
            throw ApiException.Validation(new() { [field] = new[] { message } });
        // A reason longer than 500 characters is cut to its first 500, not rejected.
        return r.Length <= 500 ? r : r[..500];
    }

    /// <summary>
    /// Stornovať možno každý zápis denníka okrem systémového, už stornovaného a okrem storna samotného
    /// (chybné storno sa napraví zaúčtovaním pôvodného zápisu znova – Kópia).
    /// </summary>
    public static void EnsureCancellable(JournalEntry e)
    {
        if (e.IsSystem)
            throw ApiException.Conflict(
                "Zápis vytvoril program (závierka, prechod, kurzové rozdiely, odpisy, sklad …) – v denníku sa nestornuje; zrušte funkciu, ktorá ho vytvorila.", null);
        if (e.CancelledByEntryId != null)
            throw ApiException.Conflict("Zápis už je stornovaný.", "cancelled");
        if (IsStorno(e))
            throw ApiException.Conflict("Storno zápis nemožno stornovať – ak bolo storno chybné, zaúčtujte pôvodný zápis znova (Kópia).", "is_storno");
    }

    /// Stornovaný a storno zápis nemožno meniť.
    public static void EnsureCorrectable(JournalEntry e)
    {
        if (e.CancelledByEntryId != null)
            throw ApiException.Conflict("Stornovaný zápis sa už neopravuje – zaúčtujte správny zápis nanovo.", "cancelled");
        if (IsStorno(e))
            throw ApiException.Conflict("Storno zápis nemožno upravovať – je protizápisom stornovaného zápisu.", "is_storno");
    }

    /// <summary>
    /// Zmazať možno IBA zápis, ktorý užívateľ sám vytvoril dnes (§ 34 zákona o účtovníctve).
    /// Všetky ostatné zápisy – iného užívateľa alebo vytvorené v skoršom dni – treba zrušiť stornom.
    /// <paramref name="user"/> = prihlásený login alebo null (interný volajúci nesmie zmazať
    /// zápis ľudského užívateľa).
    /// </summary>
    public static void EnsureSameDayDelete(JournalEntry e, string? user, DateTime nowUtc)
    {
        // Checked before the day and user test, so a cancelled entry is refused even on its
        // creation day.
        if (e.CancelledByEntryId != null)
            throw ApiException.Conflict("Stornovaný zápis zostáva v denníku ako stopa spolu so svojím stornom (§ 34 zákona o účtovníctve).", "cancelled");
        // CreatedAt and nowUtc are both treated as UTC whatever their Kind, then compared as
        // server-local calendar days. "Today" therefore follows the server's time zone, not UTC.
        var createdDay = DateTime.SpecifyKind(e.CreatedAt, DateTimeKind.Utc).ToLocalTime().Date;
        var today = DateTime.SpecifyKind(nowUtc, DateTimeKind.Utc).ToLocalTime().Date;
        // With no user, only entries whose CreatedBy is null qualify. Logins match
        // case-insensitively.
        var sameUser = string.IsNullOrEmpty(user) ? e.CreatedBy == null : string.Equals(e.CreatedBy, user, StringComparison.OrdinalIgnoreCase);
        if (createdDay == today && sameUser) return;
        throw ApiException.Conflict(
            $"Zmazať možno iba zápis, ktorý ste sami vytvorili dnes (oprava preklepu). Zápis {JournalBulk.Label(e)} vytvoril {e.CreatedBy ?? "neznámy používateľ"} dňa {createdDay:d. M. yyyy} – zrušte ho stornom (protizápis s dôvodom), aby v denníku zostala stopa podľa § 34 zákona o účtovníctve.",
            "storno_required");
    }

    /// <summary>Označí zápis ako opravený (kto/kedy/prečo).</summary>
    public static void MarkCorrected(JournalEntry e, string reason, string user, DateTime nowUtc)
    {
        // Overwrites any earlier correction stamp, so only the latest correction is kept on the
        // entry.
        e.CorrectedAt = nowUtc;
        e.CorrectedBy = user;
        e.CorrectionReason = reason;
    }
}
