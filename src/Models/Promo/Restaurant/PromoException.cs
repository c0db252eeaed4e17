/*
 * Pairs a restaurant id and title with an error code string.
 */
namespace telmeRex.Models.Promo.Restaurant;

public class PromoException
{
    public Guid RestaurantId { get; set; }
    public string RestaurantTitle { get; set; }
    public string ErrorCode { get; set; }
}
