/*
 * Orders restaurants by chaining sort keys. Restaurants in the nearest restaurant's city come
 * first, then search-text relevance when a search is given. The chosen sort type follows, then
 * distance, open status, compensation lock, rating and name as tie-breakers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using telmeRex.MSSQL.Dtos.Restaurants;

namespace telmeRex.Services.Restaurants;

public static class RestaurantSorter
{
    public static IEnumerable<RestaurantListDto> Sort(IEnumerable<RestaurantListDto> restaurants, string? searchText, int? sortType)
    {
        // The list is materialized once because it is read twice: once to find the city and once
        // for sorting.
        var restaurantsArray = restaurants.ToArray();
        
        // The reference city comes from the closest restaurant that has a city name; restaurants
        // with no distance are considered last.
        var cityName = restaurantsArray
            .OrderBy(r => r.Distance ?? double.MaxValue)
            .FirstOrDefault(r => r.CityName != null)?.CityName;
        
        var lowerSearchText = searchText?.Trim().ToLower();

        IOrderedEnumerable<RestaurantListDto> orderedRestaurants;
        // When no reference city is found, every key is false and later keys decide the order.
        orderedRestaurants = restaurantsArray
            .OrderByDescending(r => cityName != null && r.CityName != null && r.CityName.Contains(cityName, StringComparison.CurrentCultureIgnoreCase));
        
        if (lowerSearchText is { Length: > 0 })
        {
            orderedRestaurants = orderedRestaurants
                .ThenBy(r =>
                {
                    // An earlier match in the name ranks higher, so index 0 beats index 3. A name
                    // without the text gets int.MaxValue and ranks after all matches.
                    var nameIndex = r.Name.IndexOf(lowerSearchText, StringComparison.CurrentCultureIgnoreCase);
                    return nameIndex != -1 ? nameIndex : int.MaxValue;
                })
                .ThenByDescending(r => r.SearchWords is not null && r.SearchWords.Contains(lowerSearchText, StringComparison.CurrentCultureIgnoreCase))
                .ThenByDescending(r => r.Cuisines.Any(c => c.Name.Contains(lowerSearchText, StringComparison.CurrentCultureIgnoreCase)))
                .ThenByDescending(r => r.Tags.Any(t => t.Contains(lowerSearchText, StringComparison.CurrentCultureIgnoreCase)))
                .ThenByDescending(r => r.Address != null && r.Address.Contains(lowerSearchText, StringComparison.CurrentCultureIgnoreCase))
                .ThenByDescending(r => r.CityName != null && r.CityName.Contains(lowerSearchText, StringComparison.CurrentCultureIgnoreCase));
        }
        
        // по умолчанию - по расстоянию
        orderedRestaurants = SortByType(orderedRestaurants, sortType);
        
        return SortGlobal(orderedRestaurants, sortType);
    }
    
    /// <summary>
    /// Types 1 to 3 sort by something other than distance, so distance is added as the next
    /// tie-breaker. Open restaurants then come before closed ones, and unlocked ones before locked
    /// ones.
    /// </summary>
    private static IOrderedEnumerable<RestaurantListDto> SortGlobal(IOrderedEnumerable<RestaurantListDto> restaurants, int? sortType)
    {
        // Доп. сортировка по дистанции (расстоянию), если основная сортировка - не по расстоянию
        if (sortType is >= 1 and <= 3)
        {
            restaurants = restaurants.ThenBy(x => x.Distance ?? double.MaxValue);
        }
        
        restaurants = restaurants
            .ThenByDescending(x => x.IsOpen)
            .ThenBy(x => x.IsLockedByCompensation);
            
        // Type 3 has already sorted by rating. Values other than null and 0 to 3 get distance
        // order from SortByType but no rating key here.
        if (sortType is null or (>= 0 and <= 2))
        {
            restaurants = restaurants.ThenByDescending(x => x.Rating);
        }
        
        return restaurants
            .ThenBy(x => x.Name);
    }

    /// <summary>
    /// Any value other than 1, 2 or 3, including null, falls back to ascending distance, with
    /// unknown distances last.
    /// </summary>
    private static IOrderedEnumerable<RestaurantListDto> SortByType(IOrderedEnumerable<RestaurantListDto> orderedRestaurants, int? sortType)
    {
        return sortType switch
        {
            1 => orderedRestaurants.ThenByDescending(r => r.PublishedDateUtc),
            2 => orderedRestaurants.ThenByDescending(r => r.CountTransactionsInLastMonth),
            3 => orderedRestaurants.ThenByDescending(r => r.Rating),
            _ => orderedRestaurants.ThenBy(x => x.Distance ?? double.MaxValue),
        };
    }
}
