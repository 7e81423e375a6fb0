namespace Briremex.Api.Features.Import;

/// <summary>Súradnica SZCP na riadku účtovnej knihy.</summary>
/// <param name="CostCenterCode">Kód strediska (SZCP).</param>
/// <param name="CostCenterName">Názov strediska (SZCP).</param>
/// <param name="ProjectCode">Kód projektu (SZCP).</param>
/// <param name="ProjectName">Názov projektu (SZCP).</param>
/// <param name="ActivityCode">Kód zákazky/činnosti (SZCP).</param>
/// <param name="ActivityName">Názov zákazky/činnosti (SZCP).</param>
/// <param name="EmployeeCode">Kód zamestnanca (SZCP).</param>
/// <param name="EmployeeFirstName">Meno zamestnanca (SZCP).</param>
/// <param name="EmployeeLastName">Priezvisko zamestnanca (SZCP).</param>
/// <param name="CostCenterNumber">Číslo strediska (SZCP).</param>
/// <param name="ProjectNumber">Číslo projektu (SZCP).</param>
/// <param name="ActivityNumber">Číslo zákazky/činnosti (SZCP).</param>
/// <param name="EmployeeNumber">Číslo zamestnanca (SZCP).</param>
public sealed record EudSzcp(
    string? CostCenterCode,
    string? CostCenterName,
    string? ProjectCode,
    string? ProjectName,
    string? ActivityCode,
    string? ActivityName,
    string? EmployeeCode,
    string? EmployeeFirstName,
    string? EmployeeLastName,
    string? CostCenterNumber,
    string? ProjectNumber,
    string? ActivityNumber,
    string? EmployeeNumber)
{
/// <summary>Prázdna súradnica SZCP (všetky dimenzie null).</summary>
public static readonly EudSzcp Empty = new EudSzcp(null, null, null, null, null, null, null, null, null, null, null, null, null);
/// <summary>
/// Record equality compares all 13 fields by value, so any instance built with all nulls counts as
/// empty. Empty strings are not null, so a coordinate holding "" in any field is not empty.
/// </summary>
public bool IsEmpty => this == Empty;
}
/// <summary>Jeden pohyb účtu — riadok <c>dlh_pol.dbf</c> v poradí súboru.</summary>
public sealed class EudPostingLine
{
/// <summary>1-základné poradie riadku v účtovnej knihe (stabilné).</summary>
public int LineNo { get; init; }
/// <summary>Pôvodné polia zdrojového riadku.</summary>
public required System.Collections.Generic.IReadOnlyList<string> Raw { get; init; }
/// <summary>Počet polí v riadku.</summary>
public int FieldCount => Raw.Count;
/// <summary>True pri úplnom rozložení riadku.</summary>
public bool FullLayout { get; init; }
/// <summary>Syntetický účet na strane MD.</summary>
public string? DebitSynthetic { get; init; }
/// <summary>Analytický účet na strane MD.</summary>
public string? DebitAnalytic { get; init; }
/// <summary>Syntetický účet na strane Dal.</summary>
public string? CreditSynthetic { get; init; } // credit
/// <summary>Analytický účet na strane Dal.</summary>
public string? CreditAnalytic { get; init; }
/// <summary>Čiastka v domácej mene.</summary>
public decimal AmountDomestic { get; init; }
/// <summary>Čiastka v cudzej mene.</summary>
public decimal? AmountForeign { get; init; }
/// <summary>Text riadku.</summary>
public string? Text { get; init; }
/// <summary>Kód typu sumy.</summary>
public string? SumTypeCode { get; init; }
/// <summary>Typ sumy.</summary>
public Briremex.Api.Features.Vat.SumType SumType { get; init; }
/// <summary>Číslo uhrádzaného dokladu.</summary>
public string? PaidDocumentNumber { get; init; }
/// <summary>Číslo odpočítavaného dokladu.</summary>
public string? DeductedDocumentNumber { get; init; }
/// <summary>Oddiel kontrolného výkazu.</summary>
public string? KvSection { get; init; }
/// <summary>Druh tovaru (kontrolný výkaz).</summary>
public string? KvGoodsKind { get; init; }
/// <summary>Kód tovaru (kontrolný výkaz).</summary>
public string? KvGoodsCode { get; init; }
/// <summary>Merná jednotka (kontrolný výkaz).</summary>
public string? KvUnit { get; init; }
/// <summary>Množstvo (kontrolný výkaz).</summary>
public decimal? KvQuantity { get; init; }
/// <summary>Stredisko SZCP.</summary>
public string? CostCenterId { get; init; }
/// <summary>Projekt SZCP.</summary>
public string? ProjectId { get; init; }
/// <summary>Zákazka/činnosť SZCP.</summary>
public string? ActivityId { get; init; }
/// <summary>Zamestnanec SZCP.</summary>
public string? EmployeeId { get; init; }
/// <summary>Úhrada s opačným znamienkom.</summary>
public bool OppositeSignPayment { get; init; }
/// <summary>Identifikátor záznamu uhrádzaného dokladu.</summary>
public string? PaidDocumentRecordId { get; init; }
/// <summary>Identifikátor záznamu odpočítavaného dokladu.</summary>
public string? DeductedDocumentRecordId { get; init; }
/// <summary>Kód účtu MD, napr. „361.011", alebo null, ak je syntetický účet prázdny.</summary>
public string? DebitAccount => EudAccounts.Format(DebitSynthetic, DebitAnalytic);
/// <summary>Kód účtu Dal, napr. „311.211", alebo null, ak je syntetický účet prázdny.</summary>
public string? CreditAccount => EudAccounts.Format(CreditSynthetic, CreditAnalytic);
/// <summary>Znamienková suma: čiastka kladne na strane MD, záporne na strane Dal.</summary>
public decimal SignedAmount => (DebitAccount is null ? 0m : AmountDomestic) - (CreditAccount is null ? 0m : AmountDomestic);
/// <summary>Opačná znamienková suma (Dal mínus MD).</summary>
public decimal CreditMinusDebit => -SignedAmount;
/// <summary>Súradnica SZCP (stredisko / zákazka / činnosť / projekt / zamestnanec).</summary>
public EudSzcp Szcp { get; init; } = EudSzcp.Empty;
}
/// <summary>Jeden pohyb pokladne alebo banky, riadok <c>plpla.dbf</c>.</summary>
public sealed class EudPaymentLine
{
/// <summary>1-základné poradie riadku v knihe platieb (stabilné).</summary>
public int LineNo { get; init; }
/// <summary>Pôvodné polia zdrojového riadku.</summary>
public required System.Collections.Generic.IReadOnlyList<string> Raw { get; init; }
/// <summary>Počet polí v riadku.</summary>
public int FieldCount => Raw.Count;
/// <summary>Druh pohybu.</summary>
public EudPaymentKind Kind { get; init; }
/// <summary>Dátum.</summary>
public DateOnly? Date { get; init; }
/// <summary>Čiastka v domácej mene.</summary>
public decimal AmountDomestic { get; init; }
/// <summary>Čiastka v cudzej mene.</summary>
public decimal? AmountForeign { get; init; }
/// <summary>Mena.</summary>
public string? Currency { get; init; }
/// <summary>Počet jednotiek meny.</summary>
public int? UnitQuantity { get; init; }
/// <summary>Kurz NBS.</summary>
public decimal? RateNbs { get; init; }
/// <summary>Kurz banky.</summary>
public decimal? RateBank { get; init; }
/// <summary>Syntetický účet na strane MD.</summary>
public string? DebitSynthetic { get; init; }
/// <summary>Analytický účet na strane MD.</summary>
public string? DebitAnalytic { get; init; }
/// <summary>Syntetický účet na strane Dal.</summary>
public string? CreditSynthetic { get; init; }
/// <summary>Analytický účet na strane Dal.</summary>
public string? CreditAnalytic { get; init; }
/// <summary>Číslo dokladu.</summary>
public string? ByDocumentNumber { get; init; }
/// <summary>Kód účtu MD, napr. „211.042", alebo null.</summary>
public string? DebitAccount => EudAccounts.Format(DebitSynthetic, DebitAnalytic);
/// <summary>Kód účtu Dal alebo null.</summary>
public string? CreditAccount => EudAccounts.Format(CreditSynthetic, CreditAnalytic);
/// <summary>Súradnica SZCP (stredisko / zákazka / činnosť / projekt / zamestnanec).</summary>
public EudSzcp Szcp { get; init; } = EudSzcp.Empty;
}
/// <summary>Formátovanie kódu účtu.</summary>
public static class EudAccounts
{
/// <summary>Spojí syntetický a analytický účet do tvaru „syn.ana"; analytický doplní zľava nulami na 3 znaky. Pri prázdnom syntetickom účte vráti null.</summary>
public static string? Format(string? synthetic, string? analytic)
{
// Trimming first means a synthetic part made only of spaces is treated as empty.
string? syn = synthetic?.Trim();
if (string.IsNullOrEmpty(syn))
{
// A null account makes that side count as zero in EudPostingLine.SignedAmount. So a line with only
// a debit account has a signed amount equal to AmountDomestic, and a line with neither account has
// zero.
return null;
}
string analyticTrimmed = analytic?.Trim() ?? "";
// Short analytic parts are zero-padded to three characters: "42" becomes "042", giving "211.042".
// A null or blank analytic part becomes "000" ("361" → "361.000"). Parts of three or more
// characters are kept as they are.
string padded = analyticTrimmed.Length < 3 ? analyticTrimmed.PadLeft(3, '0') : analyticTrimmed;
// The synthetic part is used trimmed but is not padded.
return syn + "." + padded;
}
}
/// <summary>Druh dokladu.</summary>
public sealed record EudDocumentKind(int Code, string Abbreviation, string Name, bool IsForeign, bool IsIssued, bool IsReceived);
/// <summary>Číselník typov dokladov. Kódy 300–399 sú zahraničná evidencia domáceho kódu o 200 nižšieho.</summary>
public static class EudDocumentTypes
{
/// <summary>
/// Only domestic codes are listed; foreign kinds are derived in Find, so a new domestic entry here
/// also gains its 300-range variant. The Issued and Received flags carry over unchanged to the
/// foreign variant.
/// </summary>
private static readonly (int Local, string Abbrev, string Name, bool Issued, bool Received)[] Domestic =
{
(100, "OF", "odberateľská faktúra", true, false),
(110, "OPF", "odberateľská preddavková faktúra", true, false),
(120, "OD", "odberateľský dobropis", true, false),
(130, "DF", "dodávateľská faktúra", false, true),
(140, "DPF", "dodávateľská preddavková faktúra", false, true),
(150, "DD", "dodávateľský dobropis", false, true),
(160, "PD", "pokladničný doklad", false, false),
(170, "BV", "bankový výpis", false, false),
(180, "ID", "interný doklad", false, false),
(190, "CD", "colný doklad", false, false),
};
/// <summary>Nájde druh dokladu podľa kódu; null pri chýbajúcom alebo neznámom kóde.</summary>
public static EudDocumentKind? Find(int? code)
{
if (code is null)
{
// A missing code yields no kind rather than an error.
return null;
}
// The foreign range is 300–399 inclusive. Only codes whose domestic counterpart is listed resolve,
// so 305 (→ 105) returns null.
bool foreign = code is >= 300 and < 400;
// A foreign code maps back to its domestic entry, e.g. 310 → 110, which yields "zOPF" and
// "odberateľská preddavková faktúra (zahraničná evidencia)". Codes 200–299 and 400 and above are
// looked up unchanged and, having no table entry, give null.
int local = foreign ? code.Value - 200 : code.Value;
foreach (var k in Domestic)
{
if (k.Local == local)
{
// The result keeps the code as given (e.g. 310, not 110), and each call builds a new instance.
return new EudDocumentKind(
code.Value,
foreign ? "z" + k.Abbrev : k.Abbrev,
foreign ? k.Name + " (zahraničná evidencia)" : k.Name,
foreign,
k.Issued,
k.Received);
}
}
// Codes that fall outside the table, or inside the foreign range without a domestic counterpart,
// end here.
return null;
}
}
