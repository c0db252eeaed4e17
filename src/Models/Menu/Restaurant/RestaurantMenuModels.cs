/*
 * Menu models for restaurant editing. The DTO nests a short restaurant summary; the update fields
 * carry an active flag and a validity range whose end may be null, and create adds the restaurant
 * id. Import takes a CSV upload for one restaurant.
 */
using Microsoft.AspNetCore.Http;

namespace telmeRex.Models.Menu.Restaurant;

public class RestaurantMenuDto
{
    public Guid Id { get; set; }
    public RestaurantRestMenuDto Restaurant { get; set; }
    public string Title { get; set; }
    public bool IsActive { get; set; }
    public DateTime DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
}

public class RestaurantRestMenuDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Address { get; set; }
}

public class RestaurantMenuUpdateModel
{
    public string Title { get; set; }
    public bool IsActive { get; set; }
    public DateTime DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
}

public class RestaurantMenuCreateModel : RestaurantMenuUpdateModel
{
    public Guid RestaurantId { get; set; }
}

public class RestaurantMenuPageFilter
{
    public Guid RestaurantId { get; set; }
    public int Page { get; set; } = 1;
    public int Count { get; set; } = 20;
}

public class RestaurantMenuImport
{
    public Guid RestaurantId { get; set; }
    public IFormFile Csv { get; set; }
}

/// <summary>
/// One import row: dish code, title, category name, structure text, a whole-number price, an image
/// and string pairs for dish parameters, which start empty.
/// </summary>
public class RestaurantMenuImportItem
{
    public DateTime DateFrom { get; set; }
    public string DishCode { get; set; }
    public string DishTitle { get; set; }
    public string Category { get; set; }
    public string DishStructure { get; set; }
    public int DishPrice { get; set; }
    public string DishImage { get; set; }
    public List<Tuple<string, string>> DishParams { get; set; } = [];
}
