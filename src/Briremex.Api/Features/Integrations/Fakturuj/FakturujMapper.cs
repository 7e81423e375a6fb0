/*
 * Maps JSON documents from an external invoicing service onto this application's partner and
 * document inputs, and computes totals and payments from the same JSON. Issued documents go
 * through Issued. Issued builds its lines with IssuedItems, converts each VAT rate with RateCode
 * and sets the exchange rate with Rate. ComputedGross reruns IssuedItems and IssuedVatCorrections
 * so its total follows the same line and discount arithmetic as the imported document. Expenses go
 * through Expense. Expense takes its lines from the items, or else from the VAT breakdown, or else
 * builds one line whose rate ImpliedRateCode infers and whose doubts ExpenseReview reports.
 */
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Integrations.Fakturuj;

/// Mapovanie dát fakturuj.si na tabuľky UCTÚJ a výpočty, ktoré fakturuj.si robí za mňa alebo
/// ktoré mi zadáva ručne. Všetko bez databázy – čisté funkcie, testovateľné samostatne.
public static partial class FakturujMapper
{
    /// <summary>
    /// Shared prefix of every import key, so imported records can be told apart from others by key
    /// alone.
    /// </summary>
    public const string ImportKeyPrefix = "fakturuj:";

    /// <summary>
    /// Each document kind gets its own segment after the prefix, so the same source id used by an
    /// invoice and an expense still yields two different keys; InvoiceKey("42") gives the prefix
    /// followed by "inv:42".
    /// </summary>
    public static string InvoiceKey(string id) => ImportKeyPrefix + "inv:" + id;
    public static string CreditNoteKey(string id) => ImportKeyPrefix + "cn:" + id;
    public static string AdvanceKey(string id) => ImportKeyPrefix + "adv:" + id;
    public static string ExpenseKey(string id) => ImportKeyPrefix + "exp:" + id;

    /// <summary>Vystavené = evidujeme (koncept sa nepočíta).</summary>
    public static bool IsIssuedState(string? state) =>
        state is "SENT" or "PAID" or "PARTIALLY_PAID" or "NOT_PAID" or "OPEN" or "SETTLED";

    /// <summary>
    /// Only the exact value CANCELED counts, and it is not among the states IsIssuedState accepts.
    /// </summary>
    public static bool IsCancelledState(string? state) => state == "CANCELED";

    /// <summary>Záloha, ktorá sa stihla vyúčtovať faktúrou, sa v účtovníctve neobjaví – objaví sa až
    /// faktúra (AdvanceConversion). Ostatné stavy sú skutočné zálohové faktúry a evidujú sa.</summary>
    public static string? ConvertedInvoiceId(JsonElement advance)
    {
        // Any advance not in the converted state returns null and is therefore recorded as an
        // advance invoice itself.
        if (Fk.Str(advance, "state") != "CONVERTED_TO_INVOICE") return null;
        var inv = Fk.Prop(advance, "invoice");
        if (inv is null) return null;
        // The linked invoice may be an object carrying _id or id, or a bare value, in which case
        // the invoice value itself is returned as the id.
        return inv.Value.ValueKind == JsonValueKind.Object
            ? Fk.Str(inv.Value, "_id") ?? Fk.Str(inv.Value, "id")
            : Fk.Str(advance, "invoice"); // fakturuj.si občas drží len ID
    }

    /// <summary>
    /// A missing rate is treated as 0; any rate within one point of a known rate snaps to it,
    /// checked in the listed order, so 22.5 gives "23", 20.4 gives "20", and 19.5 gives "19"
    /// because 19 is tried before 20.
    /// </summary>
    public static string RateCode(decimal? vatRate)
    {
        var v = vatRate ?? 0m;
        // The codes come from whole-number decimals, so they print without a fraction, for example
        // "23".
        foreach (var known in new decimal[] { 23, 19, 5, 0, 20, 10 })
            if (Math.Abs(v - known) < 1m) return known.ToString(CultureInfo.InvariantCulture);
        // Rates that match no known code stop the import with a 422 rather than guessing.
        throw new ApiException(422, "Neznáma sadzba DPH",
            $"Sadzba DPH {v.ToString(CultureInfo.InvariantCulture)} % nie je v číselníku sadzieb.",
            errorCode: "fakturuj_vat_rate_unknown");
    }

