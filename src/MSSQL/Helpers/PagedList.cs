/*
 * Copies the items into a list once; Total and Page are stored as given.
 */
namespace telmeRex.MSSQL.Helpers;

public class PagedList<T>(IEnumerable<T> items, int total, int page)
{
    public List<T> Items { get; } = items.ToList();
    public int Total { get; } = total;
    public int Page { get; } = page;
}
