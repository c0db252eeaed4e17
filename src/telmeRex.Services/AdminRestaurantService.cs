/*
 * Admin operations on restaurants, their allowed-restaurant links and their schedules. Each method
 * checks the restaurant or brand repository for existence, brand state or schedule overlap, and
 * throws a not-found or validation exception before any write. The repository then makes the
 * change. Conversions that build AdminRestaurantDto receive the image UrlPath, read from the
 * injected ImageSettings through _settings.Value at call time. Deleting a restaurant or a schedule
 * returns false for an unknown id instead of throwing.
 */
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.Models.AllowedRestaurant.Admin;
using telmeRex.Models.Common;
using telmeRex.Models.Restaurant.Admin;
using telmeRex.Models.Schedule.Admin;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using telmeRex.Services.Contracts;
using telmeRex.Services.Extensions;
using telmeRex.Utils;

namespace telmeRex.Services;

public class AdminRestaurantService(
    ILogger<AdminRestaurantService> logger,
    IRestaurantRepository restaurantRepository,
    IBrandRepository brandRepo,
    IOptions<ImageSettings> settings) : IAdminRestaurantService
{
    private readonly ILogger<AdminRestaurantService> _logger = logger;
    private readonly IRestaurantRepository _restaurantRepository = restaurantRepository;
    private readonly IBrandRepository _brandRepo = brandRepo;
    private readonly IOptions<ImageSettings> _settings = settings;

    public async Task<PagedList<AdminRestaurantDto>> GetRestaurantsAsync(AdminRestaurantPageFilter filter)
    {
        // The brand filter is checked only when present; without it the repository lists
        // restaurants across all brands it returns.
        if (filter.BrandId is not null && !await _brandRepo.IsBrandExistAsync((Guid)filter.BrandId))
        {
            throw new ResultNullParameterException("Brand not found", "0007");
        }

        return await _restaurantRepository.GetRestaurantsAsync(filter.Page, filter.Count, filter.BrandId, filter.Search);
    }

    public async Task<AdminRestaurantDto> GetRestaurantAsync(Guid id)
    {
        // A restaurant whose brand has IsDeleted set is reported as a missing brand instead of
        // being returned.
        var restaurant = await _restaurantRepository.GetRestaurantAsync(id);
        if (restaurant is null)
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        if (restaurant.Brand.IsDeleted)
        {
            throw new ResultNullParameterException("Brand not found", "0007");
        }

        return restaurant.ConvertToRestaurantDto(_settings.Value.UrlPath);
    }

    public async Task<AdminRestaurantCreateDto> CreateRestaurantAsync(AdminRestaurantCreateModel model)
    {
        // Only the brand is checked here. The create DTO is built without the image UrlPath that
        // the other restaurant conversions use.
        if (!await _brandRepo.IsBrandExistAsync(model.BrandId))
        {
            throw new ResultNullParameterException("Brand not found", "0007");
        }

        var dbRestaurant = await _restaurantRepository.CreateRestaurantAsync(model);
        return dbRestaurant.ConvertToRestaurantCreateDto();
    }

    public async Task<bool> DeleteRestaurantAsync(Guid id)
    {
        var restaurant = await _restaurantRepository.GetRestaurantAsync(id, true);
        if (restaurant is null)
        {
            return false;
        }

        return await _restaurantRepository.DeleteRestaurantAsync(restaurant);
    }

    public async Task<AdminRestaurantDto> ChangeSettingsRestaurantAsync(Guid id, AdminRestaurantSettingsModel model)
    {
        // The settings change is mapped with the image UrlPath like GetRestaurantAsync, but
        // without the deleted-brand check made there.
        var restaurant = await _restaurantRepository.GetRestaurantAsync(id, true);
        if (restaurant is null)
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        var updatedRestaurant = await _restaurantRepository.ChangeSettingsRestaurantAsync(restaurant, model);
        return updatedRestaurant.ConvertToRestaurantDto(_settings.Value.UrlPath);
    }

    public async Task CreateAllowedRestaurantsAsync(AdminAllowedRestaurantCreateModel model)
    {
        // The whole set of RestaurantsIds is checked in one call, so a failure stops the request
        // before any link is created.
        var isRestaurantsExist = await _restaurantRepository.IsRestaurantsExistAsync(model.RestaurantsIds);
        if (!isRestaurantsExist)
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        await _restaurantRepository.CreateAllowedRestaurantsAsync(model);
    }

    public async Task DeleteAllowedRestaurantsAsync(AdminAllowedRestaurantCreateModel model)
    {
        var isRestaurantsExist = await _restaurantRepository.IsRestaurantsExistAsync(model.RestaurantsIds);
        if (!isRestaurantsExist)
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        // Restaurants are confirmed to exist first, so a false result here is reported as a
        // missing allowed-restaurant link rather than a missing restaurant.
        var isSuccess = await _restaurantRepository.DeleteAllowedRestaurantsAsync(model);
        if (!isSuccess)
        {
            throw new ResultNullParameterException("AllowedRestaurant not found",
                "0019");
        }
    }

    public async Task<IEnumerable<AdminRestaurantDto>> ChangeSettingsRestaurantsAsync(AdminRestaurantsSettingsModel model)
    {
        // Completeness is judged by comparing counts. For example, three ids requested and two
        // restaurants loaded throws a not-found exception, and nothing is updated.
        var restaurants = await _restaurantRepository.GetRestaurantsAsync(model.RestaurantIds, true);
        if (model.RestaurantIds.Count() != restaurants.Length)
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        var updatedRestaurants = await _restaurantRepository.ChangeSettingsRestaurantsAsync(restaurants, model);
        // Select is lazy, so the DTOs are built, and _settings.Value is read, only when the caller
        // enumerates the result.
        return updatedRestaurants.Select(x => x.ConvertToRestaurantDto(_settings.Value.UrlPath));
    }

    public async Task<AdminRestaurantScheduleDto> CreateRestaurantScheduleAsync(Guid restaurantId,
        AdminRestaurantScheduleModel model)
    {
        if (!await _restaurantRepository.IsRestaurantExistAsync(restaurantId))
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        // The overlap test receives the date range, the time range and the days, and runs only
        // after the restaurant is confirmed. Any overlap fails with a validation exception before
        // the schedule is created.
        if (await _restaurantRepository.IsScheduleIntersectionAsync(restaurantId, model.DateFrom, model.DateTo,
            model.TimeFrom, model.TimeTo, model.Days))
        {
            throw new ValidationParameterException("Restaurant has intersection schedule",
                "0076");
        }

        var scheduleDbo = await _restaurantRepository.CreateRestaurantScheduleAsync(restaurantId, model);
        return scheduleDbo.ConvertToScheduleDto();
    }

    public async Task<bool> DeleteRestaurantScheduleAsync(Guid id)
    {
        // A missing schedule returns false, in the same way as deleting a restaurant.
        var restaurantScheduleDbo = await _restaurantRepository.GetRestaurantScheduleAsync(id, true);
        if (restaurantScheduleDbo is null)
        {
            return false;
        }

        return await _restaurantRepository.DeleteRestaurantScheduleAsync(restaurantScheduleDbo);
    }
}
