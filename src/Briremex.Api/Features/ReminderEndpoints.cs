/*
 * Exposes the reminder HTTP endpoints and the logic behind them. OverdueAsync finds unpaid
 * invoices past their due date as of a given day. CandidatesAsync groups them by partner and
 * proposes the next reminder level. CreateAsync copies the selected invoices into a stored
 * Reminder. After that, the PDF, detail and penalty-invoice endpoints work only from those stored
 * copies, not from live invoice data. A level-3 reminder can produce one penalty invoice; its id
 * is recorded on the reminder and then blocks a second invoice and deletion.
 */
using Microsoft.EntityFrameworkCore;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Partners;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Upomienky: pri vystavení sa uložia kópie dokladov po splatnosti.
/// 1. a 2. stupeň: iba oznámenie. 3. stupeň: z upomienky sa dá vystaviť
/// penalizačná faktúra s úrokmi.
/// </summary>
public static class ReminderEndpoints
{
    public static void MapReminders(this RouteGroupBuilder g)
    {
        var r = g.MapGroup("/reminders");

        // Lists reminders with their document copies, newest date first and then by descending
        // number. The count is taken before Skip/Take, so Total is the full filtered count rather
        // than the page size. A partnerId that does not parse as a Guid is ignored, not rejected.
        r.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var q = ListQuery.From(req);
            var query = db.Reminders.Include(x => x.Documents).AsQueryable();
            if (Guid.TryParse(req.Query["partnerId"], out var pid)) query = query.Where(x => x.PartnerId == pid);
            var total = await query.CountAsync();
            var items = (await query.OrderByDescending(x => x.Date).ThenByDescending(x => x.Number)
                    .Skip(q.Skip).Take(q.Take).ToListAsync())
                .Select(ToDto).ToList();
            return Results.Ok(new Paged<ReminderDto>(items, total, q.Page, q.Take));
        });

        // nastavenie upomienok
        r.MapGet("/settings", async (AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var s = await ReminderSettings.GetAsync(db, companyId);
            var company = await db.Companies.FindAsync(companyId) ?? throw ApiException.NotFound("Firma");
            return Results.Ok(ReminderSettings.ToDto(s, company));
        });

        // Saves the settings and then returns them in the same shape as the GET, so the client
        // sees the stored values.
        r.MapPut("/settings", async (ReminderSettingsInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var s = await ReminderSettings.SaveAsync(db, companyId, input);
            var company = await db.Companies.FindAsync(companyId) ?? throw ApiException.NotFound("Firma");
            return Results.Ok(ReminderSettings.ToDto(s, company));
        });

        // partneri, ktorým by sa dnes (resp. k zvolenému dňu) vystavila upomienka
        r.MapGet("/candidates", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // A missing or unparsable asOf falls back to today. A missing minDays stays null, so
            // CandidatesAsync uses settings.MinDays.
            var asOf = DateOnly.TryParse(req.Query["asOf"], out var d) ? d : DateOnly.FromDateTime(DateTime.Today);
            int? minDays = int.TryParse(req.Query["minDays"], out var md) ? md : null;
            return Results.Ok(await CandidatesAsync(db, companyId, asOf, minDays));
        });

        r.MapGet("/{id:guid}", async (Guid id, AppDbContext db) => ToDto(await Load(db, id)));

        // partner + stupeň (1 upomienka, 2 druhá upomienka, 3 penalizácia)
        r.MapPost("", async (ReminderInput input, AppDbContext db, ICompanyContext cc, DocumentService docs) =>
        {
            var x = await CreateAsync(db, docs, cc.RequireCompany(), input);
            return Results.Created($"/api/reminders/{x.Id}", ToDto(x));
        });

        // Besides rendering, this GET stamps SentAt the first time a PDF is downloaded. Later
        // downloads keep the original timestamp because of ??=.
        r.MapGet("/{id:guid}/pdf", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            var x = await Load(db, id);
            var companyId = cc.RequireCompany();
            var company = await db.Companies.FindAsync(companyId) ?? throw ApiException.NotFound("Firma");
            var partner = await db.Partners.FindAsync(x.PartnerId);
            var settings = await ReminderSettings.GetAsync(db, companyId);
            var pdf = RenderPdf(x, company, partner, settings);
            // Marks the reminder as sent once; this is a side effect of the download.
            x.SentAt ??= DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.File(pdf, "application/pdf", x.Number + ".pdf");
        });

        // penalizačná faktúra z upomienky 3. stupňa
        r.MapPost("/{id:guid}/penalty-invoice", async (Guid id, AppDbContext db, DocumentService docs) =>
        {
            // The guards run in order: the reminder must be level 3, must not already have an
            // invoice, and must carry positive interest. A repeated call therefore gets a Conflict
            // instead of creating a duplicate invoice.
            var x = await Load(db, id);
            if (x.Level != 3)
                throw ApiException.BadRequest("Penalizačnú faktúru možno vystaviť iba z upomienky 3. stupňa.");
            if (x.PenaltyInvoiceId != null)
                throw ApiException.Conflict("Penalizačná faktúra už bola vystavená.");
            if (x.Interest <= 0) throw ApiException.BadRequest("Úrok z omeškania je nulový.");

            var today = DateOnly.FromDateTime(DateTime.Today);
            // Builds one line per copied document with positive interest, numbered from 1 in list
            // order, with quantity 1 and unit price equal to that document's interest. For
            // example, two documents with interest 3.20 and 0 give a single line priced 3.20.
            var items = x.Documents.Where(d => d.Interest > 0).Select((d, i) => new DocumentItemDto(
                null, i + 1,
                $"Úrok z omeškania – faktúra {d.DocumentNumber} ({d.DaysOverdue} dní)",
                1, "ks", d.Interest, "0", 0, "644.000", null, null, null)).ToList();

            // The invoice is dated today and due 14 days later, in EUR at rate 1. This matches the
            // interest values, which are already converted to EUR.
            var inv = await docs.CreateAsync(new DocumentInput(
                DocumentType.Invoice, null, x.PartnerId, today, today.AddDays(14), today, today,
                "EUR", 1m, null, "0308", null, null,
                $"Penalizácia podľa upomienky {x.Number}", null,
                "Úrok z omeškania nie je predmetom DPH.", PaymentMethod.Transfer, items));

            // Linking the invoice here is what makes the Conflict guards above and in DELETE take
            // effect.
            x.PenaltyInvoiceId = inv.Id;
            await db.SaveChangesAsync();
            return Results.Created($"/api/documents/{inv.Id}", DocumentMapping.ToDto(inv, true));
        });

        r.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await Load(db, id);
            // A reminder that already has a penalty invoice cannot be deleted, so the invoice
            // never points back to a missing reminder.
            if (x.PenaltyInvoiceId != null) throw ApiException.Conflict("Upomienka má vystavenú penalizačnú faktúru.");
            db.Reminders.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });
    }

    /// <summary>
    /// Pairs an overdue document snapshot with its partner so results can be grouped by partner.
    /// </summary>
    private record Overdue(Guid PartnerId, ReminderDocDto Doc);

    /// <summary>Partneri s pohľadávkami po splatnosti a navrhovaný stupeň ďalšej upomienky.</summary>
    public static async Task<ReminderCandidates> CandidatesAsync(
        AppDbContext db, Guid companyId, DateOnly asOf, int? minDays = null)
    {
        var settings = await ReminderSettings.GetAsync(db, companyId);
        var company = await db.Companies.FindAsync(companyId) ?? throw ApiException.NotFound("Firma");
        var effectiveMinDays = minDays ?? settings.MinDays;
        // Unlike CreateAsync, this applies the minimum-days threshold, so invoices only slightly
        // overdue are left out of the proposal.
        var allOverdue = await OverdueAsync(db, asOf, effectiveMinDays, settings, company);

        // Loads every partner once so names and emails can be looked up per group without further
        // queries.
        var partners = await db.Partners.ToDictionaryAsync(p => p.Id);

        // Takes the highest level and the latest date separately over all of a partner's
        // reminders. The two values may come from different reminders.
        var last = (await db.Reminders.Select(x => new { x.PartnerId, x.Level, x.Date }).ToListAsync())
            .GroupBy(x => x.PartnerId)
            .ToDictionary(g => g.Key, g => (Level: g.Max(x => x.Level), Date: g.Max(x => x.Date)));

        var candidates = allOverdue
            .GroupBy(o => o.PartnerId)
            .Select(gr =>
            {
                var has = last.TryGetValue(gr.Key, out var l);
                // Proposes one level above the highest issued, capped at MaxLevel. With MaxLevel
                // 3: no reminder gives 1, last level 2 gives 3, and last level 3 stays 3.
                var level = Math.Min((has ? l.Level : 0) + 1, settings.MaxLevel);
                // A reminder is due when the partner has none yet, or when the latest date plus
                // IntervalDays is on or before asOf. With a 14-day interval, a reminder dated 14
                // days before asOf is due.
                var due = !has || l.Date.AddDays(settings.IntervalDays) <= asOf;
                // Total sums outstanding amounts only. The MinAmount filter below therefore
                // ignores interest.
                return new ReminderCandidate(gr.Key,
                    partners.GetValueOrDefault(gr.Key)?.Name ?? "",
                    partners.GetValueOrDefault(gr.Key)?.Email,
                    gr.Select(o => o.Doc).ToList(),
                    Money.R2(gr.Sum(o => o.Doc.Outstanding)), Money.R2(gr.Sum(o => o.Doc.Interest)),
                    has ? l.Level : 0, has ? l.Date : null, level, due);
            })
            .Where(x => x.Total >= settings.MinAmount)
            .OrderByDescending(x => x.Total).ToList();

        return new ReminderCandidates(asOf, effectiveMinDays,
            settings.InterestMode, company.InterestRatePerDay,
            ReminderSettings.RateText(settings, company), candidates);
    }

    /// <summary>
    /// Vystaví upomienku partnerovi. Uložia sa kópie údajov o dokladoch
    /// (číslo, splatnosť, neuhradená suma, dni po splatnosti, úrok).
    /// </summary>
    public static async Task<Reminder> CreateAsync(AppDbContext db, DocumentService docs, Guid companyId,
        ReminderInput input)
    {
        var settings = await ReminderSettings.GetAsync(db, companyId);
        var company = await db.Companies.FindAsync(companyId) ?? throw ApiException.NotFound("Firma");
        // Rejects levels outside 1..MaxLevel. A level lower than the proposed candidate level is
        // still accepted.
        if (input.Level is < 1 || input.Level > settings.MaxLevel)
            throw ApiException.BadRequest($"Stupeň upomienky musí byť 1 až {settings.MaxLevel}.");
        var partner = await db.Partners.FindAsync(input.PartnerId) ?? throw ApiException.NotFound("Partner");

        var asOf = input.AsOf ?? DateOnly.FromDateTime(DateTime.Today);

        // Uses a minimum of 1 day instead of settings.MinDays. A manually issued reminder can
        // therefore include every invoice that is past due at all.
        var overdue = await OverdueAsync(db, asOf, 1, settings, company);
        overdue = overdue.Where(o => o.PartnerId == input.PartnerId).ToList();
        // When specific document ids are given, the list is narrowed to them. Ids that are not
        // overdue for this partner are dropped silently; the request fails only if nothing is
        // left.
        if (input.DocumentIds is { Count: > 0 })
            overdue = overdue.Where(o => input.DocumentIds.Contains(o.Doc.DocumentId)).ToList();
        if (overdue.Count == 0)
            throw ApiException.BadRequest("Partner nemá žiadne pohľadávky po splatnosti.");

        var x = new Reminder
        {
            CompanyId = companyId, PartnerId = partner.Id, PartnerName = partner.Name,
            Level = input.Level,
            Date = asOf,
            DueDate = asOf.AddDays(input.Level == 3 ? settings.PenaltyDueDays : settings.DueDays),
            Number = await docs.NextNumberAsync(DocumentType.Reminder, asOf.Year),
            Note = string.IsNullOrWhiteSpace(input.Note) ? null : input.Note.Trim()
        };
        // Stores copies of number, due date, amount, days and interest. Later payments or invoice
        // edits do not change an issued reminder.
        foreach (var o in overdue)
            x.Documents.Add(new ReminderDocument
            {
                ReminderId = x.Id, DocumentId = o.Doc.DocumentId, DocumentNumber = o.Doc.DocumentNumber,
                DueDate = o.Doc.DueDate, Outstanding = o.Doc.Outstanding, DaysOverdue = o.Doc.DaysOverdue,
                Interest = o.Doc.Interest
            });
        // Totals are taken from the copies just added, so they always match the listed rows.
        x.Total = Money.R2(x.Documents.Sum(d => d.Outstanding));
        x.Interest = Money.R2(x.Documents.Sum(d => d.Interest));

        db.Reminders.Add(x);
        await db.SaveChangesAsync();
        return x;
    }

    /// <summary>Neuhradené (vystavené alebo čiastočne uhradené) faktúry po splatnosti k dňu.</summary>
    static async Task<List<Overdue>> OverdueAsync(
        AppDbContext db, DateOnly asOf, int minDays, ReminderSetting settings, Company company)
    {
        // Only invoices with a partner, in Issued or Posted status, and due strictly before asOf
        // are loaded. This means every result is at least 1 day overdue.
        var docs = await db.Documents.Include(d => d.Payments)
            .Where(d => d.Type == DocumentType.Invoice && d.PartnerId != null
                && (d.Status == DocumentStatus.Issued || d.Status == DocumentStatus.Posted)
                && d.DueDate != null && d.DueDate < asOf).ToListAsync();
        return docs.Select(d =>
            {
                // Counts only payments dated on or before asOf, so a back-dated asOf reports the
                // balance as it stood on that day.
                var paid = d.Payments.Where(p => p.Date <= asOf).Sum(p => p.Amount);
                // Outstanding is the gross total minus payments, converted to EUR using the
                // invoice's currency and stored rate.
                var outstanding = Money.ToEur(d.TotalGross - paid, d.Currency, d.ExchangeRate);
                // For example, a due date 10 days before asOf gives 10.
                var daysOverdue = asOf.DayNumber - d.DueDate!.Value.DayNumber;
                return new Overdue(d.PartnerId!.Value, new ReminderDocDto(d.Id, d.Number, d.DueDate.Value,
                    outstanding, daysOverdue,
                    ReminderSettings.Interest(settings, company, outstanding, d.DueDate.Value, asOf)));
            })
            .Where(o => o.Doc.Outstanding > 0.004m && o.Doc.DaysOverdue >= minDays)
            .ToList();
    }

    /// <summary>
    /// Loads the reminder with its document copies, because ToDto, RenderPdf and the penalty
    /// invoice all read them. An unknown id raises NotFound.
    /// </summary>
    private static async Task<Reminder> Load(AppDbContext db, Guid id)
        => await db.Reminders.Include(x => x.Documents).FirstOrDefaultAsync(x => x.Id == id)
           ?? throw ApiException.NotFound("Upomienka");

    /// <summary>
    /// Document copies are ordered by due date, the same order RenderPdf uses.
    /// </summary>
    private static ReminderDto ToDto(Reminder x) => new(x.Id, x.Number, x.PartnerId, x.PartnerName, x.Level,
        x.Date, x.DueDate,
        x.Documents.OrderBy(d => d.DueDate).Select(d =>
            new ReminderDocDto(d.DocumentId, d.DocumentNumber, d.DueDate, d.Outstanding,
                d.DaysOverdue, d.Interest)).ToList(),
        x.Total, x.Interest, x.Note, x.SentAt, x.PenaltyInvoiceId);

    /// <summary>
    /// Vytlačiteľný PDF dokladu – z polí dokladu (kópie dátumu vystavenia a
    /// splatnosti v čase vystavenia), nie vypočítané „teraz“.
    /// </summary>
    public static byte[] RenderPdf(Reminder x, Company company, Partner? partner,
        ReminderSetting? settings = null)
    {
        // Without stored settings, a default ReminderSetting supplies the text passed to
        // ReminderSettings.Text.
        settings ??= new ReminderSetting();
        var sk = System.Globalization.CultureInfo.GetCultureInfo("sk-SK");
        // Formats amounts with Slovak culture to two decimals, for example 1234.5 becomes "1
        // 234,50 €".
        string money(decimal v) => v.ToString("N2", sk) + " €";
        // Any level other than 1 or 2 gets the penalty title. Level 3 is the only such level
        // CreateAsync allows within the usual MaxLevel.
        var title = x.Level == 1 ? "Upomienka"
            : x.Level == 2 ? "Druhá upomienka – pokus o zmier"
            : "Penalizácia – vyčíslenie úroku z omeškania";

        return QuestPDF.Fluent.Document.Create(c => c.Page(page =>
        {
            page.Size(PageSizes.A4); page.Margin(40); page.DefaultTextStyle(t => t.FontSize(10).FontFamily("Lato"));
            page.Header().Row(row =>
            {
                row.RelativeItem().Column(col =>
                {
                    col.Item().Text(company.Name).Bold();
                    col.Item().Text($"{company.Street}, {company.Zip} {company.City}");
                    col.Item().Text($"IČO: {company.Ico}  IČ DPH: {company.IcDph}");
                    col.Item().Text($"IBAN: {company.Iban}");
                });
                row.ConstantItem(220).Column(col =>
                {
                    col.Item().Text("Adresát").FontSize(8).FontColor(Colors.Grey.Darken1);
                    col.Item().Text(x.PartnerName).Bold();
                    if (partner != null)
                    {
                        // Trim removes stray spaces and commas left over when street, zip or city
                        // are empty.
                        col.Item().Text($"{partner.Street}, {partner.Zip} {partner.City}".Trim(' ', ','));
                        col.Item().Text($"IČO: {partner.Ico}");
                    }
                });
            });
            page.Content().PaddingTop(24).Column(col =>
            {
                col.Item().Text(title + " č. " + x.Number).FontSize(16).Bold();
                col.Item().PaddingBottom(10).Text($"V {company.City} dňa {x.Date.ToString("d. M. yyyy", sk)}");
                col.Item().PaddingBottom(10).Text(ReminderSettings.Text(settings, company, x.Level, x.DueDate));

                col.Item().Table(t =>
                {
                    t.ColumnsDefinition(cd =>
                    {
                        cd.RelativeColumn(3); cd.RelativeColumn(2); cd.RelativeColumn(2); cd.RelativeColumn(2);
                        cd.RelativeColumn(2);
                    });
                    t.Header(h =>
                    {
                        // The interest column always exists and is only labelled for level 3, so
                        // every row still needs five cells.
                        foreach (var label in new[] { "Faktúra", "Splatnosť", "Dní po splatnosti", "Neuhradené", x.Level == 3 ? "Úrok" : "" })
                            h.Cell().BorderBottom(1).PaddingVertical(3).Text(label).SemiBold().FontSize(8.5f);
                    });
                    foreach (var d in x.Documents.OrderBy(d => d.DueDate))
                    {
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).Text(d.DocumentNumber);
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).Text(d.DueDate.ToString("d. M. yyyy", sk));
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).AlignRight().Text(d.DaysOverdue.ToString());
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).AlignRight().Text(money(d.Outstanding));
                        // Lower levels get an empty fifth cell, which keeps the row aligned with
                        // the five-column definition.
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).AlignRight().Text(x.Level == 3 ? money(d.Interest) : "");
                    }
                });
                col.Item().PaddingTop(8).AlignRight().Column(s =>
                {
                    s.Item().Text("Neuhradené spolu: " + money(x.Total)).Bold();
                    // Interest totals appear only on penalty-level reminders, matching the column
                    // above.
                    if (x.Level == 3) s.Item().Text("Úrok z omeškania spolu: " + money(x.Interest)).Bold();
                });
                // The payment request line is printed only when the reminder has a due date.
                if (x.DueDate != null)
                    col.Item().PaddingTop(10).Text(
                        $"Prosíme o úhradu najneskôr do {x.DueDate.Value.ToString("d. M. yyyy", sk)} na účet {company.Iban}, variabilný symbol = číslo faktúry.");
                if (x.Note != null) col.Item().PaddingTop(6).Text(x.Note);
                col.Item().PaddingTop(30).Text("S pozdravom\n\n______________________\n" + company.Name);
            });
            page.Footer().AlignCenter().Text(t =>
            {
                // Page numbers are filled in by QuestPDF at generation time, giving for example
                // "Strana 1 / 2".
                t.Span("Strana "); t.CurrentPageNumber(); t.Span(" / "); t.TotalPages();
            });
        })).GeneratePdf();
    }
}
