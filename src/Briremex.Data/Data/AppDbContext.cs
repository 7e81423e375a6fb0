/*
 * Extends the EF Core context for the accounting application so that each save stamps
 * journal-entry authors, writes audit rows and runs optional write guards. Both SaveChanges
 * overloads follow the same order: open the guard scopes, set CreatedBy on new journal entries,
 * load cascade-deleted dependents, capture audit rows, then save and commit the guard scopes. The
 * audit rows are added to the same change tracker, so they are stored in the same save as the
 * changes they describe. A failed save detaches them again. Shared state is the injected company
 * context (user email, company id) and the public audit switches.
 */
using System.Text.Json;
using Microsoft.AspNetCore.DataProtection.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Storage;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Data;

public partial class AppDbContext : DbContext, IDataProtectionKeyContext
{
    private readonly ICompanyContext companyContext;
    private readonly IAccountingWriteGuard? writeGuard;
    private readonly ICashJournalSourceGuard? sourceGuard;

    /// <summary>
    /// Written in place of both old and new values of any property IsSensitive flags, so neither
    /// value reaches the audit log.
    /// </summary>
    private const string Masked = "•••";

    public DbSet<User> Users => Set<User>();
    public DbSet<Organization> Organizations => Set<Organization>();
    public DbSet<LoginToken> LoginTokens => Set<LoginToken>();
    public DbSet<DataProtectionKey> DataProtectionKeys => Set<DataProtectionKey>();
    public DbSet<Briremex.Api.Domain.UserGroup> UserGroups => Set<Briremex.Api.Domain.UserGroup>();
    public DbSet<UserCompany> UserCompanies => Set<UserCompany>();
    public DbSet<Company> Companies => Set<Company>();
    public DbSet<FiscalYear> FiscalYears => Set<FiscalYear>();
    public DbSet<AccountingClosing> AccountingClosings => Set<AccountingClosing>();
    public DbSet<Partner> Partners => Set<Partner>();
    public DbSet<SupportTicket> SupportTickets => Set<SupportTicket>();
    public DbSet<MailLog> MailLogs => Set<MailLog>();
    public DbSet<SupportMessage> SupportMessages => Set<SupportMessage>();
    public DbSet<InboundMail> InboundMails => Set<InboundMail>();
    public DbSet<Briremex.Api.Domain.VpdsSelection> VpdsSelections => Set<Briremex.Api.Domain.VpdsSelection>();
    public DbSet<Briremex.Api.Domain.VpdsPartnerEvent> VpdsPartnerEvents => Set<Briremex.Api.Domain.VpdsPartnerEvent>();
    public DbSet<TicketAttachment> TicketAttachments => Set<TicketAttachment>();
    public DbSet<IntegrationConnection> IntegrationConnections => Set<IntegrationConnection>();
    public DbSet<IntegrationSyncRun> IntegrationSyncRuns => Set<IntegrationSyncRun>();
    public DbSet<Account> Accounts => Set<Account>();
    public DbSet<VatRate> VatRates => Set<VatRate>();
    public DbSet<NumberSeries> NumberSeries => Set<NumberSeries>();
    public DbSet<PostingRule> PostingRules => Set<PostingRule>();
    public DbSet<Document> Documents => Set<Document>();
    public DbSet<DocumentItem> DocumentItems => Set<DocumentItem>();
    public DbSet<DocumentPayment> DocumentPayments => Set<DocumentPayment>();
    public DbSet<JournalEntry> JournalEntries => Set<JournalEntry>();
    public DbSet<JournalLine> JournalLines => Set<JournalLine>();
    public DbSet<BankAccount> BankAccounts => Set<BankAccount>();
    public DbSet<BankStatement> BankStatements => Set<BankStatement>();
    public DbSet<BankLine> BankLines => Set<BankLine>();
    public DbSet<BankRule> BankRules => Set<BankRule>();
    public DbSet<Inventory> Inventories => Set<Inventory>();
    public DbSet<InventoryItem> InventoryItems => Set<InventoryItem>();
    public DbSet<NotesDocument> NotesDocuments => Set<NotesDocument>();
    public DbSet<NotesItem> NotesItems => Set<NotesItem>();
    public DbSet<CashRegisterClosing> CashRegisterClosings => Set<CashRegisterClosing>();
    public DbSet<CashRegister> CashRegisters => Set<CashRegister>();
    public DbSet<Warehouse> Warehouses => Set<Warehouse>();
    public DbSet<StockItem> StockItems => Set<StockItem>();
    public DbSet<StockMovement> StockMovements => Set<StockMovement>();
    public DbSet<StockMovementLine> StockMovementLines => Set<StockMovementLine>();
    public DbSet<Asset> Assets => Set<Asset>();
    public DbSet<DepreciationRow> DepreciationRows => Set<DepreciationRow>();

