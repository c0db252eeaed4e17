/*
 * Restaurant service models: cache settings for the city and list queries, and response shapes for
 * restaurant lists, single restaurants, new restaurants, legal info and cities. The two
 * constructors copy one GetRestaurantListResult row and derive three things from it.
 * LogoPathBuilder builds the logo path from the logo id and website domain, WorkingHours turns the
 * opening hours into text, and a CompensationPeriodsWithRestaurants lookup by restaurant id
 * supplies the compensation periods.
 */
using telmeRex.MSSQL.Dtos.Restaurants;
using telmeRex.Services.Models.Customer;
using telmeRex.Utils;

namespace telmeRex.Services.Models.Restaurants;

public class RestaurantServiceSettings
{
    /// <summary>
    /// Both start as new instances, so reading them when nothing was assigned gives IsCacheEnabled
    /// false and CacheLifeSeconds 0 rather than a null reference.
    /// </summary>
    public CacheSettings CitiesOfRestaurantsCacheSettings { get; set; } = new();
    public CacheSettings RestaurantsListCacheSettings { get; set; } = new();
}

public class CacheSettings
{
    public bool IsCacheEnabled { get; set; }
    public int CacheLifeSeconds { get; set; }
}

/// <summary>
/// ChargeOnWeekends and IsMultiCompensationActive apply to the whole list here, whereas
/// RestaurantModel carries them on each restaurant.
/// </summary>
public class RestaurantsListModel
{
    public int Total { get; set; }
    public int Page { get; set; }
    public bool ChargeOnWeekends { get; set; }
    public bool IsMultiCompensationActive { get; set; }
    public List<RestaurantListModel> Items { get; set; }
}

public class RestaurantListModel : IRestaurantItem
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public string Logo { get; set; }
    public double? Rating { get; set; }
    public string TypeName { get; set; }
    public double? Distance { get; set; }
    public bool IsOpen { get; set; }
    public string WorkTime { get; set; }
    public bool CardPayment { get; set; }
    public bool QrPayment { get; set; }
    public List<string> Cuisines { get; set; }
    public IEnumerable<PeriodModel> CompensationPeriods { get; set; }
    public bool IsLockedByCompensation { get; set; }

    /// <summary>
    /// Builds one list entry from a query row. Unlike RestaurantModel, it copies Distance and
    /// computes IsOpen from the working hours against staffLocalTime as passed. A null periods
    /// leaves CompensationPeriods null, IsLockedByCompensation is not set and stays false, and
    /// Cuisines shares the row's list instance rather than a copy.
    /// </summary>
    public RestaurantListModel(GetRestaurantListResult cp, string websiteDomain, CompensationPeriodsWithRestaurants periods, DateTime staffLocalTime)
    {
        Id = cp.Id;
        Name = cp.Name;
        Address = cp.Address;
        Logo = LogoPathBuilder.LogoPath(cp.LogoId, websiteDomain);
        Rating = cp.Rating;
        TypeName = cp.TypeName;
        Distance = cp.Distance;
        IsOpen = WorkingHours.IsOpen(cp.WorkTimeFrom, cp.WorkTimeTo, staffLocalTime);
        WorkTime = WorkingHours.Text(cp.WorkTimeFrom, cp.WorkTimeTo);
        CardPayment = cp.CardPayment;
        QrPayment = cp.QrPayment;
        Cuisines = cp.Cuisines;
        CompensationPeriods = periods?.GetTimePeriods(cp.Id);
    }
}

public class RestaurantModel
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public string Logo { get; set; }
    public double? Rating { get; set; }
    public string TypeName { get; set; }
    public string WorkTime { get; set; }
    public bool CardPayment { get; set; }
    public bool QrPayment { get; set; }
    public List<string> Cuisines { get; set; }
    public bool ChargeOnWeekends { get; set; }
    public bool IsMultiCompensationActive { get; set; }
    public IEnumerable<PeriodModel> CompensationPeriods { get; set; }

    /// <summary>
    /// Same mapping as the list entry minus Distance and IsOpen, plus the two billing flags taken
    /// as given. A null periods leaves CompensationPeriods null.
    /// </summary>
    public RestaurantModel(GetRestaurantListResult cp, string websiteDomain, bool chargeOnWeekends, bool isMultiCompensation,
        CompensationPeriodsWithRestaurants periods)
    {
        Id = cp.Id;
        Name = cp.Name;
        Address = cp.Address;
        Logo = LogoPathBuilder.LogoPath(cp.LogoId, websiteDomain);
        Rating = cp.Rating;
        TypeName = cp.TypeName;
        WorkTime = WorkingHours.Text(cp.WorkTimeFrom, cp.WorkTimeTo);
        CardPayment = cp.CardPayment;
        QrPayment = cp.QrPayment;
        Cuisines = cp.Cuisines;
        ChargeOnWeekends = chargeOnWeekends;
        IsMultiCompensationActive = isMultiCompensation;
        CompensationPeriods = periods?.GetTimePeriods(cp.Id);
    }
}

/// <summary>
/// DateTimeUtc is a string, so its format is fixed wherever it is filled. Type is a short, the
/// width of CateringPointProductType.
/// </summary>
public class NewRestaurantModel
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public string DateTimeUtc { get; set; }
    public short Type { get; set; }
    public string Logo { get; set; }
    public IEnumerable<string> Cuisines { get; set; }
    public int? MinOrderTime { get; set; }
    public decimal? MinOrderSum { get; set; }
}

public class RestaurantInfoModel
{
    public int RestaurantId { get; set; }
    public string RestaurantName { get; set; }
    public string RestaurantAddress { get; set; }
    public string LegalEntity { get; set; }
    public string Inn { get; set; }
    public string Ogrn { get; set; }
}

public class RestaurantCityModel
{
    public int Id { get; set; }
    public string Name { get; set; }
}
