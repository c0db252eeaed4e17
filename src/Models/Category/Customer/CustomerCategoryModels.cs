/*
 * A category list item and a page filter scoped to one restaurant, defaulting to page 1 of 20.
 */
namespace telmeRex.Models.Category.Customer;

public class CustomerCategoryDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public int Sort { get; set; }
}

public class CustomerCategoryPageFilter
{
    public Guid RestaurantId { get; set; }
    public int Page { get; set; } = 1;
    public int Count { get; set; } = 20;
}
