/*
 * Dish models for restaurant editing build on each other by inheritance: update fields first,
 * create adds the menu id, and the DTO adds the id, image, parameter ids, timestamps and a deleted
 * flag. Images are not part of create or update and travel as an uploaded file in
 * RestaurantDishImageModel. The page filter is scoped to a menu with an optional category and
 * search text.
 */
using Microsoft.AspNetCore.Http;

namespace telmeRex.Models.Dish.Restaurant;

public class RestaurantDishUpdateModel
{
    public string Title { get; set; }
    public string Description { get; set; }
    public int Price { get; set; }
    public bool IsAddition { get; set; }
    public bool IsHidden { get; set; }
    public Guid[] Categories { get; set; } = [];
    public Guid[] Additions { get; set; } = [];
}

public class RestaurantDishCreateModel : RestaurantDishUpdateModel
{
    public Guid MenuId { get; set; }
}

public class RestaurantDishDto : RestaurantDishCreateModel
{
    public Guid Id { get; set; }
    public string Image { get; set; }
    public Guid[] Params { get; set; } = [];
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
}

public class RestaurantDishPageFilter
{
    public Guid MenuId { get; set; }
    public Guid? CategoryId { get; set; }
    public int Page { get; set; } = 1;
    public int Count { get; set; } = 20;
    public string Search { get; set; }
}

public class RestaurantDishImageModel
{
    public IFormFile File { get; set; }
}
