/*
 * Maps an order staff status record to the report's nullable OrderStatus using only its numeric
 * Id.
 */
using telmeRex.Services.Models.Reports.Operations;
using telmeRex.MSSQL.Models;

namespace telmeRex.Services.OperationsReport;

public static class OrderStatusConverter
{
    public static OrderStatus? Convert(DicOrderStaffStatus orderStaffStatus)
    {
        // For example, Id 7 gives Complete and Id 9 gives Canceled, while any unlisted Id, such as
        // 5 or 6, gives null.
        return orderStaffStatus.Id switch
        {
            0 => OrderStatus.OrderAccepted,
            
            1 or 7 or 8 or 11 or 13 =>
                OrderStatus.Complete,
            
            2 or 3 or 4 or 9 or 10 or 12 or 14 =>
                OrderStatus.Canceled,
            _ => null
        };
    }
}
