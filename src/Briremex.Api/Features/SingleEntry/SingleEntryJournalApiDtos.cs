using Briremex.Api.Domain;

namespace Briremex.Api.Features.SingleEntry;

/// <summary>
/// Clenenie sa drzi v samostatnom JSON-poli. `allocations_json` ostava v povodnom tvare
/// (pole prvotneho clenenia) alebo nesie historiu; uprava clenenia sa zapise ako dvojica: storno a nahrada,
/// navzajom prepojene cez `ReversalId` a `ReplacementId`. Zdrojove udaje ostavaju nedotknute.
/// </summary>
internal sealed record JournalHistory(List<JournalAllocation> Original, List<JournalCorrection> Corrections)
{
    /// <summary>Platne clenenie: nahrada poslednej opravy, inak pôvodné.</summary>
    public List<JournalAllocation> Effective =>
        Corrections.LastOrDefault()?.Replacement ?? Original;

    /// <summary>
    /// Data starting with '[' is the plain allocation array with no corrections yet. Anything else
    /// must deserialize as a full history, and a JSON null there throws.
    /// </summary>
    public static JournalHistory Read(CashJournalRecord record)
    {
        // Starsi formatom bolo pole, nie objekt.
        if (record.AllocationsJson.StartsWith('['))
            return new JournalHistory(
                System.Text.Json.JsonSerializer.Deserialize<List<JournalAllocation>>(record.AllocationsJson) ?? [],
                []);
        return System.Text.Json.JsonSerializer.Deserialize<JournalHistory>(record.AllocationsJson)
               ?? throw new InvalidDataException("Nečitateľná história členenia peňažného denníka.");
    }

    /// <summary>Prida opravu clenenia a vrati upravenu historiu na zapis do `allocations_json`.</summary>
    public string Correct(DateOnly date, string reason, List<JournalAllocation> replacement)
    {
        // The reason is required, is stored trimmed, and may be at most 300 characters after
        // trimming.
        if (string.IsNullOrWhiteSpace(reason) || reason.Trim().Length > 300)
            throw Infrastructure.ApiException.BadRequest("Uveďte dôvod opravy členenia (do 300 znakov).");
        // Correction dates must not decrease, though an equal date is allowed. CorrectionRows
        // depends on this order to stop at the first correction after its cut-off date.
        if (Corrections.LastOrDefault() is { } previous && date < previous.Date)
            throw Infrastructure.ApiException.BadRequest("Dátum opravy nesmie predchádzať poslednej oprave tohto zápisu.");
        // Each correction gets its own ids for the reversal row and the replacement row, so both
        // journal rows keep stable ids across reads.
        Corrections.Add(new JournalCorrection(Guid.NewGuid(), Guid.NewGuid(), date, reason.Trim(), replacement));
        // This adds to this instance's list and returns the JSON. Nothing is stored until the
        // caller writes the result to `allocations_json`.
        return System.Text.Json.JsonSerializer.Serialize(this);
    }

    /// <summary>Riadky opravy denika: storno predchadzajuceho clenenia a nahrada, vzdy v paroch.</summary>
    public IEnumerable<JournalRow> CorrectionRows(JournalRow voucher, DateOnly to)
    {
        // This is the allocation the next reversal cancels: the original first, then each earlier
        // replacement in turn.
        var previous = Original;
        for (var i = 0; i < Corrections.Count; i++)
        {
            var correction = Corrections[i];
            // Because dates are in order, every later correction is also past `to` and is skipped.
            if (correction.Date > to) yield break;
            // For voucher "12" and its second correction, this gives "12/OP-002", which becomes
            // rows "12/OP-002-1" and "12/OP-002-2".
            var number = $"{voucher.Number}/OP-{i + 1:D3}";
            // The reversal repeats the previous allocation with negated amounts, so reversal plus
            // replacement equals the net change per category.
            var row = voucher with
            {
                Id = correction.ReversalId,
                Source = nameof(JournalSources.Correction),
                Date = correction.Date,
                Number = number + "-1",
                Description = "Storno členenia " + voucher.Number + " – " + correction.Reason,
                AmountEur = null,
                Revision = null,
                EffectiveAllocations = null,
                Allocations = previous.Select(p => p with { Amount = -p.Amount }).ToList(),
            };
            yield return row;
            // The replacement is built from the reversal row, so it keeps the same date, source
            // and cleared fields. Only the id, number, description and allocations differ.
            yield return row with
            {
                Id = correction.ReplacementId,
                Number = number + "-2",
                Description = "Oprava členenia " + voucher.Number + " – " + correction.Reason,
                Allocations = correction.Replacement,
            };
            // The next correction reverses this replacement, not the original.
            previous = correction.Replacement;
        }
    }
}

/// <summary>Oprava clenenia: dvojica storno predchadzajuceho clenenia + nahrada s datumom a dovodom.</summary>
internal sealed record JournalCorrection(
    Guid ReversalId, Guid ReplacementId, DateOnly Date, string Reason, List<JournalAllocation> Replacement);

/// <summary>Jeden riadok clenenia zaznamu: kategoria a suma.</summary>
public record JournalAllocation(string Category, decimal Amount);

/// <summary>Položka ciselníka formy a činnosti pre zápis cez API.</summary>
public record JournalCategory(string Code, string Label, int Direction);

/// <summary>Bankovy, pokladnicny ucet alebo prechodny ucet pre denik.</summary>
public record JournalAccount(Guid Id, string Kind, string Name, string Currency);

/// <summary>Zostatky k datumu v pokladnici, na banke a na prechodnom ucte.</summary>
public record JournalBalance(decimal Cash = 0m, decimal Bank = 0m, decimal Transit = 0m);

/// <summary>Zdroje riadkov peňažného denníka, ktoré nevznikajú z dokladu ani zo začiatočného stavu.</summary>
internal static class JournalSources
{
    /// <summary>Oprava členenia – dvojica storno a náhrada.</summary>
    public const string Correction = "Correction";
}