    /// <summary>
    /// Anything unrecognised, including null, falls back to a bank transfer.
    /// </summary>
    public static PaymentMethod Method(string? m) => m switch
    {
        "CASH" => PaymentMethod.Cash,
        "CARD" or "ONLINE_PAYMENT" => PaymentMethod.Card,
        "CASH_ON_DELIVERY" => PaymentMethod.Cod,
        _ => PaymentMethod.Transfer,
    };

    /// <summary>
    /// Overwrites the partner in place; only ExternalId and Name keep their old values when the
    /// source lacks them, and every other field is replaced even with null.
    /// </summary>
    public static void ApplyPartner(JsonElement client, Partner p)
    {
        p.ExternalId = Fk.Str(client, "_id") ?? p.ExternalId;
        p.Name = (Fk.Str(client, "companyName") ?? p.Name).Trim();
        p.Ico = Digits(Fk.Str(client, "ico"));
        p.Dic = Digits(Fk.Str(client, "dic"));
        p.IcDph = Clean(Fk.Str(client, "icDph"))?.Replace(" ", "").ToUpperInvariant();
        p.Street = Clean(Fk.Str(client, "street"));
        p.City = Clean(Fk.Str(client, "city"));
        p.Zip = Clean(Fk.Str(client, "postalCode"));
        p.Country = CountryOf(client);
        p.Email = Clean(Fk.Str(client, "email"));
        p.Iban = Clean(Fk.Str(client, "iban"))?.Replace(" ", "");
        // VAT-payer status follows solely from having a non-empty IC DPH after cleaning.
        p.IsVatPayer = !string.IsNullOrEmpty(p.IcDph);
        p.IsNaturalPerson = Fk.Bool(client, "isPrivatePerson");
        // Due days are taken only when positive, and the cast drops any fraction.
        if (Fk.Dec(client, "dueDateDays") is { } days and > 0) p.DefaultDueDays = (int)days;
        // Must run last, because the search key is built from Name, Ico and City set just above.
        p.SearchKey = SearchText.Key(p.Code, p.Name, p.Ico, p.City);
    }

    /// <summary>Krajina z kódu krajiny klienta, inak z predpony IČ DPH (<c>SK…</c>), inak SK.</summary>
    public static string CountryOf(JsonElement client)
    {
        // A two-letter country code wins; a three-letter code such as SVK is ignored and falls
        // through to the IC DPH prefix.
        var code = Fk.Prop(client, "countryObject") is { } co ? Fk.Str(co, "countryCode") : null;
        var c = code?.ToUpperInvariant();
        if (c is { Length: 2 }) return c;
        var icdph = Clean(Fk.Str(client, "icDph"))?.Replace(" ", "").ToUpperInvariant();
        // For example, "sk 2020123456" yields "SK"; with no usable code and no letter prefix the
        // result is "SK".
        return icdph?.Length >= 2 && char.IsLetter(icdph[0]) && char.IsLetter(icdph[1]) ? icdph[..2] : "SK";
    }

    /// <summary>Kľúč dodávateľa: prvé dve slová normalizovaného názvu bez interpunkcie a právnej formy.</summary>
    public static string? SupplierKey(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return null;
        var n = FakturujAccounts.Normalize(name);
        // Every non-alphanumeric character found in the normalized name becomes a separator, plus
        // space, so "alfa beta s.r.o." splits into alfa, beta, s, r, o.
        var sep = n.Where(c => !char.IsLetterOrDigit(c)).Append(' ').Distinct().ToArray();
        // Legal-form and title tokens such as s, r, o are dropped, and at most two words remain,
        // giving "alfa beta" above.
        var words = n.Split(sep, StringSplitOptions.RemoveEmptyEntries).Where(w => !LegalWords.Contains(w)).Take(2).ToList();
        // Keys shorter than three letters in total are rejected, so "ab s.r.o." gives null.
        return words.Count > 0 && words.Sum(w => w.Length) >= 3 ? string.Join(' ', words) : null;
    }

