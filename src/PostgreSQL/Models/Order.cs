/*
 * Stores an order with group, customer, restaurant and optional zone, a byte status, address,
 * point coordinates and a take-away flag, together with its priced positions and separate ratings.
 */
using NetTopologySuite.Geometries;

namespace telmeRex.PostgreSQL.Restaurant.Models;

public class Order
{
    public Guid Id { get; set; }
    public Guid GroupId { get; set; }
    public Guid CustomerId { get; set; }
    public Guid RestaurantId { get; set; }
    public Restaurant Restaurant { get; set; }
    /// <summary>
    /// ZoneId is nullable; GetPreparationMinutes returns 0 when Zone is null or the order is
    /// take-away.
    /// </summary>
    public Guid? ZoneId { get; set; }
    public Zone Zone { get; set; }
    /// <summary>
    /// Status is a raw byte, and no enum in this code names its values.
    /// </summary>
    public byte Status { get; set; }
    public DateTime Date { get; set; }
    public string Address { get; set; }
    public string AddressDetails { get; set; }
    public Point Coordinates { get; set; }
    public string Phone { get; set; }
    public string Comment { get; set; }
    public bool IsTakeAway { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
    public ICollection<OrderPosition> OrderPositions { get; set; } = [];
}

public class OrderPosition
{
    public Guid Id { get; set; }
    public Guid OrderId { get; set; }
    public Order Order { get; set; }
    public Guid DishId { get; set; }
    public Dish Dish { get; set; }
    public decimal Price { get; set; }
    public int Count { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
}

/// <summary>
/// A rating stores the restaurant and customer ids beside the order id; the order contract checks
/// for existence per order and customer.
/// </summary>
public class OrderRating
{
    public Guid Id { get; set; }
    public Guid OrderId { get; set; }
    public Guid RestaurantId { get; set; }
    public Guid CustomerId { get; set; }
    public int Rating { get; set; }
    public string Comment { get; set; }
    public DateTime CreatedAt { get; set; }
}
