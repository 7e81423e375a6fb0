/*
 * Turns query-string parameters into filters on journal entries and applies them as LINQ
 * predicates. FromRequest parses each parameter, and an unparsable date or GUID becomes null, so
 * that criterion is ignored. Apply adds one Where clause per set criterion, so an entry must match
 * all of them. JournalScope holds the same criteria plus a mode and entry ids for bulk actions,
 * and turns them into a JournalFilter. BulkSkipped records an entry left out of a bulk action,
 * with the reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Filtr listy księgowań z query stringa.</summary>
public record JournalFilter(DateOnly? From = null, DateOnly? To = null, string? Account = null, Guid? PartnerId = null,
    Guid? CostCenterId = null, Guid? ProjectId = null, string? Kind = null, string? Search = null)
{
    public static JournalFilter FromRequest(HttpRequest req) => new(
        From: DateOnly.TryParse(req.Query["from"], out var f) ? f : null,
        To: DateOnly.TryParse(req.Query["to"], out var to2) ? to2 : null,
        Account: req.Query["account"].FirstOrDefault(),
        PartnerId: Guid.TryParse(req.Query["partnerId"], out var p) ? p : null,
        CostCenterId: Guid.TryParse(req.Query["costCenterId"], out var cc) ? cc : null,
        ProjectId: Guid.TryParse(req.Query["projectId"], out var pr) ? pr : null,
        Kind: req.Query["kind"].FirstOrDefault(),
        Search: req.Query["search"].FirstOrDefault());

    public IQueryable<JournalEntry> Apply(IQueryable<JournalEntry> query)
    {
        if (From is { } from) query = query.Where(x => x.Date >= from);
        if (To is { } to) query = query.Where(x => x.Date <= to);
        if (!string.IsNullOrWhiteSpace(Account))
        {
            var acc = Account.Trim();
            // Account matches by prefix on any line, so "40" also matches entries with a line on
            // account 401.
            query = query.Where(x => x.Lines.Any(l => l.AccountNumber.StartsWith(acc)));
        }
        // The partner can match either the entry itself or any of its lines.
        if (PartnerId is { } pid) query = query.Where(x => x.PartnerId == pid || x.Lines.Any(l => l.PartnerId == pid));
        if (CostCenterId is { } ccId) query = query.Where(x => x.Lines.Any(l => l.CostCenterId == ccId));
        if (ProjectId is { } prId) query = query.Where(x => x.Lines.Any(l => l.ProjectId == prId));
        // Any other Kind value, including null, adds no kind filter.
        if (Kind == "internal") query = query.Where(x => x.DocumentId == null);
        else if (Kind == "documents") query = query.Where(x => x.DocumentId != null);
        if (!string.IsNullOrWhiteSpace(Search))
        {
            // The search term goes through SearchText.Normalize before the substring match on
            // SearchKey.
            var s = SearchText.Normalize(Search);
            query = query.Where(x => x.SearchKey.Contains(s));
        }
        return query;
    }
}

/// <summary>Zakres zbiorczych akcji na księgowaniach: zaznaczone / po filtrach / cały zakres (+ odrzucenia).</summary>
public record JournalScope(string Mode = "marked", List<Guid>? EntryIds = null,
    DateOnly? From = null, DateOnly? To = null, string? Account = null, string? Kind = null,
    Guid? PartnerId = null, Guid? CostCenterId = null, Guid? ProjectId = null, string? Search = null)
{
    /// <summary>
    /// Mode and EntryIds are not passed on. The criteria are passed by position, in JournalFilter's
    /// order, where PartnerId comes before Kind.
    /// </summary>
    public JournalFilter Filter => new(From, To, Account, PartnerId, CostCenterId, ProjectId, Kind, Search);
}

public record BulkSkipped(Guid Id, int Number, string? DocumentNumber, string Reason);
