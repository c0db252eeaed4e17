/*
 * Declares category data access: paged listings for restaurant staff and for customers, a query by
 * ids, an existence check, fetching, creating, updating and deleting.
 */
using telmeRex.Models.Category.Customer;
using telmeRex.Models.Category.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface ICategoryRepository
{
    Task<PagedList<RestaurantCategoryDto>> GetCategoriesAsync(int page, int count, Guid menuId, string search);
    /// <summary>
    /// The customer overload takes a time zone id string alongside the filter and the menu id.
    /// </summary>
    Task<PagedList<CustomerCategoryDto>> GetCategoriesAsync(CustomerCategoryPageFilter filter, Guid menuId, string timeZone);
    /// <summary>
    /// Returns an IQueryable, not a Task, so the caller composes and runs the query.
    /// </summary>
    IQueryable<Category> GetCategories(IEnumerable<Guid> ids);
    Task<bool> IsCategoryExistAsync(Guid id);
    /// <summary>
    /// This flag is asNoTracking, the reverse sense of the isTracking flags elsewhere; both default
    /// to false.
    /// </summary>
    Task<Category> GetCategoryAsync(Guid id, bool asNoTracking = false);
    Task<Category> CreateCategoryAsync(RestaurantCategoryCreateModel model);
    Task<Category> UpdateCategoryAsync(Category category, RestaurantCategoryUpdateModel model);
    Task<bool> DeleteCategoryAsync(Category category);
}
