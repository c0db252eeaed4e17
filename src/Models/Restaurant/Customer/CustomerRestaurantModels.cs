/*
 * Defines the customer-facing restaurant list and details shapes, with a choice between delivery
 * and take-away and optional coordinates for the details request.
 */
namespace telmeRex.Models.Restaurant.Customer;

/// <summary>
/// Delivery is 0 and TakeAway is 1, so an unset DeliveryType means Delivery.
/// </summary>
public enum DeliveryType
{
    Delivery,
    TakeAway
}

public class CustomerRestaurantPageFilter
{
    public int Page { get; set; } = 1;
    public int Count { get; set; } = 20;
}

public class CustomerRestaurantDetailsFilter
{
    public double? Lat { get; set; }
    public double? Lng { get; set; }
    public DeliveryType DeliveryType { get; set; }
}

public class CustomerRestaurantDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Address { get; set; }
    public bool HasDelivery { get; set; }
    public bool HasTakeAway { get; set; }
    public bool IsOpen { get; set; }
}

public class CustomerRestaurantDetailsDto : CustomerRestaurantDto
{
    /// <summary>
    /// The delivery fields are nullable ints, so a details result can leave them empty.
    /// </summary>
    public int? DeliveryTime { get; set; }
    public int? DeliveryPrice { get; set; }
    public int? MinOrderSum { get; set; }
}
