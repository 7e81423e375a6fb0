using System.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Extensions.Hosting;
using Briremex.Api.Domain;
using Briremex.Api.Features;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Data;

/// <summary>
/// Startup schema upgrade and seeding. Each backfill in RunAsync runs only when its column or
/// marker is in the set returned by MigrateOrBaselineAsync. A restart on an already upgraded
/// database therefore repeats none of them.
/// </summary>
public static class Seed
{
    /// <summary>
    /// Matched as the suffix "_" + this against pending migration ids, so the timestamp prefix of
    /// the id plays no part.
    /// </summary>
    public const string HistoricalVatRatesMigration = "HistoricalVatRates";
    /// <summary>
    /// Not a real column. It is a sentinel put into the added set so the historical-rate backfill
    /// is keyed the same way as the column checks.
    /// </summary>
    public const string HistoricalVatRatesMarker = "VatRates.Historical";

    /// <summary>Placeholder passwords that must not reach a production database (case-insensitive).</summary>
    private static readonly string[] PlaceholderPasswords =
        ["Admin123!", "CHANGE-ME", "changeme", "password", "heslo", "admin"];

    /// <summary>
    /// Admin seed password validation – non-null, trimmed ≥ 12 characters with no common placeholder.
    /// </summary>
    public static bool IsAcceptableAdminPassword(string password) =>
        !string.IsNullOrWhiteSpace(password)
        && password.Trim().Length >= 12
        && !PlaceholderPasswords.Contains(password.Trim(), StringComparer.OrdinalIgnoreCase);

