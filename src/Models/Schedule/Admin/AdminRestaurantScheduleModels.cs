/*
 * Describes an opening schedule input for a restaurant (a date span with an optional end, week day
 * numbers and a daily time window) and its stored form, which adds ids and a deleted flag.
 */
namespace telmeRex.Models.Schedule.Admin;

public class AdminRestaurantScheduleModel
{
    public DateOnly DateFrom { get; set; }
    public DateOnly? DateTo { get; set; }
    public int[] Days { get; set; } = [];
    public TimeOnly TimeFrom { get; set; }
    public TimeOnly TimeTo { get; set; }
}

public class AdminRestaurantScheduleDto : AdminRestaurantScheduleModel
{
    public Guid Id { get; set; }
    public Guid RestaurantId { get; set; }
    public bool IsDeleted { get; set; }
}
