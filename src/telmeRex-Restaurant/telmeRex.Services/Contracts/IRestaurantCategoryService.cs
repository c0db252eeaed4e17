/*
 * Restaurant-side contract for categories. It offers a paged listing by
 * RestaurantCategoryPageFilter and create, read, update and delete by Guid. Create and update use
 * separate models, and delete returns a bool.
 */
using telmeRex.Models.Category.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Helpers;

namespace telmeRex.Services.Contracts
{
    public interface IRestaurantCategoryService
    {
        Task<PagedList<RestaurantCategoryDto>> GetCategoriesAsync(RestaurantCategoryPageFilter filter);
        Task<RestaurantCategoryDto> CreateCategoryAsync(RestaurantCategoryCreateModel model);
        Task<RestaurantCategoryDto> GetCategoryAsync(Guid id);
        Task<RestaurantCategoryDto> UpdateCategoryAsync(Guid id, RestaurantCategoryUpdateModel model);
        Task<bool> DeleteCategoryAsync(Guid id);
    }
}
