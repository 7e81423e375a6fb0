/*
 * Restores a company from a ZIP archive whose export.json holds the company and its tables,
 * inserting it as a new company with fresh Ids. The JSON is read through a size-capped stream and
 * checked for format and version. Rows are then deserialized per entity type in the order Plan
 * yields, root types before child types. Before anything is written, every row must point only at
 * ids inside the archive. Ids are then rewritten through one old-to-new map, and all rows are
 * saved together. LoadRoots and LoadChildren do the reading for export: a company's rows, then the
 * rows hanging off them.
 */
using System.IO.Compression;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static partial class ArchiveEndpoints
{
    /// <summary>Riadky firmy z jednej tabuľky (bez filtrov dotazu); volá sa reflexiou z ExportTablesAsync.</summary>
    static async Task<List<object>> LoadRoots<T>(AppDbContext db, Guid companyId) where T : class
        => (await db.Set<T>().IgnoreQueryFilters().AsNoTracking()
                .Where(e => EF.Property<Guid?>(e, "CompanyId") == companyId)
                .ToListAsync())
            .Cast<object>().ToList();

    /// <summary>Riadky podriadenej tabuľky (bez CompanyId) podľa cudzieho kľúča na už načítané nadradené riadky.</summary>
    static async Task<List<object>> LoadChildren<T>(AppDbContext db, string fkName, List<Guid> parentIds, bool nullable) where T : class
    {
        // Query filters are ignored so that every row of the company is read, not just the ones
        // the usual filters would show; no tracking, because the rows are only read.
        var q = db.Set<T>().IgnoreQueryFilters().AsNoTracking();
        if (nullable)
        {
            // For a nullable foreign key the ids are converted to Guid? so that Contains compares
            // values of the same type as the property in the translated query.
            var ids = parentIds.Select(x => (Guid?)x).ToList();
            q = q.Where(e => ids.Contains(EF.Property<Guid?>(e, fkName)));
        }
        else
            q = q.Where(e => parentIds.Contains(EF.Property<Guid>(e, fkName)));
        // Rows are cast to object so callers can handle tables of different entity types in one
        // list.
        return (await q.ToListAsync()).Cast<object>().ToList();
    }

    /// <summary>
    /// Obnoví firmu z archívu (ZIP s export.json) ako novú firmu: všetky riadky dostanú nové Id, odkazy sa
    /// prepíšu a riadok s odkazom mimo archivovanej firmy archív odmietne. Bez práva správcu/vlastníka sa
    /// moduly mzdy a import vypnú.
    /// </summary>
    public static async Task<RestoredArchive> ImportZipAsync(AppDbContext db, byte[] archive, string? name, bool isDemo,
        Guid? organizationId, bool keepModules, long limit)
    {
        JsonDocument doc;
        try
        {
            // The archive is opened from memory. A corrupt ZIP (InvalidDataException), a missing
            // export.json entry and malformed JSON all end in the same invalid-archive error.
            using var zip = new ZipArchive(new MemoryStream(archive), ZipArchiveMode.Read);
            var entry = zip.GetEntry("export.json") ?? throw InvalidArchiveError();
            // The wrapper gets limit and a factory for the too-large error, and it wraps the
            // decompressed entry stream rather than the raw archive bytes.
            await using var s = new CappedReadStream(entry.Open(), limit, () => TooLargeArchiveError(limit));
            doc = await JsonDocument.ParseAsync(s);
        }
        catch (InvalidDataException) { throw InvalidArchiveError(); }
        catch (JsonException) { throw InvalidArchiveError(); }

        // The JsonDocument is disposed at the end because it holds pooled buffers; every
        // JsonElement used below must be consumed inside this block.
        using (doc)
        {
            var root = doc.RootElement;
            // The root must be an object whose format equals Format and whose integer version is
            // not newer than Version. It must also have a company property and a tables object.
            // For example, a version 3 archive is rejected when Version is 2, but version 1 is
            // accepted.
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("format", out var format) || format.GetString() != Format
                || !root.TryGetProperty("version", out var version) || !version.TryGetInt32(out var v) || v > Version
                || !root.TryGetProperty("company", out var companyJson)
                || !root.TryGetProperty("tables", out var tablesJson) || tablesJson.ValueKind != JsonValueKind.Object)
                throw InvalidArchiveError();

            // The same serializer options are used for the company and for every table row.
            var json = JsonFor(db);
            Company co;
            try { co = companyJson.Deserialize<Company>(json) ?? throw InvalidArchiveError(); }
            catch (JsonException) { throw InvalidArchiveError(); }
            // The old company id is kept as the key of the id map and as the reference that
            // StaysInside accepts.
            var oldCompanyId = co.Id;

            // Riadky podľa tabuliek v poradí plánu (najprv tabuľky s CompanyId, potom podriadené).
            var (roots, children) = Plan(db);
            // Distinct keeps a type that appears both as a root and as a child from being read
            // twice.
            var types = roots.Select(r => r.ClrType).Concat(children.Select(c => c.Child.ClrType)).Distinct().ToList();
            var rows = new List<(Type Type, object Row)>();
            foreach (var t in types)
            {
                // Tables are found by CLR type name; a missing table or one that is not an array
                // is skipped, not rejected.
                if (!tablesJson.TryGetProperty(t.Name, out var list) || list.ValueKind != JsonValueKind.Array) continue;
                foreach (var item in list.EnumerateArray())
                {
                    object? row;
                    try { row = item.Deserialize(t, json); }
                    catch (JsonException) { throw InvalidArchiveError(); }
                    // JSON null items deserialize to null and are dropped.
                    if (row != null) rows.Add((t, row));
                }
            }

            // The ids of all archive rows form the allowed reference set, and rows without an Id
            // add nothing to it. The types present form the set of company data types.
            var inside = rows.Select(r => IdOf(r.Row)).Where(x => x.HasValue).Select(x => x!.Value).ToHashSet();
            var companyData = rows.Select(r => r.Type).ToHashSet();
            // This whole check runs before any write, so an archive that points outside itself is
            // rejected without touching the database.
            foreach (var (_, row) in rows)
                if (!StaysInside(db, row, oldCompanyId, inside, companyData))
                    throw ForeignDataError();

            // Nové Id pre firmu aj pre každý riadok archívu.
            var map = new Dictionary<Guid, Guid> { [oldCompanyId] = Guid.NewGuid() };
            // TryAdd leaves the company's new id in place if some row carries the same id as the
            // company.
            foreach (var id in inside) map.TryAdd(id, Guid.NewGuid());

            // The restored company gets its new id, the requested name (or keeps its own), the
            // caller's organization and demo flag. Deletion and archive markers are cleared so it
            // starts as an active company.
            co.Id = map[oldCompanyId];
            co.Name = name ?? co.Name;
            co.OrganizationId = organizationId;
            co.IsDemo = isDemo;
            co.DeletedAt = null;
            co.DeletedBy = null;
            co.ArchivedAt = null;
            var switchedOff = new List<string>();
            // Only modules that were on and got switched off are listed in switchedOff.
            if (!keepModules)
            {
                if (co.PayrollEnabled) { co.PayrollEnabled = false; switchedOff.Add(PayrollModule); }
                if (co.ImportEnabled) { co.ImportEnabled = false; switchedOff.Add(ImportModule); }
            }
            ClearNavigations(db, co);

            var counts = new Dictionary<string, int>();
            // A transaction is opened only when none is active; inside an outer transaction,
            // committing is left to the caller. The await using disposes an uncommitted
            // transaction on failure.
            await using var tx = db.Database.CurrentTransaction == null ? await db.Database.BeginTransactionAsync() : null;
            db.Companies.Add(co);
            foreach (var (t, row) in rows)
            {
                // Every Id and reference in the row is rewritten through the map before the row is
                // added.
                Remap(row, map);
                ClearNavigations(db, row);
                db.Add(row);
                // Counts go by type name, so three Document rows give counts["Document"] = 3.
                counts[t.Name] = counts.GetValueOrDefault(t.Name) + 1;
            }
            // Doklad a jeho zápis v denníku na seba ukazujú navzájom: najprv bez odkazu na zápis, potom s ním.
            var journalLinks = rows.Select(r => r.Row).OfType<Document>().Where(d => d.JournalEntryId != null)
                .Select(d => (Doc: d, Entry: d.JournalEntryId)).ToList();
            // The first save inserts documents without their journal link, which breaks the
            // document–entry cycle. The second save restores the links once both sides exist, all
            // inside the same transaction.
            foreach (var (d, _) in journalLinks) d.JournalEntryId = null;
            await db.SaveChangesAsync();
            foreach (var (d, entry) in journalLinks) d.JournalEntryId = entry;
            await db.SaveChangesAsync();
            if (tx != null) await tx.CommitAsync();
            // Everything is detached after the commit, so the returned company is no longer
            // tracked by this context.
            db.ChangeTracker.Clear();
            return new RestoredArchive(co, counts, switchedOff);
        }
    }
}