    public static DocumentInput Issued(JsonElement d, DocumentType type, Guid? partnerId,
        decimal? fallbackRate = null,
        Func<JsonElement, string?>? itemAccount = null,
        bool keepDelivery = false)
    {
        // The number field depends on the document type; a missing number stops the import.
        var number = (type == DocumentType.AdvanceInvoice ? Fk.Str(d, "advanceInvoiceNumber")
            : type == DocumentType.CreditNote ? Fk.Str(d, "creditNoteNumber")
            : Fk.Str(d, "invoiceNumber"))
            ?? throw new ApiException(422, "Doklad bez čísla", "Doklad fakturuj.si nemá číslo.", errorCode: "fakturuj_number_missing");
        var issue = Fk.Day(d, "issueDate") ?? throw new ApiException(422, "Doklad bez dátumu", $"Doklad {number} nemá dátum vystavenia.", errorCode: "fakturuj_date_missing");
        // A delivery date in a different year from the issue date is replaced by the issue date
        // unless keepDelivery is set; DeliveryInOtherYear reports the same case.
        var delivery = Fk.Day(d, "deliveryDate") is { } del && (del.Year == issue.Year || keepDelivery) ? del : issue;
        var currency = (Fk.Str(d, "currency") ?? "EUR").ToUpperInvariant();
        // Currency is uppercased first, because Rate recognises only the exact string "EUR".
        var rate = Rate(currency, Fk.Dec(d, "exchangeRate"), fallbackRate, number, issue);
        var items = IssuedItems(d, itemAccount);
        // A document whose items yield no lines is rejected.
        if (items.Count == 0)
            throw new ApiException(422, "Doklad bez položiek", $"Doklad {number} nemá položky.", errorCode: "fakturuj_items_missing");

        var note = Clean(Fk.Str(d, "note"));
        // The credited invoice number comes from the nested invoice object if present, otherwise
        // from the document's own invoiceNumber.
        var credited = type == DocumentType.CreditNote
            ? (Fk.Prop(d, "invoice") is { } co ? Fk.Str(co, "invoiceNumber") : null) ?? Fk.Str(d, "invoiceNumber")
            : null;
        if (type == DocumentType.CreditNote && credited is not null)
            note = "Dobropis k faktúre " + credited + (note is null ? "" : " – " + note);

        // Fires only when the source delivery date was replaced above, so the original date is
        // kept in the note.
        if (Fk.Day(d, "deliveryDate") is { } sourceDelivery && sourceDelivery != delivery)
            note = $"Dodanie podľa fakturuj.si {sourceDelivery:d. M. yyyy}" + (note is null ? "" : " – " + note);

        // Each prefix is prepended, so the final note reads exemption reason, then delivery note,
        // then credit note text, then the source note.
        if (Fk.Str(d, "vatExemptionReason") is { } reason)
            note = Reason(reason) + (note is null ? "" : " – " + note);

        // A due date before the issue date, or none, becomes the issue date.
        var due = Fk.Day(d, "dueDate") is { } du && du >= issue ? du : issue;

        return new DocumentInput(
            type, number, partnerId, issue, due, delivery, delivery, currency, rate,
            Clean(Fk.Str(d, "variableSymbol")),
            Clean(Fk.Str(d, "constantSymbol")),
            Clean(Fk.Str(d, "specificSymbol")),
            Clean(Fk.Str(d, "orderReference")),
            note, null, null,
            Method(Fk.Str(d, "paymentMethod")),
            items, null,
            Clean(Fk.Str(d, "contractReference")),
            null, false, null, number, null, null, null, false, false, null, null,
            false, null, null, null, null, null, null, null, null, false);
    }

