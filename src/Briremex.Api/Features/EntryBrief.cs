/*
 * Declares two value-equality records: SzKey matches by account plus three optional Guids, and
 * EntryBrief summarises one entry with a lock flag.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace Briremex.Api.Features;

public record SzKey(string Account, Guid? Cc, Guid? Proj, Guid? Act);

public record EntryBrief(Guid Id, int Number, DateOnly Date, string Description, int Lines, decimal Total,
    bool IsLocked);
