/*
 * Product types stored as short; Any aliases Undefined, so both are 0 and indistinguishable at
 * runtime.
 */
namespace telmeRex.Utils;

public enum CateringPointProductType : short
{
    Undefined = 0,
    Any = Undefined,
    Delivery = 1,
    TakeAway = 2,
    Vending = 3,
    SnackBar = 4,
    LineCook = 5,
    RationDelivery = 6,
    BreakfastDelivery = 7,
    BreakfastTakeAway = 8,
    JoinDelivery = 9,
    DeliveryAndVendingAndTakeAway = 10,
    Food = 11,
    QrPayment = 12
}
