/*
 * Maps the four SZČP dimension kinds to labels and parses them from text, checks that referenced
 * ids exist, and tests whether an id is used by journal lines or document items. After posting,
 * AfterPostAsync loads the document's journal entry with its lines and passes it to CopyFromItems.
 * CopyFromItems sets each line's four dimensions from the items and reports whether anything
 * changed, so the context is saved only then. All methods are static and share no state.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

public static class Szcp
{
    /// <summary>
    /// Any kind not matched above, including Employee, gets the employee label.
    /// </summary>
    public static string Label(SzcpKind k) => k switch
    {
        SzcpKind.CostCenter => "Stredisko",
        SzcpKind.Project => "Zákazka",
        SzcpKind.Activity => "Činnosť",
        _ => "Pracovník",
    };

    /// <summary>
    /// Input is trimmed and lowercased first, so " Stredisko " parses as CostCenter; null or
    /// unrecognized text gives null.
    /// </summary>
    public static SzcpKind? ParseKind(string? s) => s?.Trim().ToLowerInvariant() switch
    {
        "costcenter" or "cost-center" or "stredisko" => SzcpKind.CostCenter,
        "project" or "zakazka" => SzcpKind.Project,
        "cinnost" or "activity" => SzcpKind.Activity,
        "pracovnik" or "employee" => SzcpKind.Employee,
        _ => null,
    };

    /// Common non-null value across all items; null if items disagree or none set.
    public static Guid? Common(IEnumerable<Guid?> values)
    {
        // Null stays in the distinct set, so {A, A, null} becomes {A, null} with count 2 and
        // returns null; empty input also returns null.
        var distinct = values.Distinct().ToList();
        return distinct.Count == 1 ? distinct[0] : null;
    }

    /// Copies item-level SZČP onto all journal lines of the entry
    /// (matching items by account, falling back to all items).
    /// Returns true when any line's values differed before copying.
    public static bool CopyFromItems(Document d, JournalEntry e)
    {
        if (d.Items.Count == 0 || e.Lines.Count == 0) return false;
        // When no item has any dimension set there is nothing to copy, and lines keep their
        // values.
        if (d.Items.All(i => i.CostCenterId == null && i.ProjectId == null && i.ActivityId == null && i.EmployeeId == null))
            return false;

        var changed = false;
        foreach (var line in e.Lines)
        {
            var same = d.Items.Where(i => i.AccountNumber == line.AccountNumber).ToList();
            // Items on the line's account are preferred; a line on account 501 with no 501 item
            // uses the agreement of all items.
            var pool = same.Count > 0 ? same : d.Items;
            var cc = Common(pool.Select(i => i.CostCenterId));
            var pr = Common(pool.Select(i => i.ProjectId));
            var ac = Common(pool.Select(i => i.ActivityId));
            var em = Common(pool.Select(i => i.EmployeeId));
            if (line.CostCenterId != cc || line.ProjectId != pr || line.ActivityId != ac || line.EmployeeId != em)
                changed = true;
            // Values are assigned even when Common returned null, so a line whose items disagree
            // loses any dimension it held.
            line.CostCenterId = cc;
            line.ProjectId = pr;
            line.ActivityId = ac;
            line.EmployeeId = em;
        }
        return changed;
    }

    public static async Task<Document> AfterPostAsync(AppDbContext db, Document d)
    {
        // Without a linked journal entry there are no lines to update.
        if (d.JournalEntryId is not { } jid) return d;
        if (d.Items.All(i => i.CostCenterId == null && i.ProjectId == null && i.ActivityId == null && i.EmployeeId == null))
            return d;
        // Lines must be included for CopyFromItems to see them; a missing entry is skipped.
        var je = await db.JournalEntries.Include(x => x.Lines).FirstOrDefaultAsync(x => x.Id == jid);
        if (je is not null && CopyFromItems(d, je)) await db.SaveChangesAsync();
        return d;
    }

    /// <summary>
    /// Document items are queried only when no journal line matches; any unlisted kind, including
    /// Employee, checks employee ids.
    /// </summary>
    public static async Task<bool> IsReferencedAsync(AppDbContext db, SzcpKind kind, Guid id) => kind switch
    {
        SzcpKind.CostCenter => await db.JournalLines.AnyAsync(l => l.CostCenterId == id)
            || await db.DocumentItems.AnyAsync(i => i.CostCenterId == id),
        SzcpKind.Project => await db.JournalLines.AnyAsync(l => l.ProjectId == id)
            || await db.DocumentItems.AnyAsync(i => i.ProjectId == id),
        SzcpKind.Activity => await db.JournalLines.AnyAsync(l => l.ActivityId == id)
            || await db.DocumentItems.AnyAsync(i => i.ActivityId == id),
        _ => await db.JournalLines.AnyAsync(l => l.EmployeeId == id)
            || await db.DocumentItems.AnyAsync(i => i.EmployeeId == id),
    };

    /// Verifies referenced SZČP identifiers exist. Returns error or null when valid.
    public static async Task<string?> ValidateIdsAsync(AppDbContext db,
        IEnumerable<(Guid? cc, Guid? pr, Guid? ac, Guid? em)> refs)
    {
        var all = refs.ToList();
        // Deduplication lets the database count be compared with the list size; two refs to one
        // cost center count once.
        var ccs = all.Where(r => r.cc != null).Select(r => r.cc!.Value).Distinct().ToList();
        var prs = all.Where(r => r.pr != null).Select(r => r.pr!.Value).Distinct().ToList();
        var acs = all.Where(r => r.ac != null).Select(r => r.ac!.Value).Distinct().ToList();
        var ems = all.Where(r => r.em != null).Select(r => r.em!.Value).Distinct().ToList();
        // Kinds are checked in fixed order, and only the first missing kind's message is returned.
        if (ccs.Count > 0 && await db.CostCenters.CountAsync(x => ccs.Contains(x.Id)) != ccs.Count)
            return "Stredisko neexistuje.";
        if (prs.Count > 0 && await db.Projects.CountAsync(x => prs.Contains(x.Id)) != prs.Count)
            return "Zákazka neexistuje.";
        if (acs.Count > 0 && await db.Activities.CountAsync(x => acs.Contains(x.Id)) != acs.Count)
            return "Činnosť neexistuje.";
        if (ems.Count > 0 && await db.Employees.CountAsync(x => ems.Contains(x.Id)) != ems.Count)
            return "Pracovník neexistuje.";
        return null;
    }
}

public record SzcpReportRow(Guid? Id, string Code, string Name,
    decimal Costs, decimal Revenue, decimal Result);
