/*
 * Reads search, paging and sort from the query string, and turns page and page size into bounded
 * skip and take values.
 */
using System.Linq.Expressions;

namespace Briremex.Api.Infrastructure;

/// <summary>Common list-endpoint query params (?search, ?page, ?pageSize, ?sort, ?dir).</summary>
public record ListQuery(string? Search, int Page = 1, int PageSize = 50, string? Sort = null, string Dir = "asc")
{
    public const int MaxSkip = 10_000_000;
    /// <summary>
    /// The product is computed in long so large pages cannot overflow. For example, page 3 with
    /// pageSize 50 gives skip 100. A page of 0 or below counts as page 1, and skip is capped at
    /// MaxSkip.
    /// </summary>
    public int Skip => (int)Math.Clamp((long)(Math.Max(Page, 1) - 1) * Take, 0, MaxSkip);
    public int Take => Math.Clamp(PageSize, 1, 500);

    public static ListQuery From(HttpRequest r) => new(
        r.Query["search"].FirstOrDefault(),
        int.TryParse(r.Query["page"], out var p) ? p : 1,
        int.TryParse(r.Query["pageSize"], out var ps) ? ps : 50,
        r.Query["sort"].FirstOrDefault(),
        r.Query["dir"].FirstOrDefault() ?? "asc");
}

public record Paged<T>(IReadOnlyList<T> Items, int Total, int Page, int PageSize);
