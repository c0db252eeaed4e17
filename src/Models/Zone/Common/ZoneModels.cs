/*
 * Describes a delivery zone input (coordinates, center, time, minimum sum, price and optional time
 * window) and its stored form with an id.
 */
using telmeRex.Models.Common;

namespace telmeRex.Models.Zone.Common;

public class ZoneCreateModel
{
    public Guid RestaurantId { get; set; }
    public ZonePoint[] Coordinates { get; set; } = [];
    public Center Center { get; set; }
    public int DeliveryTime { get; set; }
    public int MinOrderSum { get; set; }
    public int Price { get; set; }
    /// <summary>
    /// The time window is optional here, unlike in restaurant schedules.
    /// </summary>
    public TimeOnly? TimeFrom { get; set; }
    public TimeOnly? TimeTo { get; set; }
    public int[] Days { get; set; } = [];
}

public class ZoneDto : ZoneCreateModel
{
    public Guid Id { get; set; }
}
