/*
 * Restaurant-side promo contract. CreatePromosAsync returns a list of PromoException rather than a
 * promo DTO, while update returns RestaurantPromoDto and delete returns a bool.
 */
using telmeRex.Models.Promo.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Helpers;

namespace telmeRex.Services.Contracts
{
    public interface IRestaurantPromoService
    {
        Task<PagedList<RestaurantPromoDto>> GetPromosAsync(RestaurantPromoFilter filter);
        Task<List<PromoException>> CreatePromosAsync(RestaurantPromoCreateModel model);
        Task<RestaurantPromoDto> UpdatePromoAsync(Guid id, RestaurantPromoUpdateModel model);
        Task<bool> DeletePromoAsync(Guid id);
    }
}
