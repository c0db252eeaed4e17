/*
 * Pairs whether a restaurant is allowed with optional compensation periods. Periods is null when
 * none are passed.
 */
namespace telmeRex.Services.Models.Customer;

public class AllowRestaurantData(bool isAllowedRestaurant, CompensationPeriodsWithRestaurants periods = null)
{
    public bool IsAllowedRestaurant { get; } = isAllowedRestaurant;
    public CompensationPeriodsWithRestaurants Periods { get; } = periods;
}
