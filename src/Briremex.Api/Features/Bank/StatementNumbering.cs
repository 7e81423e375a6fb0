using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Bank;

/// <summary>
/// A statement's number, unique within one account, year and the account's prefix. The year comes from the
/// statement's date.
/// </summary>
public static class StatementNumbering
{
    /// <summary>An unprefixed account falls back to "BV" (bežný výpis).</summary>
    public static string Prefix(BankAccount account) =>
        string.IsNullOrWhiteSpace(account.StatementPrefix) ? "BV" : account.StatementPrefix.Trim().ToUpperInvariant();

    /// <summary>At least three-digit sequence, e.g. <c>BV2024001</c>.</summary>
    public static string Format(string prefix, int year, int sequence) => $"{prefix}{year}{sequence:000}";

    /// <summary>
    /// Next number for the date's year: one past the highest sequence already used, skipping any number
    /// that already exists.
    /// </summary>
    public static async Task<string> NextAsync(AppDbContext db, BankAccount account, DateOnly date)
    {
        var prefix = Prefix(account);
        var start = $"{prefix}{date.Year}";
        var existing = await db.BankStatements
            .Where(s => s.BankAccountId == account.Id && s.Number.StartsWith(start))
            .Select(s => s.Number)
            .ToListAsync();
        var used = existing.ToHashSet(StringComparer.OrdinalIgnoreCase);

        // The text after prefix and year is the sequence, so "BV2024007" gives 7. A suffix that
        // isn't a whole int, or overflows, counts as 0, and an account with no statements that
        // year gives 0, so its first number is BV2024001.
        var taken = existing.Select(n => int.TryParse(n.AsSpan(start.Length), out var _n) ? _n : 0).DefaultIfEmpty(0).Max();
        var sequence = taken + 1;
        var candidate = Format(prefix, date.Year, sequence);
        // Steps the sequence past any number already stored, compared ignoring case, until it is
        // free.
        while (used.Contains(candidate))
            candidate = Format(prefix, date.Year, ++sequence);
        return candidate;
    }

    /// <summary>By account id, for the callers that don't carry the account.</summary>
    public static async Task<string> NextAsync(AppDbContext db, Guid accountId, DateOnly date)
    {
        // An unknown account id ends in a not-found error instead of a number.
        var account = await db.BankAccounts.FindAsync([accountId])
            ?? throw ApiException.NotFound("Bankový účet");
        return await NextAsync(db, account, date);
    }
}
