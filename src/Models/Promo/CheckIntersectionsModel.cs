/*
 * Carries the restaurant ids and optional date bounds for a promo intersection check.
 */
namespace telmeRex.Models.Promo;

public class CheckIntersectionsModel
{
    public List<Guid> RestaurantIds { get; set; }
    public DateTime? From { get; set; }
    public DateTime? To { get; set; }
}
