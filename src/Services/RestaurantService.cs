/*
 * Searches restaurants for the current user. The search term is normalised first. Then the
 * repository is asked for one page of available restaurants, scoped to the caller's guid unless
 * the caller is in role "A".
 */
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.Services.Contracts;
using System;
using System.Threading.Tasks;
using telmeRex.Models.Restaurant.Common;

namespace telmeRex.Services;

public class RestaurantService : IRestaurantService
{
    private readonly IRestaurantRepository _restaurantRepository;
    
    private readonly IUserAccessor _userAccessor;

    public RestaurantService(IRestaurantRepository restaurantRepository, IUserAccessor userAccessor)
    {
        _restaurantRepository = restaurantRepository;
        _userAccessor = userAccessor;
    }

    /// <summary>
    /// Поиск ресторанов
    /// </summary>
    public Task<PagedList<CommonRestaurantDto>> SearchRestaurantsAsync(int page, int count, string searchTerm)
    {
        // A null term becomes empty and surrounding spaces are cut, so "  pizza " is searched as
        // "pizza".
        searchTerm = searchTerm?.Trim() ?? string.Empty;
        
        // Callers in role "A" pass null instead of a guid, and all other callers pass their own
        // guid; page and count are passed through unchecked.
        return _restaurantRepository.GetAvailableRestaurantsAsync(page, count, searchTerm, _userAccessor.IsInRole("A") ? null : _userAccessor.GetUserGuid());
    }
}
