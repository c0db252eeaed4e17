/*
 * Restaurant-side contract for menus: paged listing and create, read, update and delete by Guid.
 * ImportMenuAsync also builds a menu from a RestaurantMenuImport model and returns it as
 * RestaurantMenuDto.
 */
using telmeRex.Models.Menu.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Helpers;

namespace telmeRex.Services.Contracts
{
    public interface IRestaurantMenuService
    {
        Task<PagedList<RestaurantMenuDto>> GetMenusAsync(RestaurantMenuPageFilter filter);
        Task<RestaurantMenuDto> CreateMenuAsync(RestaurantMenuCreateModel model);
        Task<RestaurantMenuDto> GetMenuAsync(Guid id);
        Task<RestaurantMenuDto> UpdateMenuAsync(Guid id, RestaurantMenuUpdateModel model);
        Task<bool> DeleteMenuAsync(Guid id);
        Task<RestaurantMenuDto> ImportMenuAsync(RestaurantMenuImport model);
    }
}