    public static async Task RunAsync(AppDbContext db, string? adminPassword = null,
        bool requireAdminPassword = false)
    {
        // Read before MigrateOrBaselineAsync runs. Afterwards nothing is pending, so the
        // travel-rate checks below could never match if this were read later.
        var pending = (await db.Database.GetPendingMigrationsAsync()).ToList();

        // Baseline for an existing database created by the EnsureCreated era. If there are tables but no history
        // the add-column migrations were not yet recorded in the database, and a naive MigrateAsync would wreck it with
        // "column already exists". EnsureColumnsAsync therefore only adds the columns that were really missing.
        var added = await MigrateOrBaselineAsync(db);

        // IsVatPayer is new – only backfilled when the column was just added.
        if (added.Contains("Partners.IsVatPayer"))
            await db.Database.ExecuteSqlRawAsync(
                "UPDATE \"Partners\" SET \"IsVatPayer\" = 1 WHERE \"IcDph\" IS NOT NULL AND \"IcDph\" <> ''");

        // The reconciliation report column – existing companies' SK accounts still carry IsSaldoReceivable/IsSaldoPayable = 0.
        // Only when it was newly added, so flags already set by hand are not touched.
        if (added.Contains("Accounts.IsSaldoReceivable"))
            foreach (var (column, prefixes) in AccountFlagDefaults)
                await db.Database.ExecuteSqlRawAsync(
                    $"UPDATE \"Accounts\" SET \"{column}\" = 1 WHERE " +
                    string.Join(" OR ", prefixes.Select(p => $"\"Number\" LIKE '{p}%'")));

        // Company settings for an existing DB – the newly added columns land at 0 / '' / false, so they get
        // the UI defaults (calendar year 1, accounting unit 1, legal entity, currency EUR, 3 digits, due date 14, FX diff toggle on).
        // Only when the columns were newly added: the migration has no SQL default, and a re-run wouldn't disturb already set values.
        if (added.Contains("Companies.LegalForm"))
            await db.Database.ExecuteSqlRawAsync(
                "UPDATE \"Companies\" SET \"FiscalYearStartMonth\" = 1, \"AccountingUnitType\" = 1, \"LegalForm\" = 'Podnikateľský subjekt', " +
                "\"VatPeriod\" = 0, \"VatCoefficient\" = '1.0', \"Currency\" = 'EUR', \"AnalyticDigits\" = 3, " +
                "\"ReceivedInvoiceDueDays\" = 14, \"FxDiffInTaxBase\" = 1");

        // BankAccounts.IsActive for an existing DB – the migration has no SQL default, so the NOT NULL column
        // would stay at 0 (false) and every back-filled account would drop out of the pickers (GetBankAccounts filters by IsActive).
        if (added.Contains("BankAccounts.IsActive"))
            await db.Database.ExecuteSqlRawAsync("UPDATE \"BankAccounts\" SET \"IsActive\" = 1");

        // Code+IsDefault+IsActive for an existing DB – the migration has no SQL default, the columns landed at
        // '' / 0, so the back-filled series dropped out of posting for every company created before these columns.
        // The code mirrors the prefix for an existing series.
        if (added.Contains("NumberSeries.Code"))
        {
            // The Code = '' guard limits the update to rows that received the empty-string default
            // when the column was added.
            await db.Database.ExecuteSqlRawAsync(
                "UPDATE \"NumberSeries\" SET \"Code\" = \"Prefix\", \"IsDefault\" = 1, \"IsActive\" = 1 WHERE \"Code\" = ''");
            // Name was back-filled as '' too. IgnoreQueryFilters reaches the series of every
            // company, not only the current one.
            foreach (var s in await db.NumberSeries.IgnoreQueryFilters().Where(x => x.Name == "").ToListAsync())
                s.Name = NumberSeriesEndpoints.DefaultName(s.DocumentType);
            await db.SaveChangesAsync();
        }

        // Bank-account display order for an existing DB – the migration has no SQL default, so SequenceNo was back-filled 0 and the list
        // must still make sense: per-company counter, the default account first, otherwise by name. Only in the add branch – a re-run wouldn't
        // disturb an already-set order, and any account that somehow kept SequenceNo 0 gets a one-off assignment instead of a shared 0.
        if (added.Contains("BankAccounts.SequenceNo") || added.Contains("BankAccounts.BankCode"))
        {
            // Rows are sorted default-first, then by name, before grouping. GroupBy keeps that
            // order within each company, so the numbering follows it.
            var rows = await db.BankAccounts.IgnoreQueryFilters()
                .OrderByDescending(b => b.IsDefault).ThenBy(b => b.Name).ToListAsync();
            foreach (var companyAccounts in rows.GroupBy(b => b.CompanyId))
            {
                var seq = 0;
                foreach (var b in companyAccounts)
                {
                    // An account that already has a number keeps it and pushes the counter past
                    // it. Example: A(0), B(5), C(0) in that order end as A=1, B=5, C=6.
                    if (b.SequenceNo == 0) b.SequenceNo = ++seq; else seq = Math.Max(seq, b.SequenceNo);
                    SkBanks.FillFromIban(b);   // backfill the bank code from the IBAN
                }
            }
            await db.SaveChangesAsync();
        }

        // Travel-order rates for the companies that were seeded before the rate table existed.
        if (pending.Any(m => m.EndsWith("_TravelRatePeriods2025", StringComparison.Ordinal)))
            await TravelRates.UpgradeCompanyTablesAsync(db);

        // The December 2026 periods. It MUST be an append, not another UpgradeCompanyTablesAsync –
        // that would reset changed values and the period history would be lost.
        if (pending.Any(m => m.EndsWith("_TravelRatePeriods2026Dec", StringComparison.Ordinal)))
            await TravelRates.AddNewPeriodsAsync(db, TravelRates.December2026);

        // Historical VAT rates for already seeded companies – idempotent, only the missing codes are added.
        if (added.Contains(HistoricalVatRatesMarker))
            await EnsureHistoricalVatRatesAsync(db);

        // The admin is created only when the database has no users at all. An existing account's
        // password is never touched here.
        if (!await db.Users.AnyAsync())
        {
            // Outside Development Seed:AdminPassword is required and must pass the password policy;
            // locally without the setting the placeholder password is used.
            if (requireAdminPassword && !IsAcceptableAdminPassword(adminPassword))
                throw new InvalidOperationException(
                    "Seed:AdminPassword is missing, shorter than 12 characters or a placeholder " +
                    "(Admin123!, CHANGE-ME …) – set the Seed__AdminPassword secret before the first start " +
                    "outside Development; the administrator admin@briremex.example is created only with it.");

            db.Users.Add(new User
            {
                Email = "admin@briremex.example", Name = "Administrátor", Role = UserRole.Admin,
                PasswordHash = PasswordHasher.Hash(string.IsNullOrWhiteSpace(adminPassword) ? "Admin123!" : adminPassword),
            });
            await db.SaveChangesAsync();
        }

        // IgnoreQueryFilters makes companies hidden by a global filter count too. The demo company
        // is added only to a database with no company at all.
        if (!await db.Companies.IgnoreQueryFilters().AnyAsync())
        {
            var c = new Company
            {
                Name = "Demo firma s.r.o.", Ico = "12345678", Dic = "2023456789", IcDph = "SK2023456789",
                Street = "Hlavná 1", City = "Bratislava", Zip = "811 01", Country = "SK",
                Iban = "SK31 1200 0000 1987 4263 7541", IsVatPayer = true,
            };
            // The first fiscal year is the current calendar year, January to December. The same
            // year is used for the default number series.
            var y = DateTime.Today.Year;
            c.FiscalYears.Add(new FiscalYear { Year = y, From = new DateOnly(y, 1, 1), To = new DateOnly(y, 12, 31) });
            db.Companies.Add(c);
            // Saved before the defaults are seeded so the company row exists when
            // SeedCompanyDefaultsAsync reads its IBAN.
            await db.SaveChangesAsync();

            await SeedCompanyDefaultsAsync(db, c.Id, y);
        }
    }

