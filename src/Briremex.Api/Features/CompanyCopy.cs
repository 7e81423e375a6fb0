/*
 * Copies the catalog data of one company into another, where the parts to copy are chosen by name
 * and an empty list means every part. Each part is loaded untracked from the source, cloned
 * through a JSON round trip with a fresh Id and the target's CompanyId, and swapped in for the
 * target's existing rows of that entity type. Guid maps from old to new ids, filled while cloning,
 * re-point references such as a project's partner or a template item's cost center. Nothing is
 * written until the single SaveChangesAsync at the end.
 */
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Copy to a new company: chart of accounts, VAT rates, posting rules,
/// number-series counters, partners, cost-allocation templates, bank accounts
/// and cash registers. Only company-catalog data is copied — never transactions.
/// </summary>
public static class CompanyCopy
{
    /// <summary>
    /// The accepted part names. Matching against them is exact and case-sensitive, because the
    /// requested names are only trimmed before the comparison.
    /// </summary>
    public static readonly string[] AllParts =
        ["accounts", "vatRates", "postingRules", "numberSeries", "partners", "szcp", "bankAccounts", "cashRegisters"];

    /// <returns>Copied row counts per part.</returns>
    public static async Task<Dictionary<string, int>> CopyAsync(
        AppDbContext db,
        Guid sourceId,
        Guid targetId,
        IReadOnlyCollection<string> parts,
        int year)
    {
        if (sourceId == targetId)
        {
            throw ApiException.BadRequest("Zdrojová a nová firma sú rovnaké.");
        }

        if (!await db.Companies.AnyAsync(c => c.Id == sourceId))
        {
            throw ApiException.NotFound("Zdrojová firma");
        }

        // Requesting no parts copies them all. If a name is repeated, that part is still copied
        // only once, because each part is checked with Contains.
        var selected = parts.Count == 0
            ? AllParts
            : parts.Select(p => p.Trim()).ToArray();
        var unknown = selected.Except(AllParts).ToList();
        if (unknown.Count > 0)
        {
            throw ApiException.BadRequest($"Neznáme časti na kopírovanie: {string.Join(", ", unknown)}.");
        }

        // Every Clone call reuses these serializer options from ArchiveEndpoints.
        var json = ArchiveEndpoints.JsonFor(db);
        var stats = new Dictionary<string, int>();

        // Makes a deep copy by serializing the entity and deserializing it again. The copy then
        // gets a new Id and the target's CompanyId, so it never collides with the source row it
        // came from.
        T Clone<T>(T src) where T : CompanyEntity
        {
            var copy = JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(src, json), json)!;
            copy.Id = Guid.NewGuid();
            copy.CompanyId = targetId;
            return copy;
        }

        // Ignoring the global query filters makes sure all of the source's rows are loaded.
        // AsNoTracking keeps those rows out of the context, so only the clones are tracked and
        // added.
        async Task<List<T>> LoadAsync<T>() where T : CompanyEntity
        {
            return await db.Set<T>().IgnoreQueryFilters().AsNoTracking().Where(x => x.CompanyId == sourceId).ToListAsync();
        }

        // the target's own seeded rows make way for the source's catalog,
        // replacing the selected parts rather than failing on unique
        // indexes — notably the number-series one
        async Task ReplaceAsync<T>(List<T> copies) where T : CompanyEntity
        {
            var set = db.Set<T>();
            // The removals and additions are only queued here; SaveChangesAsync applies them. The
            // stats key is the entity type name, such as "Account", not the part name.
            var existing = await db.Set<T>().IgnoreQueryFilters().Where(x => x.CompanyId == targetId).ToListAsync();
            set.RemoveRange(existing);
            db.Set<T>().AddRange(copies);
            stats[typeof(T).Name] = copies.Count;
        }

        if (selected.Contains("accounts"))
        {
            await ReplaceAsync((await LoadAsync<Account>()).Select(Clone).ToList());
        }

        if (selected.Contains("vatRates"))
        {
            await ReplaceAsync((await LoadAsync<VatRate>()).Select(Clone).ToList());
        }

        if (selected.Contains("postingRules"))
        {
            await ReplaceAsync((await LoadAsync<PostingRule>()).Select(Clone).ToList());
        }

        if (selected.Contains("numberSeries"))
        {
            var sourceSeries = await LoadAsync<NumberSeries>();
            // Only the newest year is copied. For example, if the source has series for 2023 and
            // 2024 and year is 2025, just the 2024 rows are cloned and relabelled as 2025. With no
            // source series the fallback value has no effect, because nothing gets cloned.
            var latest = sourceSeries.Count == 0 ? year : sourceSeries.Max(s => s.Year);
            // counters restart from 1 in the given year
            var counters = sourceSeries
                .Where(s => s.Year == latest)
                .Select(s =>
                {
                    var r = Clone(s);
                    r.Year = year;
                    r.NextNumber = 1;
                    return r;
                })
                .ToList();
            await ReplaceAsync(counters);
        }

        // This map is declared outside the partners block because the szcp block reads it. If
        // partners are not selected, the map stays empty.
        var partnerMap = new Dictionary<Guid, Guid>();

