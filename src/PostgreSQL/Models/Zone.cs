/*
 * Entity for a restaurant's zone, holding a polygon area, an optional circle, delivery time,
 * minimum order sum, price, an optional time window, day numbers and a soft-delete flag.
 */
using NetTopologySuite.Geometries;
using NpgsqlTypes;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class Zone
{
    public Guid Id { get; set; }
    public Guid RestaurantId { get; set; }
    public Restaurant Restaurant { get; set; }
    public Polygon Coordinates { get; set; }
    public NpgsqlCircle? Center { get; set; }
    public int DeliveryTime { get; set; }
    public int MinOrderSum { get; set; }
    public int Price { get; set; }
    public TimeOnly? TimeFrom { get; set; }
    public TimeOnly? TimeTo { get; set; }
    public int[] Days { get; set; } = [];
    public bool IsDeleted { get; set; }
}
