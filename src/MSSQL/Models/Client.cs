/*
 * Models a client organisation with its permission flags, its accounts and their groups, its
 * delivery addresses and the catering points it may use, plus the city lookup. Each account
 * carries a balance and a group that holds a minimum balance and a day count. Allowed catering
 * point rows can belong to a restaurant group and carry their own deletion time.
 */
namespace telmeRex.MSSQL.Models;

public class Client
{
    public int Id { get; set; }
    public string FactAddress { get; set; }
    public string LegalEntity { get; set; }
    public string INN { get; set; }
    public string OGRN { get; set; }
    public int? CityId { get; set; }
    public City City { get; set; }
    /// <summary>
    /// An int, not a flag.
    /// </summary>
    public int AccumulatedCompensationRule { get; set; }
    public bool IsDeliveryAllow { get; set; }
    public bool AllowJoinDelivery { get; set; }
    public bool DeliveryWithoutDeviceAllowed { get; set; }
    public bool IsSnackBarAllow { get; set; }
    public bool IsLineCookAllow { get; set; }
    public bool IsRationDeliveryAllow { get; set; }
    public bool IsPersonalCabinetsAllow { get; set; }
    public bool IsQRPaymentAllow { get; set; }
    public bool IsCardTelmeRexAllow { get; set; }
    public bool IsVendingAllow { get; set; }
    public bool IsTakeAwayAllow { get; set; }
    /// <summary>
    /// These two flags are nullable bools, so null is a third state distinct from false, unlike the
    /// plain allow flags above.
    /// </summary>
    public bool? IsFizikAllow { get; set; }
    public bool? IsJoinDeliveryAddressesFixed { get; set; }
    /// <summary>
    /// All three collections start empty, so a new client can be filled without null checks.
    /// </summary>
    public ICollection<ClientAccount> ClientAccounts { get; set; } = new List<ClientAccount>();
    public ICollection<DeliveryAddress> DeliveryAddresses { get; set; } = new List<DeliveryAddress>();
    public ICollection<AllowedCateringPointClient> AllowedCateringPointClients { get; set; } = new List<AllowedCateringPointClient>();
}

public class City
{
    public int Id { get; set; }
    public string Name { get; set; }
    public int? TimeZone { get; set; }
}

public class ClientAccount
{
    public int Id { get; set; }
    public int ClientId { get; set; }
    public decimal Balance { get; set; }
    public DateTime? NegativeBalanceDate { get; set; }
    public int ClientGroupId { get; set; }
    public ClientGroup ClientGroup { get; set; }
}

public class ClientGroup
{
    public int Id { get; set; }
    public decimal MinBalance { get; set; }
    public int DebtDaysCount { get; set; }
}

public class DeliveryAddress
{
    public int Id { get; set; }
    public int ClientId { get; set; }
    /// <summary>
    /// ProductType is an int here, while the ProductId values of AllowedCateringPointClient and
    /// AllowedRestaurantsGroup are shorts.
    /// </summary>
    public int ProductType { get; set; }
    public string Address { get; set; }
    public double? Lat { get; set; }
    public double? Lng { get; set; }
    public bool IsDeleted { get; set; }
}

public class AllowedCateringPointClient
{
    public int Id { get; set; }
    public int ClientId { get; set; }
    public int CateringPointId { get; set; }
    public CateringPoint CateringPoint { get; set; }
    public short ProductId { get; set; }
    public int? AllowedRestaurantsGroupId { get; set; }
    public AllowedRestaurantsGroup AllowedRestaurantsGroup { get; set; }
    /// <summary>
    /// A nullable timestamp rather than a bool flag, unlike DeliveryAddress.IsDeleted.
    /// </summary>
    public DateTime? DeletedUtc { get; set; }
}

public class AllowedRestaurantsGroup
{
    public int Id { get; set; }
    public short ProductId { get; set; }
}
