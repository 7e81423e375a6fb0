namespace Briremex.Api.Features.Filing.Models;

/// <summary>VAT-7 company header, or the person block for VAT-7K.</summary>
public sealed record VatReturnFormHeader(
    string? CountryCode, string? VatNumber, string? Dic, string? TaxOffice,
    bool NoLiability,
    VatReturnKind Kind, DateOnly? DdpFoundOn,
    VatReturnPerson Person,
    int? Month, int? Quarter, int Year,
    IReadOnlyList<string> NameLines,
    string? Street, string? HouseNumber, string? Zip, string? City,
    string? Phone, string? Email,
    string? AuthorizedPerson, string? AuthorizedPhone, string? AuthorizedEmail,
    DateOnly? DeclaredOn);

/// <summary>The data behind one VAT-7 / VAT-7K form: header, every box row, and the
/// conditions the filer asserts.</summary>
public sealed record VatReturnForm(
	VatReturnFormHeader Header, IReadOnlyDictionary<string, decimal> Rows, bool ConditionsMet = false)
{
	/// <summary>Line-for-line box code order, as the form prints them.</summary>
	public static readonly IReadOnlyList<string> RowCodes =
	[
		"01", "01a", "02", "02a", "03", "04", "05", "05a", "06", "06a", "07", "08", "09", "09a", "09b", "10", "10a", "10b", "11", "11a", "11b", "11c", "11d", "11e", "12", "12a", "12b", "12c", "12d", "12e", "13", "14", "15", "16", "17", "18", "18a", "19", "20", "20a", "21", "22", "22a", "23", "23a", "23b", "23c", "24", "25", "26", "27", "28", "29", "30", "31", "32", "33", "34", "35", "36", "37"
	];

	/// <summary>0 for an absent code, so every box shows a figure.</summary>
	public decimal Row(string code) => Rows.GetValueOrDefault(code);
}

/// <summary>Druh daňového priznania k DPH: riadne, opravné alebo dodatočné.</summary>
public enum VatReturnKind { Riadne, Opravne, Dodatocne }

/// <summary>Kto podáva priznanie (oddiel hlavičky tlačiva DPH).</summary>
public enum VatReturnPerson { Platitel, Registrovana, InaPovinna, Zdanitelna, Zastupca, Zastupca69aa }
