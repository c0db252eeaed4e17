using telmeRex.Models.Schedule.Admin;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.Services.Extensions
{
    /// <summary>
    /// Расширения для работы с моделью расписания ресторана.
    /// </summary>
    public static class ScheduleExtensions
    {
        /// <summary>
        /// Преобразует модель у модель администратора ресторана.
        /// </summary>
        /// <param name="schedule">Расписание ресторана.</param>
        /// <returns></returns>
        public static AdminRestaurantScheduleDto ConvertToScheduleDto(this RestaurantSchedule schedule)
        {
            return new AdminRestaurantScheduleDto()
            {
                Id = schedule.Id,
                RestaurantId = schedule.RestaurantId,
                DateFrom = schedule.DateFrom,
                DateTo = schedule.DateTo,
                Days = schedule.Days,
                TimeFrom = schedule.TimeFrom,
                TimeTo = schedule.TimeTo,
                IsDeleted = schedule.IsDeleted
            };
        }
    }
}
