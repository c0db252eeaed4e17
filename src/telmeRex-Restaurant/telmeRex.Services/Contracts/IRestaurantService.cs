/*
 * Contract for a restaurant search by term. Paging comes from explicit page and count arguments
 * rather than a filter object.
 */
using telmeRex.Models.Restaurant.Common;
using telmeRex.PostgreSQL.Restaurant.Helpers;

namespace telmeRex.Services.Contracts
{
    public interface IRestaurantService
    {
        Task<PagedList<CommonRestaurantDto>> SearchRestaurantsAsync(int page, int count, string searchTerm);
    }
}
