/*
 * Defines restaurant read shapes. RestaurantListInfo holds the fields shown for any restaurant.
 * RestaurantListDto extends it with search words, tags, offer types, lunch hours, lunch prices and
 * publication data for building lists. RestaurantDetails extends it with compensation settings for
 * a single restaurant. GetRestaurantListResult is a flatter row with a raw logo id and work-time
 * spans, and the remaining classes carry cuisines, periods, city groups and offer filter flags.
 */
using telmeRex.MSSQL.Models;

namespace telmeRex.MSSQL.Dtos.Restaurants;

public interface IRestaurantItem
{
    int Id { get; }
}

public class PeriodModel
{
    /// <summary>
    /// From and To are text, not TimeSpan values.
    /// </summary>
    public string From { get; set; }
    public string To { get; set; }
}

public class CuisineModel
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Icon { get; set; }
}

public class RestaurantListInfo
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public List<CuisineModel> Cuisines { get; set; }
    public int? TypeId { get; set; }
    public string TypeName { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public double? Rating { get; set; }
    public string Logo { get; set; }
    public bool CardPayment { get; set; }
    public bool QrPayment { get; set; }
    public bool IsOpen { get; set; }
    public string WorkTime { get; set; }
    public double? Distance { get; set; }
    public bool IsLockedByCompensation { get; set; }
}

/// <summary>
/// The inherited Id property satisfies IRestaurantItem, so no member is declared for it here.
/// </summary>
public class RestaurantListDto : RestaurantListInfo, IRestaurantItem
{
    public string CityName { get; set; }
    public string SearchWords { get; set; }
    public List<string> Tags { get; set; }
    public List<int> SpecialOfferTypes { get; set; }
    public TimeSpan? LunchTimeFrom { get; set; }
    public TimeSpan? LunchTimeTo { get; set; }
    public decimal MinLunchPrice { get; set; }
    public decimal MaxLunchPrice { get; set; }
    public DateTime? PublishedDateUtc { get; set; }
    public int CountTransactionsInLastMonth { get; set; }
}

public class RestaurantDetails : RestaurantListInfo
{
    public bool ChargeOnWeekends { get; set; }
    public bool IsMultiCompensationActive { get; set; }
    public IEnumerable<PeriodModel> CompensationPeriods { get; set; }
}

/// <summary>
/// Unlike RestaurantListInfo, the logo here is an id, the work time is two TimeSpans, and cuisines
/// are plain names.
/// </summary>
public class GetRestaurantListResult
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public int? LogoId { get; set; }
    public double? Rating { get; set; }
    public string TypeName { get; set; }
    public double? Distance { get; set; }
    public TimeSpan? WorkTimeFrom { get; set; }
    public TimeSpan? WorkTimeTo { get; set; }
    public bool CardPayment { get; set; }
    public bool QrPayment { get; set; }
    public List<string> Cuisines { get; set; }
}

/// <summary>
/// Groups whole CateringPoint entities by city, not list rows.
/// </summary>
public class RestaurantCityDto
{
    public int CityId { get; set; }
    public string CityName { get; set; }
    public List<CateringPoint> CateringPoints { get; set; }
}

public class SpecialOfferFilters
{
    public bool MenuDiscount { get; set; }
    public bool Gifts { get; set; }
    public bool SpecialOffers { get; set; }
    public bool BusinessLunch { get; set; }
}
