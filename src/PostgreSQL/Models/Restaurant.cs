/*
 * Stores a restaurant with its brand, images, address, time zone, service flags, kitchens,
 * take-away settings, schedules and manager links.
 */
namespace telmeRex.PostgreSQL.Restaurant.Models;

public class Restaurant
{
    public Guid Id { get; set; }
    public Guid BrandId { get; set; }
    public Brand Brand { get; set; }
    public string Title { get; set; }
    public string Logo { get; set; }
    public string Background { get; set; }
    public string Address { get; set; }
    /// <summary>
    /// TimeZone is a system time zone id; if it is null or empty, ToRestaurantTime returns the UTC
    /// value unchanged.
    /// </summary>
    public string TimeZone { get; set; }
    public bool HasDelivery { get; set; }
    public bool HasTakeAway { get; set; }
    public bool HasDiscount { get; set; }
    public bool HasGift { get; set; }
    public string[] Kitchens { get; set; } = [];
    public bool IsActive { get; set; }
    public string Settings { get; set; }
    /// <summary>
    /// TakeAwaySettings holds only a take-away minimum order sum, as an int.
    /// </summary>
    public TakeAwaySettings TakeAwaySettings { get; set; }
    public bool IsDeleted { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public List<RestaurantSchedule> RestaurantSchedules { get; set; } = [];
    public List<ManagerRestaurant> ManagerRestaurants { get; set; } = [];
}

public class TakeAwaySettings
{
    public int TakeAwayMinOrderSum { get; set; }
}
