/*
 * Promotion enums numbered from 1, so a default 0 matches no member; each member has a Russian
 * Description label for display.
 */
using System.ComponentModel;

namespace telmeRex.Shared.Enums;

public enum PromoType
{
    [Description("Скидка")]
    Discount = 1,
    [Description("Подарок")]
    Gift = 2,
    [Description("Купон")]
    Coupon = 3
}

public enum PromoConditionType
{
    [Description("При каждом заказе")]
    Everytime = 1,
    [Description("При заказе от минимальной суммы")]
    MinSum = 2
}

public enum PeriodMode
{
    [Description("Бессрочно")]
    Always = 1,
    [Description("Период")]
    Period = 2
}

/// <summary>
/// Shares the numbers of CateringPointProductType for Delivery (1) and TakeAway (2).
/// </summary>
public enum PromoProductType
{
    [Description("Доставка")]
    Delivery = 1,
    [Description("Самовывоз")]
    TakeAway = 2
}

public enum PortionSizeType
{
    [Description("г")]
    Gram = 1,
    [Description("мл")]
    Milliliter = 2,
    [Description("шт")]
    Piece = 3
}
