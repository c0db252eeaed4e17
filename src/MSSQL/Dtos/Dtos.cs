/*
 * Holds flat read shapes for push tokens, transaction history rows, per-period totals and joint
 * delivery orders.
 */
namespace telmeRex.MSSQL.Dtos;

public class UserPushTokenDto
{
    public long Id { get; set; }
    public string FCMToken { get; set; }
    public string DeviceId { get; set; }
    public string DeviceInfo { get; set; }
}

/// <summary>
/// Mirrors the amounts, the Type byte and both timestamps of Transaction, and adds the catering
/// point's id, name, address and logo. Because Transaction.CateringPointId is nullable,
/// CateringPointId and CateringPointLogo are nullable here too.
/// </summary>
public class TransactionListItem
{
    public long Id { get; set; }
    public DateTime DateTimeUtc { get; set; }
    public DateTime DateCreatedUtc { get; set; }
    public byte Type { get; set; }
    public int? CateringPointId { get; set; }
    public string CateringPointName { get; set; }
    public string CateringPointAddress { get; set; }
    /// <summary>
    /// Holds a logo id, matching the int type of CateringPoint.LogoId, not an image path.
    /// </summary>
    public int? CateringPointLogo { get; set; }
    public decimal Sum { get; set; }
    public decimal CompensationSum { get; set; }
    public decimal SurchargeSum { get; set; }
    public decimal PurseSum { get; set; }
    public bool IsPurseSumPaid { get; set; }
    /// <summary>
    /// OrderItems is a single string, not a list of dishes.
    /// </summary>
    public string OrderItems { get; set; }
}

public class TransactionPeriodSummary
{
    public decimal TotalSum { get; set; }
    public decimal TotalCompensationSum { get; set; }
    public decimal TotalPurseSum { get; set; }
}

/// <summary>
/// RestaurantId is nullable, while OrderId is always set.
/// </summary>
public class JoinDeliveryOrder
{
    public int OrderId { get; set; }
    public int? RestaurantId { get; set; }
    public string RestaurantName { get; set; }
    public string RestaurantLegalEntity { get; set; }
    public DateTime CreatedUtc { get; set; }
    public string CustomerPhone { get; set; }
    public string Dishes { get; set; }
}
