/*
 * Restaurant-side contract for dishes. It offers a paged listing by RestaurantDishPageFilter and
 * create, read, update and delete by Guid. Create and update use separate models, and delete
 * returns a bool.
 */
using telmeRex.Models.Dish.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Helpers;

namespace telmeRex.Services.Contracts
{
    public interface IRestaurantDishService
    {
        Task<PagedList<RestaurantDishDto>> GetDishesAsync(RestaurantDishPageFilter filter);
        Task<RestaurantDishDto> CreateDishAsync(RestaurantDishCreateModel model);
        Task<RestaurantDishDto> GetDishAsync(Guid id);
        Task<RestaurantDishDto> UpdateDishAsync(Guid id, RestaurantDishUpdateModel model);
        Task<bool> DeleteDishAsync(Guid id);
    }
}