    /// <summary>
    /// Brings the database schema to the current state and returns the set of "Table.Column" values that were newly added.
    /// For a fresh database the migrations simply run; for an existing one carrying a legacy schema (EnsureCreated) it takes over
    /// the already laid down tables by baselining the history, and then adds only the missing columns.
    /// </summary>
    public static async Task<HashSet<string>> MigrateOrBaselineAsync(AppDbContext db)
    {
        // Case-insensitive, to match the "Table.Column" lookups in RunAsync.
        var added = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var history = db.GetService<IHistoryRepository>();
        // a database with tables but without a history carries a legacy schema
        var pending = (await db.Database.GetPendingMigrationsAsync()).ToList();
        // All three must hold: something to apply, no history table, and existing tables. An empty
        // database skips this block and is built by MigrateAsync alone.
        if (pending.Count > 0 && !await history.ExistsAsync() && await HasTablesAsync(db))
        {
            // Columns are added before any history is written. If this step throws, no migration
            // is marked as applied.
            added = await EnsureColumnsAsync(db);
            await db.Database.ExecuteSqlRawAsync(history.GetCreateScript());
            // Each history row gets the EF Core assembly version as major.minor.patch. The literal
            // is used only when that version is absent.
            var version = typeof(DbContext).Assembly.GetName().Version?.ToString(3) ?? "10.0.0";
            // Every pending migration is recorded as applied, so the MigrateAsync below finds
            // nothing to run on a baselined database.
            foreach (var migration in pending)
                await db.Database.ExecuteSqlRawAsync(history.GetInsertScript(new HistoryRow(migration, version)));
        }

        // A pending historical-VAT-rates migration is reported through the marker so the rates get seeded.
        if (pending.Any(m => m.EndsWith("_" + HistoricalVatRatesMigration, StringComparison.Ordinal)))
            added.Add(HistoricalVatRatesMarker);

        // On a baselined database nothing is left to apply here. On a fresh one this builds the
        // whole schema.
        await db.Database.MigrateAsync();

        // Existing development databases from the pre-migrations era. Final schema catch-up on SQLite:
        // only the columns added by the model after the last migration, brought up to date by a restart.
        if (db.Database.IsSqlite()
            && db.Database.HasPendingModelChanges())
            added.UnionWith(await EnsureColumnsAsync(db));
        // Besides "Table.Column" entries, the set may hold HistoricalVatRatesMarker.
        return added;
    }

    /// <summary>Whether the database already carries any table.</summary>
    private static Task<bool> HasTablesAsync(AppDbContext db) =>
        db.GetService<Microsoft.EntityFrameworkCore.Storage.IRelationalDatabaseCreator>().HasTablesAsync();

