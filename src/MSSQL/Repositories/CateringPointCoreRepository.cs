/*
 * Serves catering-point listings, details and filter options. Points builds the base query of
 * published points with related data, PointsFor narrows it to points allowed for the user's
 * client, and Ratings averages ratings per point. Listing methods load that data and then filter,
 * sort and page in memory, while Fill and ToResult shape each point using the same rating,
 * payment-flag and distance rules. Other methods read lookup tables, pick new restaurants for a
 * city and store one rating per user and point.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.MSSQL.Dtos.Restaurants;
using telmeRex.MSSQL.Interfaces;
using telmeRex.MSSQL.Models;
using telmeRex.Utils;
using telmeRex.Utils.GeoLocation;

namespace telmeRex.MSSQL.Repositories;

public class CateringPointCoreRepository(CoreDbContext context) : ICateringPointCoreRepository
{
    /// <summary>
    /// Product type ids compared with each point's products to set and filter the card and QR
    /// payment flags.
    /// </summary>
    private const short CardProduct = 0, QrProduct = 9;

    private readonly CoreDbContext _context = context;

    public Task<int> GetOldIdAsync(Guid newId)
    {
        // Returns 0 when no point has this NewId, since the projected id is a non-nullable int.
        return _context.CateringPoints.Where(cp => cp.NewId == newId).Select(cp => cp.Id).FirstOrDefaultAsync();
    }

    private IQueryable<CateringPoint> Points()
    {
        // Points with a null PublishedDateUtc never appear; AsSplitQuery loads each included
        // collection in its own SQL query instead of one wide join.
        return _context.CateringPoints
            .Include(cp => cp.Type).Include(cp => cp.City).Include(cp => cp.Products).Include(cp => cp.SpecialOffers)
            .Include(cp => cp.CateringPoint_Cuisine).ThenInclude(c => c.Cuisine)
            .Where(cp => cp.PublishedDateUtc != null)
            .AsSplitQuery();
    }

    private IQueryable<CateringPoint> PointsFor(string userName)
    {
        // Client ids of the named non-deleted user, kept as a subquery rather than run here.
        var clientIds = _context.Users.Where(u => u.Name == userName && !u.IsDeleted).Select(u => u.Staff.ClientId);
        var allowed = _context.AllowedCateringPointClients.Where(a => a.DeletedUtc == null && clientIds.Contains(a.ClientId));
        // If the client has no active allowed rows, every published point is visible; otherwise
        // only the listed ones are. An unknown user name also yields no allowed rows, so it sees
        // all points.
        return Points().Where(cp => !allowed.Any() || allowed.Any(a => a.CateringPointId == cp.Id));
    }

    private Dictionary<int, double> Ratings()
    {
        // Averages ratings for every rated point, not only those being listed; unrated points are
        // absent from the dictionary.
        return _context.CateringPointRatings
            .GroupBy(r => r.CateringPointId)
            .Select(g => new { g.Key, Rating = g.Average(r => (double)r.Rating) })
            .ToDictionary(r => r.Key, r => r.Rating);
    }

    /// <summary>
    /// Shared by the V3 list and the details call; it fills and returns the passed object, so
    /// callers can set type-specific fields first in an initializer.
    /// </summary>
    private static T Fill<T>(T info, CateringPoint cp, Dictionary<int, double> ratings, double? latitude, double? longitude,
        DateTime localTime, string websiteDomain) where T : RestaurantListInfo
    {
        info.Id = cp.Id;
        info.Name = cp.Name;
        info.Address = cp.Address;
        info.Cuisines = cp.CateringPoint_Cuisine
            .Select(c => new CuisineModel { Id = c.CuisineId, Name = c.Cuisine.Name, Icon = $"{websiteDomain}/images/cuisines/{c.CuisineId}.svg" })
            .ToList();
        info.TypeId = cp.TypeId;
        info.TypeName = cp.Type?.Name;
        info.Latitude = cp.Latitude;
        info.Longitude = cp.Longitude;
        // Rating stays null for points nobody has rated instead of showing 0.
        info.Rating = ratings.TryGetValue(cp.Id, out var rating) ? rating : null;
        info.Logo = LogoPathBuilder.LogoPath(cp.LogoId, websiteDomain);
        info.CardPayment = cp.Products.Any(p => p.ProductTypeId == CardProduct);
        info.QrPayment = cp.Products.Any(p => p.ProductTypeId == QrProduct);
        // Open state is judged against the localTime passed in, which callers supply as the staff
        // member's local time.
        info.IsOpen = WorkingHours.IsOpen(cp.WorkTimeFrom, cp.WorkTimeTo, localTime);
        info.WorkTime = WorkingHours.Text(cp.WorkTimeFrom, cp.WorkTimeTo);
        info.Distance = GeoCalculations.CalculateDistance(latitude, longitude, cp.Latitude, cp.Longitude);
        return info;
    }

    private static GetRestaurantListResult ToResult(CateringPoint cp, Dictionary<int, double> ratings, double? latitude, double? longitude)
    {
        return new GetRestaurantListResult
        {
            Id = cp.Id,
            Name = cp.Name,
            Address = cp.Address,
            LogoId = cp.LogoId,
            Rating = ratings.TryGetValue(cp.Id, out var rating) ? rating : null,
            TypeName = cp.Type?.Name,
            Distance = GeoCalculations.CalculateDistance(latitude, longitude, cp.Latitude, cp.Longitude),
            WorkTimeFrom = cp.WorkTimeFrom,
            WorkTimeTo = cp.WorkTimeTo,
            CardPayment = cp.Products.Any(p => p.ProductTypeId == CardProduct),
            QrPayment = cp.Products.Any(p => p.ProductTypeId == QrProduct),
            Cuisines = cp.CateringPoint_Cuisine.Select(c => c.Cuisine.Name).ToList()
        };
    }

    public IEnumerable<GetRestaurantListResult> GetRestaurantsList(string userName, int page, int limit, string name, int? sortType,
        double? latitude, double? longitude, bool? loyalty, bool? menuDiscount, bool? hasSpecialOffers, bool? lunchNow, bool? gifts,
        IEnumerable<int> cuisineTypes, bool? isReadyToConnect, bool qrPayment, bool cardPayment, out int totalCount)
    {
        // Lunch-now filtering uses the server's local clock, not the staff member's time zone.
        var now = DateTime.Now.TimeOfDay;
        var offers = new List<SpecialOfferType>();
        if (loyalty == true) offers.Add(SpecialOfferType.Punch);
        if (menuDiscount == true) offers.Add(SpecialOfferType.Menu);
        if (gifts == true) offers.Add(SpecialOfferType.Gift);
        // hasSpecialOffers adds Punch and Rating; a repeated Punch from loyalty does no harm
        // because the list is only checked with Contains.
        if (hasSpecialOffers == true) offers.AddRange([SpecialOfferType.Punch, SpecialOfferType.Rating]);
        var cuisines = cuisineTypes?.ToList() ?? [];
        var ratings = Ratings();

        // All visible points are loaded first, so every filter below runs in memory with
        // culture-aware case-insensitive name matching. With neither payment flag set every point
        // passes; with one or both set, a point passes if it offers any requested kind. A point
        // whose lunch bounds are null fails the lunch-now test, since lifted comparisons with null
        // are false.
        var restaurants = PointsFor(userName).ToList()
            .Where(cp => string.IsNullOrWhiteSpace(name) || cp.Name.Contains(name.Trim(), StringComparison.CurrentCultureIgnoreCase))
            .Where(cp => cuisines.Count == 0 || cp.CateringPoint_Cuisine.Any(c => cuisines.Contains(c.CuisineId)))
            .Where(cp => !qrPayment && !cardPayment
                         || qrPayment && cp.Products.Any(p => p.ProductTypeId == QrProduct)
                         || cardPayment && cp.Products.Any(p => p.ProductTypeId == CardProduct))
            .Where(cp => offers.Count == 0 || cp.SpecialOffers.Any(so => offers.Contains((SpecialOfferType)so.SpecialOfferTypeId)))
            .Where(cp => lunchNow != true || cp.LunchTimeFrom <= now && now <= cp.LunchTimeTo)
            .Select(cp => (Point: cp, Result: ToResult(cp, ratings, latitude, longitude)))
            .ToList();
        // Counted after filtering but before paging, so it is the total across all pages.
        totalCount = restaurants.Count;

        // sortType 1 puts newest published first, 3 puts highest rating first with unrated as 0,
        // and any other value puts nearest first with unknown distance last.
        var sorted = sortType switch
        {
            1 => restaurants.OrderByDescending(r => r.Point.PublishedDateUtc),
            3 => restaurants.OrderByDescending(r => r.Result.Rating ?? 0),
            _ => restaurants.OrderBy(r => r.Result.Distance ?? double.MaxValue)
        };
        // Pages are 1-based: page 3 with limit 10 skips 20 results and takes the next 10; ties are
        // broken by name.
        return sorted.ThenBy(r => r.Result.Name).Skip((page - 1) * limit).Take(limit).Select(r => r.Result).ToList();
    }

    public GetRestaurantListResult GetRestaurantListResult(int id)
    {
        var cateringPoint = Points().FirstOrDefault(cp => cp.Id == id);
        // Null for a missing or unpublished point; no coordinates are passed to ToResult.
        return cateringPoint == null ? null : ToResult(cateringPoint, Ratings(), null, null);
    }

    public async Task<IEnumerable<RestaurantListDto>> GetRestaurantsListV3Async(string userName, double? latitude, double? longitude,
        bool needCountTransactions, DateTime staffLocalTime, string websiteDomain)
    {
        var points = await PointsFor(userName).ToListAsync();
        var ratings = Ratings();
        var monthAgoUtc = DateTime.UtcNow.AddMonths(-1);
        // Per-point transaction counts over the last month are queried only when asked for;
        // otherwise the empty dictionary makes every count 0 through GetValueOrDefault.
        var counts = needCountTransactions
            ? await _context.Transactions
                .Where(t => t.CateringPointId != null && t.DateTimeUtc >= monthAgoUtc)
                .GroupBy(t => t.CateringPointId.Value)
                .Select(g => new { g.Key, Count = g.Count() })
                .ToDictionaryAsync(g => g.Key, g => g.Count)
            : [];

        return points.Select(cp => Fill(new RestaurantListDto
        {
            CityName = cp.City?.Name,
            SearchWords = cp.SearchWords,
            Tags = cp.Tags,
            SpecialOfferTypes = cp.SpecialOffers.Select(so => so.SpecialOfferTypeId).ToList(),
            LunchTimeFrom = cp.LunchTimeFrom,
            LunchTimeTo = cp.LunchTimeTo,
            MinLunchPrice = cp.MinLunchPrice,
            MaxLunchPrice = cp.MaxLunchPrice,
            PublishedDateUtc = cp.PublishedDateUtc,
            CountTransactionsInLastMonth = counts.GetValueOrDefault(cp.Id)
        }, cp, ratings, latitude, longitude, staffLocalTime, websiteDomain)).ToList();
    }

    public async Task<RestaurantDetails> GetRestaurantDetailsAsync(int restaurantId, string websiteDomain, DateTime staffLocalTime,
        bool chargeOnWeekends, bool isMultiCompensation, IEnumerable<PeriodModel> timePeriods)
    {
        var cateringPoint = await Points().FirstOrDefaultAsync(cp => cp.Id == restaurantId);
        // The caller's compensation settings go on the details object before Fill adds the point
        // data; null when the point is missing or unpublished.
        return cateringPoint == null ? null : Fill(new RestaurantDetails
        {
            ChargeOnWeekends = chargeOnWeekends,
            IsMultiCompensationActive = isMultiCompensation,
            CompensationPeriods = timePeriods
        }, cateringPoint, Ratings(), null, null, staffLocalTime, websiteDomain);
    }

    public CateringPoint GetCateringPointById(int id)
    {
        // Unlike Points, this does not require the point to be published.
        return _context.CateringPoints.Include(cp => cp.Client).FirstOrDefault(cp => cp.Id == id);
    }

    public IEnumerable<CateringPoint_Product> GetNewRestaurants(DateTime fromUtc, int? cityId, List<short> allowedProductIds, int minimum)
    {
        // Rows are point-product pairs, so a point with several allowed products appears once per
        // product.
        var products = _context.CateringPointProducts
            .Include(p => p.CateringPoint).ThenInclude(cp => cp.CateringPoint_Cuisine).ThenInclude(c => c.Cuisine)
            .Include(p => p.CateringPoint).ThenInclude(cp => cp.GeoRegions)
            .Include(p => p.CateringPoint).ThenInclude(cp => cp.CateringPoint_TakeAway)
            .Where(p => p.CateringPoint.PublishedDateUtc != null && p.CateringPoint.CityId == cityId && allowedProductIds.Contains(p.ProductTypeId))
            .OrderByDescending(p => p.CateringPoint.PublishedDateUtc)
            .AsSplitQuery()
            .ToList();
        var fresh = products.Where(p => p.CateringPoint.PublishedDateUtc >= fromUtc).ToList();
        // If at least minimum rows were published since fromUtc, all of them are returned;
        // otherwise the newest minimum rows regardless of date. With minimum 5 and 3 recent rows,
        // the 5 newest are returned.
        return fresh.Count >= minimum ? fresh : products.Take(minimum).ToList();
    }

    public async Task<IEnumerable<RestaurantCityDto>> SelectRestaurantCitiesAsync()
    {
        // Points without a city are dropped and the rest are grouped by their City into one entry
        // per city.
        var points = await Points().Where(cp => cp.City != null).ToListAsync();
        return points
            .GroupBy(cp => cp.City)
            .Select(g => new RestaurantCityDto { CityId = g.Key.Id, CityName = g.Key.Name, CateringPoints = g.ToList() })
            .ToList();
    }

    public async Task<IEnumerable<CuisineModel>> GetAvailableCuisinesAsync(string userName, string websiteDomain)
    {
        var points = await PointsFor(userName).ToListAsync();
        // Each cuisine appears once even if many points serve it, sorted by name.
        return points
            .SelectMany(cp => cp.CateringPoint_Cuisine)
            .DistinctBy(c => c.CuisineId)
            .OrderBy(c => c.Cuisine.Name)
            .Select(c => new CuisineModel { Id = c.CuisineId, Name = c.Cuisine.Name, Icon = $"{websiteDomain}/images/cuisines/{c.CuisineId}.svg" })
            .ToList();
    }

    public async Task<SpecialOfferFilters> GetSpecialOfferFiltersAsync(string userName)
    {
        var points = await PointsFor(userName).ToListAsync();
        // Set of every offer type among the user's visible points; the flags below report which
        // filters would match at least one point.
        var offers = points.SelectMany(cp => cp.SpecialOffers).Select(so => (SpecialOfferType)so.SpecialOfferTypeId).ToHashSet();
        // SpecialOffers is set for Punch or Rating, matching how GetRestaurantsList treats
        // hasSpecialOffers; BusinessLunch is set when any point has a lunch time or a positive
        // lunch price.
        return new SpecialOfferFilters
        {
            MenuDiscount = offers.Contains(SpecialOfferType.Menu),
            Gifts = offers.Contains(SpecialOfferType.Gift),
            SpecialOffers = offers.Contains(SpecialOfferType.Punch) || offers.Contains(SpecialOfferType.Rating),
            BusinessLunch = points.Any(cp => cp.LunchTimeFrom != null || cp.LunchTimeTo != null || cp.MinLunchPrice > 0 || cp.MaxLunchPrice > 0)
        };
    }

    public void SaveRating(string userName, int cateringPointId, short rating)
    {
        // First throws InvalidOperationException when no non-deleted user has this name.
        var userId = _context.Users.Where(u => u.Name == userName && !u.IsDeleted).Select(u => u.Id).First();
        var record = _context.CateringPointRatings.FirstOrDefault(r => r.UserId == userId && r.CateringPointId == cateringPointId);
        // One rating row per user and point: an existing row is overwritten, otherwise a new one
        // is added.
        if (record == null)
        {
            record = new CateringPointRating { UserId = userId, CateringPointId = cateringPointId };
            _context.CateringPointRatings.Add(record);
        }

        record.Rating = rating;
        _context.SaveChanges();
    }

    public IEnumerable<DicCateringPointType> GetTypes()
    {
        return _context.DicCateringPointTypes.OrderBy(t => t.Id).ToList();
    }

    public IEnumerable<DicSpecialOfferType> GetSpecialOffersTypes()
    {
        return _context.DicSpecialOfferTypes.OrderBy(t => t.Id).ToList();
    }

    public IEnumerable<Cuisine> GetCuisines()
    {
        return _context.Cuisines.OrderBy(c => c.Name).ToList();
    }
}
