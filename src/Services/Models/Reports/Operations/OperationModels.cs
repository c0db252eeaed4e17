/*
 * Shapes for a user's operations report, using OrderDeliveryType from the imported namespace. Each
 * list item holds one operation's local time, type and sum, an optional order status, the
 * restaurant with its phones, and any delivery order. The details view adds legal restaurant data,
 * order lines with a discount, and the split of the sum between compensation, purse and surcharge.
 */
using telmeRex.Utils;

namespace telmeRex.Services.Models.Reports.Operations;

public enum OperationType
{
    Payment = 0,
    Charge = 1,
    Debiting = 2,
    Cancel = 3,
    PartialCancel = 4
}

/// <summary>
/// A different enum from telmeRex.Shared.Enums.OrderStatus, where 1 is AwaitingPayment and 2 is
/// Cancel. Code importing both namespaces must qualify the name, and a cast by number would turn
/// Complete (1) into AwaitingPayment.
/// </summary>
public enum OrderStatus
{
    OrderAccepted = 0,
    Complete = 1,
    Canceled = 2
}

/// <summary>
/// Separate from CateringPointProductType in Utils, and its numbers do not line up with it: 1 is
/// PickUpNoNaPayment here but Delivery there.
/// </summary>
public enum CateringPointType
{
    Cafeteria = 0,
    PickUpNoNaPayment = 1,
    PickUpNaPayment = 2,
    Delivery = 3,
    MultiDelivery = 4,
    FridgePickup = 5
}

public enum PhoneType
{
    Restaurant = 0,
    JoinDelivery = 1
}

public class OperationsReportItemModel
{
    public DateTime DateTimeLocal { get; set; }
    public int OperationId { get; set; }
    public OperationType Type { get; set; }
    public decimal Sum { get; set; }
    public OrderStatus? OrderStatus { get; set; }
    public RestaurantItemModel Restaurant { get; set; }
    public OrderDeliveryItemModel OrderDelivery { get; set; }
    public bool HasDebt { get; set; }
}

public class RestaurantItemModel
{
    public string Name { get; set; }
    public string Logo { get; set; }
    public RestaurantPhoneModel[] Phones { get; set; }
}

public class RestaurantPhoneModel
{
    public PhoneType PhoneType { get; set; }
    public string PhoneNumber { get; set; }
}

public class OrderDeliveryItemModel
{
    public bool IsPossibleCancel { get; set; }
    public int OrderId { get; set; }
    public OrderDeliveryType DeliveryType { get; set; }
    /// <summary>
    /// OrderTimeUtc is in UTC while DeliveryDateTimeLocal and the item's DateTimeLocal are local,
    /// so convert before comparing them.
    /// </summary>
    public DateTime OrderTimeUtc { get; set; }
    public DateTime? DeliveryDateTimeLocal { get; set; }
}

public class OperationDetailsModel
{
    public int Id { get; set; }
    public DateTime DateTimeLocal { get; set; }
    public DateTime? CanceledDateTimeLocal { get; set; }
    public decimal Sum { get; set; }
    public OrderStatus? OrderStatus { get; set; }
    public bool HasDebt { get; set; }
    public RestaurantDetailsModel Restaurant { get; set; }
    public OrderDeliveryDetailsModel OrderDelivery { get; set; }
    public PaymentDetailsModel PaymentDetails { get; set; }
}

public class RestaurantDetailsModel
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    public string LegalEntity { get; set; }
    public string Inn { get; set; }
    public string Ogrn { get; set; }
}

public class OrderDeliveryDetailsModel
{
    public int Id { get; set; }
    public int? Number { get; set; }
    public DateTime? DeliveryDateTimeLocal { get; set; }
    public string DeliveryAddress { get; set; }
    public OrderDetailsItemModel[] Items { get; set; }
    public decimal Discount { get; set; }
}

public class OrderDetailsItemModel
{
    public string Name { get; set; }
    public int Count { get; set; }
    public string Description { get; set; }
    public decimal Price { get; set; }
}

public class PaymentDetailsModel
{
    public decimal CompensationSum { get; set; }
    public decimal PurseSum { get; set; }
    public decimal SurchargeSum { get; set; }
    public bool IsPurseSumPaid { get; set; }
}
