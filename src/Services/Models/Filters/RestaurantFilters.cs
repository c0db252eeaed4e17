/*
 * Filter shapes for restaurant queries. The list filter has optional coordinates, a sort code,
 * search text, nullable payment and offer flags, and cuisine ids. The city filter has a set of
 * catering product types.
 */
namespace telmeRex.Services.Models.Filters;

public class RestaurantListFilter
{
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public int? SortType { get; set; }
    public string SearchText { get; set; }
    public bool? QrPayment { get; set; }
    public bool? CardPayment { get; set; }
    public bool? MenuDiscount { get; set; }
    public bool? Gifts { get; set; }
    public bool? SpecialOffers { get; set; }
    public bool? BusinessLunch { get; set; }
    public IEnumerable<int> CuisineTypes { get; set; }
}

public class RestaurantCityFilter
{
    /// <summary>
    /// Shorts, the same width as the short underlying type of CateringPointProductType.
    /// </summary>
    public IEnumerable<short> ProductTypes { get; set; }
}
