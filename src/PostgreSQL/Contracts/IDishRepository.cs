/*
 * Declares dish data access: paged listings for staff and for customers, dish-category queries, a
 * schedule validity check, lookup of dish items for order positions, and dish and image create,
 * update and delete.
 */
using telmeRex.Models.Dish.Common;
using telmeRex.Models.Dish.Customer;
using telmeRex.Models.Dish.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IDishRepository
{
    Task<PagedList<RestaurantDishDto>> GetDishesAsync(int page, int count, Guid menuId, Guid? categoryId, string search);
    Task<PagedList<CustomerDishDto>> GetDishesAsync(CustomerDishPageFilter filter, Guid menuId);
    IQueryable<DishCategory> GetDishCategories(IEnumerable<Guid> ids);
    /// <summary>
    /// This overload adds a menuId argument to the same lookup by ids.
    /// </summary>
    IQueryable<DishCategory> GetDishCategories(IEnumerable<Guid> ids, Guid menuId);
    /// <summary>
    /// Takes a set of dish ids and one DateTime, and returns a single bool for the whole set.
    /// </summary>
    Task<bool> IsValidCategoriesDishesScheduleAsync(IEnumerable<Guid> dishIds, DateTime date);
    /// <summary>
    /// Takes order positions with a menu id and returns an array of items.
    /// </summary>
    Task<DishCategoryItem[]> GetDishCategoryItemAsync(OrderPosition[] positions, Guid menuId);
    Task<Dish> GetDishAsync(Guid id, bool isTracking = false, bool fullInfo = false);
    Task<Dish> CreateDishAsync(RestaurantDishCreateModel model);
    Task<Dish> UpdateDishAsync(Dish dish, RestaurantDishUpdateModel model);
    Task<bool> DeleteDishAsync(Dish dish);
    Task SaveDishImageAsync(Dish dish, string fileName);
    Task<bool> DeleteDishImageAsync(Dish dish);
}
