/*
 * Maps a catering point type onto the report filter it matches, either an order delivery type or a
 * set of transaction types. Each method returns null when the point type has no counterpart of
 * that kind.
 */
using telmeRex.Services.Models.Reports.Operations;
using telmeRex.Shared.Enums;
using telmeRex.Utils;

namespace telmeRex.Services.OperationsReport;

public static class CateringPointTypeConverter
{
     /// <summary>
     /// Cafeteria maps to NotSet rather than null, so it still yields a delivery-type filter.
     /// </summary>
     public static OrderDeliveryType? TryConvertToOrderType(CateringPointType cateringPointType)
    {
        return cateringPointType switch
        {
            CateringPointType.PickUpNoNaPayment => OrderDeliveryType.PickUp,
            CateringPointType.Delivery => OrderDeliveryType.Delivery,
            CateringPointType.MultiDelivery => OrderDeliveryType.MultiDelivery,
            CateringPointType.Cafeteria => OrderDeliveryType.NotSet,
            _ => null
        };
    }
    
    /// <summary>
    /// PickUpNaPayment covers two transaction kinds: prepaid order pickup and paid order taken from
    /// the fridge.
    /// </summary>
    public static TransactionType[]? TryConvertToTransactionType(CateringPointType cateringPointType)
    {
        return cateringPointType switch
        {
            CateringPointType.PickUpNaPayment => [TransactionType.GetPrepaidOrder, TransactionType.GetPaidOrderFromFridge],
            CateringPointType.FridgePickup => [TransactionType.Payment],
            _ => null
        };
    }
}
