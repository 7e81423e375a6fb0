/*
 * Revalues a foreign-currency cash register balance into EUR at a closing date and turns the
 * stored result into journal rows. Quote gathers the native balance and reference rate, appends
 * each problem to the caller's issues list instead of throwing, and returns a quote carrying the
 * difference against the book's EUR closing. Rows reads that quote back from the closing's
 * FxEvidenceJson through Evidence. Missing reports non-EUR registers whose book has no native
 * balance while the EUR closing is non-zero.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

using static Briremex.Api.Features.SingleEntry.CashRegisterClosings;
using static Briremex.Api.Infrastructure.Money;

namespace Briremex.Api.Features.SingleEntry;

internal static class RegisterFx
{
    /// <summary>
    /// Returns null when no evidence was stored, but throws when the stored JSON deserializes to
    /// null.
    /// </summary>
    public static RegisterFxEvidence? Evidence(CashRegisterClosing closing) =>
        closing.FxEvidenceJson is null ? null
            : JsonSerializer.Deserialize<RegisterFxEvidence>(closing.FxEvidenceJson)
                ?? throw new InvalidDataException("Chýba záznam o precenení pokladnice.");

    public static async Task<RegisterFxQuote> Quote(AppDbContext db, CashRegister register, DateOnly day, Book book,
        RegisterFxInput? input, List<string> issues, CancellationToken ct)
    {
        // A native balance from the book wins over user input, so a balance reference is required
        // only when the input supplies it.
        decimal? native = book.Native ?? input?.NativeBalance;
        string? nativeRef = book.Native is not null ? null : Text(input?.BalanceReference);
        if (book.Native is null && (native is null || nativeRef is null || nativeRef.Length > 300))
            issues.Add("Doložte stav v pôvodnej mene k dátumu závierky a označte inventúrny súpis alebo inú evidenciu (do 300 znakov).");
        if (native is { } amount && (!JournalCategories.IsMoney(amount) || amount < 0))
            issues.Add("Valutový zostatok musí byť nezáporná suma s najviac dvoma desatinnými miestami.");

        // An ECB rate for the exact closing day, when stored, overrides any rate, date and
        // reference in the input.
        ExchangeRate? rate = await db.ExchangeRates.AsNoTracking()
            .SingleOrDefaultAsync(r => r.Date == day && r.Currency == register.Currency && r.Source == "ECB", ct);
        decimal? rateValue = rate?.Rate ?? input?.Rate;
        DateOnly? date = rate?.Date ?? input?.RateDate;
        string? reference = rate is not null ? $"ECB, {rate.Currency}, {day:yyyy-MM-dd}" : Text(input?.RateReference);
        // The rate is in currency units per 1 EUR and may have at most 8 decimals, so 25.123456789
        // is rejected because rounding to 8 places changes it.
        bool rateValid = rateValue is { } r && r > 0 && r <= 1_000_000_000m && r == decimal.Round(rateValue.Value, 8);
        if (!rateValid) issues.Add("Doplňte kladný referenčný kurz (jednotky meny za 1 EUR, najviac 8 desatinných miest).");
        if (date is null || date > day || reference is null || reference.Length > 300)
            issues.Add("Uveďte deň zverejnenia a zdroj referenčného kurzu platného ku dňu závierky (do 300 znakov).");
        // When a user-supplied rate is used, the newest stored ECB rate between its stated date
        // and the closing day is compared with it, and any mismatch is reported only as an issue.
        if (rate is null && date is not null && date <= day)
        {
            ExchangeRate? latest = await db.ExchangeRates.AsNoTracking()
                .Where(r => r.Currency == register.Currency && r.Source == "ECB" && r.Date >= date && r.Date <= day)
                .OrderByDescending(r => r.Date).FirstOrDefaultAsync(ct);
            if (latest is not null && (latest.Date != date || latest.Rate != rateValue))
                issues.Add($"V kurzovom lístku je referenčný kurz ECB {latest.Rate} z {latest.Date:d. M. yyyy}. Skontrolujte zadaný kurz.");
        }
        // Stays null unless both the balance and the rate passed validation. For example, a
        // balance of 1000 at a rate of 25 gives 1000 / 25 = 40 before R2.
        decimal? targetEur = native is { } nativeValue && nativeValue >= 0 && JournalCategories.IsMoney(nativeValue) && rateValid ? R2(nativeValue / rateValue!.Value) : null;
        if (targetEur is > 99_999_999_999_999.99m) throw ApiException.BadRequest("Výsledok prepočtu prekračuje rozsah účtovnej sumy.");
        return new RegisterFxQuote(register.Currency, book.Closing, native, book.Native is null, rateValue, date, reference,
            nativeRef, rate is not null, targetEur, targetEur is { } p ? p - book.Closing : null);
    }

    public static async Task<List<string>> Missing(AppDbContext db, Guid company, DateOnly end, CancellationToken ct)
    {
        List<string> missing = [];
        List<CashRegister> registers = await db.CashRegisters.AsNoTracking()
            .Where(c => c.CompanyId == company && c.Currency != "EUR")
            .OrderBy(c => c.Code).ToListAsync(ct);
        foreach (CashRegister register in registers)
        {
            Book book = await ReadBook(db, register, end, end, ct);
            // A zero EUR closing needs no native balance, so that register is not listed.
            if (book.Native is null && book.Closing != decimal.Zero) missing.Add(register.Name);
        }
        return missing;
    }

    public static IEnumerable<JournalRow> Rows(CashRegisterClosing closing, string account)
    {
        RegisterFxEvidence? evidence = Evidence(closing);
        // Nothing is posted without evidence or when the EUR difference is zero.
        if (evidence?.Valuation.Difference is not { } signed || signed == 0) yield break;
        // A positive difference raises the EUR value and is booked as other income, and a negative
        // one as other expense.
        string type = signed > 0 ? "OtherIncome" : "OtherExpense";
        RegisterFxQuote v = evidence.Valuation;
        string number = $"KR-{closing.Number:D5}";
        string text = $"Koncoročné precenenie • {v.NativeBalance} {v.Currency} / {v.Rate} ({v.RateDate:yyyy-MM-dd}, {v.RateReference})";
        JournalRow row = new JournalRow(closing.Id, "CashFx", closing.To, number, text, closing.CashRegisterId, account, signed,
            [new JournalAllocation(type, Math.Abs(signed))],
            true, null, new JournalBalance(0, 0, 0), null, null);
        yield return row;
        // A reopened closing also yields a reversal with the negated amount, the reversal id taken
        // from the evidence and "/S" appended to the number.
        if (closing.ReopenedAt is not null)
            yield return row with
            {
                Id = evidence.ReversalId,
                Number = number + "/S",
                Description = $"Storno {number} – {closing.ReopenedAt:u}, {closing.ReopenedBy}",
                AmountEur = -signed,
                Allocations = [new JournalAllocation(type, -Math.Abs(signed))]
            };
    }

    /// <summary>
    /// Blank or whitespace-only text becomes null, and any other text is trimmed.
    /// </summary>
    internal static string? Text(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();
}
