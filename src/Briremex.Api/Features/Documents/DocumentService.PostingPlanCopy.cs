/*
 * Adds to DocumentService a nested record bundling a posting date, journal lines and
 * missing-account strings.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Documents;

/// <summary>Sales/purchase documents and their journal posting.</summary>
public partial class DocumentService
{
    /// <summary>
    /// Record equality compares both lists by reference, so two plans with identical contents but
    /// separate lists differ.
    /// </summary>
    public sealed record PostingPlan(DateOnly Date, List<JournalLine> Lines, List<string> MissingAccounts);
}
