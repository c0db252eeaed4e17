/*
 * Wraps one page of results with the total, the page and the count, and builds it from an EF Core
 * query.
 */
using Microsoft.EntityFrameworkCore;

namespace telmeRex.PostgreSQL.Restaurant.Helpers;

public class PagedList<T>(List<T> items, int total, int page, int count)
{
    public List<T> Items { get; } = items;
    public int Total { get; } = total;
    public int Page { get; } = page;
    public int Count { get; } = count;
}

public static class PagedListExtensions
{
    public static async Task<PagedList<T>> ToPagedListAsync<T>(this IQueryable<T> query, int page, int count)
    {
        var total = await query.CountAsync();
        // Page is 1-based: page 3 with count 20 skips 40 rows and takes 20. Total counts the whole
        // query first, so two queries run.
        var items = await query.Skip((page - 1) * count).Take(count).ToListAsync();
        return new PagedList<T>(items, total, page, count);
    }
}
