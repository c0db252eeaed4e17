/*
 * Category models for restaurant editing build on each other by inheritance: the update fields
 * come first, create adds the menu id, and the DTO adds the id, timestamps and a deleted flag. The
 * page filter is scoped to one menu with optional search text, defaulting to page 1 of 20.
 */
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.Models.Category.Restaurant;

public class RestaurantCategoryUpdateModel
{
    public string Title { get; set; }
    public string Description { get; set; }
    public string Code { get; set; }
    public int Sort { get; set; }
    public List<CategorySchedule> Schedule { get; set; }
}

public class RestaurantCategoryCreateModel : RestaurantCategoryUpdateModel
{
    public Guid MenuId { get; set; }
}

public class RestaurantCategoryDto : RestaurantCategoryCreateModel
{
    public Guid Id { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
}

public class RestaurantCategoryPageFilter
{
    public Guid MenuId { get; set; }
    public int Page { get; set; } = 1;
    public int Count { get; set; } = 20;
    public string Search { get; set; }
}
