/*
 * Reads and writes restaurant data through RestaurantDbContext for admin and customer callers:
 * listing and lookup, soft deletion, settings changes, the organisation allow list, weekly
 * schedules, images and delivery zones. Every query over restaurants starts from the Restaurants
 * property, so soft-deleted rows stay hidden. Customer queries narrow that further through
 * AllowedRestaurants, down to active restaurants of live brands that the organisation may use.
 * Methods that change an entity only set properties and call SaveChangesAsync. They therefore
 * expect an entity tracked by this same context, such as one returned by a getter with isTracking
 * true.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using NetTopologySuite.Geometries;
using telmeRex.Models.AllowedRestaurant.Admin;
using telmeRex.Models.Restaurant.Admin;
using telmeRex.Models.Restaurant.Common;
using telmeRex.Models.Restaurant.Customer;
using telmeRex.Models.Schedule.Admin;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Extensions;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Services.Extensions;
using telmeRex.Utils;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class RestaurantRepository(RestaurantDbContext context, IOptions<ImageSettings> settings) : IRestaurantRepository
{
    private readonly RestaurantDbContext _context = context;
    private readonly ImageSettings _settings = settings.Value;

    /// <summary>
    /// Base query for every restaurant read below. It drops soft-deleted rows, so a restaurant with
    /// IsDeleted true is invisible to lookups, existence checks and listings even though the row
    /// remains.
    /// </summary>
    private IQueryable<Models.Restaurant> Restaurants => _context.Restaurants.Where(x => !x.IsDeleted);

    public async Task<PagedList<AdminRestaurantDto>> GetRestaurantsAsync(int page, int count, Guid? brandId, string search)
    {
        // Include loads Brand with each restaurant. The extra filter also hides restaurants whose
        // brand is soft-deleted, even when the restaurant itself is live.
        var query = Restaurants.AsNoTracking().Include(x => x.Brand).Where(x => !x.Brand.IsDeleted);
        if (brandId is not null)
        {
            query = query.Where(x => x.BrandId == brandId);
        }

        if (!string.IsNullOrWhiteSpace(search))
        {
            // Case-insensitive substring match through PostgreSQL ILIKE. The term is trimmed
            // first, so "  pizza " becomes the pattern %pizza%.
            query = query.Where(x => EF.Functions.ILike(x.Title, $"%{search.Trim()}%"));
        }

        // Ordering by title gives the paging a fixed order. Entities are mapped to DTOs in memory
        // after the page is fetched, and the paged query's Total is carried over unchanged.
        var restaurants = await query.OrderBy(x => x.Title).ToPagedListAsync(page, count);
        return new PagedList<AdminRestaurantDto>(
            restaurants.Items.Select(x => x.ConvertToRestaurantDto(_settings.UrlPath)).ToList(),
            restaurants.Total, page, count);
    }

    /// <summary>
    /// Returns only the ids that match live restaurants; unknown or deleted ids are simply absent
    /// from the array, and IsRestaurantsExistAsync can confirm all exist. Use isTracking true when
    /// the result goes to ChangeSettingsRestaurantsAsync, which saves edits made to these very
    /// instances.
    /// </summary>
    public Task<Models.Restaurant[]> GetRestaurantsAsync(IEnumerable<Guid> ids, bool isTracking = false)
    {
        var query = Restaurants.Include(x => x.Brand).Where(x => ids.Contains(x.Id));
        return (isTracking ? query : query.AsNoTracking()).ToArrayAsync();
    }

    /// <summary>
    /// Returns null when the id is missing or soft-deleted. Pass isTracking true before handing the
    /// entity to DeleteRestaurantAsync, the settings methods or the image updates, since they only
    /// set properties and then save.
    /// </summary>
    public Task<Models.Restaurant> GetRestaurantAsync(Guid id, bool isTracking = false)
    {
        var query = Restaurants.Include(x => x.Brand);
        return (isTracking ? query : query.AsNoTracking()).FirstOrDefaultAsync(x => x.Id == id);
    }

    public Task<bool> IsRestaurantExistAsync(Guid id) => Restaurants.AnyAsync(x => x.Id == id);

    public Task<CommonRestaurantDto> FindRestaurantDtoAsync(Guid id)
    {
        // Projects inside the query so only the listed columns are read. Returns null when the
        // restaurant is not found or is deleted, and applies no brand check.
        return Restaurants.Where(x => x.Id == id)
            .Select(x => new CommonRestaurantDto { Id = x.Id, Title = x.Title, Address = x.Address, IsActive = x.IsActive, TimeZone = x.TimeZone })
            .FirstOrDefaultAsync();
    }

    public async Task<bool> IsRestaurantsExistAsync(IEnumerable<Guid> ids)
    {
        // Duplicates are removed first because the database counts distinct rows. For example, ids
        // [a, a, b] give a length of 2, and the result is true only when both a and b are live
        // restaurants. An empty input gives 0 == 0, so it returns true.
        var distinctIds = ids.Distinct().ToArray();
        return await Restaurants.CountAsync(x => distinctIds.Contains(x.Id)) == distinctIds.Length;
    }

    public Task<bool> IsRestaurantManagerAsync(Guid restaurantId, Guid userId)
    {
        // Goes through the Manager navigation and compares the user id, not the manager id.
        return _context.ManagerRestaurants.AnyAsync(x => x.RestaurantId == restaurantId && x.Manager.UserId == userId);
    }

    public Task<PagedList<CommonRestaurantDto>> GetAvailableRestaurantsAsync(int page, int count, string searchTerm,
        Guid? managerUserId)
    {
        // Brand has no Include here; it is only used inside the filter, which EF turns into a
        // join.
        var query = Restaurants.AsNoTracking().Where(x => !x.Brand.IsDeleted);
        if (managerUserId is not null)
        {
            // With a manager user id, only restaurants linked to that user through
            // ManagerRestaurants are returned. Null means no restriction.
            query = query.Where(x => x.ManagerRestaurants.Any(m => m.Manager.UserId == managerUserId));
        }

        if (!string.IsNullOrEmpty(searchTerm))
        {
            // The untrimmed term is matched case-insensitively against either the title or the
            // address.
            query = query.Where(x => EF.Functions.ILike(x.Title, $"%{searchTerm}%")
                                     || EF.Functions.ILike(x.Address, $"%{searchTerm}%"));
        }

        // This projection leaves TimeZone unset, unlike the one in FindRestaurantDtoAsync.
        return query.OrderBy(x => x.Title)
            .Select(x => new CommonRestaurantDto { Id = x.Id, Title = x.Title, Address = x.Address, IsActive = x.IsActive })
            .ToPagedListAsync(page, count);
    }

    public async Task<Models.Restaurant> CreateRestaurantAsync(AdminRestaurantCreateModel model)
    {
        // Only these fields are set here. HasTakeAway, Kitchens and Settings are set only through
        // ChangeSettings.
        var restaurant = new Models.Restaurant
        {
            BrandId = model.BrandId,
            Title = model.Title,
            Address = model.Address,
            TimeZone = model.TimeZone,
            HasDelivery = model.HasDelivery,
            IsActive = model.IsActive,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        };
        _context.Restaurants.Add(restaurant);
        // The returned entity stays tracked by this context, so later changes to it can be saved.
        await _context.SaveChangesAsync();
        return restaurant;
    }

    public async Task<bool> DeleteRestaurantAsync(Models.Restaurant restaurant)
    {
        // Soft delete: the row stays and the Restaurants filter hides it from then on. Returns
        // false when nothing was written, for example when the entity is not tracked by this
        // context.
        restaurant.IsDeleted = true;
        restaurant.UpdatedAt = DateTime.UtcNow;
        return await _context.SaveChangesAsync() > 0;
    }

    public async Task<Models.Restaurant> ChangeSettingsRestaurantAsync(Models.Restaurant restaurant,
        AdminRestaurantSettingsModel model)
    {
        ChangeSettings(restaurant, model);
        await _context.SaveChangesAsync();
        return restaurant;
    }

    public async Task<Models.Restaurant[]> ChangeSettingsRestaurantsAsync(Models.Restaurant[] restaurants,
        AdminRestaurantsSettingsModel model)
    {
        // Every restaurant gets the same values from the model. A single SaveChangesAsync then
        // writes all of them together.
        foreach (var restaurant in restaurants)
        {
            // The bulk model is accepted by ChangeSettings, so each restaurant is updated exactly
            // as the single-restaurant method does it.
            ChangeSettings(restaurant, model);
        }

        await _context.SaveChangesAsync();
        return restaurants;
    }

    public async Task CreateAllowedRestaurantsAsync(AdminAllowedRestaurantCreateModel model)
    {
        // Reads which requested restaurants are already allowed for the organisation. The allow
        // list has the composite key (OrganisationId, RestaurantId), and adding an existing pair
        // would fail on save.
        var existed = await _context.AllowedRestaurants
            .Where(x => x.OrganisationId == model.OrganisationId && model.RestaurantsIds.Contains(x.RestaurantId))
            .Select(x => x.RestaurantId)
            .ToListAsync();
        // Only new pairs are added. With RestaurantsIds [a, b, b, c] and b already stored,
        // Distinct and Except leave a and c.
        _context.AllowedRestaurants.AddRange(model.RestaurantsIds.Distinct().Except(existed)
            .Select(x => new AllowedRestaurant { OrganisationId = model.OrganisationId, RestaurantId = x }));
        await _context.SaveChangesAsync();
    }

    public async Task<bool> DeleteAllowedRestaurantsAsync(AdminAllowedRestaurantCreateModel model)
    {
        // ExecuteDeleteAsync deletes in the database directly, without loading rows or calling
        // SaveChangesAsync, and returns the row count. False means none of the pairs existed. This
        // is a hard delete, unlike restaurants and schedules.
        return await _context.AllowedRestaurants
            .Where(x => x.OrganisationId == model.OrganisationId && model.RestaurantsIds.Contains(x.RestaurantId))
            .ExecuteDeleteAsync() > 0;
    }

    public Task<bool> IsScheduleIntersectionAsync(Guid restaurantId, DateOnly dateFrom, DateOnly? dateTo,
        TimeOnly timeFrom, TimeOnly timeTo, int[] days)
    {
        // Two schedules clash only when all three overlap. First, the date ranges must overlap; a
        // null end is open, and the checks are inclusive, so sharing one boundary day is enough.
        // Second, the times must overlap; this check is strict, so 10:00–14:00 and 14:00–18:00 do
        // not clash. Third, the schedules must share at least one day number. Soft-deleted
        // schedules are ignored.
        return _context.RestaurantSchedules.AnyAsync(x => x.RestaurantId == restaurantId && !x.IsDeleted
            && (dateTo == null || x.DateFrom <= dateTo)
            && (x.DateTo == null || x.DateTo >= dateFrom)
            && x.TimeFrom < timeTo && x.TimeTo > timeFrom
            && x.Days.Any(d => days.Contains(d)));
    }

    public async Task<RestaurantSchedule> CreateRestaurantScheduleAsync(Guid restaurantId,
        AdminRestaurantScheduleModel model)
    {
        // This method does not run the intersection check itself.
        var schedule = new RestaurantSchedule
        {
            RestaurantId = restaurantId,
            DateFrom = model.DateFrom,
            DateTo = model.DateTo,
            Days = model.Days,
            TimeFrom = model.TimeFrom,
            TimeTo = model.TimeTo
        };
        _context.RestaurantSchedules.Add(schedule);
        await _context.SaveChangesAsync();
        return schedule;
    }

    public Task<RestaurantSchedule> GetRestaurantScheduleAsync(Guid id, bool isTracking = false)
    {
        // Soft-deleted schedules are treated as missing, so null is returned for them too.
        var query = _context.RestaurantSchedules.Where(x => !x.IsDeleted);
        return (isTracking ? query : query.AsNoTracking()).FirstOrDefaultAsync(x => x.Id == id);
    }

    public async Task<bool> DeleteRestaurantScheduleAsync(RestaurantSchedule schedule)
    {
        // Soft delete, which also removes the schedule from the intersection check. The schedule
        // must be tracked for the flag to be saved.
        schedule.IsDeleted = true;
        return await _context.SaveChangesAsync() > 0;
    }

    public async Task UpdateLogoAsync(Models.Restaurant restaurant, string fileName)
    {
        // Only the file name is stored on the entity.
        restaurant.Logo = fileName;
        restaurant.UpdatedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();
    }

    public async Task UpdateBackgroundAsync(Models.Restaurant restaurant, string fileName)
    {
        restaurant.Background = fileName;
        restaurant.UpdatedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();
    }

    public async Task<RestaurantImage> CreateRestaurantImageAsync(Guid restaurantId, string fileName)
    {
        // Adds a separate image row rather than changing the restaurant, so one restaurant can
        // have several images. The restaurant id is not checked here.
        var image = new RestaurantImage { RestaurantId = restaurantId, Source = fileName };
        _context.RestaurantImages.Add(image);
        await _context.SaveChangesAsync();
        return image;
    }

    public async Task<PagedList<CustomerRestaurantDto>> GetRestaurantsAsync(CustomerRestaurantPageFilter filter,
        Guid organisationId, DateTime utcNow)
    {
        // Schedules are loaded because Fill reads them to compute IsOpen.
        var restaurants = await AllowedRestaurants(organisationId).AsNoTracking()
            .Include(x => x.RestaurantSchedules)
            .OrderBy(x => x.Title)
            .ToPagedListAsync(filter.Page, filter.Count);
        return new PagedList<CustomerRestaurantDto>(
            restaurants.Items.Select(x => Fill(new CustomerRestaurantDto(), x, utcNow)).ToList(),
            restaurants.Total, filter.Page, filter.Count);
    }

    public async Task<CustomerRestaurantDetailsDto> GetRestaurantDetailsAsync(Guid id, Point point,
        DeliveryType deliveryType, Guid organisationId, DateTime utcNow)
    {
        // Returns null when the restaurant is not visible to this organisation, under the same
        // rules as the list.
        var restaurant = await AllowedRestaurants(organisationId).AsNoTracking()
            .Include(x => x.RestaurantSchedules)
            .FirstOrDefaultAsync(x => x.Id == id);
        if (restaurant is null)
        {
            return null;
        }

        var details = Fill(new CustomerRestaurantDetailsDto(), restaurant, utcNow);
        // Delivery fields are filled only for delivery requests. They stay null when the point
        // lies in none of this restaurant's zones.
        if (deliveryType == DeliveryType.Delivery)
        {
            var zone = await GetRestaurantZoneAsync(id, point);
            details.DeliveryTime = zone?.DeliveryTime;
            details.DeliveryPrice = zone?.Price;
            details.MinOrderSum = zone?.MinOrderSum;
        }

        return details;
    }

    public Task<Zone> GetRestaurantZoneAsync(Guid restaurantId, Point point)
    {
        // A fresh point with SRID 4326 is built because the zone column is geometry(Polygon,
        // 4326), and PostGIS compares geometries only when their SRIDs match. X is longitude and Y
        // is latitude, the same order ZoneRepository uses for polygon vertices.
        var location = new Point(point.X, point.Y) { SRID = 4326 };
        // When zones overlap, the cheapest zone containing the point wins.
        return _context.Zones.AsNoTracking()
            .Where(x => x.RestaurantId == restaurantId && !x.IsDeleted && x.Coordinates.Contains(location))
            .OrderBy(x => x.Price)
            .FirstOrDefaultAsync();
    }

    public Task<bool> IsRestaurantAllowedAsync(Guid organisationId, Guid restaurantId)
    {
        // Checks the link table directly, without the active, deleted or brand conditions that
        // AllowedRestaurants applies.
        return _context.AllowedRestaurants.AnyAsync(x => x.OrganisationId == organisationId && x.RestaurantId == restaurantId);
    }

    private IQueryable<Models.Restaurant> AllowedRestaurants(Guid organisationId)
    {
        // The allow-list condition is a correlated Any subquery, so each restaurant comes back
        // once.
        return Restaurants.Where(x => x.IsActive && !x.Brand.IsDeleted
            && _context.AllowedRestaurants.Any(a => a.OrganisationId == organisationId && a.RestaurantId == x.Id));
    }

    private static T Fill<T>(T dto, Models.Restaurant restaurant, DateTime utcNow) where T : CustomerRestaurantDto
    {
        dto.Id = restaurant.Id;
        dto.Title = restaurant.Title;
        dto.Address = restaurant.Address;
        dto.HasDelivery = restaurant.HasDelivery;
        dto.HasTakeAway = restaurant.HasTakeAway;
        dto.IsOpen = restaurant.RestaurantSchedules.IsRestaurantOpenForCustomer(restaurant.ToRestaurantTime(utcNow), 0);
        return dto;
    }

    private static void ChangeSettings(Models.Restaurant restaurant, AdminRestaurantSettingsModel model)
    {
        restaurant.HasDelivery = model.HasDelivery;
        restaurant.HasTakeAway = model.HasTakeAway;
        restaurant.HasDiscount = model.HasDiscount;
        restaurant.HasGift = model.HasGift;
        restaurant.Kitchens = model.Kitchens;
        restaurant.IsActive = model.IsActive;
        restaurant.Settings = model.Settings;
        restaurant.UpdatedAt = DateTime.UtcNow;
    }
}
