/*
 * Dish shapes shown to customers: the price as a whole int, categories and additions as id arrays
 * that start empty, and parameters as title and value pairs. The page filter is scoped to a
 * restaurant with an optional category, defaulting to page 1 of 20.
 */
namespace telmeRex.Models.Dish.Customer;

public class CustomerDishDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public int Price { get; set; }
    public string Image { get; set; }
    public bool IsAddition { get; set; }
    public Guid[] Categories { get; set; } = [];
    public Guid[] Additions { get; set; } = [];
    public CustomerDishParamDto[] Params { get; set; } = [];
}

public class CustomerDishParamDto
{
    public string Title { get; set; }
    public string Value { get; set; }
}

public class CustomerDishPageFilter
{
    public Guid RestaurantId { get; set; }
    public Guid? CategoryId { get; set; }
    public int Page { get; set; } = 1;
    public int Count { get; set; } = 20;
}
