/*
 * Defines the admin-side restaurant shapes: a full read DTO with brand, images and feature flags,
 * a creation DTO and its input model, a paged search filter, settings inputs for one or many
 * restaurants, and three single-file upload inputs.
 */
using Microsoft.AspNetCore.Http;
using telmeRex.Models.Restaurant.Common;

namespace telmeRex.Models.Restaurant.Admin;

public class AdminRestaurantDto
{
    public Guid Id { get; set; }
    public CommonRestaurantBrandDto Brand { get; set; }
    public string Title { get; set; }
    public string Logo { get; set; }
    public string Background { get; set; }
    public string Address { get; set; }
    public bool HasDelivery { get; set; }
    public bool HasTakeAway { get; set; }
    public bool HasDiscount { get; set; }
    public bool HasGift { get; set; }
    public string[] Kitchens { get; set; }
    public bool IsActive { get; set; }
    public string Settings { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

/// <summary>
/// The creation DTO returns the new id and timestamps; unlike the input model, it carries no
/// TimeZone.
/// </summary>
public class AdminRestaurantCreateDto
{
    public Guid Id { get; set; }
    public Guid BrandId { get; set; }
    public string Title { get; set; }
    public string Address { get; set; }
    public bool HasDelivery { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public class AdminRestaurantCreateModel
{
    public Guid BrandId { get; set; }
    public string Title { get; set; }
    public string Address { get; set; }
    public string TimeZone { get; set; }
    public bool HasDelivery { get; set; }
    public bool IsActive { get; set; }
}

public class AdminRestaurantPageFilter
{
    /// <summary>
    /// Page starts at 1 and Count at 20 when the request leaves them out.
    /// </summary>
    public int Page { get; set; } = 1;
    public int Count { get; set; } = 20;
    public Guid? BrandId { get; set; }
    public string Search { get; set; }
}

public class AdminRestaurantSettingsModel
{
    public bool HasDelivery { get; set; }
    public bool HasTakeAway { get; set; }
    public bool HasDiscount { get; set; }
    public bool HasGift { get; set; }
    /// <summary>
    /// Kitchens starts as an empty array, so a model built without kitchens holds none instead of
    /// null.
    /// </summary>
    public string[] Kitchens { get; set; } = [];
    public bool IsActive { get; set; }
    public string Settings { get; set; }
}

/// <summary>
/// Adds a list of target restaurant ids, empty by default, to the same settings fields.
/// </summary>
public class AdminRestaurantsSettingsModel : AdminRestaurantSettingsModel
{
    public IEnumerable<Guid> RestaurantIds { get; set; } = [];
}

/// <summary>
/// Wraps one uploaded form file; the background and image models below have exactly the same shape.
/// </summary>
public class AdminRestaurantLogoModel
{
    public IFormFile File { get; set; }
}

public class AdminRestaurantBackgroundModel
{
    public IFormFile File { get; set; }
}

public class AdminRestaurantImageModel
{
    public IFormFile File { get; set; }
}
