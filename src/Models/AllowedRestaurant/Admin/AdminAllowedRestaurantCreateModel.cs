/*
 * Links an organisation to a set of restaurants; the id list starts empty.
 */
namespace telmeRex.Models.AllowedRestaurant.Admin;

public class AdminAllowedRestaurantCreateModel
{
    public Guid OrganisationId { get; set; }
    public IEnumerable<Guid> RestaurantsIds { get; set; } = [];
}
