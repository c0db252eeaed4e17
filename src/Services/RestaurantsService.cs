/*
 * Serves restaurant data to a signed-in user: paged and unpaged restaurant lists,
 * single-restaurant views, lookup lists (types, offers, cuisines), newly published restaurants and
 * the cities that have restaurants. Most user-facing methods first load the staff record by user
 * name and derive the staff's local time and multi-compensation periods, which decide whether
 * restaurants are marked IsLockedByCompensation. Two entries live in the shared memory cache: the
 * city list under a constant key, and the V3 restaurant list under a per-user key. Their on/off
 * switches and lifetimes are read from the options monitor on every call, so setting changes apply
 * without a restart. In the V3 list, filtering, distance calculation and sorting run in memory on
 * every call over the cached or freshly loaded data.
 */
using System.Collections;
using System.Security.Authentication;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using telmeRex.Services.Models.Filters;
using telmeRex.Services.Restaurants;
using telmeRex.Utils.GeoLocation;

namespace telmeRex.Services;

public class RestaurantsService : Service
{
    private readonly Contracts.ICustomerService _customerService;
    private readonly MSSQL.Interfaces.IStaffRepository _staffRepository;
    private readonly MSSQL.Interfaces.ICateringPointCoreRepository _cateringPointRepository;
    private readonly MSSQL.Interfaces.IDayOffCalendarRepository _dayOffCalendarRepository;
    /// <summary>
    /// Read through CurrentValue at each use, so the latest cache settings apply to the next call.
    /// </summary>
    private readonly IOptionsMonitor<Models.Restaurants.RestaurantServiceSettings> _settings;
    /// <summary>
    /// Shared by SelectCitiesOfRestaurantsAsync and GetRestaurantsListV3Async, which use different
    /// keys.
    /// </summary>
    private readonly IMemoryCache _cache;
    
    public RestaurantsService(
        Models.IServiceSettings serviceSettings,
        Contracts.ICustomerService customerService,
        MSSQL.Interfaces.IStaffRepository staffRepository,
        MSSQL.Interfaces.ICateringPointCoreRepository cateringPointRepository,
        MSSQL.Interfaces.IDayOffCalendarRepository dayOffCalendarRepository,
        IOptionsMonitor<Models.Restaurants.RestaurantServiceSettings> settings,
        IMemoryCache cache)
        : base(serviceSettings)
    {
        _customerService = customerService;
        _staffRepository = staffRepository;
        _cateringPointRepository = cateringPointRepository;
        _dayOffCalendarRepository = dayOffCalendarRepository;
        _settings = settings;
        _cache = cache;
    }

    /// <summary>
    /// Paging, filtering and sorting all happen in the repository, which also reports the unpaged
    /// total through its out parameter. A null qrPayment or cardPayment is passed on as false.
    /// </summary>
    public async Task<Models.Restaurants.RestaurantsListModel> GetRestaurantsListAsync(string userName, int page = 1, int limit = 50, string? name = null, int? sortType = 0,
        double? latitude = null, double? longitude = null, bool? loyalty = null, bool? menuDiscount = null,
        bool? hasSpecialOffers = null, bool? lunchNow = null, bool? gifts = null, IEnumerable<int>? cuisineTypes = null,
        bool? isReadyToConnect = null, bool? qrPayment = false, bool? cardPayment = false)
    {
        var restaurants = _cateringPointRepository.GetRestaurantsList(userName, page, limit, name, sortType,
            latitude, longitude,  loyalty, menuDiscount, hasSpecialOffers, lunchNow, gifts, cuisineTypes, 
            isReadyToConnect, qrPayment ?? false, cardPayment ?? false, out var totalCount);

        var staff = _staffRepository.GetStaffByUserName(userName, trackChanges: true);
        
        // One local-time snapshot serves the day-off lookup, each item's model and the
        // compensation check, so they all agree on the same moment.
        var staffLocalTime = staff.ToLocal(DateTime.UtcNow);
        var isDayOff = _dayOffCalendarRepository.IsDayOff(staffLocalTime);

        // Compensation periods exist only for multi-compensation staff; otherwise every item model
        // receives null.
        var periods = staff.IsMultiCompensation
            ? new Models.Customer.CompensationPeriodsWithRestaurants(await _staffRepository.GetCompensationRulesAsync(staff.Id, DateTime.UtcNow))
            : null;

        var model = new Models.Restaurants.RestaurantsListModel
        {
            Total = totalCount,
            Page = page,
            ChargeOnWeekends = staff.СhargeOnWeekends,
            IsMultiCompensationActive = staff.IsMultiCompensation,
            Items = restaurants.Select(cp => new Models.Restaurants.RestaurantListModel(cp, ServiceSettings.WebsiteDomain, periods, staffLocalTime)).ToList()
        };

        // The null-forgiving operator holds because periods is non-null whenever
        // IsMultiCompensation is true. CheckPoints flags items through the callback, and an empty
        // page skips the check.
        if (staff.IsMultiCompensation &&  model.Items.Any())
        {
            periods!.CheckPoints(model.Items,
                staff.СhargeOnWeekends,
                staffLocalTime,
                isDayOff,
                r =>r.IsLockedByCompensation = true);
        }

        return model;
    }

