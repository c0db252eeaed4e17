/*
 * Gives a minimal view of a restaurant (title, address, active flag and time zone id) and a brand
 * reduced to its id and title.
 */
namespace telmeRex.Models.Restaurant.Common;

public class CommonRestaurantDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Address { get; set; }
    public bool IsActive { get; set; }
    public string TimeZone { get; set; }
}

public class CommonRestaurantBrandDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
}
