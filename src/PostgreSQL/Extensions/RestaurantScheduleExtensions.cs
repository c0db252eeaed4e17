/*
 * Checks whether any live schedule covers a moment plus its preparation time, and converts UTC
 * into the restaurant's local time.
 */
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Extensions;

public static class RestaurantScheduleExtensions
{
    public static bool IsRestaurantOpenForCustomer(this IEnumerable<RestaurantSchedule> schedules, DateTime date,
        int preparationMinutes)
    {
        var day = DateOnly.FromDateTime(date);
        var time = TimeOnly.FromDateTime(date).ToTimeSpan();
        // readyTime stays a TimeSpan, so a ready time past midnight exceeds every TimeTo and the
        // check fails.
        var readyTime = time + TimeSpan.FromMinutes(preparationMinutes);
        // Days must use DayOfWeek numbering, with Sunday as 0. The order must also be ready by
        // TimeTo: 21:30 plus 45 minutes gives 22:15, which fails a window ending at 22:00.
        return schedules.Any(x => !x.IsDeleted
                                  && x.DateFrom <= day && (x.DateTo == null || x.DateTo >= day)
                                  && x.Days.Contains((int)date.DayOfWeek)
                                  && x.TimeFrom.ToTimeSpan() <= time && readyTime <= x.TimeTo.ToTimeSpan());
    }

    public static DateTime ToRestaurantTime(this Models.Restaurant restaurant, DateTime utcDate)
    {
        // An empty or null TimeZone returns the input unchanged; an unknown id makes
        // FindSystemTimeZoneById throw.
        return string.IsNullOrEmpty(restaurant.TimeZone)
            ? utcDate
            : TimeZoneInfo.ConvertTimeFromUtc(utcDate, TimeZoneInfo.FindSystemTimeZoneById(restaurant.TimeZone));
    }
}
