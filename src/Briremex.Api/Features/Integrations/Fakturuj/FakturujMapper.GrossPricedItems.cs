using System.Text.Json;

namespace Briremex.Api.Features.Integrations.Fakturuj;

public static partial class FakturujMapper
{
    /// <summary>
    /// Položka zadaná vo fakturuj.si cenou s DPH (<c>vatIncluded</c> a <c>priceWithVat</c>): pri dokladoch so súčtami
    /// verzie 2 fakturuj.si počíta základ a DPH z ceny s DPH, zľavu sumou už má v tejto cene.
    /// </summary>
    static bool IsGrossFirst(JsonElement item, bool centTotals) =>
        centTotals && Fk.Bool(item, "vatIncluded") && Fk.Dec(item, "priceWithVat") is not null;
}
