/*
 * Stores a dish with an integer price and hidden, addition and deleted flags, plus join entities
 * that tie dishes to categories and to other dishes, and titled parameter values.
 */
namespace telmeRex.PostgreSQL.Restaurant.Models;

public class Dish
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public int Price { get; set; }
    public string Image { get; set; }
    public bool IsAddition { get; set; }
    public bool IsHidden { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
    public List<DishCategory> DishCategories { get; set; } = [];
    public List<DishParam> DishParams { get; set; } = [];
    public List<DishAddition> Additions { get; set; } = [];
}

/// <summary>
/// A link keyed by dish and category ids, with no id of its own.
/// </summary>
public class DishCategory
{
    public Guid DishId { get; set; }
    public Dish Dish { get; set; }
    public Guid CategoryId { get; set; }
    public Category Category { get; set; }
}

public class DishParam
{
    public Guid Id { get; set; }
    public Guid DishId { get; set; }
    public Dish Dish { get; set; }
    public string Title { get; set; }
    public string Value { get; set; }
}

/// <summary>
/// Both ends refer to Dish, through ParentDishId and DishId, so one dish can link to other dishes.
/// </summary>
public class DishAddition
{
    public Guid ParentDishId { get; set; }
    public Dish ParentDish { get; set; }
    public Guid DishId { get; set; }
    public Dish Dish { get; set; }
}
