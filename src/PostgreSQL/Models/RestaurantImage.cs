/*
 * Stores an extra restaurant image as a source string tied to a restaurant.
 */
namespace telmeRex.PostgreSQL.Restaurant.Models;

public class RestaurantImage
{
    public Guid Id { get; set; }
    public Guid RestaurantId { get; set; }
    public Restaurant Restaurant { get; set; }
    public string Source { get; set; }
}
