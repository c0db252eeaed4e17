/*
 * Two enums with identical names and numbers for order states; only OrderState carries Description
 * attributes with Russian display labels.
 */
using System.ComponentModel;

namespace telmeRex.Shared.Enums;

public enum OrderStatus : byte
{
    Draft = 0,
    AwaitingPayment = 1,
    Cancel = 2,
    Delivering = 3,
    Accepted = 4,
    Delivered = 5,
    Created = 6
}

public enum OrderState : byte
{
    [Description("Черновик")]
    Draft = 0,
    [Description("Ожидает оплаты")]
    AwaitingPayment = 1,
    [Description("Отменён")]
    Cancel = 2,
    [Description("Доставляется")]
    Delivering = 3,
    [Description("Готовится")]
    Accepted = 4,
    [Description("Доставлен")]
    Delivered = 5,
    [Description("Оформлен")]
    Created = 6
}