    /// <summary>
    /// Adds to an existing SQLite database that came from EnsureCreated the columns/tables introduced by newer migrations (the model carries them
    /// already, but the table was laid down in the older shape). Idempotent - reads the real table shape from the database.
    /// A missing table gets its CREATE TABLE and index statements from the create script; a missing column is added with ALTER TABLE.
    /// Other databases are left alone.
    /// </summary>
    public static async Task<HashSet<string>> EnsureColumnsAsync(AppDbContext db)
    {
        var added = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Other providers get an empty set, so none of the column backfills in RunAsync run for
        // them.
        if (!db.Database.IsSqlite()) return added;

        var conn = db.Database.GetDbConnection();
        // A connection already open belongs to the caller and stays open. Only a connection opened
        // here is closed in finally.
        var mustOpen = conn.State != ConnectionState.Open;
        if (mustOpen) await conn.OpenAsync();
        try
        {
            // Generated lazily, once, and reused for every missing table.
            string? script = null;
            foreach (var entity in db.Model.GetEntityTypes())
            {
                var table = entity.GetTableName();
                // Entity types not mapped to a table are skipped.
                if (table == null) continue;

                var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                await using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = $"PRAGMA table_info(\"{table}\")";
                    await using var reader = await cmd.ExecuteReaderAsync();
                    while (await reader.ReadAsync())
                        existing.Add(reader.GetString(1));
                }

                // No rows means the table is missing, so it is created instead of altered.
                if (existing.Count == 0)
                {
                    script ??= db.GetService<Microsoft.EntityFrameworkCore.Storage.IRelationalDatabaseCreator>().GenerateCreateScript();
                    foreach (var stmt in script.Split(';', StringSplitOptions.RemoveEmptyEntries)
                                 .Select(s => s.Trim()).Where(s => s.Length > 0))
                    {
                        // Only this table's CREATE TABLE and the index statements on it are run.
                        // The trailing space and " (" keep a table whose name starts with this one
                        // from matching.
                        if (!stmt.StartsWith($"CREATE TABLE \"{table}\" ", StringComparison.OrdinalIgnoreCase)
                            && !stmt.Contains($" ON \"{table}\" (", StringComparison.OrdinalIgnoreCase))
                            continue;
                        await using var cmd = conn.CreateCommand();
                        cmd.CommandText = stmt;
                        await cmd.ExecuteNonQueryAsync();
                    }
                    // A table created here is not reported in added, so no column backfill fires
                    // for it.
                    continue;
                }

                var storeObject = StoreObjectIdentifier.Table(table, null);
                foreach (var property in entity.GetProperties())
                {
                    var column = property.GetColumnName(storeObject);
                    // Columns already present are left alone, which keeps repeated runs harmless.
                    if (column == null || existing.Contains(column)) continue;

                    var type = property.GetColumnType(storeObject) ?? "TEXT";
                    var clr = Nullable.GetUnderlyingType(property.ClrType) ?? property.ClrType;
                    // SQLite cannot add a NOT NULL column without a default, so one is chosen by
                    // type. Decimals get the text '0.0', strings get '', INTEGER and REAL get 0,
                    // and everything else gets ''.
                    var defaultValue = clr == typeof(decimal) ? "'0.0'"
                        : clr == typeof(string) ? "''"
                        : type.StartsWith("INTEGER", StringComparison.OrdinalIgnoreCase) || type.StartsWith("REAL", StringComparison.OrdinalIgnoreCase) ? "0"
                        : "''";
                    var sql = property.IsNullable
                        ? $"ALTER TABLE \"{table}\" ADD COLUMN \"{column}\" {type} NULL"
                        : $"ALTER TABLE \"{table}\" ADD COLUMN \"{column}\" {type} NOT NULL DEFAULT {defaultValue}";

                    await using var cmd = conn.CreateCommand();
                    cmd.CommandText = sql;
                    await cmd.ExecuteNonQueryAsync();
                    // Recorded with the model's table and column names, in the "Table.Column" form
                    // RunAsync checks.
                    added.Add($"{table}.{column}");
                }
            }
        }
        finally
        {
            if (mustOpen) await conn.CloseAsync();
        }
        return added;
    }

    /// <summary>
    /// The default data of a company: chart of accounts, VAT rates, number series, posting rules, warehouse,
    /// bank account, cash register and valuable types.
    /// Everything only when the company has none yet – the existing data is not replaced.
    /// </summary>
    public static async Task SeedCompanyDefaultsAsync(AppDbContext db, Guid companyId, int year)
    {
        // Each block checks only its own table. A company missing some defaults gets just those,
        // and existing rows are never replaced.
        if (!await db.Accounts.IgnoreQueryFilters().AnyAsync(a => a.CompanyId == companyId))
        {
            // ".000" is appended to each number, e.g. "221" becomes "221.000", the number the
            // bank-account default below refers to. Flag prefixes still match the suffixed number.
            db.Accounts.AddRange(ChartOfAccountsSk().Select(a =>
                ApplyAccountDefaults(new Account { CompanyId = companyId, Number = a.no + ".000", Name = a.name, Type = a.type, IsAnalytic = true })));
            // A purchase invoice posts an input VAT line (343.100) in addition to the cost account – it must be in
            // the chart of accounts, otherwise the VAT line has no account.
            db.Accounts.Add(new Account { CompanyId = companyId, Number = "343.100", Name = "DPH na vstupe (odpočítanie dane)", Type = AccountType.Liability, IsAnalytic = true });
        }

        if (!await db.VatRates.IgnoreQueryFilters().AnyAsync(a => a.CompanyId == companyId))
            db.VatRates.AddRange(DefaultVatRates.Select(r => NewVatRate(companyId, r)));

        if (!await db.NumberSeries.IgnoreQueryFilters().AnyAsync(a => a.CompanyId == companyId))
            db.NumberSeries.AddRange(
                Series(companyId, DocumentType.IssuedInvoice, "FV", year),
                Series(companyId, DocumentType.ReceivedInvoice, "ZF", year),
                Series(companyId, DocumentType.CreditNote, "DB", year),
                // Proforma and tax documents have their own series.
                Series(companyId, DocumentType.IssuedProforma, "PF", year),
                Series(companyId, DocumentType.ReceivedProforma, "DPF", year),
                Series(companyId, DocumentType.CashReceipt, "BV", year),
                Series(companyId, DocumentType.StockIssue, "ID", year),
                Series(companyId, DocumentType.StockReceipt, "PR", year),
                Series(companyId, DocumentType.CashExpense, "UP", year));

        if (!await db.PostingRules.IgnoreQueryFilters().AnyAsync(a => a.CompanyId == companyId))
            db.PostingRules.AddRange(Enum.GetValues<DocumentType>().Distinct().Select(t => new PostingRule { CompanyId = companyId, DocumentType = t }));

        if (!await db.Warehouses.IgnoreQueryFilters().AnyAsync(a => a.CompanyId == companyId))
            db.Warehouses.Add(new Warehouse { CompanyId = companyId, Code = "HS", Name = "Hlavný sklad", StockAccount = "132.000", IsDefault = true });

        // The company's default main account; payment modules read the default account
        // from here instead of hardcoding an IBAN. Account "221.000" is laid down by the chart of accounts.
        if (!await db.BankAccounts.IgnoreQueryFilters().AnyAsync(a => a.CompanyId == companyId))
        {
            // The bank code comes from the IBAN.
            var company = await db.Companies.FindAsync(companyId);
            // Spaces are stripped from the company IBAN. With no company or no IBAN, the account
            // gets an empty IBAN.
            var bank = new BankAccount
            {
                CompanyId = companyId, Name = "Hlavný účet", Code = "HB",
                Iban = company?.Iban?.Replace(" ", "") ?? "", Currency = "EUR",
                AccountNumber = "221.000", IsDefault = true, SequenceNo = 1, IsActive = true,
            };
            // Fills the bank code from the IBAN, as the bank-account backfill in RunAsync does for
            // older rows.
            SkBanks.FillFromIban(bank);
            db.BankAccounts.Add(bank);
        }

        // the main cash register on account "211.000", laid down by the chart of accounts; the cash register module reads the default
        // register from here instead of hardcoding an account.
        if (!await db.CashRegisters.IgnoreQueryFilters().AnyAsync(a => a.CompanyId == companyId))
        {
            db.CashRegisters.Add(DefaultCashRegister(companyId));
        }

        // the valuables read the default types from here instead of hardcoded constants;
        // posting looks the expense account up by ValuableType.ExpenseAccount.
        if (!await db.ValuableTypes.IgnoreQueryFilters().AnyAsync(a => a.CompanyId == companyId))
        {
            foreach (var (code, name, value, expense) in Features.ValuableEndpoints.DefaultTypes)
                db.ValuableTypes.Add(new ValuableType { CompanyId = companyId, Code = code, Name = name, NominalValue = value, Account = "213.000", ExpenseAccount = expense });
        }

        // One save for every block. Nothing added above is written before this point, so a failing
        // save stores none of the defaults.
        await db.SaveChangesAsync();
    }

    /// <summary>The company's default cash register on account 211.000 Pokladnica.</summary>
    public static CashRegister DefaultCashRegister(Guid companyId) => new()
    { CompanyId = companyId, Code = "P1", Name = "Hlavná pokladnica", Currency = "EUR", AccountNumber = "211.000", IsDefault = true, IsActive = true };

    /// <summary>The historical (superseded) VAT rates; they have ValidTo set.</summary>
    public static IEnumerable<(string code, decimal rate, string name, DateOnly from, DateOnly? to)> HistoricalVatRates =>
        DefaultVatRates.Where(r => r.code is "20" or "10");

    private static VatRate NewVatRate(Guid companyId, (string code, decimal rate, string name, DateOnly from, DateOnly? to) r) =>
        new() { CompanyId = companyId, Code = r.code, Rate = r.rate, Name = r.name, ValidFrom = r.from, ValidTo = r.to };

    /// <summary>
    /// Adds the missing historical rates (by code) to every company that already has VAT rates and returns how many were added.
    /// A historical rate has ValidTo set, so older documents are not hit with the current rates.
    /// </summary>
    public static async Task<int> EnsureHistoricalVatRatesAsync(AppDbContext db)
    {
        // Only the entries of DefaultVatRates with codes "20" and "10".
        var wanted = HistoricalVatRates.ToList();
        var existing = await db.VatRates.IgnoreQueryFilters()
            .Select(r => new { r.CompanyId, r.Code }).ToListAsync();

        var added = 0;
        // Companies are taken from existing VAT rows, so a company without any VAT rate gets
        // nothing here.
        foreach (var group in existing.GroupBy(r => r.CompanyId))
        {
            var codes = group.Select(r => r.Code).ToHashSet();
            // Matched by code only. An existing row with code "20" is kept, whatever its rate or
            // dates.
            foreach (var r in wanted.Where(h => !codes.Contains(h.code)))
            {
                db.VatRates.Add(NewVatRate(group.Key, r));
                added++;
            }
        }
        // Nothing is saved when nothing was added, so repeated runs write nothing.
        if (added > 0) await db.SaveChangesAsync();
        return added;
    }

    /// <summary>Sets the account flags (saldo receivable/payable, non-tax, corrective, closing) from AccountFlagDefaults
    /// by the account-number prefix. Used when a new chart / new account is created.</summary>
    public static Account ApplyAccountDefaults(Account a)
    {
        // Prefix match on the full number, e.g. "311.000" gets IsSaldoReceivable. First throws for
        // a name not listed in AccountFlagDefaults, so these names must match its entries.
        bool Has(string column) => AccountFlagDefaults.First(d => d.column == column).prefixes.Any(a.Number.StartsWith);
        a.IsSaldoReceivable = Has("IsSaldoReceivable");
        a.IsSaldoPayable = Has("IsSaldoPayable");
        a.IsNonTax = Has("IsNonTax");
        a.IsCorrective = Has("IsCorrective");
        a.IsClosingAccount = Has("IsClosingAccount");
        return a;
    }

    /// <summary>
    /// NextNumber starts at 1 and Code mirrors the prefix, the same rule the NumberSeries backfill
    /// in RunAsync applies to older rows.
    /// </summary>
    private static NumberSeries Series(Guid companyId, DocumentType t, string prefix, int year) =>
        new() { CompanyId = companyId, DocumentType = t, Prefix = prefix, Year = year, NextNumber = 1,
                Code = prefix, Name = NumberSeriesEndpoints.DefaultName(t), IsDefault = true, IsActive = true };

    /// <summary>
    /// Default VAT rates: the current 23 %, 19 % and 5 % from 1 January 2025, the exempt 0 %,
    /// and the superseded 20 % and 10 % valid until 31 December 2024.
    /// </summary>
    public static readonly (string code, decimal rate, string name, DateOnly from, DateOnly? to)[] DefaultVatRates =
    [
        ("23", 23m, "Základná sadzba 23 %", new(2025, 1, 1), null),
        ("19", 19m, "Znížená sadzba 19 %", new(2025, 1, 1), null),
        ("5",  5m,  "Znížená sadzba 5 %",  new(2025, 1, 1), null),
        ("0",  0m,  "Oslobodené / 0 %",    new(2000, 1, 1), null),
        // superseded 2025-01-01
        ("20", 20m, "Základná sadzba 20 % (do 31. 12. 2024)", new(2011, 1, 1), new(2024, 12, 31)),
        ("10", 10m, "Znížená sadzba 10 % (do 31. 12. 2024)", new(2011, 1, 1), new(2024, 12, 31)),
    ];

    /// <summary>The account flags and the account-number prefixes that receive them at chart-of-accounts creation.
    /// Corrective: 391 (allowance for receivables) + 09x.
    /// Closing: accounts 701, 702 and 710.</summary>
    public static readonly (string column, string[] prefixes)[] AccountFlagDefaults =
    [
        ("IsSaldoReceivable", ["311", "315", "335", "378"]),
        ("IsSaldoPayable", ["321", "325", "379", "479"]),
        ("IsNonTax", ["513"]),
        ("IsCorrective", ["391", "091", "092", "096"]),
        ("IsClosingAccount", ["701", "702", "710"]),
    ];

    /// <summary>SK chart of accounts. Only (no, name, type); the caller creates them as analytic accounts.</summary>
    public static IEnumerable<(string no, string name, AccountType type)> ChartOfAccountsSk()
    {
        const AccountType asset = AccountType.Asset;
        const AccountType liab = AccountType.Liability;
        const AccountType equity = AccountType.Equity;
        const AccountType cost = AccountType.Expense;
        const AccountType income = AccountType.Revenue;
        const AccountType stat = AccountType.OffBalance;
        const AccountType clos = AccountType.Closing;
        return
        [
            // 01x intangible fixed assets
            ("012", "Aktivované náklady na vývoj", asset),
            ("013", "Softvér", asset),
            ("014", "Oceniteľné práva", asset),
            ("019", "Ostatný dlhodobý nehmotný majetok", asset),
            // 02x tangible fixed assets
            ("021", "Stavby", asset),
            ("022", "Samostatné hnuteľné veci a súbory hnuteľných vecí", asset),
            ("023", "Dopravné prostriedky", asset),
            ("029", "Ostatný dlhodobý hmotný majetok", asset),
            ("031", "Pozemky", asset),
            ("041", "Obstaranie dlhodobého nehmotného majetku", asset),
            ("042", "Obstaranie dlhodobého hmotného majetku", asset),
            ("073", "Oprávky k softvéru", asset),
            ("081", "Oprávky k stavbám", asset),
            ("082", "Oprávky k samostatným hnuteľným veciam", asset),
            ("083", "Oprávky k dopravným prostriedkom", asset),
            // 11x materiál, 13x tovar
            ("111", "Obstaranie materiálu", asset),
            ("112", "Materiál na sklade", asset),
            ("131", "Obstaranie tovaru", asset),
            ("132", "Tovar na sklade a v predajniach", asset),
            // 21x peniaze, 22x bankové účty
            ("211", "Pokladnica", asset),
            ("213", "Ceniny", asset),
            ("221", "Bankové účty", asset),
            ("231", "Krátkodobé bankové úvery", liab),
            ("261", "Peniaze na ceste", asset),
            // 3xx receivables / settlements / accruals
            ("311", "Odberatelia", asset),
            ("314", "Poskytnuté preddavky", asset),
            ("315", "Ostatné pohľadávky", asset),
            ("321", "Dodávatelia", liab),
            ("323", "Krátkodobé rezervy", liab),
            ("324", "Prijaté preddavky", liab),
            ("325", "Ostatné záväzky", liab),
            ("331", "Zamestnanci", liab),
            ("336", "Zúčtovanie s orgánmi sociálneho a zdravotného poistenia", liab),
            ("341", "Daň z príjmov", liab),
            ("342", "Ostatné priame dane", liab),
            ("343", "Daň z pridanej hodnoty", liab),
            ("345", "Ostatné dane a poplatky", liab),
            ("353", "Pohľadávky za upísané vlastné imanie", asset),
            ("365", "Ostatné záväzky voči spoločníkom a členom", liab),
            ("379", "Iné záväzky", liab),
            ("381", "Náklady budúcich období", asset),
            ("383", "Výdavky budúcich období", liab),
            ("384", "Výnosy budúcich období", liab),
            ("385", "Príjmy budúcich období", asset),
            ("391", "Opravné položky k pohľadávkam", asset),
            ("395", "Vnútorné zúčtovanie", asset),
            // 4xx equity / reserve funds / accumulated results (passive)
            ("411", "Základné imanie", equity),
            ("413", "Ostatné kapitálové fondy", equity),
            ("421", "Zákonný rezervný fond", equity),
            ("428", "Nerozdelený zisk minulých rokov", equity),
            ("429", "Neuhradená strata minulých rokov", equity),
            ("431", "Výsledok hospodárenia v schvaľovaní", equity),
            ("461", "Bankové úvery", liab),
            ("479", "Ostatné dlhodobé záväzky", liab),
            // 5xx costs
            ("501", "Spotreba materiálu", cost),
            ("502", "Spotreba energie", cost),
            ("504", "Predaný tovar", cost),
            ("511", "Opravy a udržiavanie", cost),
            ("512", "Cestovné", cost),
            ("513", "Náklady na reprezentáciu", cost),
            ("518", "Ostatné služby", cost),
            ("521", "Mzdové náklady", cost),
            ("524", "Zákonné sociálne poistenie", cost),
            ("527", "Zákonné sociálne náklady", cost),
            ("531", "Daň z motorových vozidiel", cost),
            ("538", "Ostatné dane a poplatky", cost),
            ("541", "Zostatková cena predaného dlhodobého majetku", cost),
            ("543", "Dary", cost),
            ("544", "Zmluvné pokuty, penále a úroky z omeškania", cost),
            ("545", "Ostatné pokuty, penále a úroky z omeškania", cost),
            ("546", "Odpis pohľadávky", cost),
            ("548", "Ostatné náklady na hospodársku činnosť", cost),
            ("551", "Odpisy dlhodobého majetku", cost),
            ("562", "Úroky", cost),
            ("563", "Kurzové straty", cost),
            ("568", "Ostatné finančné náklady", cost),
            ("591", "Splatná daň z príjmov", cost),
            // 6xx revenues
            ("601", "Tržby za vlastné výrobky", income),
            ("602", "Tržby z predaja služieb", income),
            ("604", "Tržby za tovar", income),
            ("641", "Tržby z predaja dlhodobého majetku", income),
            ("642", "Tržby z predaja materiálu", income),
            ("644", "Zmluvné pokuty, penále a úroky z omeškania", income),
            ("648", "Ostatné výnosy z hospodárskej činnosti", income),
            ("662", "Úroky", income),
            ("663", "Kurzové zisky", income),
            ("668", "Ostatné finančné výnosy", income),
            // 7xx statement and closing accounts
            ("701", "Začiatočný účet súvahový", clos),
            ("702", "Konečný účet súvahový", clos),
            ("710", "Účet ziskov a strát", clos),
            // off-balance-sheet accounts
            ("750", "Majetok prijatý do úschovy", stat),
            ("799", "Podsúvahový účet", stat),
        ];
    }
}
