/*
 * Serves two company archive endpoints: an export that packs a company's rows into a ZIP holding
 * export.json and a README, and an import that reads an uploaded ZIP into memory and hands it to
 * ImportZipAsync with size, role and organization inputs. Plan chooses which entity types belong
 * to a company, ExportTablesAsync loads them in that order, and ExportZipAsync writes them through
 * the navigation-free JSON options from JsonFor. The restore helpers do the rest: StaysInside
 * tests whether a row stays within one company, Remap rewrites Guid values, ClearNavigations
 * empties navigations, and CappedReadStream bounds how many bytes a reader may pull.
 */
using System.IO.Compression;
using System.Reflection;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static partial class ArchiveEndpoints
{
    /// <summary>
    /// Written as the "format" and "version" header fields at the top of export.json.
    /// </summary>
    public const string Format = "briremex.si-archive";
    public const int Version = 1;
    /// <summary>
    /// 200 × 1024 × 1024 = 209,715,200 bytes; it is both the upload size cap and the limit handed
    /// to ImportZipAsync.
    /// </summary>
    public const long MaxExportBytes = 200L * 1024 * 1024;
    public const string PayrollModule = "payroll";
    public const string ImportModule = "import";

    public static void MapArchive(this RouteGroupBuilder g)
    {
        // Only the company open in the current company context can be exported; any other id is
        // rejected with Conflict before the database is queried.
        g.MapGet("/companies/{id:guid}/export", async (Guid id, AppDbContext db, ICompanyContext cc, ClaimsPrincipal me) =>
        {
            if (cc.CompanyId != id)
                throw ApiException.Conflict("Archivovať možno iba otvorenú firmu.");
            var co = await db.Companies.Include(x => x.FiscalYears).FirstOrDefaultAsync(x => x.Id == id)
                ?? throw ApiException.NotFound("Firma");
            // Read level on the "mzdy" permission is enough; the flag lets ExportZipAsync refuse
            // when payroll revision rows exist.
            var mayReadPayroll = await Permissions.LevelAsync(me, db, "mzdy") >= AccessLevel.Read;
            var bytes = await ExportArchiveAsync(db, co, mayReadPayroll);
            // Keeps only letters and digits of the ICO, or of the name when the ICO is blank, so
            // "12 345 678" becomes "12345678" in the file name.
            var slug = string.Concat((string.IsNullOrWhiteSpace(co.Ico) ? co.Name : co.Ico).Where(char.IsLetterOrDigit));
            return Results.File(bytes, "application/zip", $"briremex-archiv-{slug}-{DateTime.Today:yyyyMMdd}.zip");
        });

        g.MapPost("/companies/import", async (IFormFile file, HttpRequest req, AppDbContext db, ClaimsPrincipal me) =>
        {
            if (file.Length == 0)
                throw ApiException.BadRequest("Súbor archívu je prázdny.");
            // Checked against the declared upload length before anything is copied into memory.
            if (file.Length > MaxExportBytes)
                throw ApiException.BadRequest("Archív je väčší než 200 MB.");
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            var isDemo = me.FindFirst(ClaimTypes.Role)?.Value == "Demo";
            var name = req.Form["name"].FirstOrDefault();
            var user = await UserEndpoints.CurrentAsync(me, db);
            // A missing user or any role other than Admin or Owner yields false.
            var keepModules = user?.Role is UserRole.Admin or UserRole.Owner;
            // A blank or whitespace name is passed as null; any other name is trimmed.
            var restored = await ImportZipAsync(db, ms.ToArray(), string.IsNullOrWhiteSpace(name) ? null : name.Trim(),
                isDemo, user?.OrganizationId, keepModules, MaxExportBytes);
            var company = restored.Company;
            return Results.Created($"/api/companies/{company.Id}",
                new { company.Id, company.Name, company.Ico, restored.Tables, restored.ModulesSwitchedOff });
        }).DisableAntiforgery();
    }

    /// <summary>
    /// Roots are entity types with a CompanyId property. Children lack one but have a single-column
    /// foreign key to a root, preferring a non-nullable key (false sorts first) and then a
    /// cascading one. Types matching neither, owned types and NotArchived types are left out, so
    /// only one level below a root is reached.
    /// </summary>
    static (List<IEntityType> Roots, List<(IEntityType Child, IForeignKey Parent)> Children) Plan(AppDbContext db)
    {
        var roots = new List<IEntityType>();
        var children = new List<(IEntityType, IForeignKey)>();
        var types = db.Model.GetEntityTypes()
            .Where(t => !t.IsOwned() && !NotArchived.Contains(t.ClrType))
            .ToList();

        foreach (var t in types)
        {
            if (t.FindProperty("CompanyId") != null)
                roots.Add(t);
        }

        foreach (var t in types.Where(t => t.FindProperty("CompanyId") == null))
        {
            var fk = t.GetForeignKeys()
                .Where(f => f.PrincipalEntityType.FindProperty("CompanyId") != null && f.Properties.Count == 1)
                .OrderBy(f => f.Properties[0].IsNullable)
                .ThenByDescending(f => f.DeleteBehavior == DeleteBehavior.Cascade)
                .FirstOrDefault();
            if (fk != null)
                children.Add((t, fk));
        }

        return (roots, children);
    }

    /// <summary>
    /// Uses web defaults (camelCase names) and removes every navigation and skip navigation from
    /// each entity's contract, so rows serialize as their scalar columns only.
    /// </summary>
    public static JsonSerializerOptions JsonFor(AppDbContext db)
    {
        var navs = db.Model.GetEntityTypes().ToDictionary(
            t => t.ClrType,
            t => t.GetNavigations().Select(n => n.Name)
                .Concat(t.GetSkipNavigations().Select(n => n.Name))
                .ToHashSet());

        return new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            ReferenceHandler = ReferenceHandler.IgnoreCycles,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    ti =>
                    {
                        if (ti.Kind != JsonTypeInfoKind.Object || !navs.TryGetValue(ti.Type, out var names))
                            return;
                        // Walks backwards so RemoveAt does not shift properties not yet visited.
                        for (var i = ti.Properties.Count - 1; i >= 0; i--)
                        {
                            var name = ti.Properties[i].Name;
                            // Contract names are camelCase under web defaults, so the name is also
                            // tried with its first letter raised, e.g. "fiscalYears" matches
                            // "FiscalYears".
                            if (names.Contains(name) || names.Contains(char.ToUpperInvariant(name[0]) + name.Substring(1)))
                                ti.Properties.RemoveAt(i);
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// Null when the row has no Id property or its value is not a Guid.
    /// </summary>
    static Guid? IdOf(object row) =>
        row.GetType().GetProperty("Id")?.GetValue(row) is Guid id ? id : null;

    /// <summary>
    /// Keys are CLR type names. Roots load first because each child query filters on the Ids of its
    /// parent's already loaded rows; the optional set restricts which types are exported.
    /// </summary>
    public static async Task<Dictionary<string, List<object>>> ExportTablesAsync(AppDbContext db, Guid companyId, IReadOnlySet<Type>? included = null)
    {
        var (roots, children) = Plan(db);
        var tables = new Dictionary<string, List<object>>();

        foreach (var t in roots.Where(r => included == null || included.Contains(r.ClrType)))
        {
            var rows = await (Task<List<object>>)LoadRootsMethod.MakeGenericMethod(t.ClrType)
                .Invoke(null, new object[] { db, companyId })!;
            tables[t.ClrType.Name] = rows;
        }

        foreach (var (t, fk) in children.Where(c => included == null || included.Contains(c.Child.ClrType)))
        {
            var parentName = fk.PrincipalEntityType.ClrType.Name;
            // A child whose parent table is empty or was filtered out by the included set gets an
            // empty list without a query.
            if (!tables.TryGetValue(parentName, out var parents) || parents.Count == 0)
            {
                tables[t.ClrType.Name] = new List<object>();
                continue;
            }

            var parentIds = parents.Select(IdOf).Where(x => x.HasValue).Select(x => x!.Value).ToList();
            var fkProperty = fk.Properties[0];
            var rows = await (Task<List<object>>)LoadChildrenMethod.MakeGenericMethod(t.ClrType)
                .Invoke(null, new object[] { db, fkProperty.Name, parentIds, fkProperty.IsNullable })!;
            tables[t.ClrType.Name] = rows;
        }

        return tables;
    }

    /// <summary>
    /// ArchivedAt is stamped only after the ZIP is built, so a failed or forbidden export saves
    /// nothing.
    /// </summary>
    public static async Task<byte[]> ExportArchiveAsync(AppDbContext db, Company co, bool mayReadPayroll = true)
    {
        var bytes = await ExportZipAsync(db, co, mayReadPayroll);
        co.ArchivedAt = DateTime.UtcNow;
        await db.SaveChangesAsync();
        return bytes;
    }

    public static async Task<byte[]> ExportZipAsync(AppDbContext db, Company co, bool mayReadPayroll = true)
    {
        var json = JsonFor(db);
        var tables = await ExportTablesAsync(db, co.Id);
        // The check runs after every table is loaded and throws only when payroll revision rows
        // exist; a company without them exports fully even without payroll rights.
        if (!mayReadPayroll && tables.TryGetValue("PayrollContractRevision", out var payroll) && payroll.Count > 0)
            throw ApiException.Forbidden("Úplný archív tejto firmy vyžaduje aj právo čítať mzdové údaje.");

        using var ms = new MemoryStream();
        // leaveOpen keeps the memory stream usable after the archive is disposed, and disposal
        // must come first so the central directory is written before ToArray.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        {
            var entry = zip.CreateEntry("export.json", CompressionLevel.Optimal);
            await using (var s = entry.Open())
            {
                // Streams export.json as {format, version, exportedAt, company, tables: {TypeName:
                // [rows]}} straight into the entry.
                await using var w = new Utf8JsonWriter(s, new JsonWriterOptions { Indented = false });
                w.WriteStartObject();
                w.WriteString("format", Format);
                w.WriteNumber("version", Version);
                w.WriteString("exportedAt", DateTime.UtcNow.ToString("O"));
                w.WritePropertyName("company");
                // The same options apply, so the loaded FiscalYears navigation is not written into
                // the company object.
                JsonSerializer.Serialize(w, co, typeof(Company), json);
                w.WritePropertyName("tables");
                w.WriteStartObject();
                foreach (var (name, rows) in tables)
                {
                    w.WritePropertyName(name);
                    w.WriteStartArray();
                    foreach (var row in rows)
                        JsonSerializer.Serialize(w, row, row.GetType(), json);
                    w.WriteEndArray();
                }
                w.WriteEndObject();
                w.WriteEndObject();
                await w.FlushAsync();
            }

            var readme = zip.CreateEntry("README.txt");
            await using (var rs = new StreamWriter(readme.Open()))
            {
                // Local time is used here, while exportedAt in the JSON is UTC in round-trip
                // format.
                await rs.WriteAsync($"Archív firmy {co.Name} (IČO {co.Ico}) z app.example, {DateTime.Now:d. M. yyyy H:mm}.\nObnovíte ho v programe cez Firma → Archivuj / Obnov dáta z archívu – vznikne nová firma s údajmi z archívu.\n");
            }
        }
        return ms.ToArray();
    }

    /// <summary>
    /// False when the row's CompanyId differs from the target, when a key to Company holds another
    /// id, or when a key to another company-data type holds a Guid absent from the inside set. Keys
    /// to NotArchived types or types outside companyData are skipped, non-Guid values pass, and
    /// types unknown to the model pass.
    /// </summary>
    static bool StaysInside(AppDbContext db, object row, Guid companyId, HashSet<Guid> inside, HashSet<Type> companyData)
    {
        var entityType = db.Model.FindEntityType(row.GetType());
        if (entityType == null)
            return true;

        var companyIdProperty = entityType.FindProperty("CompanyId")?.PropertyInfo;
        if (companyIdProperty != null && !(companyIdProperty.GetValue(row) is Guid rowCompanyId && rowCompanyId == companyId))
            return false;

        foreach (var fk in entityType.GetForeignKeys())
        {
            var principal = fk.PrincipalEntityType.ClrType;
            var isCompany = principal == typeof(Company);
            if (!isCompany && (NotArchived.Contains(principal) || !companyData.Contains(principal)))
                continue;
            foreach (var property in fk.Properties)
            {
                if (property.PropertyInfo?.GetValue(row) is Guid value
                    && (isCompany ? value != companyId : !inside.Contains(value)))
                    return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Every writable public Guid or Guid? property whose current value is in the map is rewritten,
    /// whether it is an Id or a foreign key; values not in the map stay as they are.
    /// </summary>
    static void Remap(object row, Dictionary<Guid, Guid> map)
    {
        foreach (var p in row.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                     .Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
        {
            if (p.PropertyType == typeof(Guid) || p.PropertyType == typeof(Guid?))
            {
                if (p.GetValue(row) is Guid oldId && map.TryGetValue(oldId, out var newId))
                    p.SetValue(row, newId);
            }
        }
    }

    /// <summary>
    /// Collection navigations are cleared in place when they implement IList and reference
    /// navigations are set to null; a navigation without a writable property is skipped entirely,
    /// collection or not.
    /// </summary>
    static void ClearNavigations(AppDbContext db, object row)
    {
        var entityType = db.Model.FindEntityType(row.GetType());
        if (entityType == null)
            return;
        foreach (var nav in entityType.GetNavigations())
        {
            var property = nav.PropertyInfo;
            if (property == null || !property.CanWrite)
                continue;
            if (nav.IsCollection)
                (property.GetValue(row) as System.Collections.IList)?.Clear();
            else
                property.SetValue(row, null);
        }
    }

    /// <summary>
    /// Excluded from Plan and ignored as key targets in StaysInside, although keys to Company are
    /// still checked there.
    /// </summary>
    static readonly HashSet<Type> NotArchived = new()
    {
        typeof(User), typeof(Company), typeof(ApiKey), typeof(IdempotencyRecord), typeof(OfflineLease),
        typeof(OfflineReceipt), typeof(SupportTicket), typeof(SupportMessage), typeof(InboundMail),
        typeof(TicketAttachment), typeof(VpdsSelection), typeof(VpdsPartnerEvent)
    };

    /// <summary>
    /// Resolved once by name through reflection and closed over each entity type with
    /// MakeGenericMethod in ExportTablesAsync.
    /// </summary>
    static readonly MethodInfo LoadRootsMethod = typeof(ArchiveEndpoints).GetMethod("LoadRoots", BindingFlags.Static | BindingFlags.NonPublic)!;
    static readonly MethodInfo LoadChildrenMethod = typeof(ArchiveEndpoints).GetMethod("LoadChildren", BindingFlags.Static | BindingFlags.NonPublic)!;

    /// <summary>
    /// Integer division reports whole megabytes, so 209,715,200 is shown as 200.
    /// </summary>
    internal static ApiException TooLargeArchiveError(long limit) =>
        ApiException.BadRequest($"Archív je po rozbalení väčší než {limit / (1024 * 1024)} MB.", "archive_too_large");

    internal static ApiException InvalidArchiveError() =>
        ApiException.BadRequest("Archív je poškodený – obsah export.json sa nedá prečítať.", "archive_invalid");

    internal static ApiException ForeignDataError() =>
        ApiException.BadRequest("Archív obsahuje údaje alebo odkazy mimo archivovanej firmy – neobnovil sa.", "archive_foreign_data");

    public sealed record RestoredArchive(Company Company, Dictionary<string, int> Tables, IReadOnlyList<string> ModulesSwitchedOff)
    {
        /// <summary>
        /// This two-value form lets callers take only the company and the table counts; the
        /// record's three-value deconstructor still exists.
        /// </summary>
        public void Deconstruct(out Company company, out Dictionary<string, int> tables)
        {
            company = Company;
            tables = Tables;
        }
    }

    /// <summary>
    /// Counts the bytes the inner stream actually returns and throws the supplied exception once
    /// the running total passes the limit. With a limit of 100, reads of 60 and 40 succeed and a
    /// further single byte throws; end of stream adds nothing.
    /// </summary>
    sealed class CappedReadStream : Stream
    {
        readonly Stream _inner;
        readonly long _limit;
        readonly Func<Exception> _tooLarge;
        long _read;

        public CappedReadStream(Stream inner, long limit, Func<Exception> tooLarge)
        {
            _inner = inner;
            _limit = limit;
            _tooLarge = tooLarge;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            // Reports how many bytes have been read, since seeking is not supported.
            get => _read;
            set => throw new NotSupportedException();
        }

        int Count(int n)
        {
            if ((_read += n) > _limit)
                throw _tooLarge();
            return n;
        }

        public override int Read(byte[] buffer, int offset, int count) => Count(_inner.Read(buffer, offset, count));

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) =>
            Count(await _inner.ReadAsync(buffer, cancellationToken));

        /// <summary>
        /// The array overload goes through the Memory overload of the inner stream and is counted
        /// the same way.
        /// </summary>
        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
            Count(await _inner.ReadAsync(buffer.AsMemory(offset, count), cancellationToken));

        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
