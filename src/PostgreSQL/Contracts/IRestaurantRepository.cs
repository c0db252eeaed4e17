/*
 * Declares restaurant data access for admins, managers and customers: listings, lookups and
 * existence checks, settings for one or many restaurants, allowed-organisation links, schedules
 * with overlap checks, logo, background and gallery images, and location-based details and zone
 * lookup.
 */
using NetTopologySuite.Geometries;
using telmeRex.Models.AllowedRestaurant.Admin;
using telmeRex.Models.Restaurant.Admin;
using telmeRex.Models.Restaurant.Common;
using telmeRex.Models.Restaurant.Customer;
using telmeRex.Models.Schedule.Admin;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IRestaurantRepository
{
    Task<PagedList<AdminRestaurantDto>> GetRestaurantsAsync(int page, int count, Guid? brandId, string search);
    /// <summary>
    /// This array overload fetches by a set of ids; isTracking defaults to false.
    /// </summary>
    Task<Models.Restaurant[]> GetRestaurantsAsync(IEnumerable<Guid> ids, bool isTracking = false);
    Task<Models.Restaurant> GetRestaurantAsync(Guid id, bool isTracking = false);
    Task<bool> IsRestaurantExistAsync(Guid id);
    Task<CommonRestaurantDto> FindRestaurantDtoAsync(Guid id);
    /// <summary>
    /// The plural check takes ids and returns one bool for the whole set.
    /// </summary>
    Task<bool> IsRestaurantsExistAsync(IEnumerable<Guid> ids);
    Task<bool> IsRestaurantManagerAsync(Guid restaurantId, Guid userId);
    /// <summary>
    /// managerUserId is optional; the other inputs are page, count and a search term.
    /// </summary>
    Task<PagedList<CommonRestaurantDto>> GetAvailableRestaurantsAsync(int page, int count, string searchTerm, Guid? managerUserId);
    Task<Models.Restaurant> CreateRestaurantAsync(AdminRestaurantCreateModel model);
    Task<bool> DeleteRestaurantAsync(Models.Restaurant restaurant);
    Task<Models.Restaurant> ChangeSettingsRestaurantAsync(Models.Restaurant restaurant, AdminRestaurantSettingsModel model);
    /// <summary>
    /// The bulk settings change takes restaurants already loaded and one model that holds both the
    /// settings and the target ids.
    /// </summary>
    Task<Models.Restaurant[]> ChangeSettingsRestaurantsAsync(Models.Restaurant[] restaurants, AdminRestaurantsSettingsModel model);
    Task CreateAllowedRestaurantsAsync(AdminAllowedRestaurantCreateModel model);
    Task<bool> DeleteAllowedRestaurantsAsync(AdminAllowedRestaurantCreateModel model);
    /// <summary>
    /// The overlap check takes the same date, time and day fields as AdminRestaurantScheduleModel,
    /// split into separate arguments.
    /// </summary>
    Task<bool> IsScheduleIntersectionAsync(Guid restaurantId, DateOnly dateFrom, DateOnly? dateTo, TimeOnly timeFrom, TimeOnly timeTo, int[] days);
    Task<RestaurantSchedule> CreateRestaurantScheduleAsync(Guid restaurantId, AdminRestaurantScheduleModel model);
    Task<RestaurantSchedule> GetRestaurantScheduleAsync(Guid id, bool isTracking = false);
    Task<bool> DeleteRestaurantScheduleAsync(RestaurantSchedule schedule);
    Task UpdateLogoAsync(Models.Restaurant restaurant, string fileName);
    Task UpdateBackgroundAsync(Models.Restaurant restaurant, string fileName);
    Task<RestaurantImage> CreateRestaurantImageAsync(Guid restaurantId, string fileName);
    /// <summary>
    /// The caller supplies the current UTC time for the customer listing, as it does for the
    /// details below.
    /// </summary>
    Task<PagedList<CustomerRestaurantDto>> GetRestaurantsAsync(CustomerRestaurantPageFilter filter, Guid organisationId, DateTime utcNow);
    /// <summary>
    /// Details take a NetTopologySuite point, an organisation id and the chosen delivery type.
    /// </summary>
    Task<CustomerRestaurantDetailsDto> GetRestaurantDetailsAsync(Guid id, Point point, DeliveryType deliveryType, Guid organisationId, DateTime utcNow);
    Task<Zone> GetRestaurantZoneAsync(Guid restaurantId, Point point);
    Task<bool> IsRestaurantAllowedAsync(Guid organisationId, Guid restaurantId);
}
