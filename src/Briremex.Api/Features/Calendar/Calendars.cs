using System.Globalization;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Calendar;

/// <summary>
/// Kalendár. Agreguje tri zdroje:
///   1) vlastné zápisy firmy (CalendarEvent),
///   2) zákonné termíny DPH/daní (TaxDeadline),
///   3) dátumy splatnosti faktúr a splátok.
/// Dôvod pre agregáciu je, že celé rozhranie je jeden zoznam udalostí. Frontend
/// nemusí poznať tri zdroje, ale užívateľ ich v zozname rozlíši podľa druhu.
/// </summary>
public static class Calendars
{
    public const int MaxTitleLength = 200;
    public const int MaxNoteLength = 2000;
    /// <summary>
    /// The limit is on the day difference, so the span holds at most 401 days inclusive. A range
    /// from day N to N+400 passes, and N+401 is rejected.
    /// </summary>
    public const int MaxRangeDays = 400;

    /// <summary>
    /// These strings are the item Kind values. KindOrder sorts them, and any unknown kind sorts
    /// last.
    /// </summary>
    public const string KindTax = "tax";
    public const string KindInvoiceDue = "invoiceDue";
    public const string KindInstalment = "instalment";
    public const string KindCustom = "custom";

    /// <summary>
    /// Od/do z URL. Chýbajúce hranice = aktuálny kalendárny mesiac; to je základný
    /// pohľad, ktorý vracia GET /api/calendar bez parametrov.
    ///
    /// „today" sa berie zo strany API a nikdy z klienta — kalendár je server-side
    /// činnosť a klientov čas nesmie rozhodovať o tom, čo je aktuálne.
    /// </summary>
    public static (DateOnly From, DateOnly To) Range(string? from, string? to, DateOnly? today = null)
    {
        // The caller can pass a fixed day; otherwise the server date is used.
        var t = today ?? DateOnly.FromDateTime(DateTime.Today);
        var f = Parse(from, "from") ?? new DateOnly(t.Year, t.Month, 1);
        // A missing "to" is one month after "from" minus one day. A "from" of 10 March gives a
        // "to" of 9 April, not month end.
        var d = Parse(to, "to") ?? f.AddMonths(1).AddDays(-1);

        // Equal dates are allowed and mean a single day.
        if (f > d) throw ApiException.BadRequest("Dátum Od je po dátume Do.", "invalid_period");
        if (d.DayNumber - f.DayNumber > MaxRangeDays)
            throw ApiException.BadRequest($"Kalendár vracia najviac {MaxRangeDays} dní naraz.", "invalid_period");

        return (f, d);
    }

