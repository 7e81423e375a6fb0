/*
 * Keeps a list of eKasa cash registers, each with a 17-digit code, and attaches eKasa receipt data
 * to documents. For registers, ValidateAsync must pass before Apply copies the normalized input
 * onto the entity. ToDto then combines that entity with document counts from ReceiptCountsAsync
 * and cash register codes from CashRegisterCodesAsync. For documents, ApplyReceiptAsync checks and
 * writes the register link, receipt identifier, payment kind and send time, and Filter narrows a
 * document query from query-string parameters. RegistersOfAsync feeds ToReceipt, whose rows Csv
 * turns into a semicolon-separated UTF-8 file showing times in Bratislava local time.
 */
using System.Globalization;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

// eKasa: register pokladníc eKasa klient (ORP – on-line registračná pokladnica, VRP – virtuálna
// registračná pokladnica) s kódom pridelenym finančnou správou pri registrácii, priradenie
// dokladu registernej pokladnici, UID / OKP z elektronického dokladu a evidencia platby.
public static partial class Ekasa
{
    /// <summary>
    /// Must stay equal to the digit count in CodeRegex, otherwise the validation message disagrees
    /// with the check it reports.
    /// </summary>
    public const int CodeLength = 17;
    public const int MaxNameLength = 80;
    public const int MaxLocationLength = 120;
    public const int MaxNoteLength = 500;
    public const int MaxReceiptIdLength = 64;
    public const int ExportLimit = 10000;

    /// <summary>
    /// The pattern is anchored at both ends, so the whole normalized code must be exactly seventeen
    /// digits; separators are already gone because callers run NormalizeCode first.
    /// </summary>
    [GeneratedRegex(@"^\d{17}$")]
    private static partial Regex CodeRegex();

    /// <summary>
    /// Only these five types may carry eKasa data; ApplyReceiptAsync clears the eKasa fields of any
    /// other type.
    /// </summary>
    public static bool AllowsReceipt(DocumentType t) =>
        t is DocumentType.IssuedInvoice or DocumentType.IssuedCreditNote or DocumentType.IssuedProforma or DocumentType.CashReceipt or DocumentType.CashExpense;

    /// <summary>
    /// Null becomes an empty string. For example, "1234 5678-901234567" becomes
    /// "12345678901234567", which has 17 digits and passes IsValidCode.
    /// </summary>
    public static string NormalizeCode(string code) => (code ?? "").Replace(" ", "").Replace("-", "").Trim();

    public static bool IsValidCode(string code) => CodeRegex().IsMatch(NormalizeCode(code));

    /// <summary>
    /// Gathers every field error first and then throws one validation exception keyed by field
    /// name, so the client sees all problems at once.
    /// </summary>
    public static async Task ValidateAsync(AppDbContext db, EkasaRegisterInput i)
    {
        var errors = new Dictionary<string, string[]>();
        var code = NormalizeCode(i.Code);
        // Blank is tested first, so an empty code gets the "required" message and not the format
        // message.
        if (string.IsNullOrWhiteSpace(code)) errors["code"] = ["Kód pokladnice je povinný."];
        else if (!IsValidCode(code)) errors["code"] = [$"Kód pokladnice e-kasa klient má presne {CodeLength} číslic (pridelený finančnou správou)."];
        if (string.IsNullOrWhiteSpace(i.Name)) errors["name"] = ["Názov je povinný."];
        else if (i.Name.Trim().Length > MaxNameLength) errors["name"] = [$"Názov má najviac {MaxNameLength} znakov."];
        if (!Enum.IsDefined(i.Kind)) errors["kind"] = ["Druh musí byť Orp (on-line registračná pokladnica) alebo Vrp (virtuálna registračná pokladnica)."];
        // Location and note are measured before Apply trims them, so surrounding whitespace counts
        // toward the limit.
        if (i.Location is { Length: > MaxLocationLength }) errors["location"] = [$"Umiestnenie má najviac {MaxLocationLength} znakov."];
        if (i.Note is { Length: > MaxNoteLength }) errors["note"] = [$"Poznámka má najviac {MaxNoteLength} znakov."];
        // The database is queried only when a cash register id is supplied; null skips the check.
        if (i.CashRegisterId is { } cashId && !await db.CashRegisters.AnyAsync(c => c.Id == cashId)) errors["cashRegisterId"] = ["Pokladnica z číselníka neexistuje."];
        if (errors.Count > 0) throw ApiException.Validation(errors);
    }

    /// <summary>
    /// Assumes ValidateAsync has already passed, since a null name would make Trim throw here;
    /// blank location and note are stored as null.
    /// </summary>
    public static void Apply(EkasaRegister x, EkasaRegisterInput i)
    {
        x.Code = NormalizeCode(i.Code);
        x.Name = i.Name.Trim();
        x.Kind = i.Kind;
        x.CashRegisterId = i.CashRegisterId;
        x.Location = N(i.Location);
        x.IsActive = i.IsActive;
        x.Note = N(i.Note);
    }