    public void SaveRating(string userName, int cateringPointId, short rating)
    {
        // Accepts 1 to 5 inclusive; for example, 0 or 6 throws before anything reaches the
        // repository.
        if (rating is < 1 or > 5)
            throw new ArgumentException("Rating can't be lesser than 1 and greater than 5");

        _cateringPointRepository.SaveRating(userName, cateringPointId, rating);
    }

    /// <summary>
    /// Returns a non-generic IList backed by an array of Id-to-Name pairs.
    /// </summary>
    public IList GetRestaurantsTypes()
    {
        var dbModels = _cateringPointRepository.GetTypes();
        return dbModels.Select(cpt => new KeyValuePair<int, string>(cpt.Id, cpt.Name)).ToArray();
    }
    
    public IList GetSpecialOffersTypes()
    {
        var dbModels = _cateringPointRepository.GetSpecialOffersTypes();
        return dbModels.Select(cpt => new KeyValuePair<int, string>(cpt.Id, cpt.Name)).ToArray();
    }
    
    /// <summary>
    /// Builds each icon URL from the site domain and the cuisine id, e.g. id 3 gives
    /// {domain}/images/cuisines/3.svg.
    /// </summary>
    public IList GetCuisines()
    {
        var dbModels = _cateringPointRepository.GetCuisines();
        return dbModels.Select(cpt => new MSSQL.Dtos.Restaurants.CuisineModel
        {
            Id = cpt.Id,
            Name = cpt.Name,
            Icon = $"{ServiceSettings.WebsiteDomain}/images/cuisines/{cpt.Id}.svg"
        }).ToArray();
    }

    public IEnumerable<Models.Restaurants.NewRestaurantModel> GetNewRestaurantsForUser(string userName, DateTime fromUtc, int minimum)
    {
        var user = _staffRepository.GetStaffByUserName(userName, trackChanges: true);
        if (user == null)
        {
            throw new Utils.UserNullParameterException("User was not found");
        }

        // Allowed entries with DeletedUtc set are treated as removed and ignored.
        var allowedClientRestaurants = user.Client.AllowedCateringPointClients.Where(cp => !cp.DeletedUtc.HasValue).ToArray();
        // Keys are the product ids of the allowed-restaurant groups. A product id that has no key
        // here is not restricted by restaurant (see FilterByGroupProductId).
        var allowedRestaurantsByProductGroupId = allowedClientRestaurants
            .GroupBy(x => x.AllowedRestaurantsGroup.ProductId)
            .ToDictionary(x => x.Key, x => x.ToArray());
        var allowedProductIds = GetAllowedProducts(user);
        
        // The repository narrows by publish time, the client's city, allowed product types and
        // minimum. The group restriction is applied afterwards in memory. The returned sequence is
        // lazy, so the projection below runs when the caller enumerates it.
        var cateringPointProducts = _cateringPointRepository.GetNewRestaurants(fromUtc, user.Client.CityId, allowedProductIds, minimum).Where(cpp => FilterByGroupProductId(cpp, allowedRestaurantsByProductGroupId));
        return cateringPointProducts.Select(n => new Models.Restaurants.NewRestaurantModel
        {
            Id = n.CateringPointId, 
            Name = n.CateringPoint.Name, 
            Address = n.CateringPoint.Address, 
            DateTimeUtc = DateTime.SpecifyKind(n.CateringPoint.PublishedDateUtc.Value, DateTimeKind.Utc).ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
            Type = n.ProductTypeId,
            Logo = n.CateringPoint.LogoId == null 
                ? ServiceSettings.WebsiteDomain + "/images/default_restaurant_logo_v2.png" 
                : $"{ServiceSettings.WebsiteDomain}/Image/CPLogo?cateringPointId={n.CateringPoint.Id}",
            Cuisines = n.CateringPoint.CateringPoint_Cuisine.Select(c => c.Cuisine.Name),
            MinOrderTime = n.ProductTypeId switch
            {
                2 => n.CateringPoint.GeoRegions.Where(g => !g.IsDeleted).DefaultIfEmpty(null).Min(g => g?.OrderCommitMinutes),
                8 => n.CateringPoint.CateringPoint_TakeAway.OrderCommitMinutes,
                _ => null
            },
            MinOrderSum = n.ProductTypeId == 2 
                ? n.CateringPoint.GeoRegions.Where(g => !g.IsDeleted).DefaultIfEmpty(null).Min(g => g?.MinSum) 
                : null
        });
    }

