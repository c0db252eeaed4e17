/*
 * Maps a Promo entity to RestaurantPromoDto. Most fields are copied one to one, while IsActive and
 * the schedule list are derived.
 */
using telmeRex.Models.Promo.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.Services.Extensions
{
    /// <summary>
    /// Расширения для работы с моделью промоакций.
    /// </summary>
    public static class PromoExtensions
    {
        /// <summary>
        /// Преобразует модель промоакции в модель.
        /// </summary>
        /// <param name="promo"></param>
        /// <returns></returns>
        public static RestaurantPromoDto ConvertPromoDto(this Promo promo)
        {
            // IsActive is true only when the promo is not deleted and DateTo is either unset or
            // later than DateTime.UtcNow at the moment of mapping. For example, a DateTo one hour
            // ago gives false even for an undeleted promo. Deleted schedules are filtered out, so
            // every returned schedule has IsDeleted false. Schedule is a lazy Where/Select
            // sequence, so PromoSchedules is read again each time it is enumerated. A null
            // PromoSchedules makes Where throw.
            return new RestaurantPromoDto()
            {
                Id = promo.Id,
                RestaurantId = promo.RestaurantId,
                DateFrom = promo.DateFrom,
                DateTo = promo.DateTo,
                Type = promo.Type,
                TypeData = promo.TypeData,
                Distributing = promo.Distributing,
                ConditionType = promo.ConditionType,
                ConditionData = promo.ConditionData,
                ExceptionType = promo.ExceptionType,
                ExceptionData = promo.ExceptionData,
                IsDeleted = promo.IsDeleted,
                IsActive = !promo.IsDeleted && (promo.DateTo == null || promo.DateTo.Value > DateTime.UtcNow),
                Schedule = promo.PromoSchedules.Where(s => !s.IsDeleted).Select(s => new RestaurantPromoScheduleDto()
                {
                    Id = s.Id,
                    PromoId = s.PromoId,
                    Days = s.Days,
                    TimeFrom = s.TimeFrom,
                    TimeTo = s.TimeTo,
                    IsDeleted = s.IsDeleted
                })
            };
        }
    }
}