    /// <summary>
    /// Položky vystaveného dokladu: riadky s percentuálnou zľavou, zľava sumou na položku ako samostatný
    /// záporný riadok a zľava na doklad rozdelená podľa sadzieb DPH a v nich podľa účtov.
    /// </summary>
    static List<DocumentItemDto> IssuedItems(JsonElement d, Func<JsonElement, string?>? itemAccount)
    {
        // Lines go into dto in output order, while parts keeps the net per VAT rate and account
        // for splitting the document discount.
        var dto = new List<DocumentItemDto>();
        var parts = new List<(string Rate, string? Account, decimal Net)>();
        var line = 1;
        var centTotals = CentTotals(d);

        foreach (var item in Fk.Arr(d, "items"))
        {
            var quantity = Fk.Dec(item, "quantity") ?? 1m;
            var price = Fk.Dec(item, "price") ?? 0m;
            var rate = RateCode(Fk.Dec(item, "vatRate"));
            var account = itemAccount?.Invoke(item);
            // An amount discount applies only to items that IsGrossFirst does not flag for this
            // totals version; otherwise the item falls back to the percent discount.
            var amountOff = Fk.Str(item, "discountType") == "AMOUNT" && !IsGrossFirst(item, centTotals)
                ? Math.Max(0m, Money.R2(Fk.Dec(item, "discountValue") ?? 0m)) : 0m;
            // Amount and percent discounts are exclusive; a percent is clamped to 0–100.
            var percentOff = amountOff > 0 ? 0m : Math.Clamp(Fk.Dec(item, "discount") ?? 0m, 0m, 100m);

            dto.Add(new DocumentItemDto(null, line++, Description(item), quantity, Fk.Str(item, "unit") ?? "ks",
                price, rate, percentOff, account, null, null, null));

            // The net is rounded per line, so document totals are sums of rounded lines.
            var net = Money.R2(quantity * price * (1 - percentOff / 100m));
            if (amountOff > 0 && net != 0)
            {
                // Zľava sumou na položku ide samostatným záporným riadkom, najviac do výšky riadku.
                var cut = Math.Min(amountOff, Math.Abs(net)) * Math.Sign(net);
                dto.Add(new DocumentItemDto(null, line++, "Zľava – " + Description(item), 1m, "ks", -cut,
                    rate, 0m, account, null, null, null));
                net -= cut;
            }

            // Nets are summed per pair of VAT rate and account, so the document discount can later
            // reduce each account's base.
            var index = parts.FindIndex(p => p.Rate == rate && p.Account == account);
            if (index < 0) parts.Add((rate, account, net));
            else parts[index] = (rate, account, parts[index].Net + net);
        }

        var afterLines = parts.Sum(p => p.Net);
        var percent = Math.Clamp(Fk.Dec(d, "discount") ?? 0m, 0m, 100m);
        var total = Fk.Dec(d, "discountTotal") ?? 0m;
        // A percent discount takes precedence over a fixed total; a fixed total applies only to a
        // positive base and is capped at it.
        var amount = percent > 0 ? Money.R2(afterLines * percent / 100m)
            : total > 0 && afterLines > 0 ? Math.Min(Money.R2(total), afterLines)
            : 0m;
        if (amount == 0 || afterLines == 0) return dto;

        // Zľava na doklad sa delí podľa základu DPH: znižuje základ každej sadzby a v nej každého
        // účtu o svoj podiel.
        var groups = parts.GroupBy(p => p.Rate).Select(g => (Rate: g.Key, Net: g.Sum(x => x.Net), Parts: g.ToList())).OrderByDescending(r => decimal.Parse(r.Rate, CultureInfo.InvariantCulture)).ToList();
        var groupAmounts = Split(amount, groups.Select(r => r.Net).ToList());
        var note = percent > 0 ? "Zľava " + percent.ToString("0.##", CultureInfo.InvariantCulture) + " % na doklad" : "Zľava na doklad";
        for (var i = 0; i < groups.Count; i++)
        {
            if (groupAmounts[i] == 0) continue;
            // The rate is named in the text only when there is more than one rate group.
            var reason = groups.Count > 1 ? note + " (položky so sadzbou " + groups[i].Rate + " %)" : note;
            var full = groupAmounts[i];
            // Within a rate, the group's share is split again by each account's net, and each part
            // becomes its own negative line.
            var cuts = Split(full, groups[i].Parts.Select(p => p.Net).ToList());
            for (var j = 0; j < cuts.Count; j++)
            {
                if (cuts[j] == 0) continue;
                var account = groups[i].Parts[j].Account;
                dto.Add(new DocumentItemDto(null, line++, reason, 1m, "ks", -cuts[j], groups[i].Rate, 0m, account, null, null, null));
            }
        }
        return dto;
    }