    public Models.Restaurants.RestaurantInfoModel GetRestaurantInfo(int id)
    {
        // An unknown id throws. The legal fields stay null when the point has no client.
        var dbModel = _cateringPointRepository.GetCateringPointById(id) ?? throw new Utils.ResultNullParameterException($"Restaurant <{id}> was not found");
        
        return new Models.Restaurants.RestaurantInfoModel
        {
            RestaurantId = dbModel.Id,
            RestaurantName = dbModel.Name,
            RestaurantAddress = dbModel.Address,
            LegalEntity = dbModel.Client?.LegalEntity,
            Inn = dbModel.Client?.INN,
            Ogrn = dbModel.Client?.OGRN
        };
    }

    public async Task<Models.Restaurants.RestaurantModel> GetRestaurantModelAsync(int id, string userName)
    {
        // The restaurant's existence is checked before access, so an unknown id reports not found
        // rather than access denied.
        var cateringPoint = _cateringPointRepository.GetRestaurantListResult(id) 
             ?? throw new Utils.ResultNullParameterException($"Restaurant <{id}> was not found");
        
        var staff = _staffRepository.GetStaffByUserName(userName, trackChanges: true);
        
        // Access is decided by the customer service from the staff's client; a denial surfaces as
        // AuthenticationException.
        if (!_customerService.CheckAllowedCateringPointClients(id, staff))
            throw new AuthenticationException("Access denied");
        
        var compensationPeriods = staff.IsMultiCompensation
            ? new Models.Customer.CompensationPeriodsWithRestaurants(await _staffRepository.GetCompensationRulesAsync(staff.Id, DateTime.UtcNow)) 
            : null;
        
        return new Models.Restaurants.RestaurantModel(
            cateringPoint,
            ServiceSettings.WebsiteDomain,
            staff.СhargeOnWeekends,
            staff.IsMultiCompensation,
            compensationPeriods);
    }

    public async Task<MSSQL.Dtos.Restaurants.RestaurantDetails> GetRestaurantDetailsAsync(int restaurantId, string userName)
    {
        var staff = _staffRepository.GetStaffByUserName(userName, trackChanges: true);
        if (staff is null)
        {
            // The second argument "1" is passed as is with the not-found error.
            throw new Utils.StaffNullParameterException("Staff for user " + userName + " not found", "1");
        }
        
        var staffLocalTime = staff.ToLocal(DateTime.UtcNow);
        
        // Non-multi-compensation staff get an empty array, so the repository always receives a
        // non-null period collection.
        var timePeriods = staff.IsMultiCompensation
            ? new Models.Customer.CompensationPeriodsWithRestaurants(await _staffRepository.GetCompensationRulesAsync(staff.Id, DateTime.UtcNow))
            .GetTimePeriods(restaurantId)
            : Array.Empty<MSSQL.Dtos.Restaurants.PeriodModel>();
        
        var dto = await _cateringPointRepository.GetRestaurantDetailsAsync(
                restaurantId,
                ServiceSettings.WebsiteDomain,
                staffLocalTime,
                staff.СhargeOnWeekends,
                staff.IsMultiCompensation,
                timePeriods);
        
        // The missing-restaurant check comes before the access check, as in
        // GetRestaurantModelAsync.
        if (dto is null)
        {
            throw new Utils.ResultNullParameterException($"Restaurant <{restaurantId}> was not found");
        }

        if (!_customerService.CheckAllowedCateringPointClients(restaurantId, staff))
            throw new AuthenticationException("Access denied");

        return dto;
    }

