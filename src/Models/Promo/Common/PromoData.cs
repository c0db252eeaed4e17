/*
 * Holds the parts of a promo's data: an optional discount or a list of gifts, each with a portion
 * size and unit, plus a condition with an optional minimum order sum.
 */
using telmeRex.Shared.Enums;

namespace telmeRex.Models.Promo.Common;

public class PromoTypeData
{
    public int? Discount { get; set; }
    public List<PromoGift> Gifts { get; set; }
}

public class PromoGift
{
    public string Name { get; set; }
    public decimal PortionSize { get; set; }
    public PortionSizeType PortionSizeType { get; set; }
}

public class PromoConditionData
{
    public decimal? MinOrderSum { get; set; }
}
