/*
 * Brand shapes for admin use: a list item, a create request and a paged search filter defaulting
 * to page 1 of 20.
 */
namespace telmeRex.Models.Brand.Admin;

public class AdminBrandDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class AdminBrandCreate
{
    public string Title { get; set; }
}

public class AdminBrandPageFilter
{
    public int Page { get; set; } = 1;
    public int Count { get; set; } = 20;
    public string Search { get; set; }
}
