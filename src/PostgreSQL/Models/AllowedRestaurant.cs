/*
 * Links an organisation id to a restaurant id and its navigation.
 */
namespace telmeRex.PostgreSQL.Restaurant.Models;

public class AllowedRestaurant
{
    public Guid OrganisationId { get; set; }
    public Guid RestaurantId { get; set; }
    public Restaurant Restaurant { get; set; }
}
