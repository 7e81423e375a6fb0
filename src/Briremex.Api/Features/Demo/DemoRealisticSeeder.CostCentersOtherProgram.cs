/*
 * Assigns demo cost centers and projects to the company's journal lines. One cost center is
 * created per profile name and one project per profile project. Each entry is linked through its
 * document's partner to that partner's project, and its lines are tagged by account prefix. All
 * changes go out in one SaveChangesAsync; any failure clears the change tracker and is only
 * logged.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Briremex.Api.Domain;
using Briremex.Api.Features.Accounting.Inventory;
using Briremex.Api.Features.Banks;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Fixed;
using Briremex.Api.Features.Payroll;
using Briremex.Api.Integrations.GeminiOcr;
using Briremex.Api.Ksef;
using Briremex.Api.Ksef.Faktury;
using Briremex.Api.Mail.Imap;
using Briremex.Data;

namespace Briremex.Api.Features.Demo;

public sealed partial class DemoRealisticSeeder
{
    private sealed partial class Run(
        JpkContext ctx, IFormulaStore forms, DocumentStore docs,
        DemoCompanyDef def, CompanyDemoProfile p, int year, ILogger? log)
    {
        public async Task ExecuteAsync()
        {
            // With no names nothing is created, so groups[0] below cannot fail on an empty list.
            if (p.CostCenters.Length == 0) return;
            try
            {
                var groups = p.CostCenters.Select((c, i) =>
                {
                    var cc = new CostCenter { CompanyId = def.Id };
                    // Codes follow list position: the third name gets "S3".
                    cc.Code = $"S{i + 1}"; cc.Name = c;
                    return cc;
                }).ToList();
                var projects = p.Projects.Select((z, i) =>
                {
                    var pr = new Project { CompanyId = def.Id };
                    // The second project gets Z-{year}-02, because the number is padded to two
                    // digits.
                    pr.Code = $"Z-{year}-{i + 1:00}"; pr.Name = z.n;
                    pr.PartnerId = customers[z.c].Id;
                    pr.DateFrom = D(1, 10);
                    return pr;
                }).ToList();
                ctx.AddRange(groups);
                ctx.AddRange(projects);
                // ToDictionary throws if two projects share a partner, and the catch then discards
                // the whole run.
                var byPartner = projects.ToDictionary(z => z.PartnerId!.Value, z => z.Id);
                // Id dokladov preneseme väzbou projekt↔partner: doklad → projekt rovnakého partnera.
                var prOfDoc = await ctx.Documents.Where(d => d.PartnerId != null)
                    .Select(d => new { d.Id, d.PartnerId }).ToDictionaryAsync(d => d.Id, d => d.PartnerId!.Value);
                var studioCC = groups[0].Id;
                var stavbaCC = groups[^1].Id;
                // With one cost center all three variables hold it; with two, stavbaCC and busCC
                // both hold the second.
                var busCC = groups.Count > 1 ? groups[1].Id : studioCC;
                foreach (var e in await ctx.JournalEntries.Include(e => e.Lines).ToListAsync())
                {
                    // Entries without a document, partner or matching project get null.
                    Guid? projectId = e.DocumentId is { } id && prOfDoc.TryGetValue(id, out var partner) && byPartner.TryGetValue(partner, out var prj) ? prj : null;
                    foreach (var x in e.Lines)
                    {
                        // Account numbers shorter than three characters give "", which matches no
                        // case and is skipped; "604100" gives "604" and goes to busCC.
                        var a = x.AccountNumber.Length >= 3 ? x.AccountNumber[..3] : "";
                        if (a is "601" or "602" or "604" or "501" or "504" or "511")
                            x.CostCenterId = a is "604" or "504" ? busCC : studioCC;
                        else if (a is "521" or "524" or "518" or "502" or "551" or "548" or "568" or "538")
                            x.CostCenterId = a is "521" or "524" or "551" ? studioCC : stavbaCC;
                        else
                            continue;
                        // Only matched lines reach here, and they take the project even when it is
                        // null.
                        x.ProjectId = projectId;
                    }
                }
                await ctx.SaveChangesAsync();
            }
            catch (Exception ex) { ctx.ChangeTracker.Clear(); log?.LogWarning(ex, "Demo {Key}: SZČP sa nepodarilo doplniť", def.Key); }
        }
    }

    public async Task Configure(DemoCompanyDef def, int year, ILogger? log)
    {
        // This is set before Run receives the store.
        _docs.CompanyId = def.Id;
        var run = new Run(_db, _forms, _docs, def, DemoProfiles.For(def), year, log);
        await run.ExecuteAsync();
    }
}