    /// <summary>
    /// Splits amount in proportion to bases. Whatever rounding leaves over is added to the first
    /// largest base, so the result always sums exactly to amount. An empty list returns empty; an
    /// all-zero base puts the whole amount on the first entry.
    /// </summary>
    static List<decimal> Split(decimal amount, List<decimal> bases)
    {
        var total = bases.Sum();
        var result = bases.Select(b => total == 0 ? 0m : Money.R2(amount * b / total)).ToList();
        if (result.Count == 0) return result;
        var biggest = 0;
        for (var i = 1; i < bases.Count; i++) if (bases[i] > bases[biggest]) biggest = i;
        result[biggest] += amount - result.Sum();
        return result;
    }

    /// <summary>Doklad so súčtami verzie 2 a vyššej (<c>totalsVersion</c>).</summary>
    static bool CentTotals(JsonElement d) => Fk.Dec(d, "totalsVersion") is >= 2m;

    /// <summary>
    /// Korekcie DPH podľa sadzby pre položky s cenou s DPH pri dokladoch so súčtami verzie 2: rozdiel
    /// medzi sumou s DPH a zaokrúhleným základom a daňou.
    /// </summary>
    public static Dictionary<string, decimal> IssuedVatCorrections(JsonElement d)
    {
        var corrections = new Dictionary<string, decimal>();
        if (!CentTotals(d)) return corrections;
        foreach (var item in Fk.Arr(d, "items"))
        {
            // Only items that IsGrossFirst flags for these totals get a correction, and zero-rate
            // items have none.
            if (!IsGrossFirst(item, true)) continue;
            var rate = RateCode(Fk.Dec(item, "vatRate"));
            var vat = decimal.Parse(rate, CultureInfo.InvariantCulture);
            if (vat == 0) continue;
            var gross = Money.R2((Fk.Dec(item, "priceWithVat") ?? 0m) * (Fk.Dec(item, "quantity") ?? 1m)
                * (1 - Math.Clamp(Fk.Dec(item, "discount") ?? 0m, 0m, 100m) / 100m));
            var net = Money.R2(gross / (1 + vat / 100m));
            // The difference between the gross and the rounded net plus rounded VAT is kept per
            // rate, so the recomputed total matches the gross prices.
            var computed = gross - net - Money.R2(net * vat / 100m);
            if (computed != 0)
                corrections[rate] = corrections.GetValueOrDefault(rate) + computed;
        }
        return corrections;
    }

