/*
 * Declares menu data access: paged listing, creating, fetching, updating, deleting, importing and
 * finding a restaurant's active menu id.
 */
using telmeRex.Models.Menu.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IMenuRepository
{
    Task<PagedList<RestaurantMenuDto>> GetMenusAsync(RestaurantMenuPageFilter filter);
    Task<Menu> CreateMenuAsync(RestaurantMenuCreateModel model);
    Task<Menu> GetMenuAsync(Guid id, bool asNoTracking = false);
    Task<Menu> UpdateMenuAsync(Menu menu, RestaurantMenuUpdateModel model);
    Task<bool> DeleteMenuAsync(Menu menu);
    /// <summary>
    /// Import takes a list of items and a restaurant id, and returns one Menu.
    /// </summary>
    Task<Menu> ImportMenuAsync(List<RestaurantMenuImportItem> items, Guid restaurantId);
    Task<Guid> GetActiveMenuIdAsync(Guid restaurantId);
}
