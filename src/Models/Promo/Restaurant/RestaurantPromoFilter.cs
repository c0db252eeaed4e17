/*
 * Filters promo listings by restaurants, date range, user and actuality. Paging is on by default,
 * with page 1 and 20 items per page.
 */
namespace telmeRex.Models.Promo.Restaurant;

public class RestaurantPromoFilter
{
    public int Page { get; set; } = 1;
    public int Count { get; set; } = 20;
    public bool UsePagination { get; set; } = true;
    public List<Guid> RestaurantIds { get; set; }
    public DateTime? From { get; set; }
    public DateTime? To { get; set; }
    public Guid? UserId { get; set; }
    public bool IsActual { get; set; }
}
