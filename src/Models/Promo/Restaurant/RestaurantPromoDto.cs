/*
 * Defines how a restaurant promo is read back, with its type data, condition data, flags and
 * weekly schedule entries; each schedule entry refers to its promo through PromoId.
 */
using telmeRex.Models.Promo.Common;
using telmeRex.Shared.Enums;

namespace telmeRex.Models.Promo.Restaurant;

public class RestaurantPromoDto
{
    public Guid Id { get; set; }
    public Guid RestaurantId { get; set; }
    public DateTime DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public PromoType Type { get; set; }
    public PromoTypeData TypeData { get; set; }
    public bool Distributing { get; set; }
    public PromoConditionType ConditionType { get; set; }
    public PromoConditionData ConditionData { get; set; }
    public string ExceptionType { get; set; }
    public string ExceptionData { get; set; }
    public bool IsDeleted { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// Schedule has no initializer, so it is null until set and should be checked before iterating.
    /// </summary>
    public IEnumerable<RestaurantPromoScheduleDto> Schedule { get; set; }
}

public class RestaurantPromoScheduleDto
{
    public Guid Id { get; set; }
    public Guid PromoId { get; set; }
    /// <summary>
    /// Days holds day numbers; nothing in this type limits their range.
    /// </summary>
    public int[] Days { get; set; }
    public TimeOnly TimeFrom { get; set; }
    public TimeOnly TimeTo { get; set; }
    public bool IsDeleted { get; set; }
}
