/*
 * Declares promo data access: filtered paging, an intersection check, creating, fetching, updating
 * and deleting.
 */
using telmeRex.Models.Promo.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Shared.Enums;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IPromoRepository
{
    Task<PagedList<RestaurantPromoDto>> GetPromosAsync(RestaurantPromoFilter filter);
    /// <summary>
    /// Takes one restaurant, an optional date range, an optional promo id and a PeriodMode that
    /// defaults to Period.
    /// </summary>
    Task<bool> HasManyIntersections(Guid restaurantId, DateTime? dateFrom, DateTime? dateTo, Guid? promoId, PeriodMode periodMode = PeriodMode.Period);
    /// <summary>
    /// Creation returns a bool, not the created Promo.
    /// </summary>
    Task<bool> CreatePromoAsync(RestaurantPromoCreateModel model);
    Task<Promo> GetPromoAsync(Guid id, bool isTracking = false);
    Task<Promo> UpdatePromoAsync(Promo promo, RestaurantPromoUpdateModel model);
    Task<bool> DeletePromoAsync(Promo promo);
}