    public static List<(DateOnly Date, decimal Amount)> CardPayments(JsonElement d)
    {
        var currency = (Fk.Str(d, "currency") ?? "EUR").ToUpperInvariant();
        var registry = Fk.Arr(d, "payments");
        // Only INTEGRATION payments in the document's currency count; a payment with no currency
        // is taken to be in the document's currency.
        var entries = registry
            .Where(r => Fk.Str(r, "source") == "INTEGRATION" && (Fk.Str(r, "currency") ?? currency).ToUpperInvariant() == currency)
            .Select(r => (Date: Fk.Day(r, "date"), Amount: Fk.Dec(r, "amount")))
            .Where(r => r.Date is not null && r.Amount > 0)
            .Select(r => (Date: r.Date!.Value, Amount: Money.R2(r.Amount!.Value)))
            .ToList();
        // A non-empty payment list is final even when nothing in it qualifies, so the fallback
        // below runs only when the list is empty.
        if (entries.Count > 0 || registry.Count > 0) return entries;

        var method = Fk.Str(d, "paymentMethod");
        // With no payment list, a paid card or online-payment document counts as one payment of
        // its full total on paidAt.
        if ((method == "ONLINE_PAYMENT" || method == "CARD") && Fk.Str(d, "state") == "PAID"
            && Fk.Day(d, "paidAt") is { } paidAt && SourceGross(d) is { } gross && gross > 0)
            return [(paidAt, gross)];
        return [];
    }

    /// <summary>Celková suma dokladu v mene dokladu, zaokrúhlená na centy.</summary>
    public static decimal? SourceGross(JsonElement d) =>
        Fk.Dec(d, "totalSum") is { } v ? Money.R2(v) : null;

    /// <summary>Suma s DPH, ako ju z položiek vypočíta UCTÚJ: základ a daň za každú sadzbu
    /// plus korekcie DPH.</summary>
    public static decimal ComputedGross(JsonElement d)
    {
        // Passing no account callback means lines are built exactly as in Issued but without
        // account assignment.
        var dtos = IssuedItems(d, null);
        var corrections = IssuedVatCorrections(d);
        decimal total = 0;
        foreach (var g in dtos.GroupBy(i => i.VatRateCode))
        {
            // Each rate's base sums the rounded line nets, and its VAT is computed once on that
            // base, as the importer's totals do.
            var net = g.Sum(i => Money.R2(i.Quantity * i.UnitPrice * (1 - i.DiscountPercent / 100m)));
            total += net + Money.R2(net * decimal.Parse(g.Key, CultureInfo.InvariantCulture) / 100m)
                + corrections.GetValueOrDefault(g.Key);
        }
        return total;
    }

    public static DateOnly? DeliveryInOtherYear(JsonElement d)
        => Fk.Day(d, "deliveryDate") is { } del && Fk.Day(d, "issueDate") is { } issue && del.Year != issue.Year ? del : null;

    /// <summary>Texty výdavku: kategória, názov a názvy položiek.</summary>
    public static IEnumerable<string?> ExpenseTexts(JsonElement e)
    {
        // The category may be an object with a name or a plain string; other shapes give null.
        var category = Fk.Prop(e, "category") is { } c
            ? (c.ValueKind == JsonValueKind.Object ? Fk.Str(c, "name") : c.ValueKind == JsonValueKind.String ? c.GetString() : null)
            : null;
        // The sequence can contain nulls, so callers must skip them.
        return new[] { category, Fk.Str(e, "name") }
            .Concat(Fk.Arr(e, "items").Select(it => Fk.Str(it, "name")));
    }

    /// <summary>Suma a DPH výdavku zaokrúhlené na centy.</summary>
    public static (decimal? Gross, decimal? Vat) ExpenseTotals(JsonElement e) =>
        (Fk.Dec(e, "price") is { } p ? Money.R2(p) : null, Fk.Dec(e, "vatAmount") is { } v ? Money.R2(v) : null);