    /// <summary>
    /// The cash register code is null when there is no link or the id is missing from cashCodes.
    /// The final flag is true as soon as one document references the register.
    /// </summary>
    public static EkasaRegisterDto ToDto(EkasaRegister x, int receiptCount, IReadOnlyDictionary<Guid, string> cashCodes) => new(
        x.Id, x.Code, x.Name, x.Kind, x.CashRegisterId,
        x.CashRegisterId is { } cid && cashCodes.TryGetValue(cid, out var cashRegisterCode) ? cashRegisterCode : null,
        x.Location, x.IsActive, x.Note, receiptCount, receiptCount > 0);

    /// <summary>
    /// Counts documents per register in one grouped query; a register with no documents has no key,
    /// so a missing key means zero.
    /// </summary>
    public static async Task<Dictionary<Guid, int>> ReceiptCountsAsync(AppDbContext db) =>
        await db.Documents.Where(d => d.EkasaRegisterId != null)
            .GroupBy(d => d.EkasaRegisterId!.Value)
            .Select(g => new { g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.Key, x => x.Count);

    /// <summary>
    /// Looks up each linked id only once, skips the database when no register is linked, and
    /// returns a map from cash register id to its code for ToDto.
    /// </summary>
    public static async Task<Dictionary<Guid, string>> CashRegisterCodesAsync(AppDbContext db, IEnumerable<EkasaRegister> registers)
    {
        var ids = registers.Where(r => r.CashRegisterId != null).Select(r => r.CashRegisterId!.Value).Distinct().ToList();
        return ids.Count == 0 ? []
            : await db.CashRegisters.AsNoTracking().Where(c => ids.Contains(c.Id)).ToDictionaryAsync(c => c.Id, c => c.Code);
    }

    // Registre priradené k dokladom, načítané jedným dotazom.
    public static async Task<Dictionary<Guid, EkasaRegister>> RegistersOfAsync(AppDbContext db, IEnumerable<Document> docs)
    {
        // Same pattern as CashRegisterCodesAsync. The loaded registers are not tracked, so
        // changing them here saves nothing.
        var ids = docs.Where(d => d.EkasaRegisterId != null).Select(d => d.EkasaRegisterId!.Value).Distinct().ToList();
        return ids.Count == 0 ? []
            : await db.EkasaRegisters.AsNoTracking().Where(r => ids.Contains(r.Id)).ToDictionaryAsync(r => r.Id);
    }

    // Rozsah dokladov eKasa: bloky 'Z' a 'N' aj doklady s priradenou registračnou pokladnicou
    // alebo so zápisom eKasa dokladu (UID / OKP).
    public static IQueryable<Document> Filter(IQueryable<Document> query, HttpRequest req, bool forSummary = false)
    {
        // Base scope: cash receipts and expenses always qualify, and other types qualify only if
        // they already carry a register link or a receipt id.
        query = query.Where(d => d.Type == DocumentType.CashReceipt || d.Type == DocumentType.CashExpense
            || d.EkasaRegisterId != null || d.EkasaReceiptId != null);
        var register = req.Query["registerId"].FirstOrDefault();
        // "none", in any letter case, selects documents without a register; any other value that
        // is not a GUID adds no filter.
        if (string.Equals(register, "none", StringComparison.OrdinalIgnoreCase)) query = query.Where(d => d.EkasaRegisterId == null);
        else if (Guid.TryParse(register, out var registerId)) query = query.Where(d => d.EkasaRegisterId == registerId);
        // Values that fail to parse are ignored rather than rejected; type and status match
        // case-insensitively, so "cashreceipt" works.
        if (Enum.TryParse<DocumentType>(req.Query["type"], true, out var type)) query = query.Where(d => d.Type == type);
        if (Enum.TryParse<DocumentStatus>(req.Query["status"], true, out var status)) query = query.Where(d => d.Status == status);
        // Both from and to are inclusive bounds on IssueDate.
        if (DateOnly.TryParse(req.Query["from"], out var from)) query = query.Where(d => d.IssueDate >= from);
        if (DateOnly.TryParse(req.Query["to"], out var to)) query = query.Where(d => d.IssueDate <= to);
        // The summary variant stops here, so the missing and search filters never affect it.
        if (forSummary) return query;
        // missing=true keeps documents without a receipt id, false keeps those with one, and any
        // other value is ignored.
        if (bool.TryParse(req.Query["missing"], out var missing)) query = missing ? query.Where(d => d.EkasaReceiptId == null) : query.Where(d => d.EkasaReceiptId != null);
        var search = req.Query["search"].FirstOrDefault();
        if (!string.IsNullOrWhiteSpace(search))
        {
            // The normalized key is matched against the precomputed SearchKey, while the plain
            // trimmed text is matched against receipt ids as stored.
            var key = SearchText.Normalize(search);
            var raw = search.Trim();
            query = query.Where(d => d.SearchKey.Contains(key) || (d.EkasaReceiptId != null && d.EkasaReceiptId.Contains(raw)));
        }
        return query;
    }

    public static async Task ApplyReceiptAsync(AppDbContext db, Document d, EkasaReceiptInput input)
    {
        // For types without eKasa, the input is not validated at all; the four fields are simply
        // wiped.
        if (!AllowsReceipt(d.Type))
        {
            d.EkasaRegisterId = null; d.EkasaReceiptId = null; d.EkasaPaidBy = null; d.EkasaSentAt = null;
            return;
        }

        var errors = new Dictionary<string, string[]>();
        if (input.EkasaRegisterId is { } rid && !await db.EkasaRegisters.AnyAsync(r => r.Id == rid)) errors["ekasaRegisterId"] = ["Registračná pokladnica e-kasa neexistuje."];
        var receiptId = N(input.EkasaReceiptId);
        if (receiptId is { Length: > MaxReceiptIdLength }) errors["ekasaReceiptId"] = [$"UID / OKP dokladu má najviac {MaxReceiptIdLength} znakov."];
        // IsDefined rejects numeric values outside the enum, such as 99 cast to EkasaPaidBy.
        if (input.EkasaPaidBy is { } paidBy && !Enum.IsDefined(paidBy)) errors["ekasaPaidBy"] = ["Spôsob platby musí byť Cash, Card, MealVoucher alebo Other."];
        if (errors.Count > 0) throw ApiException.Validation(errors);

        // A blank receipt id has become null and skips the uniqueness check. The current document
        // is excluded, so saving it again with its own id is not a conflict.
        if (receiptId != null)
        {
            var dup = await db.Documents.AsNoTracking().Where(x => x.EkasaReceiptId == receiptId && x.Id != d.Id).Select(x => x.Number).FirstOrDefaultAsync();
            if (dup != null) throw ApiException.Conflict($"Doklad z eKasy {receiptId} je už evidovaný na doklade č. {dup}.", "ekasa_receipt_id_exists");
        }

        d.EkasaRegisterId = input.EkasaRegisterId;
        d.EkasaReceiptId = receiptId;
        d.EkasaPaidBy = input.EkasaPaidBy;
        // A Local or Unspecified value goes through ToUniversalTime, which treats Unspecified as
        // the server's local time.
        d.EkasaSentAt = input.EkasaSentAt is { } t ? (t.Kind == DateTimeKind.Utc ? t : t.ToUniversalTime()) : null;
    }

    public static EkasaReceiptDto ToReceipt(Document d, IReadOnlyDictionary<Guid, EkasaRegister> registers)
    {
        // An unknown or missing register leaves the register code and name null in the DTO.
        var reg = d.EkasaRegisterId is { } rid && registers.TryGetValue(rid, out var r) ? r : null;
        return new EkasaReceiptDto(d.Id, d.Type, DocumentService.TypeName(d.Type), d.Number, d.Status, d.IssueDate,
            d.PartnerName, d.PaymentMethod, d.Currency, d.TotalNet, d.TotalVat, d.TotalGross, d.CashRegisterId,
            d.IsEkasaSummary, d.IsLocked, d.EkasaRegisterId, reg?.Code, reg?.Name, d.EkasaReceiptId, d.EkasaPaidBy, Utc(d.EkasaSentAt));
    }

    // Čas uložený bez druhu (Unspecified) sa označí ako UTC.
    public static DateTime? Utc(DateTime? value) => value is { } d ? System.DateTime.SpecifyKind(d, DateTimeKind.Utc) : null;

    /// <summary>
    /// The byte order mark comes first so spreadsheet programs detect UTF-8. The header column
    /// order must match the order of the cells array below.
    /// </summary>
    public static byte[] Csv(IEnumerable<EkasaReceiptDto> rows)
    {
        var sb = new StringBuilder();
        sb.Append('\uFEFF').Append("Číslo dokladu;Druh dokladu;Dátum;Partner;Forma úhrady;Základ DPH;DPH;Spolu s DPH;Mena;Stav;Pokladnica e-kasa (kód);Pokladnica e-kasa (názov);UID / OKP dokladu;Platba (eKasa);Vydané pokladnicou;Denná uzávierka eKasa\r\n");
        foreach (var c in rows)
        {
            // PaidByLabels is indexed directly, so it needs an entry for every EkasaPaidBy value.
            // Payment and status labels fall back to the enum name instead.
            var cells = new[]
            {
                c.Number, c.TypeName, Date(c.IssueDate), c.PartnerName ?? "", PaymentLabels.GetValueOrDefault(c.PaymentMethod, c.PaymentMethod.ToString()),
                Num(c.TotalNet), Num(c.TotalVat), Num(c.TotalGross), c.Currency, StatusLabels.GetValueOrDefault(c.Status, c.Status.ToString()),
                c.EkasaRegisterCode ?? "", c.EkasaRegisterName ?? "", c.EkasaReceiptId ?? "",
                c.EkasaPaidBy is { } by ? PaidByLabels[by] : "", c.EkasaSentAt is { } st ? FormatDateTime(st) : "", c.IsEkasaSummary ? "áno" : "",
            };
            // Every cell goes through Cell, and rows end with CRLF like the header.
            sb.Append(string.Join(';', cells.Select(Cell))).Append("\r\n");
        }
        // The leading U+FEFF character is encoded as the three UTF-8 BOM bytes together with the
        // rest of the text.
        return Encoding.UTF8.GetBytes(sb.ToString());
    }

    /// <summary>
    /// No leading zeros: day 5 of month 3 gives "5. 3." followed by the year.
    /// </summary>
    private static string Date(DateOnly d) => $"{d.Day}. {d.Month}. {d.Year}";
    private static string FormatDateTime(DateTime utc)
    {
        // SpecifyKind forces Utc, so ConvertTimeFromUtc accepts values read back with Unspecified
        // kind.
        var local = TimeZoneInfo.ConvertTimeFromUtc(System.DateTime.SpecifyKind(utc, DateTimeKind.Utc), Bratislava);
        return $"{local.Day}. {local.Month}. {local.Year} {local:HH:mm}";
    }
    /// <summary>
    /// Two decimals with a comma separator and no thousands grouping: 1234.5 becomes "1234,50".
    /// </summary>
    private static string Num(decimal v) => v.ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',');
    private static string? N(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    private static string Cell(string s)
    {
        // A leading =, +, - or @ gets an apostrophe so spreadsheets show the cell as text; a
        // negative amount like "-12,00" becomes "'-12,00". This prefix is added before quoting.
        if (s.Length > 0 && s[0] is '=' or '+' or '-' or '@') s = "'" + s;
        // Cells containing a quote, newline or semicolon are wrapped in quotes with inner quotes
        // doubled: a"b becomes "a""b".
        return s.IndexOfAny(['"', '\n', '\r', ';']) < 0 ? s : "\"" + s.Replace("\"", "\"\"") + "\"";
    }

    public static readonly IReadOnlyDictionary<EkasaPaidBy, string> PaidByLabels = new Dictionary<EkasaPaidBy, string>
    {
        [EkasaPaidBy.Cash] = "Hotovosť",
        [EkasaPaidBy.Card] = "Platobná karta",
        [EkasaPaidBy.MealVoucher] = "Stravný lístok",
        [EkasaPaidBy.Other] = "Iné",
    };

    public static readonly IReadOnlyDictionary<EkasaRegisterKind, string> KindLabels = new Dictionary<EkasaRegisterKind, string>
    {
        [EkasaRegisterKind.Orp] = "ORP – on-line registračná pokladnica",
        [EkasaRegisterKind.Vrp] = "VRP – virtuálna registračná pokladnica",
    };

    /// <summary>
    /// Used by Csv with a fallback to the enum name, so a status missing here still exports.
    /// </summary>
    private static readonly IReadOnlyDictionary<DocumentStatus, string> StatusLabels = new Dictionary<DocumentStatus, string>
    {
        [DocumentStatus.Draft] = "Rozpracovaný",
        [DocumentStatus.Issued] = "Vystavený",
        [DocumentStatus.Posted] = "Zaúčtovaný",
        [DocumentStatus.Paid] = "Uhradený",
        [DocumentStatus.Cancelled] = "Stornovaný",
    };

    private static readonly IReadOnlyDictionary<PaymentMethod, string> PaymentLabels = new Dictionary<PaymentMethod, string>
    {
        [PaymentMethod.Transfer] = "Prevodom",
        [PaymentMethod.Cash] = "Hotovosť",
        [PaymentMethod.Card] = "Kartou",
        [PaymentMethod.Cod] = "Dobierka",
        [PaymentMethod.Offset] = "Zápočet",
    };

    /// <summary>
    /// The zone is resolved once, during static initialization; if the system lacks it, the first
    /// use of Ekasa fails with a type initialization exception.
    /// </summary>
    private static readonly TimeZoneInfo Bratislava = TimeZoneInfo.FindSystemTimeZoneById("Europe/Bratislava");
}
