/*
 * A dish's deleted and hidden flags with the categories it belongs to.
 */
namespace telmeRex.Models.Dish.Common;

public class DishCategoryItem
{
    public Guid DishId { get; set; }
    public bool IsDeleted { get; set; }
    public bool IsHidden { get; set; }
    public PostgreSQL.Restaurant.Models.Category[] Categories { get; set; } = [];
}