    /// <summary>
    /// Maps client permission flags to product type ids, one per flag, in a fixed order. For
    /// example, a client allowing only QR payment and take-away yields [9, 8]. A client with no
    /// flags yields an empty list.
    /// </summary>
    private List<short> GetAllowedProducts(MSSQL.Models.Staff staff)
    {
        List<short> allowedProducts = [];
        if (staff.Client.IsCardTelmeRexAllow)
        {
            allowedProducts.Add(0);
        }
        if (staff.Client.IsQRPaymentAllow)
        {
            allowedProducts.Add(9);
        }
        if (staff.Client.AllowJoinDelivery)
        {
            allowedProducts.Add(2); // Доставка
        }
        if (staff.Client.IsTakeAwayAllow)
        {
            allowedProducts.Add(8); // Еда с собой
        }
        return allowedProducts;
    }

    private bool FilterByGroupProductId(MSSQL.Models.CateringPoint_Product cateringPointProduct, Dictionary<short, MSSQL.Models.AllowedCateringPointClient[]> allowedRestaurants)
    {
        // Type 9 is looked up under key 0, so a group restriction on 0 also covers 9. The product
        // passes when its type has no group or when its point is in that group. Example: groups
        // {2: [5, 7]} reject type 2 at point 6 but accept type 8 at point 6.
        var cateringPointProductType = cateringPointProduct.ProductTypeId == 9
            ? (short)0
            : cateringPointProduct.ProductTypeId;
        return !allowedRestaurants.TryGetValue(cateringPointProductType, out var allowedCateringPointClients) ||
               allowedCateringPointClients.Any(x => x.CateringPointId == cateringPointProduct.CateringPointId);
    }

    public async Task<Models.Restaurants.RestaurantCityModel[]> SelectCitiesOfRestaurantsAsync(RestaurantCityFilter filter)
    {
        const string key = "cachedCitiesOfRestaurants";

        var isCached = _cache.TryGetValue(key, out IEnumerable<MSSQL.Dtos.Restaurants.RestaurantCityDto>? cities);
        var settings = _settings.CurrentValue.CitiesOfRestaurantsCacheSettings;

        // When caching has been switched off while an entry still exists, the entry is dropped so
        // the data is reloaded and nothing stale stays behind.
        if (!settings.IsCacheEnabled && isCached)
        {
            _cache.Remove(key);
            isCached = false;
        }

        if (!isCached)
        {
            cities = await _cateringPointRepository.SelectRestaurantCitiesAsync();
            if (settings.IsCacheEnabled)
            {
                // The expiry is absolute: with CacheLifeSeconds 300 the entry expires five minutes
                // after it is set, however often it is read.
                _cache.Set(key, cities, new MemoryCacheEntryOptions()
                    .SetAbsoluteExpiration(TimeSpan.FromSeconds(settings.CacheLifeSeconds)));
            }  
        }
        
        // The product filter runs after the cache, so one cached list serves every filter. A city
        // stays when any of its catering points has any product of a listed type.
        if (filter.ProductTypes is not null && filter.ProductTypes.Any())
        {
            cities = cities!.Where(r => r.CateringPoints.Any(cp => 
                cp.Products.Any(p => filter.ProductTypes.Contains(p.ProductTypeId))));
        }
        
        // A descending sort on the boolean puts matches first: Moscow, then Saint Petersburg, then
        // the rest by name.
        return cities!
            .OrderByDescending(r => r.CityName == "Москва")
            .ThenByDescending(r => r.CityName == "Санкт-Петербург")
            .ThenBy(r => r.CityName)
            .Select(r => new Models.Restaurants.RestaurantCityModel
        {
            Id = r.CityId,
            Name = r.CityName
        }).ToArray();
    }

