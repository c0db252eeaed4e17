/*
 * Gives the minutes an order takes from its zone (zero for take-away) and checks dish availability
 * against category schedules.
 */
using telmeRex.Models.Dish.Common;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Extensions;

public static class OrderDishExtensions
{
    public static int GetPreparationMinutes(this Order order)
    {
        // Returns 0 for take-away and also when Zone is null.
        return order.IsTakeAway ? 0 : order.Zone?.DeliveryTime ?? 0;
    }

    public static bool IsAvailableAt(this IEnumerable<Category> categories, DayOfWeek day, TimeOnly time)
    {
        // Any non-deleted category with a null Schedule counts as always open; an empty category
        // list yields false. Both time bounds are inclusive.
        return categories.Any(x => !x.IsDeleted && (x.Schedule == null ||
            x.Schedule.Any(s => s.Days.Contains((int)day) && s.TimeFrom <= time && s.TimeTo >= time)));
    }

    public static bool DishIsNotAvailable(this DishCategoryItem item, DayOfWeek day, TimeOnly time)
    {
        return item.IsDeleted || item.IsHidden || !item.Categories.IsAvailableAt(day, time);
    }
}
