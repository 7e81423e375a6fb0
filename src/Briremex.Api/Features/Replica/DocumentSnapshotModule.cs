/*
 * Serves one company's ledger data as a JSON snapshot to a device that holds an active offline
 * lease, and loads such a snapshot into a local database. Download checks the lease inside one
 * transaction. Then, by request header, it either only confirms the lease, returns a small mobile
 * catalog, or exports every Ledger table plus the company and its organization, and it writes an
 * audit entry before commit. InstallAsync accepts only the full "documents-v1" shape, wipes the
 * local tables, inserts the rows with raw SQL and recreates the signed-in user. Both sides share
 * Ledger and ArchiveEndpoints.JsonFor, so type names and serializer options must stay in step.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Sync;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Replica;

/// <summary>
/// Snímka dokumentov pre offline výpožičku.
/// </summary>
public sealed class DocumentSnapshotModule : IEndpointModule
{
    /// <summary>
    /// Entity types whose rows travel in a full snapshot. InstallAsync also uses this set, keyed by
    /// type name, as the exact list of tables it expects, so adding a type changes both export and
    /// import.
    /// </summary>
    internal static readonly HashSet<Type> Ledger =
    [
        typeof(AccountingClosing), typeof(Account), typeof(Activity), typeof(BankAccount), typeof(BankRule),
        typeof(BankStatement), typeof(BankLine), typeof(CashRegister), typeof(CostCenter), typeof(Document),
        typeof(DocumentItem), typeof(DocumentPayment), typeof(EkasaRegister), typeof(Employee), typeof(ExchangeRate),
        typeof(FiscalYear), typeof(JournalEntry), typeof(JournalLine), typeof(NumberSeries), typeof(Partner),
        typeof(PostingRule), typeof(PriceLevel), typeof(Project), typeof(ServiceItem), typeof(StockItem),
        typeof(VatClosing), typeof(VatRate), typeof(Warehouse)
    ];

    public string Prefix => "/sync/snapshot";
    public string PermissionModule => "";

    /// <summary>
    /// The route has no placeholder, so the leaseId parameter of Download is bound from the query
    /// string.
    /// </summary>
    public void Map(RouteGroupBuilder secured) =>
        secured.MapGet(Prefix, Download)
            .Produces<DocumentSnapshot>();

    /// <summary>
    /// The lease check, the reads and the audit write all run in one transaction, so every exported
    /// table comes from one consistent view of the database.
    /// </summary>
    private static async Task<IResult> Download(
        HttpContext http,
        Guid leaseId,
        AppDbContext db,
        CancellationToken ct)
    {
        // REPEATABLE READ sa vyberá podľa dialektu.
        await using var transaction = await db.Database.BeginTransactionAsync(
            db.Database.IsNpgsql()
                ? System.Data.IsolationLevel.RepeatableRead
                : System.Data.IsolationLevel.Serializable, ct);

        var (cid, uid, device) = await OfflineLeases.Access(http, db, ct);
        // A lease counts only if it matches the company, user and device returned by Access and
        // has not yet expired against UTC now. A lease for another device yields false.
        bool active = await db.Set<OfflineLease>().AnyAsync(
            x => x.CompanyId == cid && x.UserId == uid && x.DeviceId == device
                 && x.LeaseId == leaseId && x.ExpiresAt > DateTime.UtcNow, ct);
        if (!active)
        {
            // Access-probe clients get a conflict with the code lease_invalid, so they can tell a
            // lapsed lease apart. Other clients get a plain forbidden result.
            if (http.Request.Headers["X-Briremex-Snapshot-Mode"].ToString() == "access-v1")
                throw Briremex.Api.Infrastructure.ApiException.Conflict(
                    "Offline výpožička už nie je aktívna.", "lease_invalid");
            return Results.Forbid();
        }

        // access-v1 only verifies the lease: it returns 204 before any data is read, and the
        // transaction is disposed without a commit.
        if (http.Request.Headers["X-Briremex-Snapshot-Mode"].ToString() == "access-v1")
        {
            return Results.NoContent();
        }

        var company = await db.Companies.AsNoTracking().SingleAsync(x => x.Id == cid, ct);
        var user = await db.Users.AsNoTracking().SingleAsync(x => x.Id == uid, ct);
        var dto = await UserEndpoints.ToDtoAsync(db, user);
        // The catalog holds the company, active partners by name, all VAT rates, active accounts
        // by number and active cash registers. It uses default serializer options, not JsonFor.
        // Its table keys differ from those InstallAsync requires, so it cannot be installed.
        if (http.Request.Headers["X-Briremex-Snapshot-Mode"].ToString() == "mobile-catalog-v1")
        {
            var catalog = new Dictionary<string, JsonElement>
            {
                ["Company"] = JsonSerializer.SerializeToElement(new[] { new { id = company.Id, name = company.Name, system = company.AccountingSystem.ToString() } }),
                ["Partner"] = JsonSerializer.SerializeToElement(await db.Partners.AsNoTracking().Where(x => x.CompanyId == cid && x.IsActive).OrderBy(x => x.Name).Select(x => new { id = x.Id, code = x.Code, name = x.Name }).ToListAsync(ct)),
                ["VatRate"] = JsonSerializer.SerializeToElement(await db.VatRates.AsNoTracking().Where(x => x.CompanyId == cid).Select(x => new { code = x.Code, name = x.Name, rate = x.Rate, validFrom = x.ValidFrom, validTo = x.ValidTo }).ToListAsync(ct)),
                ["Account"] = JsonSerializer.SerializeToElement(await db.Accounts.AsNoTracking().Where(x => x.CompanyId == cid && x.IsActive).OrderBy(x => x.Number).Select(x => new { number = x.Number, name = x.Name }).ToListAsync(ct)),
                ["CashRegister"] = JsonSerializer.SerializeToElement(await db.CashRegisters.AsNoTracking().Where(x => x.CompanyId == cid && x.IsActive).Select(x => new { id = x.Id, code = x.Code, name = x.Name, currency = x.Currency, closedThrough = x.ClosedThrough, isDefault = x.IsDefault }).ToListAsync(ct)),
            };
            // The scope entry tells catalog downloads apart from full ones in the audit trail.
            db.Audit("SnapshotDownload", "Company", cid.ToString(), company.Name,
                new Dictionary<string, string> { ["device"] = device.ToString(), ["lease"] = leaseId.ToString(), ["scope"] = "mobile-catalog-v1" },
                cid);
            // The audit row must be saved before commit, or it is lost with the transaction.
            // no-store keeps the snapshot out of caches.
            await db.SaveChangesAsync(ct);
            await transaction.CommitAsync(ct);
            http.Response.Headers.CacheControl = "no-store";
            // The invite link is cleared and the company list is cut to this one company, so the
            // device learns of no other.
            return Results.Ok(new DocumentSnapshot("documents-v1", device, dto with { InviteLink = null, CompanyIds = [cid] }, cid, catalog));
        }

        // Company and Organization are added by hand because Ledger lacks them. Organization
        // becomes an empty list when the company has none, so the key set still matches what
        // InstallAsync checks.
        var tables = await ArchiveEndpoints.ExportTablesAsync(db, cid, Ledger);
        tables["Company"] = [company];
        if (company.OrganizationId is Guid org)
            tables["Organization"] = [await db.Organizations.AsNoTracking().SingleAsync(x => x.Id == org, ct)];
        else
            tables["Organization"] = [];

        System.Text.Json.JsonSerializerOptions json = ArchiveEndpoints.JsonFor(db);
        // Each table is serialized with the same JsonFor options that InstallAsync deserializes
        // with.
        Dictionary<string, JsonElement> wire = tables.ToDictionary(
            static pair => pair.Key,
            pair => JsonSerializer.SerializeToElement(pair.Value, json));

        db.Audit("SnapshotDownload", "Company", cid.ToString(), company.Name,
            new Dictionary<string, string> { ["device"] = device.ToString(), ["lease"] = leaseId.ToString() },
            cid);
        await db.SaveChangesAsync(ct);
        await transaction.CommitAsync(ct);
        http.Response.Headers.CacheControl = "no-store";

        return Results.Ok(new DocumentSnapshot("documents-v1", device,
            dto with { InviteLink = null, CompanyIds = [cid] }, cid, wire));
    }

    internal static async Task InstallAsync(AppDbContext db, DocumentSnapshot snapshot, CancellationToken ct)
    {
        Dictionary<string, Type> types = Ledger.Append(typeof(Company)).Append(typeof(Organization))
            .ToDictionary(static t => t.Name);
        // Rejects any other schema or any missing or extra table name. A catalog snapshot, for
        // example, lacks Document and fails here.
        if (snapshot.Schema != "documents-v1" || !types.Keys.ToHashSet().SetEquals(snapshot.Tables.Keys))
            throw Briremex.Api.Infrastructure.ApiException.Conflict(
                "Verzia snímky sa nezhoduje s touto aplikáciou.", "sync_epoch_changed");
        // SQLite then checks foreign keys only at commit, so tables can be filled in whatever
        // order metadata yields.
        await db.Database.ExecuteSqlRawAsync("PRAGMA defer_foreign_keys=ON", ct);
        var connection = db.Database.GetDbConnection();
        // Precondition: the caller must already have a transaction open, or this dereferences
        // null.
        var transaction = db.Database.CurrentTransaction!.GetDbTransaction();
        var metadata = types.Values.Select(type => db.Model.FindEntityType(type)!).ToList();
        // Empties every imported table, plus the user, group, membership and audit tables, so the
        // local database then holds only this snapshot.
        foreach (var entity in metadata.Concat(new[] { typeof(UserCompany), typeof(User), typeof(UserGroup), typeof(AuditEntry) }.Select(t => db.Model.FindEntityType(t)!)))
        {
            await using var clear = connection.CreateCommand();
            clear.Transaction = transaction;
            clear.CommandText = "DELETE FROM " + Quote(entity.GetTableName()!);
            await clear.ExecuteNonQueryAsync(ct);
        }
        var json = ArchiveEndpoints.JsonFor(db);
        // Single throws unless the snapshot holds exactly one company row.
        var company = JsonSerializer.Deserialize<Company>(snapshot.Tables["Company"].EnumerateArray().Single(), json);
        // A null company fails too, since null never equals the snapshot's CompanyId.
        if (company?.Id != snapshot.CompanyId || (snapshot.User.OrganizationId is Guid snapshotOrg && snapshotOrg != company.OrganizationId))
            throw new InvalidDataException("Snímka nezodpovedá otvorenej firme.");
        foreach (var entity in metadata)
        {
            var properties = entity.GetProperties().ToArray();
            var table = StoreObjectIdentifier.Table(entity.GetTableName()!, entity.GetSchema());
            await using var insert = connection.CreateCommand();
            insert.Transaction = transaction;
            // Column names are resolved against this table's mapping, and parameters @p0..@pN
            // follow the same property order.
            string names = string.Join(",", properties.Select(p => Quote(p.GetColumnName(table)!)));
            string bind = string.Join(",", properties.Select((a, i) => "@p" + i));
            insert.CommandText = $"INSERT INTO {Quote(table.Name)} ({names}) VALUES ({bind})";
            foreach (JsonElement row in snapshot.Tables[entity.ClrType.Name].EnumerateArray())
            {
                object value = JsonSerializer.Deserialize(row, entity.ClrType, json) ?? throw new InvalidDataException("Prázdny riadok snímky.");
                // Every row with a CompanyId must belong to the snapshot's company, and an
                // Organization row must be that company's own.
                if (entity.FindProperty("CompanyId")?.PropertyInfo?.GetValue(value) is Guid rowCompany && rowCompany != snapshot.CompanyId ||
                    value is Organization rowOrg && rowOrg.Id != company.OrganizationId)
                    throw new InvalidDataException("Snímka obsahuje údaje inej firmy.");
                // One command is reused for the whole table, so its parameters are rebuilt for
                // each row.
                insert.Parameters.Clear();
                for (int i = 0; i < properties.Length; i++)
                {
                    var prop = properties[i];
                    object? cell = prop.PropertyInfo!.GetValue(value);
                    // The parameter is built from the property's relational type mapping, so its
                    // database type follows the model.
                    insert.Parameters.Add(prop.GetRelationalTypeMapping()
                        .CreateParameter(insert, "@p" + i, cell));
                }
                await insert.ExecuteNonQueryAsync(ct);
            }
        }
        // The user tables were emptied above and are not among the snapshot tables, so the user,
        // group and membership are rebuilt from the DTO through EF.
        UserDto dto = snapshot.User;
        if (dto.GroupId is Guid gid)
            db.UserGroups.Add(new UserGroup
            {
                Id = gid, Name = dto.GroupName ?? "",
                PermissionsJson = JsonSerializer.Serialize(dto.Permissions)
            });
        db.Users.Add(new User
        {
            Id = dto.Id, Email = dto.Email, Name = dto.Name, Role = Enum.Parse<UserRole>(dto.Role),
            OrganizationId = dto.OrganizationId, GroupId = dto.GroupId
        });
        db.UserCompanies.Add(new UserCompany { CompanyId = snapshot.CompanyId, UserId = dto.Id });
        // These rows are saved in the caller's transaction, and committing is left to the caller.
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Wraps the name in double quotes and doubles any inner quote, so a"b becomes "a""b".
    /// </summary>
    private static string Quote(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";
}