    /// <summary>Upozornenie, keď DPH výdavku bez položiek a rozpisu nezodpovedá jednej sadzbe.</summary>
    public static string? ExpenseReview(JsonElement e)
    {
        // Warns only about expenses with neither items nor a VAT breakdown, the case where Expense
        // must infer one rate.
        if (Fk.Arr(e, "items").Count > 0 || Fk.Arr(e, "vatBreakdown").Count > 0) return null;
        var gross = Fk.Dec(e, "price") ?? 0m;
        var vat = Fk.Dec(e, "vatAmount") ?? 0m;
        var net = gross - vat;
        // Gross 120 with VAT 20 gives 20 % and passes; gross 115 with VAT 15 gives 15 %, matches
        // no rate and returns the warning.
        if (vat <= 0 || net <= 0 || ImpliedRateCode(vat, net) is not null) return null;
        return $"DPH {Money.Format(vat)} zo sumy {Money.Format(gross)} nezodpovedá jednej sadzbe ({Money.R2(vat / net * 100m).ToString("0.##", CultureInfo.InvariantCulture)} %) – rozpíšte doklad podľa sadzieb";
    }

    static string? ImpliedRateCode(decimal vat, decimal net)
    {
        // Sadzba sa odvodí z pomeru DPH k základu s toleranciou 1 bodu.
        var pct = Money.R2(vat / net * 100m);
        // Unlike RateCode, zero is not a candidate, because a positive VAT cannot imply it.
        foreach (var known in new decimal[] { 23, 19, 5, 20, 10 })
            if (Math.Abs(pct - known) < 1m) return known.ToString(CultureInfo.InvariantCulture);
        return null;
    }

    public static DocumentInput Expense(JsonElement e, Guid? partnerId, decimal? fallbackRate = null,
        string? account = null)
    {
        // Expenses use their name as the number, falling back to a fixed text.
        var number = Clean(Fk.Str(e, "name")) ?? "Výdavok";
        // The date is issueDate, otherwise date; without either the import fails.
        var date = Fk.Day(e, "issueDate") ?? Fk.Day(e, "date")
            ?? throw new ApiException(422, "Výdavok bez dátumu", $"Výdavok {number} nemá dátum.", errorCode: "fakturuj_date_missing");
        var currency = (Fk.Str(e, "currency") ?? "EUR").ToUpperInvariant();
        var rate = Rate(currency, Fk.Dec(e, "exchangeRate"), fallbackRate, number, date);

        var items = new List<DocumentItemDto>();
        var line = 1;
        foreach (var it in Fk.Arr(e, "items"))
        {
            // Expense lines carry no discount, and all of them get the same account.
            items.Add(new DocumentItemDto(null, line++, Description(it), Fk.Dec(it, "quantity") ?? 1,
                Fk.Str(it, "unit") ?? "ks", Fk.Dec(it, "price") ?? 0, RateCode(Fk.Dec(it, "vatRate")), 0,
                account, null, null, null));
        }
        if (items.Count == 0)
        {
            // Bez položiek: riadok za každú sadzbu z rozpisu DPH so základom z rozpisu.
            foreach (var b in Fk.Arr(e, "vatBreakdown"))
                items.Add(new DocumentItemDto(null,
                    line++, $"{number} – základ {(Fk.Dec(b, "rate") ?? 0):0.##} %", 1,
                    "ks", Fk.Dec(b, "base") ?? 0, RateCode(Fk.Dec(b, "rate")), 0, account, null, null, null));
        }

        var review = ExpenseReview(e);
        // Last resort: one line at the inferred rate with the net as its price, or, when no rate
        // fits, the full gross at rate "0".
        if (items.Count == 0)
        {
            var gross = Fk.Dec(e, "price") ?? 0m;
            var vat = Fk.Dec(e, "vatAmount") ?? 0m;
            var net = gross - vat;
            var rateCode = vat > 0 && net > 0 ? ImpliedRateCode(vat, net) : null;
            items.Add(new DocumentItemDto(null, 1,
                number, 1, "ks", rateCode is not null ? Money.R2(net) : gross, rateCode ?? "0", 0, account,
                null, null, null));
        }

        // The review warning comes first in the description, so it stays visible to whoever opens
        // the document.
        var description = string.Join(" – ", new[]
            {
                review,
                Fk.Prop(e, "category") is { } category ? Fk.Str(category, "name") : null,
                Clean(Fk.Str(e, "description")),
            }
            .Where(s => !string.IsNullOrEmpty(s)));
        var supplierNumber = Clean(Fk.Str(e, "supplierInvoiceNumber")) ?? Clean(Fk.Str(e, "expenseNumber"));

        return new DocumentInput(
            DocumentType.ReceivedInvoice, null, partnerId, date,
            Fk.Day(e, "dueDate") is { } x && x >= date ? x : date,
            date, Fk.Day(e, "deliveryDate") ?? date, currency, rate,
            Clean(Fk.Str(e, "variableSymbol")) ?? Digits(supplierNumber),
            null, null, null,
            description.Length > 0 ? description : null, null, null,
            PaymentMethod.Transfer, items, null, null, null, false, date, supplierNumber,
            Clean(Fk.Str(e, "supplierIban"))?.Replace(" ", ""),
            null, null, false, false, null, null,
            false, null, null, null, null, null, null, null, null, false);
    }

