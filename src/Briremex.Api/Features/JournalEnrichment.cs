using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Vat;

namespace Briremex.Api.Features;

/// <summary>Doplňuje řádkům zápisu typ DPH (VatSumType) a sekci kontrolního výkazu (KvSection) při zápisu.
/// Již vyplněné hodnoty se nepřepisují.</summary>
public static class JournalEnrichment
{
    /// <summary>Základní typy řádku: Z = základ, D = daň, N = bez DPH.</summary>
    public static readonly string[] VatSumTypes = ["Z", "D", "N"];

    /// <summary>Sekce kontrolního výkazu; X = mimo výkaz.</summary>
    public static readonly string[] KvSections = ["A1", "A2", "B1", "B2", "B3", "C1", "C2", "D1", "D2", "X"];

    /// <summary>KV sekce podle typu dokladu a protistrany. Souhrn eKasa = D1, bez dokladu X.</summary>
    public static string KvSectionOf(Document? d) => d switch
    {
        not null when VatControlStatement.IsEkasaSummary(d) => "D1",
        null => "X",
        { Type: DocumentType.IssuedInvoice } => d.Partner?.IsNaturalPerson == true ? "D2" : "A1",
        { Type: DocumentType.ReceivedInvoice } => "B2",
        { Type: DocumentType.IssuedCreditNote } => "C1",
        { Type: DocumentType.ReceivedCreditNote } => "C2",
        _ => "X",
    };

    /// <summary>Doklad je daňový, má-li nenulovou DPH nebo řádek na účtu 343.</summary>
    public static bool IsVatDocument(JournalEntry e, Document? d) =>
        d is not null && (d.TotalVat != 0m || e.Lines.Any(l => l.AccountNumber.StartsWith("343", StringComparison.Ordinal)));

    /// <summary>Řádek na 343 = D, náklad/výnos (5xx/6xx) daňového dokladu = Z, jinak N.</summary>
    public static string? VatSumTypeOf(JournalLine l, bool vatDocument) =>
        l.AccountNumber.StartsWith("343", StringComparison.Ordinal) ? "D"
        : vatDocument && (l.AccountNumber.StartsWith('5') || l.AccountNumber.StartsWith('6')) ? "Z"
        : "N";

    /// <summary>Napíše řádkům typ a KV sekci podle dokladu a protistrany. Už klasifikované ponecháno =
    /// opakované běhy nemění.</summary>
    public static void Classify(JournalEntry e, Document? d)
    {
        // Computed once per entry because it scans all lines for account 343. Without a document
        // it is false, so no line becomes Z.
        var vatDocument = IsVatDocument(e, d);
        var kvSection = KvSectionOf(d);
        foreach (var l in e.Lines)
        {
            // Kód z katalogu: sekce se odvodí z kódu, ne z hlavičky dokladu.
            if (l.VatSumType is { } tc && !VatSumTypes.Contains(tc) && SumTypeCatalog.Find(tc) is { } t)
                l.KvSection ??= SectionOfStoredCode(t, d);
            else
            {
                // The type is set before the section because the section depends on it. ??= keeps
                // values that were already set.
                l.VatSumType ??= VatSumTypeOf(l, vatDocument);
                l.KvSection ??= l.VatSumType == "N" ? "X" : kvSection;
            }
        }
    }

    /// <summary>KV sekce pro kód z katalogu; bez shody X.</summary>
    public static string SectionOfStoredCode(SumType t, Document? d)
    {
        // An eKasa summary reports catalogue sections A1 or D2 as D1. This check runs before the
        // simplified-invoice rule.
        if (d is not null && VatControlStatement.IsEkasaSummary(d) && (t.KvSections.Contains("A1") || t.KvSections.Contains("D2")))
            return "D1";
        // A received-invoice code on a simplified invoice goes to B3 instead of B2.
        if (d is not null && t.KvSections.Contains("B2") && SimplifiedInvoices.IsSimplified(d))
            return "B3";
        // The flag is true for a natural person or a partner with no IČ DPH, and false without a
        // document.
        return t.KvSectionFor(d is not null && (d.Partner?.IsNaturalPerson == true || string.IsNullOrWhiteSpace(d.PartnerIcDph))) ?? "X";
    }

    /// <summary>Hromadné obohacení zápisů; doklady se načtou jedním dotazem i s partnerem.</summary>
    public static async Task ClassifyAllAsync(AppDbContext db, IReadOnlyCollection<JournalEntry> entries)
    {
        // An empty id list skips the database round trip.
        var ids = entries.Where(e => e.DocumentId.HasValue).Select(e => e.DocumentId!.Value).Distinct().ToList();
        var docs = ids.Count == 0 ? new Dictionary<Guid, Document>()
            : await db.Documents.AsNoTracking().Include(d => d.Partner).Where(d => ids.Contains(d.Id)).ToDictionaryAsync(d => d.Id);
        // A missing document is treated as no document, so 343 lines stay D but get section X.
        foreach (var e in entries) Classify(e, e.DocumentId is { } id && docs.TryGetValue(id, out var d) ? d : null);
    }
}
