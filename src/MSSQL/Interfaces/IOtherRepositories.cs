/*
 * Declares repository contracts for the day-off calendar, push tokens, catering points and Alfa
 * order debts. Some lookups come in both synchronous and asynchronous forms. Time-dependent
 * queries take the current or local time as an argument instead of reading a clock.
 */
using telmeRex.MSSQL.Dtos;
using telmeRex.MSSQL.Dtos.Restaurants;
using telmeRex.MSSQL.Models;

namespace telmeRex.MSSQL.Interfaces;

public interface IDayOffCalendarRepository
{
    bool IsDayOff(DateTime date);
    Task<bool> IsDayOffAsync(DateTime date);
}

public interface IUserPushTokenRepository
{
    /// <summary>
    /// Saving returns the stored entity, while GetTokensAsync returns DTOs.
    /// </summary>
    Task<UserPushToken> SaveTokenAsync(int userId, string fcmToken, string deviceId, string deviceInfo);
    Task DeleteTokenAsync(int userId, string fcmToken);
    Task<IEnumerable<UserPushTokenDto>> GetTokensAsync(int userId);
}

public interface ICateringPointCoreRepository
{
    /// <summary>
    /// CateringPoint keeps both an int Id and a Guid NewId; this takes the Guid and returns an int.
    /// </summary>
    Task<int> GetOldIdAsync(Guid newId);
    /// <summary>
    /// Because this method is synchronous, it can return the total count through an out parameter,
    /// which async methods cannot have.
    /// </summary>
    IEnumerable<GetRestaurantListResult> GetRestaurantsList(string userName, int page, int limit, string name, int? sortType,
        double? latitude, double? longitude, bool? loyalty, bool? menuDiscount, bool? hasSpecialOffers, bool? lunchNow, bool? gifts,
        IEnumerable<int> cuisineTypes, bool? isReadyToConnect, bool qrPayment, bool cardPayment, out int totalCount);
    GetRestaurantListResult GetRestaurantListResult(int id);
    Task<IEnumerable<RestaurantListDto>> GetRestaurantsListV3Async(string userName, double? latitude, double? longitude,
        bool needCountTransactions, DateTime staffLocalTime, string websiteDomain);
    Task<RestaurantDetails> GetRestaurantDetailsAsync(int restaurantId, string websiteDomain, DateTime staffLocalTime,
        bool chargeOnWeekends, bool isMultiCompensation, IEnumerable<PeriodModel> timePeriods);
    CateringPoint GetCateringPointById(int id);
    IEnumerable<CateringPoint_Product> GetNewRestaurants(DateTime fromUtc, int? cityId, List<short> allowedProductIds, int minimum);
    Task<IEnumerable<RestaurantCityDto>> SelectRestaurantCitiesAsync();
    Task<IEnumerable<CuisineModel>> GetAvailableCuisinesAsync(string userName, string websiteDomain);
    Task<SpecialOfferFilters> GetSpecialOfferFiltersAsync(string userName);
    /// <summary>
    /// The rating is a short, matching CateringPointRating.Rating.
    /// </summary>
    void SaveRating(string userName, int cateringPointId, short rating);
    IEnumerable<DicCateringPointType> GetTypes();
    IEnumerable<DicSpecialOfferType> GetSpecialOffersTypes();
    IEnumerable<Cuisine> GetCuisines();
}

public interface IAlfaRepository
{
    /// <summary>
    /// The caller supplies nowUtc, and the secondsDebitProceed parameter shares its name with
    /// AlfaSettings.SecondsDebitProceed.
    /// </summary>
    IEnumerable<GetAlfaOrderDebtsResult> GetAlfaOrderDebts(int staffId, bool onlyUnpaid, int secondsDebitProceed, DateTime nowUtc);
}