    /// <summary>
    /// The two guards are optional. When one is null, its step is skipped in both save paths and in
    /// GuardClosing. Auditing starts enabled, but it still needs a user email from the company
    /// context to run.
    /// </summary>
    public AppDbContext(DbContextOptions<AppDbContext> options, ICompanyContext company, IAccountingWriteGuard? accountingWrites = null, ICashJournalSourceGuard? journalSources = null)
        : base(options)
    {
        companyContext = company;
        writeGuard = accountingWrites;
        sourceGuard = journalSources;
        AuditEnabled = true;
    }

    /// <summary>
    /// Without a write guard this returns a completed task holding null. Otherwise the guard
    /// decides whether a transaction is opened, and the caller owns and disposes whatever comes
    /// back.
    /// </summary>
    public Task<IDbContextTransaction?> GuardClosing(Guid companyId, CancellationToken ct = default)
    {
        return writeGuard == null ? Task.FromResult<IDbContextTransaction?>(null) : writeGuard.BeforeSetBasedWrite(this, companyId, ct);
    }

    public Guid CurrentCompanyId => companyContext.CompanyId;

    /// <summary>
    /// When set, its device session, command id, timestamp and origin are copied onto every audit
    /// row captured by the next save.
    /// </summary>
    public (Guid DeviceSessionId, Guid CommandId, DateTime OccurredAt, string Origin)? OfflineActor { get; set; }

    public bool AuditEnabled { get; set; }

    /// <summary>
    /// When true, inserted rows get no audit entries; updates and deletes are still recorded.
    /// </summary>
    public bool AuditSkipAdded { get; set; }

