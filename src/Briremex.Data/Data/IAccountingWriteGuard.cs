/*
 * Declares hooks that run before writes through AppDbContext: a set-based write for one company,
 * or a save. Each hook returns an optional transaction.
 */
using Microsoft.EntityFrameworkCore.Storage;

namespace Briremex.Api.Data;

public interface IAccountingWriteGuard
{
    Task<IDbContextTransaction?> BeforeSetBasedWrite(AppDbContext db, Guid companyId, CancellationToken ct);

    Task<IDbContextTransaction?> BeforeSave(AppDbContext db, CancellationToken ct = default);
}

public interface ICashJournalSourceGuard
{
    Task<IDbContextTransaction?> BeforeSave(AppDbContext db, CancellationToken ct = default);
}
