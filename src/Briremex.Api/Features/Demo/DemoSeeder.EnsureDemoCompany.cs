/*
 * Finds or creates the first non-deleted demo company and the demo user. On reset, the old demo
 * company's data and its row are deleted, and a fresh company is built. A new company is saved
 * with a fiscal year for the current year, and the scope is pointed at it. Defaults and sample
 * data are then seeded, with the change tracker cleared between steps.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Demo;

public partial class DemoSeeder
{
    private const string DemoEmail = "demo@demo.example";

    /// <summary>
    /// Pripraví ukážkovú firmu (IsDemo) a demo používateľa. Chýbajúcu firmu založí a naplní ukážkovými
    /// dátami; pri <paramref name="reset"/> jej dáta zmaže a naplní nanovo.
    /// </summary>
    public async Task<(Company, User)> EnsureAsync(bool reset)
    {
        var year = DateTime.Today.Year;
        // IgnoreQueryFilters bypasses any global filters, so the soft-delete check is written out
        // here.
        var company = await db.Companies.IgnoreQueryFilters().FirstOrDefaultAsync(c => c.IsDemo && c.DeletedAt == null);
        if (company != null && reset)
        {
            var oldId = company.Id;
            // The bulk deletes below bypass the change tracker, so tracked entities are dropped
            // first and no stale copies remain.
            db.ChangeTracker.Clear();
            // A transaction is opened only when none is active. Otherwise tx is null, the deletes
            // join the caller's transaction, and committing is left to the caller.
            await using (var tx = db.Database.CurrentTransaction == null ? await db.Database.BeginTransactionAsync() : null)
            {
                await CompanyData.DeleteAllAsync(db, oldId);
                // The company row goes after its data, so its dependent rows are deleted first.
                await db.Companies.IgnoreQueryFilters().Where(c => c.Id == oldId).ExecuteDeleteAsync();
                if (tx != null) await tx.CommitAsync();
            }
            // Setting company to null sends the flow into the creation branch below.
            company = null;
        }

        if (company == null)
        {
            company = new Company
            {
                Id = Guid.NewGuid(),
                Name = "Ukážková firma, s. r. o.",
                Ico = "99999901",
                Dic = "2099999901",
                IcDph = "SK2099999901",
                Street = "Hlavná 1",
                City = "Bratislava",
                Zip = "811 01",
                Country = "SK",
                Currency = "EUR",
                Iban = "SK8975000000000012345671",
                IsVatPayer = true,
                VatPeriod = VatPeriod.Monthly,
                AccountingSystem = AccountingSystem.DoubleEntry,
                LegalForm = "Spoločnosť s ručením obmedzeným",
                Email = DemoEmail,
                IsDemo = true,
            };
            company.FiscalYears.Add(new FiscalYear
            {
                Year = year,
                From = new DateOnly(year, 1, 1),
                To = new DateOnly(year, 12, 31),
            });
            db.Companies.Add(company);
            // Saving here stores the company row before the scope and the seeding steps use its
            // Id.
            await db.SaveChangesAsync();

            scope.CompanyId = company.Id;
            await Seed.SeedCompanyDefaultsAsync(db, company.Id, year);
            // Clearing between seeding steps gives each step an empty tracker.
            db.ChangeTracker.Clear();
            await SeedAsync(company.Id, year);
            db.ChangeTracker.Clear();
        }

        // This lookup runs on every call, so an existing demo user is reused instead of
        // duplicated.
        var user = await db.Users.FirstOrDefaultAsync(u => u.Email == DemoEmail);
        if (user == null)
        {
            user = new User
            {
                Id = Guid.NewGuid(),
                Email = DemoEmail,
                Name = "Demo používateľ",
                Role = UserRole.Demo,
                CreatedAt = DateTime.UtcNow,
                EmailConfirmedAt = DateTime.UtcNow,
                SecurityStamp = Guid.NewGuid().ToString("N"),
            };
            db.Users.Add(user);
            await db.SaveChangesAsync();
        }
        return (company, user);
    }
}
