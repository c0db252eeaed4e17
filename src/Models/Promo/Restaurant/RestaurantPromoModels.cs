/*
 * Defines the input for creating one promo for a list of restaurants, with a period mode, dates,
 * type data, product types and a condition, plus a narrower update input.
 */
using telmeRex.Models.Promo.Common;
using telmeRex.Shared.Enums;

namespace telmeRex.Models.Promo.Restaurant;

public class RestaurantPromoCreateModel
{
    public List<Guid> RestaurantIds { get; set; }
    public PeriodMode PeriodMode { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public PromoType Type { get; set; }
    public PromoTypeData TypeData { get; set; }
    public List<PromoProductType> ProductTypes { get; set; }
    public PromoConditionType ConditionType { get; set; }
    public PromoConditionData ConditionData { get; set; }
}

/// <summary>
/// The update input carries only the two dates, so it cannot change the type, the data or the
/// conditions.
/// </summary>
public class RestaurantPromoUpdateModel
{
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
}