    public async Task<List<MSSQL.Dtos.Restaurants.RestaurantListInfo>> GetRestaurantsListV3Async(
        string userName, 
        Models.Filters.RestaurantListFilter filter)
    {
        var staff = await _staffRepository.GetStaffWithClientByUserNameAsync(userName, true);
        if (staff is null)
        {
            throw new Utils.StaffNullParameterException("Staff for user " + userName + " not found", "1");
        }
        
        var staffLocalTime = staff.ToLocal(DateTime.UtcNow);
        // Sort type 2 needs transaction counts from the database, so this flag is part of the
        // cache key.
        var needCountTransactions = filter.SortType == 2;
        
        // For example, user "ann" with sort type 2 gets key "ann_True". Coordinates and other
        // filter values are not part of the key.
        var cacheKeyForRestaurantQueries = $"{userName}_{needCountTransactions}";
        // On a miss, the list is loaded, compensation locks are applied, and the list is cached if
        // enabled. Locks and the day-off result are therefore fixed at load time and reused until
        // the entry expires.
        if (!_cache.TryGetValue(cacheKeyForRestaurantQueries, out List<MSSQL.Dtos.Restaurants.RestaurantListDto>? restaurantListDtos))
        {
            var periods = staff.IsMultiCompensation
              ? new Models.Customer.CompensationPeriodsWithRestaurants(await _staffRepository.GetCompensationRulesAsync(staff.Id, DateTime.UtcNow))
              : null;
            
            var restaurantsFromDatabase = await _cateringPointRepository.GetRestaurantsListV3Async(
                userName, filter.Latitude, filter.Longitude, needCountTransactions,
                staffLocalTime, ServiceSettings.WebsiteDomain);

            restaurantListDtos = restaurantsFromDatabase.ToList();

            var isDayOff = await _dayOffCalendarRepository.IsDayOffAsync(staffLocalTime);

            if (staff.IsMultiCompensation && restaurantListDtos.Count > 0)
            {
                // The null-conditional call matches the guard: periods is non-null whenever
                // IsMultiCompensation is true.
                periods?.CheckPoints(restaurantListDtos, 
                  staff.СhargeOnWeekends,
                  staffLocalTime,
                  isDayOff,
                  r => r.IsLockedByCompensation = true);
            }

            var settings = _settings.CurrentValue.RestaurantsListCacheSettings;
            if (settings.IsCacheEnabled)
            {
                _cache.Set(cacheKeyForRestaurantQueries, restaurantListDtos, new MemoryCacheEntryOptions()
                    .SetAbsoluteExpiration(TimeSpan.FromSeconds(settings.CacheLifeSeconds)));
            }
        }
        
        // restaurantListDtos is non-null here: it came either from the cache or from the load
        // above. Filters are applied per call, and the lazy chain is materialized here.
        var restaurantListForUser = Filter(restaurantListDtos!, filter, staff).ToList();

        foreach (var r in restaurantListForUser)
        {
            // Distance is recomputed on every call from the request's coordinates.
            r.Distance = GeoCalculations.CalculateDistance(filter.Latitude, filter.Longitude, r.Latitude, r.Longitude);
        }
        
        // After sorting, items are projected to RestaurantListInfo. Fields used only for
        // filtering, such as SearchWords, Tags and CityName, are dropped.
        return RestaurantSorter.Sort(restaurantListForUser, filter.SearchText, filter.SortType)
            .Select(x => new MSSQL.Dtos.Restaurants.RestaurantListInfo
            {
                Id = x.Id,
                Name = x.Name,
                Address = x.Address,
                Cuisines = x.Cuisines,
                TypeId = x.TypeId,
                TypeName = x.TypeName,
                Latitude = x.Latitude,
                Longitude = x.Longitude,
                Rating = x.Rating,
                Logo = x.Logo,
                CardPayment = x.CardPayment,
                QrPayment = x.QrPayment,
                IsOpen = x.IsOpen,
                WorkTime = x.WorkTime,
                Distance = x.Distance,
                IsLockedByCompensation = x.IsLockedByCompensation
            })
            .ToList();
    }

    public Task<IEnumerable<MSSQL.Dtos.Restaurants.CuisineModel>> GetAvailableCuisinesAsync(string username)
    {
        // The site domain is passed so the repository can build icon URLs.
        return _cateringPointRepository.GetAvailableCuisinesAsync(username, ServiceSettings.WebsiteDomain);
    }

    public Task<MSSQL.Dtos.Restaurants.SpecialOfferFilters> GetSpecialOfferFiltersAsync(string username)
    {
        return _cateringPointRepository.GetSpecialOfferFiltersAsync(username);
    }