    /// <summary>
    /// An empty or null user email turns off cascade loading and audit capture, even with
    /// AuditEnabled set.
    /// </summary>
    private bool AuditActive => AuditEnabled && !string.IsNullOrEmpty(companyContext.UserEmail);

    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        // Blocks on the async guard call so the synchronous overload runs the same checks. The
        // using scopes dispose the guard objects whether or not Commit is reached.
        using var guard = writeGuard?.BeforeSave(this).GetAwaiter().GetResult();
        using var sources = sourceGuard?.BeforeSave(this).GetAwaiter().GetResult();
        // Runs before CaptureAudit so the stamped CreatedBy is already on the entity when the rows
        // are captured.
        StampJournalEntryAuthors();
        if (AuditActive)
        {
            // Must run before CaptureAudit: children removed by cascade only become Deleted
            // entries once loaded, and only then do they get their own audit rows.
            LoadCascadeDependentsAsync(sync: true).GetAwaiter().GetResult();
        }
        var audit = CaptureAudit();
        try
        {
            var result = base.SaveChanges(acceptAllChangesOnSuccess);
            // Source guard commits before the write guard, and both commit only after the base
            // save succeeded.
            sources?.Commit();
            guard?.Commit();
            return result;
        }
        catch
        {
            // Detaches the audit rows that were just added, so a retry on this context does not
            // insert them a second time.
            Forget(audit);
            throw;
        }
    }

    public override async Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        using var guard = writeGuard == null ? null : await writeGuard.BeforeSave(this, cancellationToken);
        using var sources = sourceGuard == null ? null : await sourceGuard.BeforeSave(this, cancellationToken);
        StampJournalEntryAuthors();
        if (AuditActive)
        {
            await LoadCascadeDependentsAsync(sync: false, cancellationToken);
        }
        var audit = CaptureAudit();
        try
        {
            var result = await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
            sources?.Commit();
            guard?.Commit();
            return result;
        }
        catch
        {
            Forget(audit);
            throw;
        }
    }

    /// <summary>
    /// Only entries still in the Added state are detached; any others are left as they are.
    /// </summary>
    private void Forget(List<AuditEntry> audit)
    {
        foreach (var a in audit)
        {
            if (Entry(a).State == EntityState.Added)
            {
                Entry(a).State = EntityState.Detached;
            }
        }
    }

    /// <summary>
    /// Fills CreatedBy only on new journal entries that have none, so an author set explicitly is
    /// kept. Without a user email nothing is stamped.
    /// </summary>
    private void StampJournalEntryAuthors()
    {
        var actor = companyContext.UserEmail;
        if (string.IsNullOrEmpty(actor))
        {
            return;
        }
        foreach (var e in ChangeTracker.Entries<JournalEntry>())
        {
            if (e.State == EntityState.Added && e.Entity.CreatedBy == null)
            {
                e.Entity.CreatedBy = actor;
            }
        }
    }

    /// <summary>
    /// Builds one AuditEntry per added, modified or deleted tracked row that SkippedEntities does
    /// not exclude. Each entry holds a JSON map from property name to a [before, after] pair. New
    /// rows get an empty map, updates keep only changed properties, deletes list every remaining
    /// non-null value.
    /// </summary>
    private List<AuditEntry> CaptureAudit()
    {
        var user = companyContext.UserEmail;
        if (!AuditEnabled || string.IsNullOrEmpty(user))
        {
            return new List<AuditEntry>();
        }
        var at = DateTime.UtcNow;
        var list = new List<AuditEntry>();
        // Iterates a snapshot of the tracked entries.
        foreach (var e in ChangeTracker.Entries().ToList())
        {
            if (e.State != EntityState.Added && e.State != EntityState.Modified && e.State != EntityState.Deleted)
            {
                continue;
            }
            if (e.State == EntityState.Added && AuditSkipAdded)
            {
                continue;
            }
            var name = e.Metadata.ClrType.Name;
            if (SkippedEntities.Contains(name))
            {
                continue;
            }
            var changes = new Dictionary<string, string?[]>();
            if (e.State == EntityState.Modified)
            {
                foreach (var p in e.Properties)
                {
                    if (!p.IsModified || p.Metadata.IsPrimaryKey() || SkippedProperties.Contains(p.Metadata.Name))
                    {
                        continue;
                    }
                    if (IsSensitive(p.Metadata.Name))
                    {
                        // Sensitive values are compared raw instead of formatted, because Format
                        // would turn both into the mask and hide the change.
                        if (!SameValue(p.OriginalValue, p.CurrentValue))
                        {
                            changes[p.Metadata.Name] = new string?[] { Masked, Masked };
                        }
                        continue;
                    }
                    var left = Format(p.Metadata.Name, p.OriginalValue);
                    var right = Format(p.Metadata.Name, p.CurrentValue);
                    // Compares formatted strings, so differences that format identically are not
                    // recorded. Examples are a decimal 1.50 against 1.5, or byte arrays of the
                    // same length.
                    if (left != right)
                    {
                        changes[p.Metadata.Name] = new string?[] { left, right };
                    }
                }
                // An update whose only changes are skipped, key or unchanged properties produces
                // no audit row.
                if (changes.Count == 0)
                {
                    continue;
                }
            }
            else if (e.State == EntityState.Deleted)
            {
                foreach (var p in e.Properties)
                {
                    // CompanyId is left out of delete snapshots because it is stored in the
                    // entry's own CompanyId column.
                    if (p.Metadata.IsPrimaryKey() || p.Metadata.Name == "CompanyId" || SkippedProperties.Contains(p.Metadata.Name))
                    {
                        continue;
                    }
                    var v = Format(p.Metadata.Name, p.OriginalValue);
                    if (v != null)
                    {
                        changes[p.Metadata.Name] = new string?[] { v, null };
                    }
                }
            }
            // Composite keys are joined with commas, for example "{orderId},{lineNo}".
            // CurrentValue is used, so a new row shows whatever key it has before saving.
            var key = string.Join(",", e.Properties.Where(p => p.Metadata.IsPrimaryKey())
                .Select(p => Format(p.Metadata.Name, p.CurrentValue)));
            Guid? companyId;
            if (e.Entity is Company c)
            {
                // A deleted company gets a null company id on its own audit row.
                companyId = e.State == EntityState.Deleted ? null : c.Id;
            }
            else
            {
                var ownProp = e.Metadata.FindProperty("CompanyId");
                var rowCompanyId = ownProp == null ? null : e.Property(ownProp.Name).CurrentValue as Guid?;
                // Falls back from the row's own non-empty CompanyId to the context's company. If
                // both are empty, it becomes null.
                companyId = rowCompanyId is { } id && id != Guid.Empty ? id : companyContext.CompanyId == Guid.Empty ? null : companyContext.CompanyId;
            }
            list.Add(new AuditEntry
            {
                CompanyId = companyId,
                At = at,
                User = user,
                Entity = name,
                EntityId = key,
                Action = e.State.ToString(),
                Label = Label(e),
                Changes = JsonSerializer.Serialize(changes),
            });
        }
        if (OfflineActor is { } a)
        {
            foreach (var entry in list)
            {
                entry.DeviceSessionId = a.DeviceSessionId;
                entry.CommandId = a.CommandId;
                entry.OccurredAt = a.OccurredAt;
                entry.Origin = a.Origin;
            }
        }
        if (list.Count > 0)
        {
            AuditEntries.AddRange(list);
        }
        return list;
    }

    /// <summary>
    /// Repeats until a pass finds no newly deleted entity. Each pass loads the unloaded collections
    /// of cascade-delete navigations on deleted entities, then CascadeChanges marks the loaded
    /// children Deleted. The next pass then reaches grandchildren.
    /// </summary>
    private async Task LoadCascadeDependentsAsync(bool sync, CancellationToken ct = default)
    {
        // Reference equality, so each deleted instance is expanded only once. Because seen only
        // grows, the loop ends.
        var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
        while (true)
        {
            var deleted = ChangeTracker.Entries()
                .Where(e => e.State == EntityState.Deleted && !SkippedEntities.Contains(e.Metadata.ClrType.Name) && seen.Add(e.Entity))
                .ToList();
            if (deleted.Count == 0)
            {
                return;
            }
            var loaded = false;
            foreach (var p in deleted)
            {
                foreach (var nav in p.Metadata.GetNavigations())
                {
                    if (!nav.IsCollection)
                    {
                        continue;
                    }
                    var behavior = nav.ForeignKey.DeleteBehavior;
                    if (behavior != DeleteBehavior.Cascade && behavior != DeleteBehavior.ClientCascade)
                    {
                        continue;
                    }
                    if (SkippedEntities.Contains(nav.TargetEntityType.ClrType.Name))
                    {
                        continue;
                    }
                    var collection = p.Collection(nav.Name);
                    if (!collection.IsLoaded)
                    {
                        if (sync)
                        {
                            collection.Load();
                        }
                        else
                        {
                            await collection.LoadAsync(ct);
                        }
                        loaded = true;
                    }
                }
            }
            if (loaded)
            {
                // Only called when something new was loaded, so already tracked children are not
                // cascaded again needlessly.
                ChangeTracker.CascadeChanges();
            }
        }
    }

    /// <summary>
    /// Adds a hand-written audit row for actions that are not plain entity changes. The row is
    /// saved only by a later SaveChanges. Returns null, adding nothing, when auditing is off or no
    /// user email is known.
    /// </summary>
    public AuditEntry? Audit(string action, string entity, string entityId, string? label, IEnumerable<KeyValuePair<string, string?>> details, Guid? companyId)
    {
        var user = companyContext.UserEmail;
        if (!AuditEnabled || string.IsNullOrEmpty(user))
        {
            return null;
        }
        // Null details are dropped, and each remaining value is stored as a one-element array,
        // unlike the [before, after] pairs from CaptureAudit.
        var changes = details.Where(kv => kv.Value != null).ToDictionary(kv => kv.Key, kv => new[] { kv.Value });
        var entry = new AuditEntry
        {
            CompanyId = companyId,
            At = DateTime.UtcNow,
            User = user,
            Entity = entity,
            EntityId = entityId,
            Action = action,
            Label = label == null || label.Length <= 120 ? label : label[..120],
            Changes = JsonSerializer.Serialize(changes),
        };
        AuditEntries.Add(entry);
        return entry;
    }

    /// <summary>
    /// Takes the first non-null, non-sensitive value among LabelProperties. An Email value is added
    /// in parentheses when it differs, for example "Name (email)". If no label property has a
    /// value, the result is null even when an email exists.
    /// </summary>
    private static string? Label(EntityEntry e)
    {
        var v = LabelProperties.Select(Get).FirstOrDefault(x => x != null);
        var email = Get("Email");
        return v == null ? null : email == null || email == v ? v : v + " (" + email + ")";
        string? Get(string p)
        {
            var prop = e.Metadata.FindProperty(p);
            if (prop == null)
            {
                return null;
            }
            var v = e.Property(prop.Name).CurrentValue;
            return v == null || IsSensitive(p) ? null : Format(p, v);
        }
    }

    /// <summary>
    /// Case-insensitive substring match: any property name that contains one of SensitiveParts is
    /// treated as sensitive.
    /// </summary>
    public static bool IsSensitive(string property)
    {
        return SensitiveParts.Any(s => property.Contains(s, StringComparison.OrdinalIgnoreCase));
    }

    private static bool SameValue(object? a, object? b)
    {
        // Arrays are compared by content, because Equals on arrays compares references only.
        if (a is byte[] ba && b is byte[] bb)
        {
            return ba.AsSpan().SequenceEqual(bb);
        }
        return Equals(a, b);
    }

    /// <summary>
    /// Turns a value into the invariant-culture string stored in the audit JSON, so the text is the
    /// same on any server locale.
    /// </summary>
    private static string? Format(string property, object? v)
    {
        if (v == null)
        {
            return null;
        }
        if (IsSensitive(property))
        {
            return Masked;
        }
        return v switch
        {
            DateTime d => d.ToString("o", System.Globalization.CultureInfo.InvariantCulture),
            DateOnly d => d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
            decimal d => (d / 1.0000000000000000000000000000m).ToString(System.Globalization.CultureInfo.InvariantCulture),
            double d => d.ToString(System.Globalization.CultureInfo.InvariantCulture),
            string s => s.Length > 300 ? s[..300] + "…" : s,
            byte[] b => $"{b.Length} B",
            _ => v.ToString(),
        };
    }
}
