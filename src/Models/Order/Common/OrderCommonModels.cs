/*
 * Order position shapes: a full position with a decimal price and timestamps, an add request
 * naming the order, dish and count, and a count-only update.
 */
namespace telmeRex.Models.Order.Common;

public class PositionDto
{
    public Guid Id { get; set; }
    public Guid DishId { get; set; }
    public string Title { get; set; }
    public decimal Price { get; set; }
    public int Count { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
}

public class OrderPositionAddItem
{
    public Guid OrderId { get; set; }
    public Guid Dish { get; set; }
    public int Count { get; set; }
}

public class OrderPositionUpdateModel
{
    public int Count { get; set; }
}