        if (selected.Contains("partners"))
        {
            var partners = new List<Partner>();
            // Only active partners are copied, so a project that points to an inactive partner
            // loses that link.
            foreach (var src in (await LoadAsync<Partner>()).Where(p => p.IsActive))
            {
                var copy = Clone(src);
                partnerMap[src.Id] = copy.Id;
                partners.Add(copy);
            }

            await ReplaceAsync(partners);
        }

        if (selected.Contains("szcp"))
        {
            var costCenterMap = new Dictionary<Guid, Guid>();
            var projectMap = new Dictionary<Guid, Guid>();
            var activityMap = new Dictionary<Guid, Guid>();
            var employeeMap = new Dictionary<Guid, Guid>();

            var costCenters = (await LoadAsync<CostCenter>())
                .Select(x =>
                {
                    var copy = Clone(x);
                    costCenterMap[x.Id] = copy.Id;
                    return copy;
                })
                .ToList();

            var projects = (await LoadAsync<Project>())
                .Select(x =>
                {
                    var copy = Clone(x);
                    projectMap[x.Id] = copy.Id;
                    // A partner that is not in the map, whether inactive or not copied, leaves the
                    // project with no partner instead of pointing into the source company.
                    copy.PartnerId = x.PartnerId.HasValue && partnerMap.TryGetValue(x.PartnerId.Value, out var mappedPartner)
                        ? mappedPartner
                        : null;
                    return copy;
                })
                .ToList();

            var activities = (await LoadAsync<Activity>())
                .Select(x =>
                {
                    var copy = Clone(x);
                    activityMap[x.Id] = copy.Id;
                    return copy;
                })
                .ToList();

            var employees = (await LoadAsync<Employee>())
                .Select(x =>
                {
                    var copy = Clone(x);
                    employeeMap[x.Id] = copy.Id;
                    return copy;
                })
                .ToList();

            // The four dimension tables are cloned and mapped before any template is built, so
            // each template item can find the new ids of its dimensions.
            await ReplaceAsync(costCenters);
            await ReplaceAsync(projects);
            await ReplaceAsync(activities);
            await ReplaceAsync(employees);

            var szcpSources = await db.SzcpTemplates.IgnoreQueryFilters()
                .AsNoTracking()
                .Include(t => t.Items)
                .Where(t => t.CompanyId == sourceId)
                .ToListAsync();
            var szcpCopies = new List<SzcpTemplate>();
            foreach (var tpl in szcpSources)
            {
                // Templates are built field by field instead of through Clone, so their Items
                // collection holds only the re-pointed copies made below.
                var copy = new SzcpTemplate
                {
                    CompanyId = targetId,
                    Code = tpl.Code,
                    Name = tpl.Name,
                    Note = tpl.Note,
                    IsActive = tpl.IsActive,
                };
                foreach (var item in tpl.Items.OrderBy(i => i.SequenceNo))
                {
                    // Any dimension reference that is not found in its map is set to null.
                    var itemCopy = new SzcpTemplateItem
                    {
                        SzcpTemplateId = copy.Id,
                        SequenceNo = item.SequenceNo,
                        Type = item.Type,
                        Value = item.Value,
                        CostCenterId = item.CostCenterId.HasValue && costCenterMap.TryGetValue(item.CostCenterId.Value, out var costCenterId) ? costCenterId : null,
                        ProjectId = item.ProjectId.HasValue && projectMap.TryGetValue(item.ProjectId.Value, out var pr) ? pr : null,
                        ActivityId = item.ActivityId.HasValue && activityMap.TryGetValue(item.ActivityId.Value, out var ac) ? ac : null,
                        EmployeeId = item.EmployeeId.HasValue && employeeMap.TryGetValue(item.EmployeeId.Value, out var em) ? em : null,
                    };
                    copy.Items.Add(itemCopy);
                }
                szcpCopies.Add(copy);
            }
            // The target's existing templates are not removed here; the copies are simply added
            // next to them.
            db.SzcpTemplates.AddRange(szcpCopies);
            // Recorded under a fixed key, because templates do not go through ReplaceAsync.
            stats["SzcpTemplate"] = szcpCopies.Count;
        }

        if (selected.Contains("bankAccounts"))
        {
            var banks = (await LoadAsync<BankAccount>())
                .Select(x =>
                {
                    var r = Clone(x);
                    r.OpeningBalance = 0; // the counting base restarts at 0 in a new company
                    return r;
                })
                .ToList();
            await ReplaceAsync(banks);
        }

        if (selected.Contains("cashRegisters"))
        {
            var registers = (await LoadAsync<CashRegister>())
                .Select(x =>
                {
                    var r = Clone(x);
                    r.RevaluedAt = r.ClosedThrough = null; // a fresh company starts unclosed
                    // The revaluation rate is cleared along with its date, so no stale rate stays
                    // behind.
                    r.RevaluedRate = null;
                    return r;
                })
                .ToList();
            await ReplaceAsync(registers);
        }

        // One save applies all the queued removals and additions together.
        await db.SaveChangesAsync();
        return stats;
    }
}