    /// <summary>Kurz dokladu: pre EUR 1, inak kurz z dokladu, potom náhradný kurz;
    /// bez kurzu doklad neprejde.</summary>
    public static decimal Rate(string currency, decimal? documentRate, decimal? fallbackRate,
        string number, DateOnly issue)
    {
        // EUR always has rate 1, even when the document states another.
        if (currency == "EUR") return 1;
        // A positive rate on the document beats the fallback; zero or negative rates are ignored.
        if (documentRate is > 0) return documentRate.Value;
        if (fallbackRate is > 0) return fallbackRate.Value;
        throw new ApiException(422, "Chýba kurz",
            $"Doklad {number} v mene {currency} ({issue:d. M. yyyy}) nemá kurz a v kurzovom lístku nie je kurz ECB z predchádzajúceho dňa.",
            errorCode: "fakturuj_rate_missing");
    }

    static string Description(JsonElement it)
    {
        // The item description, if any, is appended in parentheses after the name.
        var name = Clean(Fk.Str(it, "name")) ?? "Položka";
        var extra = Clean(Fk.Str(it, "description"));
        return extra is null ? name : name + " (" + extra + ")";
    }

    /// <summary>
    /// Codes without a fixed text are kept in the note after a generic prefix.
    /// </summary>
    static string Reason(string code) => code switch
    {
        "REVERSE_CHARGE" => "Prenesenie daňovej povinnosti – dodanie služby do iného členského štátu (§ 15 ods. 1 ZDPH)",
        "THIRD_COUNTRY" => "Miesto dodania mimo EÚ – bez DPH",
        "EXEMPT" => "Oslobodené od DPH",
        _ => "Bez DPH: " + code,
    };

    /// <summary>
    /// Whitespace-only values count as missing, so fallbacks with ?? apply to them too.
    /// </summary>
    static string? Clean(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// Keeps only digits, so "SK 2020/123" becomes "2020123"; a value with no digits gives null.
    /// </summary>
    static string? Digits(string? s) => s is null ? null : new string(s.Where(char.IsDigit).ToArray()) is { Length: > 0 } x ? x : null;

    /// <summary>
    /// Entries are single lowercase tokens, because SupplierKey compares words after splitting on
    /// punctuation, which is how "s.r.o." is removed as s, r and o.
    /// </summary>
    static readonly HashSet<string> LegalWords =
    [
        "sro", "s", "r", "o", "as", "a", "spol", "ltd", "limited", "inc", "llc", "gmbh", "se", "pbc", "bv", "nv", "plc",
        "corp", "corporation", "co", "company", "ag", "sa", "kft", "zoo", "oy", "ab", "srl", "spa",
        "the", "mgr", "ing", "bc", "dr", "mudr", "judr", "phdr", "rndr", "paeddr", "doc", "prof", "phd", "mba", "arch",
    ];
}
