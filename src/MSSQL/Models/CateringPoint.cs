/*
 * Models a catering point and the rows attached to it: take-away settings, cuisine links, geo
 * regions, products and special offers. It also defines the lookup tables for point types, offer
 * types and cuisines. Collections start empty so new entities can be filled at once. The take-away
 * row is one-to-one with the catering point, configured in CoreDbContext through CateringPointId.
 */
namespace telmeRex.MSSQL.Models;

public class CateringPoint
{
    public int Id { get; set; }
    /// <summary>
    /// The Guid counterpart of Id; ICateringPointCoreRepository.GetOldIdAsync takes a Guid and
    /// returns the int.
    /// </summary>
    public Guid NewId { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public string LegalEntity { get; set; }
    public string Inn { get; set; }
    public string Ogrn { get; set; }
    public int? TimeZone { get; set; }
    public int? LogoId { get; set; }
    public int? CityId { get; set; }
    public City City { get; set; }
    public int? ClientId { get; set; }
    public Client Client { get; set; }
    public int? TypeId { get; set; }
    public DicCateringPointType Type { get; set; }
    public string JoinDeliveryPhone { get; set; }
    public DateTime? PublishedDateUtc { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public string SearchWords { get; set; }
    /// <summary>
    /// Starts as an empty list. With the Npgsql provider, a list of strings maps to a text array
    /// column.
    /// </summary>
    public List<string> Tags { get; set; } = [];
    /// <summary>
    /// Work and lunch hours are nullable TimeSpans, so a missing bound is null rather than
    /// midnight.
    /// </summary>
    public TimeSpan? WorkTimeFrom { get; set; }
    public TimeSpan? WorkTimeTo { get; set; }
    public TimeSpan? LunchTimeFrom { get; set; }
    public TimeSpan? LunchTimeTo { get; set; }
    public decimal MinLunchPrice { get; set; }
    public decimal MaxLunchPrice { get; set; }
    public CateringPoint_TakeAway CateringPoint_TakeAway { get; set; }
    public ICollection<CateringPoint_Cuisine> CateringPoint_Cuisine { get; set; } = new List<CateringPoint_Cuisine>();
    public ICollection<GeoRegion> GeoRegions { get; set; } = new List<GeoRegion>();
    public ICollection<CateringPoint_Product> Products { get; set; } = new List<CateringPoint_Product>();
    public ICollection<CateringPoint_SpecialOffer> SpecialOffers { get; set; } = new List<CateringPoint_SpecialOffer>();
}

public class CateringPoint_TakeAway
{
    public int Id { get; set; }
    public int CateringPointId { get; set; }
    public string RestaurantPhone { get; set; }
    /// <summary>
    /// Nullable, like GeoRegion.OrderCommitMinutes.
    /// </summary>
    public int? OrderCommitMinutes { get; set; }
}

public class DicCateringPointType
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class DicSpecialOfferType
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class Cuisine
{
    public int Id { get; set; }
    public string Name { get; set; }
}

public class CateringPoint_Cuisine
{
    public int Id { get; set; }
    public int CateringPointId { get; set; }
    public int CuisineId { get; set; }
    public Cuisine Cuisine { get; set; }
}

public class CateringPoint_SpecialOffer
{
    public int Id { get; set; }
    public int CateringPointId { get; set; }
    public int SpecialOfferTypeId { get; set; }
}

public class GeoRegion
{
    public int Id { get; set; }
    public int CateringPointId { get; set; }
    public bool IsDeleted { get; set; }
    public int? OrderCommitMinutes { get; set; }
    public decimal? MinSum { get; set; }
}

public class CateringPoint_Product
{
    public int Id { get; set; }
    public int CateringPointId { get; set; }
    public CateringPoint CateringPoint { get; set; }
    /// <summary>
    /// A short, the same element type as the allowedProductIds list passed to GetNewRestaurants.
    /// </summary>
    public short ProductTypeId { get; set; }
}

public class CateringPointRating
{
    public int Id { get; set; }
    public int CateringPointId { get; set; }
    public int UserId { get; set; }
    /// <summary>
    /// A short, matching the rating parameter of SaveRating.
    /// </summary>
    public short Rating { get; set; }
}