    /// <summary>
    /// Applies payment, then text search, then offer/lunch, then cuisine filters. Each step only
    /// wraps the sequence in a Where, so nothing runs until the caller enumerates.
    /// </summary>
    private static IEnumerable<MSSQL.Dtos.Restaurants.RestaurantListDto> Filter(
        IEnumerable<MSSQL.Dtos.Restaurants.RestaurantListDto> restaurants,
        Models.Filters.RestaurantListFilter filter,
        MSSQL.Dtos.Staff.StaffWithClient staff)
    {
        restaurants = RestaurantFilter.FilterByPayment(restaurants, filter, staff);
        
        var searchText = filter.SearchText?.ToLower();
        
        // Text that is null, empty or only whitespace skips the search. Otherwise the trimmed text
        // must match, ignoring case, at least one of: name, search words, a cuisine name, the
        // address (via DistanceSearcher), the city or a tag. For example, "  Sushi " becomes
        // "sushi" and matches a restaurant with cuisine "Sushi".
        if (!string.IsNullOrEmpty(searchText) && searchText.Trim().Length > 0)
        {
            searchText = searchText.Trim();

            restaurants = restaurants.Where(r => r.Name.Contains(searchText, StringComparison.CurrentCultureIgnoreCase)
                                                 || (r.SearchWords is not null && r.SearchWords.Contains(searchText, StringComparison.CurrentCultureIgnoreCase))
                                                 || r.Cuisines.Any(c => c.Name.Contains(searchText, StringComparison.CurrentCultureIgnoreCase))
                                                 || r.Address != null && DistanceSearcher.IsAddressMatch(r.Address, searchText)
                                                 || r.CityName is not null && r.CityName.Contains(searchText, StringComparison.CurrentCultureIgnoreCase)
                                                 || r.Tags.Any(t => t.Contains(searchText, StringComparison.CurrentCultureIgnoreCase)));
        }
        
        restaurants = FilterBySpecialOfferAndLunch(restaurants, filter);

        // A restaurant is kept when at least one of its cuisine ids is requested. A null or empty
        // list leaves the sequence unchanged.
        if (filter.CuisineTypes != null && filter.CuisineTypes.Any())
        {
            restaurants = restaurants.Where(r => r.Cuisines.Any(c => filter.CuisineTypes.Contains(c.Id)));
        }


        return restaurants;
    }

    private static IEnumerable<MSSQL.Dtos.Restaurants.RestaurantListDto> FilterBySpecialOfferAndLunch(
        IEnumerable<MSSQL.Dtos.Restaurants.RestaurantListDto> restaurants,
        Models.Filters.RestaurantListFilter filter)
    {

        // Each true flag adds offer types; the SpecialOffers flag adds both Punch and Rating.
        List<Utils.SpecialOfferType> selectedSpecialOffers = new();
        if (filter.MenuDiscount is not null && filter.MenuDiscount == true)
        {
            selectedSpecialOffers.Add(Utils.SpecialOfferType.Menu);
        }

        if (filter.Gifts is not null && filter.Gifts == true)
        {
            selectedSpecialOffers.Add(Utils.SpecialOfferType.Gift);
        }

        if (filter.SpecialOffers is not null && filter.SpecialOffers == true)
        {
            selectedSpecialOffers.Add(Utils.SpecialOfferType.Punch);
            selectedSpecialOffers.Add(Utils.SpecialOfferType.Rating);
        }
        
        var businessLunchSelected = filter.BusinessLunch is not null && filter.BusinessLunch == true;

        // Lunch and offers combine with OR: with both selected, a restaurant passes if it has a
        // lunch or any selected offer type.
        if (businessLunchSelected && selectedSpecialOffers.Any())
        {
            // Stored offer type values are cast to the enum before comparing.
            return restaurants.Where(r => IsLunch(r) || r.SpecialOfferTypes.Any(so => selectedSpecialOffers.Contains((Utils.SpecialOfferType)so)));
        }
        
        if (businessLunchSelected)
        {
            return restaurants.Where(IsLunch);
        }
        
        if (selectedSpecialOffers.Any())
        {
            return restaurants.Where(r => r.SpecialOfferTypes.Any(so => selectedSpecialOffers.Contains((Utils.SpecialOfferType)so)));
        }

        // With no flag selected, the sequence is returned unfiltered.
        return restaurants;
    }

    /// <summary>
    /// Any lunch time bound or any positive lunch price counts as a lunch, e.g. MinLunchPrice 0
    /// with MaxLunchPrice 350 gives true.
    /// </summary>
    private static bool IsLunch(MSSQL.Dtos.Restaurants.RestaurantListDto r) =>
        r.LunchTimeFrom is not null || r.LunchTimeTo is not null || r.MinLunchPrice > 0 || r.MaxLunchPrice > 0;
}
