using System.Text.Json;
using Briremex.Api.Features.Bank.Feed;

namespace Briremex.Api.Features.Integrations.Fakturuj;

/// <summary>
/// Bankové pohyby firmy vo fakturuj.si (<c>bank-movements</c>) ako zdroj pre <see cref="BankFeedImporter"/>.
/// Pohyb, ktorý fakturuj.si spárovalo s dokladom, nesie kľúč prevzatého dokladu.
/// </summary>
public sealed class FakturujBankFeed(FakturujClient client, string apiKey, string externalCompanyId, DateTime? updatedSince)
    : IBankFeedSource
{
    public string Name => "fakturuj.si";

    public async Task<IReadOnlyList<BankFeedLine>> ListAsync(DateOnly from, CancellationToken ct)
    {
        var movements = await client.ListAsync(apiKey, externalCompanyId, "bank-movements", updatedSince, ct);
        var lines = new List<BankFeedLine>();
        foreach (var m in movements)
        {
            var id = m.Str("_id") ?? m.Str("id");
            var date = m.Day("date") ?? m.Day("bookingDate") ?? m.Day("valueDate");
            // A movement without an id, a recognised date or an amount is skipped, as is one dated
            // before from; updatedSince only narrows what the API returns.
            if (id is null || date is not { } day || day < from || m.Dec("amount") is not { } amount) continue;
            // Account fields are read only when bankAccount is an object; otherwise IBAN and
            // currency come from the movement itself, then default to empty and EUR.
            var account = m.Prop("bankAccount") is { ValueKind: JsonValueKind.Object } ba ? ba : (JsonElement?)null;
            lines.Add(new BankFeedLine(
                id,
                m.Str("accountIban") ?? m.Str("iban") ?? account?.Str("iban") ?? "",
                m.Str("currency") ?? account?.Str("currency") ?? "EUR",
                day,
                amount,
                m.Str("counterpartyName") ?? m.Str("partnerName") ?? "",
                m.Str("counterpartyIban") ?? m.Str("partnerIban") ?? "",
                m.Str("variableSymbol") ?? "",
                m.Str("specificSymbol") ?? "",
                m.Str("message") ?? m.Str("description") ?? m.Str("note") ?? "",
                MatchedKey(m),
                m.Bool("ignored") || m.Str("state") == "IGNORED"));
        }
        return lines;
    }

    /// <summary>Kľúč prevzatého dokladu, s ktorým fakturuj.si pohyb spárovalo.</summary>
    private static string? MatchedKey(JsonElement m)
    {
        // A linked document may arrive embedded, with _id or id, or as a bare id string; any other
        // shape counts as no link.
        static string? Ref(JsonElement m, string name) => m.Prop(name) switch
        {
            { ValueKind: JsonValueKind.Object } o => o.Str("_id") ?? o.Str("id"),
            { ValueKind: JsonValueKind.String } s => s.GetString(),
            _ => null,
        };
        // The first link found wins, checked in this order: invoice, advance invoice, credit note,
        // expense.
        return Ref(m, "invoice") is { } inv ? FakturujMapper.InvoiceKey(inv)
            : Ref(m, "advanceInvoice") is { } adv ? FakturujMapper.AdvanceKey(adv)
            : Ref(m, "creditNote") is { } cn ? FakturujMapper.CreditNoteKey(cn)
            : Ref(m, "expense") is { } exp ? FakturujMapper.ExpenseKey(exp)
            : null;
    }
}