    private static DateOnly? Parse(string? value, string name)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        // Only the exact yyyy-MM-dd form is accepted, parsed with the invariant culture.
        return DateOnly.TryParseExact(value.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture,
                   DateTimeStyles.None, out var d)
            ? d
            : throw ApiException.BadRequest($"Parameter {name} nie je dátum vo formáte RRRR-MM-DD.", "invalid_date");
    }

    /// <summary>Hraničné kontroly — čas je voliteľný, dátum povinný.</summary>
    public static void Validate(CalendarEventInput i)
    {
        var errors = new Dictionary<string, string[]>();

        // The default DateOnly and years outside 1990–2100 get the same "required" message.
        if (i.Date == default || i.Date.Year < 1990 || i.Date.Year > 2100)
            errors["date"] = ["Dátum je povinný."];
        if (string.IsNullOrWhiteSpace(i.Title))
            errors["title"] = ["Názov je povinný."];
        else if (i.Title.Trim().Length > MaxTitleLength)
            errors["title"] = [$"Názov má najviac {MaxTitleLength} znakov."];
        // Lengths are checked after trimming, which matches the value Apply stores.
        if (i.Note is { } n && n.Trim().Length > MaxNoteLength)
            errors["note"] = [$"Poznámka má najviac {MaxNoteLength} znakov."];
        // Enum.IsDefined rejects numeric values cast into the enum that have no named member.
        if (!Enum.IsDefined(i.Kind))
            errors["kind"] = ["Druh musí byť Event, Task alebo Reminder."];

        if (errors.Count > 0) throw ApiException.Validation(errors);
    }

    public static void Apply(CalendarEvent e, CalendarEventInput i)
    {
        e.Date = i.Date;
        // Seconds and fractions are dropped; only hours and minutes are kept.
        e.Time = i.Time is { } t ? new TimeOnly(t.Hour, t.Minute) : null;   // bez sekúnd ani časovej zóny
        e.Title = i.Title.Trim();
        e.Note = string.IsNullOrWhiteSpace(i.Note) ? null : i.Note.Trim();
        e.Kind = i.Kind;
        e.Done = i.Done;
    }

    public static CalendarEventDto ToDto(CalendarEvent e) => new(
        e.Id, e.Date, e.Time, e.Title, e.Note, e.Kind, e.Done,
        e.CreatedBy, e.CreatedAt, e.UpdatedAt);

    /// <summary>Vlastná udalosť ako spoločná položka (source = custom).</summary>
    public static CalendarItemDto ToItem(CalendarEvent e) => new(
        Id: $"event:{e.Id}",
        Kind: KindCustom,
        Code: e.Kind.ToString().ToLowerInvariant(),
        Date: e.Date,
        Time: e.Time,
        Title: e.Title,
        Detail: null,
        Amount: null,
        Count: null,
        Link: null,
        Done: e.Done,
        EventId: e.Id,
        EventKind: e.Kind,
        Note: e.Note);

    /// <summary>Zákonný termín ako spoločná položka (source = tax).</summary>
    public static CalendarItemDto ToItem(TaxDeadline d) => new(
        Id: $"tax:{d.Code}:{d.Date:yyyy-MM-dd}",
        Kind: KindTax,
        Code: d.Code,
        Date: d.Date,
        Time: null,
        Title: d.Title,
        Detail: d.Detail,
        Amount: null,
        Count: null,
        Link: d.Link,
        Done: false,
        EventId: null,
        EventKind: null,
        OriginalDate: d.OriginalDate);

    /// <summary>
    /// Všetky položky v <paramref name="from"/>…<paramref name="to"/>, zoradené.
    /// Zjednotenie je zámerné robiť tu jedným spôsobom — nie každý koncový bod
    /// zvlášť, aby rôzne obrazovky vždy ukazovali to isté.
    /// </summary>
    public static async Task<List<CalendarItemDto>> ItemsAsync(
        AppDbContext db, Guid companyId, DateOnly from, DateOnly to)
    {
        var items = new List<CalendarItemDto>();

        // An unknown company ends in NotFound before anything is aggregated.
        var c = await db.Companies.FindAsync(companyId) ?? throw ApiException.NotFound("Firma");
        var years = await db.FiscalYears.Where(f => f.CompanyId == companyId).ToListAsync();
        items.AddRange(TaxDeadlines.Compute(c, years, from, to).Select(ToItem));

        // Doklady majú DueDate ako nullable (parkovaný doklad ho nemusí mať).
        // Zvyšok na úhradu sa počíta v eurách pomocou kurzu dokladu, takže
        // cudzomenová faktúra sa v súčte sčíta s eurovými.
        var docs = await db.Documents.Where(d =>
                (d.Type == DocumentType.IssuedInvoice || d.Type == DocumentType.ReceivedInvoice)
                && d.Status != DocumentStatus.Cancelled && d.Status != DocumentStatus.Draft
                && d.DueDate != null && d.DueDate >= from && d.DueDate <= to
                && d.TotalGross > d.PaidAmount)
            .Select(d => new { d.Type, DueDate = d.DueDate!.Value, d.TotalGross, d.PaidAmount, d.Currency, d.ExchangeRate })
            .ToListAsync();

        // One item per due date and side (receivables or payables), not one per invoice. The
        // source prefix in each Id keeps ids unique across the four sources.
        foreach (var g in docs.GroupBy(d => new { d.DueDate, Receivables = d.Type == DocumentType.IssuedInvoice })
                     .OrderBy(g => g.Key.DueDate))
        {
            var count = g.Count();
            // Each remaining amount is converted to EUR, and the sum is rounded once rather than
            // per invoice.
            var sum = Money.R2(g.Sum(d => Money.ToEur(d.TotalGross - d.PaidAmount, d.Currency, d.ExchangeRate)));
            items.Add(new CalendarItemDto(
                Id: $"due:{(g.Key.Receivables ? "receivables" : "payables")}:{g.Key.DueDate:yyyy-MM-dd}",
                Kind: KindInvoiceDue,
                Code: g.Key.Receivables ? "receivables" : "payables",
                Date: g.Key.DueDate,
                Time: null,
                Title: g.Key.Receivables ? "Splatnosť odoslaných faktúr" : "Splatnosť došlých faktúr",
                Detail: $"{count} {Plural(count, "neuhradená faktúra", "neuhradené faktúry", "neuhradených faktúr")}",
                Amount: sum,
                Count: count,
                Link: g.Key.Receivables ? "/reports/receivables" : "/reports/payables",
                Done: false,
                EventId: null,
                EventKind: null));
        }

        // The filtered Include loads only unpaid instalments in the range. Active plans without
        // any such instalment add nothing.
        var plans = await db.InstalmentPlans
            .Where(p => p.Status == InstalmentPlanStatus.Active)
            .Include(p => p.Instalments.Where(i => !i.IsPaid && i.DueDate >= from && i.DueDate <= to))
            .ToListAsync();
        foreach (var p in plans)
            foreach (var i in p.Instalments.OrderBy(i => i.DueDate))
                items.Add(new CalendarItemDto(
                    Id: $"instalment:{i.Id}",
                    Kind: KindInstalment,
                    Code: KindInstalment,
                    Date: i.DueDate,
                    Time: null,
                    Title: $"Splátka {i.SequenceNo}/{p.Count} – {p.Name}",
                    Detail: string.IsNullOrWhiteSpace(p.PartnerName) ? p.Number : $"{p.PartnerName} · {p.Number}",
                    Amount: Money.R2(i.Total),
                    Count: null,
                    Link: $"/instalment-plans/{p.Id}",
                    Done: false,
                    EventId: null,
                    EventKind: null));

        // Custom events are returned whether Done or not.
        var events = await db.CalendarEvents.Where(e => e.Date >= from && e.Date <= to).ToListAsync();
        items.AddRange(events.Select(ToItem));

        // Sort order is date, then source (tax, invoice due, instalment, custom), then time, then
        // title with Slovak culture ordering. An all-day item sorts as 00:00.
        return items
            .OrderBy(i => i.Date).ThenBy(i => KindOrder(i.Kind)).ThenBy(i => i.Time ?? TimeOnly.MinValue)
            .ThenBy(i => i.Title, StringComparer.Create(CultureInfo.GetCultureInfo("sk-SK"), false))
            .ToList();
    }

    private static int KindOrder(string kind) => kind switch
    {
        KindTax => 0,
        KindInvoiceDue => 1,
        KindInstalment => 2,
        _ => 3,
    };

    /// <summary>
    /// Slovak plural forms: 1 uses "one", 2–4 use "few", and 0 or 5 and up use "many". So 5 gives
    /// "neuhradených faktúr".
    /// </summary>
    private static string Plural(int n, string one, string few, string many)
        => n == 1 ? one : n is >= 2 and <= 4 ? few : many;
}
