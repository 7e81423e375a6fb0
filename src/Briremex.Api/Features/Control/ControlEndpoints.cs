/*
 * Exposes the /control HTTP endpoints for accounting checks. They run checks, store each run with
 * its numbered findings, list and filter runs and findings, ignore or restore findings, trigger
 * fixes, delete runs and render a PDF report. RunAsync loads company data through ControlData,
 * runs ControlChecks, sorts and numbers the findings, marks stored ignores, then saves the run and
 * its findings in one SaveChanges. Stats counts findings per run, severity and ignored flag in a
 * single grouped query, and ToDto folds those counts into the run DTO. Ignoring works on the pair
 * of check code and entity id across all runs, and is stored in ControlIgnores so later runs start
 * with it set.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Control;

public static class ControlEndpoints
{
    public static void MapControl(this RouteGroupBuilder g)
    {
        var r = g.MapGroup("/control");

        // Nová kontrola. Telo je voliteľné — beží sa za všetko.
        r.MapPost("/run", async (HttpRequest req, ClaimsPrincipal me, AppDbContext db, ICompanyContext cc) =>
        {
            // A missing or non-JSON body gives all-null input, so the run has no period limit and
            // covers every check.
            var input = await ReadInputAsync(req);
            var run = await RunAsync(db, cc.RequireCompany(), await UserNameAsync(me, db),
                input.From, input.To, input.Codes);
            // The counts are rebuilt from the findings saved a moment ago, so this response
            // carries the same numbers as GET /runs/{id}.
            return Results.Created($"/api/control/runs/{run.Id}", await RunDtoAsync(db, run));
        });

        // Katalóg kontrol.
        r.MapGet("/checks", () => Results.Ok(ControlChecks.Catalog
            .Select(x => new ControlCheckDto(x.Code, x.Name, x.Area, x.CanFix, x.Codes)).ToList()));

        r.MapGet("/runs", async (AppDbContext db, ICompanyContext cc) =>
        {
            // Called only so that a request without a selected company fails; the returned id is
            // not used.
            cc.RequireCompany();
            var runs = await db.ControlRuns.OrderByDescending(x => x.RunAt).ToListAsync();
            // One grouped query covers all runs. A run with no findings is missing from the
            // dictionary, so GetValueOrDefault gives null and ToDto reports zeros.
            var stats = await Stats(db, runs.Select(r => r.Id).ToList());
            return runs.Select(r => ToDto(r, stats.GetValueOrDefault(r.Id))).ToList();
        });

        r.MapGet("/runs/{id:guid}", async (Guid id, AppDbContext db) =>
            await RunDtoAsync(db, await Load(db, id)));

        // Nálezy jednej kontroly, s filtrami oblasti a závažnosti.
        r.MapGet("/runs/{id:guid}/findings", async (Guid id, HttpRequest req, AppDbContext db) =>
        {
            var run = await Load(db, id);
            var q = db.ControlFindings.Where(f => f.RunId == run.Id);
            var area = req.Query["area"].FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(area)) q = q.Where(f => f.Area == area);
            // Parsing ignores case. A missing or unparseable value applies no severity filter.
            if (Enum.TryParse<ControlSeverity>(req.Query["severity"].FirstOrDefault(), true, out var sev))
                q = q.Where(f => f.Severity == sev);
            // Odignorované sa predvolene nevypisujú.
            if (!string.Equals(req.Query["includeIgnored"].FirstOrDefault(), "true", StringComparison.OrdinalIgnoreCase))
                q = q.Where(f => !f.Ignored);
            // SequenceNo keeps the run's fixed order, so filtered results show the original
            // numbers with gaps.
            var items = await q.OrderBy(f => f.SequenceNo).ToListAsync();
            return items.Select(f => ToDto(f, run.RunAt)).ToList();
        });

        // Odignorovanie nálezu. Nastavuje stav, nie prepínač: opakované volanie nič nezmení.
        r.MapPost("/findings/{id:guid}/ignore", async (Guid id, AppDbContext db, ICompanyContext cc) =>
            ToDto(await SetIgnoredAsync(db, cc.RequireCompany(), id, true)));

        // Späť — odstránenie odignorovania.
        r.MapPost("/findings/{id:guid}/unignore", async (Guid id, AppDbContext db, ICompanyContext cc) =>
            ToDto(await SetIgnoredAsync(db, cc.RequireCompany(), id, false)));

        // Oprava jedného nálezu.
        r.MapPost("/findings/{id:guid}/fix", async (Guid id, ClaimsPrincipal me, AppDbContext db,
            ICompanyContext cc, DocumentService docs) =>
            Results.Ok(Fixes.ControlFixes.ToDto(await Fixes.ControlFixes.FixAsync(db, docs,
                cc.RequireCompany(), id, await UserNameAsync(me, db)))));

        r.MapPost("/runs/{id:guid}/fix-all", async (Guid id, ClaimsPrincipal me, AppDbContext db,
            ICompanyContext cc, DocumentService docs) =>
        {
            // The company is required before the run is looked up, so a request without a company
            // fails before any database read.
            var companyId = cc.RequireCompany();
            var run = await Load(db, id);
            return Results.Ok(await Fixes.ControlFixes.FixAllAsync(db, docs, companyId,
                run.Id, await UserNameAsync(me, db)));
        });

        r.MapGet("/runs/{id:guid}/fixes", async (Guid id, AppDbContext db) =>
        {
            var run = await Load(db, id);
            return Results.Ok((await db.ControlFixes.Where(x => x.RunId == run.Id)
                .OrderBy(x => x.FixedAt).ToListAsync()).Select(Fixes.ControlFixes.ToDto).ToList());
        });

        // Vymazanie zbehnutej kontroly aj s nálezmi a zápismi o opravách.
        r.MapDelete("/runs/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var run = await Load(db, id);
            // The fix count is read before anything is deleted, so the audit entry can record it.
            var fixes = await db.ControlFixes.CountAsync(x => x.RunId == run.Id);
            var deleted = await db.ControlFindings.Where(f => f.RunId == run.Id).ExecuteDeleteAsync();
            // ExecuteDeleteAsync ide priamo do DB a obchádza SaveChanges interceptor,
            // preto o zápis do denníka treba postarať explicitne.
            db.Audit("BulkDelete", "ControlFinding", run.Id.ToString(),
                $"Nálezy kontroly z {run.RunAt:d. M. yyyy HH:mm}",
                new[]
                {
                    new KeyValuePair<string, string?>("Count", deleted.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                    new KeyValuePair<string, string?>("Fixes", fixes.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                },
                db.CurrentCompanyId);
            // Only the run itself goes through SaveChanges; its findings were removed directly by
            // ExecuteDeleteAsync above.
            db.ControlRuns.Remove(run);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        r.MapGet("/runs/{id:guid}/pdf", async (Guid id, HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var run = await Load(db, id);
            var company = await db.Companies.FindAsync(cc.RequireCompany()) ?? throw ApiException.NotFound("Firma");
            // Same rule as the findings endpoint: only a literal "true", in any case, includes
            // ignored findings. The PDF shows them greyed.
            var includeIgnored = string.Equals(req.Query["includeIgnored"].FirstOrDefault(), "true", StringComparison.OrdinalIgnoreCase);
            var findings = await db.ControlFindings
                .Where(f => f.RunId == run.Id && (includeIgnored || !f.Ignored)).OrderBy(f => f.SequenceNo).ToListAsync();
            var pdf = RenderPdf(run, findings, company);
            return Results.File(pdf, "application/pdf", $"kontrola-{run.RunAt:yyyyMMdd-HHmm}.pdf");
        });
    }

    /// <summary>Spustí kontrolu a uloží ju. Vracia záznam bez nálezov.</summary>
    public static Task<ControlRun> RunAsync(AppDbContext db, Guid companyId, string runBy)
        => RunAsync(db, companyId, runBy, from: null, to: null, codes: null);

    /// <summary>
    /// Rejects a period whose end is before its start, but only when both dates are given; one open
    /// end is allowed. Codes are trimmed, uppercased, stripped of blanks and deduplicated. For
    /// example [" ab ", "AB", ""] becomes ["AB"]. An empty result means all checks and is stored as
    /// null.
    /// </summary>
    public static async Task<ControlRun> RunAsync(AppDbContext db, Guid companyId,
        string runBy, DateOnly? from, DateOnly? to, string[]? codes)
    {
        if (from is {} fr && to is {} t && t < fr)
            throw ApiException.BadRequest("Obdobie do nemôže byť pred obdobím od.");
        var selected = codes?.Select(x => x.Trim().ToUpperInvariant()).Where(x => x.Length > 0).Distinct().ToArray();
        if (selected is { Length: > 0 })
        {
            // Every unknown code is reported in one error, not only the first.
            var unknown = selected.Where(x => !ControlChecks.IsKnownCode(x)).ToList();
            if (unknown.Count > 0) throw ApiException.BadRequest($"Neznáme kontroly: {string.Join(", ", unknown)}.");
        }
        else selected = null; // prázdny výber = všetky

        var data = await ControlData.LoadAsync(db, companyId, from, to);
        // Sorts by area order, then by severity enum value descending, then by document number and
        // title. With StringComparer.Ordinal, a null document number sorts before any number
        // within its group.
        var findings = ControlChecks.Run(data, selected)
            .OrderBy(f => ControlAreas.Order(f.Area)).ThenByDescending(f => f.Severity)
            .ThenBy(f => f.DocumentNumber, StringComparer.Ordinal)
            .ThenBy(f => f.Title)
            .ToList();

        // Trvalo odignorované problémy (kód + entita) sa v novom behu označia ako ignorované.
        var ignores = (await db.ControlIgnores.ToListAsync())
            .Select(i => (i.Code, i.EntityId)).ToHashSet();

        // RunAt is UTC. Codes is stored comma-joined, and ToDto splits it back into an array.
        var run = new ControlRun
        {
            CompanyId = companyId,
            RunAt = DateTime.UtcNow,
            RunBy = runBy,
            FindingCount = findings.Count,
            From = from,
            To = to,
            Codes = selected is null ? null : string.Join(",", selected),
        };
        // Numbers are 1-based and assigned after sorting, so they stay the same when findings are
        // later ignored or filtered.
        var seq = 0;
        foreach (var f in findings)
        {
            f.CompanyId = companyId;
            // The findings copy run.Id before the run is added, so they take the Id the new object
            // already holds.
            f.RunId = run.Id;
            f.SequenceNo = ++seq; // poradie je už pevné — ignorovanie ho nemení
            // A stored ignore applies only when both the check code and the entity id match
            // exactly.
            f.Ignored = ignores.Contains((f.Code, f.EntityId));
        }
        db.ControlRuns.Add(run);
        db.ControlFindings.AddRange(findings);
        // The run and all its findings are written by one SaveChanges.
        await db.SaveChangesAsync();
        return run;
    }

    /// <summary>Štyri čísla zbehnutých kontrol — kvôli zoznamu, aby boli jasné v prvý pohľad.</summary>
    private record RunStats(int Errors, int Warnings, int Infos, int Ignored);

    /// <summary>
    /// Grouping happens in the database and the folding into four numbers happens in memory.
    /// Errors, Warnings and Infos count only findings that are not ignored, and Ignored counts
    /// every ignored finding of any severity. Example: three errors, one of them ignored, plus two
    /// warnings give (2, 2, 0, 1).
    /// </summary>
    private static async Task<Dictionary<Guid, RunStats>> Stats(AppDbContext db, List<Guid> runIds)
    {
        var rows = await db.ControlFindings.Where(f => runIds.Contains(f.RunId))
            .GroupBy(f => new { f.RunId, f.Severity, f.Ignored })
            .Select(g => new { g.Key.RunId, g.Key.Severity, g.Key.Ignored, Count = g.Count() })
            .ToListAsync();
        return rows.GroupBy(r => r.RunId).ToDictionary(g => g.Key, g => new RunStats(
            g.Where(r => !r.Ignored && r.Severity == ControlSeverity.Error).Sum(r => r.Count),
            g.Where(r => !r.Ignored && r.Severity == ControlSeverity.Warning).Sum(r => r.Count),
            g.Where(r => !r.Ignored && r.Severity == ControlSeverity.Info).Sum(r => r.Count),
            g.Where(r => r.Ignored).Sum(r => r.Count)));
    }

    /// <summary>
    /// The single-run case of Stats. A run with no findings gets null stats, which become zeros.
    /// </summary>
    private static async Task<ControlRunDto> RunDtoAsync(AppDbContext db, ControlRun run)
        => ToDto(run, (await Stats(db, [run.Id])).GetValueOrDefault(run.Id));

    /// <summary>
    /// FindingCount is the total saved at run time and includes ignored findings, so it can exceed
    /// the sum of the three severity counts.
    /// </summary>
    private static ControlRunDto ToDto(ControlRun r, RunStats? s)
        => new(r.Id, r.RunAt, r.RunBy, r.FindingCount, s?.Errors ?? 0, s?.Warnings ?? 0, s?.Infos ?? 0, s?.Ignored ?? 0,
               r.From, r.To, string.IsNullOrEmpty(r.Codes) ? null : r.Codes.Split(','));

    /// <summary>
    /// Looks the run up by key and turns a miss into a NotFound error.
    /// </summary>
    private static async Task<ControlRun> Load(AppDbContext db, Guid id)
        => await db.ControlRuns.FindAsync(id) ?? throw ApiException.NotFound("Kontrola");

    /// <summary>
    /// Telo POST /control/run je voliteľné — bez neho sa kontrola spustí bez obmedzenia obdobia
    /// a za všetky kontroly. Nepoužíva [FromBody], aby chýbajúce telo neznamenalo 400.
    /// </summary>
    private static async Task<ControlRunInput> ReadInputAsync(HttpRequest req)
    {
        // A null ContentLength, as with a chunked body, counts as no body. Any content type
        // containing "json" is read as JSON.
        if (req.ContentLength is null or 0 || !(req.ContentType ?? "").Contains("json", StringComparison.OrdinalIgnoreCase))
            return new ControlRunInput(null, null, null);
        // A JSON body of the literal null also falls back to all-null input. Malformed JSON
        // becomes a 400 error instead of an unhandled exception.
        try { return await req.ReadFromJsonAsync<ControlRunInput>() ?? new ControlRunInput(null, null, null); }
        catch (System.Text.Json.JsonException) { throw ApiException.BadRequest("Telo požiadavky nie je platný JSON ({ from, to, codes })."); }
    }

    /// <summary>
    /// Lets the tuple returned by SetIgnoredAsync go straight into a DTO.
    /// </summary>
    private static ControlFindingDto ToDto((ControlFinding Finding, DateTime RunAt) t) => ToDto(t.Finding, t.RunAt);

    /// <summary>
    /// The fixable flag is worked out from the code at mapping time, and runAt comes from the
    /// owning run, not the finding.
    /// </summary>
    public static ControlFindingDto ToDto(ControlFinding f, DateTime runAt)
        => new(f.Id, f.RunId, f.SequenceNo, f.Code, f.Severity, f.Area, f.DocumentNumber, f.EntityId,
               f.EntityType, f.Title, f.Detail, f.HowItShows, f.HowToFix, f.FixRoute, f.Ignored, runAt,
               f.FixId, Fixes.ControlFixes.IsFixable(f.Code));

    /// <summary>
    /// Odignoruje alebo vráti nález. Ak už je v tom stave, nič sa nezmení.
    /// </summary>
    public static async Task<(ControlFinding Finding, DateTime RunAt)> SetIgnoredAsync(AppDbContext db, Guid companyId, Guid id, bool ignored)
    {
        // The run is loaded so its RunAt can go into the result, and so a finding whose run is
        // missing ends in NotFound. Every finding with the same code and entity, in any run, is
        // updated. A stored ignore is added only when none exists, which keeps repeat calls from
        // creating duplicates. Restoring removes every matching ignore. All changes are saved
        // together.
        var f = await db.ControlFindings.FindAsync(id) ?? throw ApiException.NotFound("Záznam kontroly");
        var run = await Load(db, f.RunId);
        // Všetky nálezy rovnakého problému vo všetkých behoch.
        foreach (var x in await db.ControlFindings.Where(x => x.Code == f.Code && x.EntityId == f.EntityId).ToListAsync())
            x.Ignored = ignored;
        // A pre budúce behy — inak by odignorovaný nález v novej kontrole zase vyskočil.
        var ignore = await db.ControlIgnores.Where(x => x.Code == f.Code && x.EntityId == f.EntityId).ToListAsync();
        if (ignored && ignore.Count == 0) db.ControlIgnores.Add(new ControlIgnore { CompanyId = companyId, Code = f.Code, EntityId = f.EntityId });
        if (!ignored) db.ControlIgnores.RemoveRange(ignore);
        await db.SaveChangesAsync();
        return (f, run.RunAt);
    }

    private static async Task<string> UserNameAsync(ClaimsPrincipal me, AppDbContext db)
    {
        // The user is looked up by the NameIdentifier claim, or the "sub" claim as a fallback,
        // when its value parses as a Guid and the user exists. Otherwise the name comes from
        // claims, and it is an empty string when none is present.
        var id = me.FindFirstValue(ClaimTypes.NameIdentifier) ?? me.FindFirstValue("sub");
        if (Guid.TryParse(id, out var uid) && await db.Users.FindAsync(uid) is { } u) return u.Name;
        return me.FindFirstValue("name") ?? me.FindFirstValue(ClaimTypes.Name) ?? me.Identity?.Name ?? "";
    }

    /// <summary>
    /// Any severity other than Error or Warning is labelled as information.
    /// </summary>
    public static string SeverityLabel(ControlSeverity s) => s switch
    {
        ControlSeverity.Error => "Chyba",
        ControlSeverity.Warning => "Upozornenie",
        _ => "Informácia",
    };

    /// <summary>
    /// Builds one A4 landscape PDF from the findings passed in. The header counts include only
    /// findings that are not ignored, so the totals are the same whether ignored rows are printed
    /// or not. Ignored rows are printed grey, and their severity label says they are not counted.
    /// </summary>
    public static byte[] RenderPdf(ControlRun run, List<ControlFinding> findings, Company company)
    {
        var sk = System.Globalization.CultureInfo.GetCultureInfo("sk-SK");
        // RunAt is stored as UTC. ToLocalTime treats an unspecified Kind as UTC as well, and shows
        // the time in the server's time zone.
        var runAt = run.RunAt.ToLocalTime();
        var errors = findings.Count(f => f.Severity == ControlSeverity.Error && !f.Ignored);
        var warnings = findings.Count(f => f.Severity == ControlSeverity.Warning && !f.Ignored);
        var infos = findings.Count(f => f.Severity == ControlSeverity.Info && !f.Ignored);

        return QuestPDF.Fluent.Document.Create(c => c.Page(page =>
        {
            page.Size(PageSizes.A4.Landscape());
            page.Margin(30);
            page.DefaultTextStyle(t => t.FontSize(8).FontFamily("Lato"));

            page.Header().PaddingBottom(8).Row(row =>
            {
                row.RelativeItem().Column(col =>
                {
                    col.Item().Text("Kontrola účtovníctva").FontSize(14).Bold();
                    col.Item().Text($"{company.Name} · IČO {company.Ico}").FontSize(9);
                });
                row.ConstantItem(260).AlignRight().Column(col =>
                {
                    col.Item().Text($"Kontrola vykonaná {runAt.ToString("d. M. yyyy HH:mm", sk)}" +
                        (run.RunBy.Length > 0 ? " · " + run.RunBy : "")).FontSize(9);
                    col.Item().Text($"Chyby: {errors} · Upozornenia: {warnings} · Informácie: {infos}").FontSize(9).SemiBold();
                });
            });

            page.Content().Table(t =>
            {
                t.ColumnsDefinition(cd =>
                {
                    // Seven columns to match the seven header labels. The four fixed widths are in
                    // points, and the three relative columns share the remaining width equally.
                    cd.ConstantColumn(28); cd.ConstantColumn(58); cd.ConstantColumn(80);
                    cd.RelativeColumn(3); cd.RelativeColumn(3); cd.ConstantColumn(62); cd.RelativeColumn(3);
                });

                t.Header(h =>
                {
                    foreach (var c in new[] { "Por.", "Oblasť", "Číslo dokladu", "Text chyby",
                        "Ako sa prejavuje", "Typ chyby", "Postup opravy" })
                    {
                        h.Cell().Background(Colors.Grey.Lighten3).BorderBottom(1).Padding(3).Text(c).FontSize(8).SemiBold();
                    }
                });

                // With no findings, a single cell spanning all seven columns replaces the rows.
                if (findings.Count == 0)
                    t.Cell().ColumnSpan(7).Padding(6).Text("Kontrola nenašla žiadne chyby.").Italic();

                // Cells fill the table left to right, row by row, so each finding must emit
                // exactly seven cells in header order or every later row shifts.
                IContainer Cell() => t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).Padding(3);
                foreach (var f in findings)
                {
                    var muted = f.Ignored ? Colors.Grey.Medium : Colors.Black;
                    Cell().AlignRight().Text(f.SequenceNo.ToString()).FontColor(muted);
                    Cell().Text(f.Area).FontColor(muted);
                    Cell().Text(f.DocumentNumber ?? "").FontColor(muted);
                    Cell().Text(x =>
                    {
                        x.Span(f.Title).SemiBold().FontColor(muted);
                        // Detail goes on a new line under the bold title, inside the same cell.
                        x.Span("\n" + f.Detail).FontColor(muted);
                    });
                    Cell().Text(f.HowItShows).FontColor(muted);
                    // Severity colour is used only for findings that are not ignored; ignored ones
                    // take the muted grey.
                    Cell().Text(f.Ignored ? SeverityLabel(f.Severity) + " (nevykazuje sa)" : SeverityLabel(f.Severity))
                        .FontColor(f.Ignored ? muted :
                            f.Severity switch
                            {
                                ControlSeverity.Error => Colors.Red.Darken2,
                                ControlSeverity.Warning => Colors.Orange.Darken3,
                                _ => Colors.Blue.Darken2,
                            });
                    Cell().Text(f.HowToFix).FontColor(muted);
                }
            });

            // The footer shows the current page and the total number of pages.
            page.Footer().AlignCenter().Text(x =>
            {
                x.Span("Strana ");
                x.CurrentPageNumber();
                x.Span(" / ");
                x.TotalPages();
            });
        })).GeneratePdf();
    }
}
