using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Vat;

/// <summary>
/// Jediné miesto, kde sa rozhoduje o daňovom režime firmy. Endpointy sa pýtajú tu,
/// nikdy <c>Company.IsVatPayer</c> priamo – inak by každý z nich rozhodoval po svojom.
/// Vstupom sú nastavenia firmy; všetko ostatné je od nich odvodené (§ 69 a § 72
/// zákona č. 222/2004 Z. z.).
/// </summary>
public sealed record VatStatus(bool IsVatPayer, string? Registration)
{
    /// <summary>Firma vedie jednoduché účtovníctvo.</summary>
    public bool SingleEntry { get; init; }
    /// <summary>Koeficient odpočtu DPH (1 = bez krátenia).</summary>
    public decimal Coefficient { get; init; } = 1m;

    /// <summary>Je firma na DPH zaregistrovaná vôbec? Aj § 7 a § 7a registruje.</summary>
    public bool IsRegistered => IsVatPayer || Registration is VatPolicy.RegistrationAcquirer or VatPolicy.RegistrationServices;

    /// <summary>Účtujú sa daňové doklady a DPH v nich – len platiteľ.</summary>
    public bool BooksVat => IsVatPayer;

    /// <summary>Podáva priznanie – platiteľ aj osoba registrovaná podľa § 7 / § 7a.</summary>
    public bool FilesReturn => IsRegistered;

    /// <summary>Kontrolný výkaz – len platiteľ.</summary>
    public bool FilesControlStatement => IsVatPayer;

    /// <summary>Súhrnný výkaz – platiteľ aj osoba registrovaná podľa § 7 / § 7a.</summary>
    public bool FilesSummaryStatement => IsRegistered;

    /// <summary>
    /// Null Registration means a non-payer without voluntary registration, which gets the default
    /// label.
    /// </summary>
    public string RegistrationLabel => Registration switch
    {
        VatPolicy.RegistrationPayer => "Platiteľ dane podľa § 4",
        VatPolicy.RegistrationAcquirer => "Osoba registrovaná podľa § 7",
        VatPolicy.RegistrationServices => "Osoba registrovaná podľa § 7a",
        _ => "Neplatiteľ DPH",
    };
}

/// <summary>Odvodené pravidlá režimu – to isté, čo o sebe povie endpoint <c>vat-policy</c>.</summary>
public sealed record VatPolicyDto(
    bool IsVatPayer,
    string? Registration,
    string RegistrationLabel,
    bool BooksVat,
    bool FilesReturn,
    bool FilesControlStatement,
    bool FilesSummaryStatement,
    string DefaultVatRateCode);

/// <summary>Odvodenie <see cref="VatStatus"/> z nastavení firmy.</summary>
public static class VatPolicy
{
    // § 4 je predvolba aj pri chýbajúcom údaji – aj vtedy sa účtuje DPH ako doteraz.
    public const string RegistrationPayer = "§4";
    public const string RegistrationAcquirer = "§7";
    public const string RegistrationServices = "§7a";
 
    public const string NotVatPayerCode = "not_vat_payer";

    /// <summary>Kód chyby pre DPH na vlastnom doklade neplatiteľa.</summary>
    public const string VatNotPayerCode = "vat_not_payer";

    /// <summary>
    /// The company's deduction coefficient is carried over here. The other overloads leave it at 1.
    /// </summary>
    public static VatStatus Of(Company c) => Of(c.IsVatPayer, c.VatRegistration, c.AccountingSystem) with { Coefficient = c.VatCoefficient };

    public static VatStatus Of(bool isVatPayer, string? registration, AccountingSystem accountingSystem = AccountingSystem.DoubleEntry)
    {
        // Trimmed so that " §7a " still matches the constants.
        var r = registration?.Trim();
        // Neplatiteľ nemôže byť § 4; dobrovoľnú registráciu (§ 7, § 7a) môže mať ale aj on.
        var voluntary = r is RegistrationAcquirer or RegistrationServices;
        // A payer with a missing or unknown registration becomes §4. A non-payer keeps only §7 or
        // §7a, otherwise null.
        var status = isVatPayer
            ? new VatStatus(true, voluntary ? r! : RegistrationPayer)
            : new VatStatus(false, voluntary ? r : null);
        return status with { SingleEntry = accountingSystem == AccountingSystem.SingleEntry };
    }

