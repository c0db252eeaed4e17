/*
 * Stores one opening window: a date span with an optional end, day numbers matched against
 * DayOfWeek (Sunday is 0), daily times and a deleted flag.
 */
namespace telmeRex.PostgreSQL.Restaurant.Models;

public class RestaurantSchedule
{
    public Guid Id { get; set; }
    public Guid RestaurantId { get; set; }
    public Restaurant Restaurant { get; set; }
    public DateOnly DateFrom { get; set; }
    public DateOnly? DateTo { get; set; }
    public int[] Days { get; set; } = [];
    public TimeOnly TimeFrom { get; set; }
    public TimeOnly TimeTo { get; set; }
    public bool IsDeleted { get; set; }
}