    public static async Task<VatStatus> OfAsync(AppDbContext db, Guid companyId)
    {
        // Only the four needed columns are loaded. An unknown company is NotFound here, unlike
        // VatPeriods.OfCompanyAsync, which defaults.
        var c = await db.Companies.Where(x => x.Id == companyId)
                .Select(x => new { x.IsVatPayer, x.VatRegistration, x.AccountingSystem, x.VatCoefficient })
                .FirstOrDefaultAsync()
            ?? throw ApiException.NotFound("Firma");
        return Of(c.IsVatPayer, c.VatRegistration, c.AccountingSystem) with { Coefficient = c.VatCoefficient };
    }

    /// <summary>
    /// Predvolená sadzba DPH na nových položkách. Pre neplatiteľa je to 0 % – položka bez dane.
    /// </summary>
    public static string DefaultRateCode(VatStatus status, IEnumerable<VatRate> rates)
    {
        var list = rates.ToList();
        // A non-payer gets the first 0 % rate in list order. The literal "0" is used when no such
        // rate is configured.
        if (!status.BooksVat)
        {
            // Tvrdá 0 % – položka bez dane.
            return list.Where(r => r.Rate == 0).Select(r => r.Code).FirstOrDefault() ?? "0";
        }

        // Platiteľ – štandardná, teda najvyššia sadzba.
        return list.OrderByDescending(r => r.Rate).Select(r => r.Code).FirstOrDefault()
            ?? "23";
    }

    /// <summary>
    /// Ako vyššie, ale zo sadzieb platných v deň <paramref name="date"/>.
    /// </summary>
    public static string DefaultRateCode(VatStatus status, IEnumerable<VatRate> rates, DateOnly date)
        => DefaultRateCode(status, VatRates.At(rates, date).Values);

    /// <summary>
    /// These are the document types RequireNoVatOnOwnDocument checks. Other types, such as received
    /// documents, may carry the supplier's VAT even for a non-payer.
    /// </summary>
    public static bool IsOwnIssuedDocument(DocumentType t)
        => t is DocumentType.Invoice or DocumentType.DeliveryNote or DocumentType.Quote
            or DocumentType.CreditNote;

    /// <summary>
    /// Neplatiteľ nemôže na vlastnom vystavenom doklade uviesť DPH (§ 69 ods. 5 a § 72
    /// zákona č. 222/2004 Z. z.).</summary>
    public static void RequireNoVatOnOwnDocument(VatStatus s, DocumentType type, IEnumerable<decimal> itemRates)
    {
        // The order of checks is payer first, then document type, then item rates. Empty
        // itemRates, or only 0 % rates, always pass.
        if (s.IsVatPayer) return;
        if (!IsOwnIssuedDocument(type)) return;
        if (!itemRates.Any(r => r > 0)) return;
        throw new ApiException(
            400,
            "Neplatná požiadavka",
            "Firma nie je platiteľom DPH – vlastný vystavený doklad nemôže obsahovať DPH (§ 69 ods. 5 a § 72 zákona č. 222/2004 Z. z.); položkám nastavte sadzbu 0 %. Nastavenie: Firma → Všeobecné nastavenia → DPH.",
            new Dictionary<string, string[]> { ["items"] = ["Firma nie je platiteľom DPH – vlastný vystavený doklad nemôže obsahovať DPH (§ 69 ods. 5 a § 72 zákona č. 222/2004 Z. z.); položkám nastavte sadzbu 0 %. Nastavenie: Firma → Všeobecné nastavenia → DPH."] },
            VatNotPayerCode);
    }

    /// <summary>
    /// Each Require method throws a conflict with NotVatPayerCode, so clients can tell a wrong VAT
    /// regime from other errors.
    /// </summary>
    public static void RequireReturn(VatStatus s)
    {
        if (!s.FilesReturn) throw NotVatPayer("priznanie DPH podáva platiteľ alebo osoba registrovaná podľa § 7 / § 7a");
    }

    public static void RequireControlStatement(VatStatus s)
    {
        if (!s.FilesControlStatement) throw NotVatPayer("kontrolný výkaz podáva len platiteľ DPH");
    }

    public static void RequireSummaryStatement(VatStatus s)
    {
        if (!s.FilesSummaryStatement) throw NotVatPayer("súhrnný výkaz podáva platiteľ alebo osoba registrovaná podľa § 7 / § 7a");
    }

    /// <summary>
    /// This returns the exception instead of throwing it, so callers decide where to throw.
    /// </summary>
    public static ApiException NotVatPayer(string why)
        => ApiException.Conflict(
            $"Firma nie je platiteľom DPH – {why}. Nastavenie: Firma → Všeobecné nastavenia → DPH.",
            NotVatPayerCode);
}
