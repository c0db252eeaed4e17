/*
 * Customer order shapes. Create extends update by adding the restaurant, map coordinates, a
 * takeaway flag and dish lines of id and count. Read shapes share CustomerOrderBaseDto:
 * CustomerOrderDto adds delivery time, positions and address details, while
 * CustomerOrderPaymentDetails adds the sums and card and debt flags.
 */
using telmeRex.Models.Common;

namespace telmeRex.Models.Order.Customer;

public class CustomerOrdersPageFilter
{
    public int Page { get; set; } = 1;
    public int Count { get; set; } = 20;
}

public class CustomerOrderPositionCreateItemBase
{
    public Guid Id { get; set; }
    public int Count { get; set; }
}

/// <summary>
/// Holds only dish lines, each an id with a count, defaulting to an empty collection.
/// </summary>
public class CustomerOrderJoinModel
{
    public IReadOnlyCollection<CustomerOrderPositionCreateItemBase> Dishes { get; set; } = [];
}

public class CustomerOrderUpdateModel
{
    public DateTime Date { get; set; }
    public string Address { get; set; }
    public string AddressDetails { get; set; }
    public string Phone { get; set; }
    public string Comment { get; set; }
}

public class CustomerOrderCreateModel : CustomerOrderUpdateModel
{
    public Guid RestaurantId { get; set; }
    public ZonePoint Coordinates { get; set; }
    public bool IsTakeAway { get; set; }
    public IReadOnlyCollection<CustomerOrderPositionCreateItemBase> Dishes { get; set; } = [];
}

public class CustomerOrderPaymentDetailsModel
{
    public DateTime OrderDate { get; set; }
}

public class CustomerOrderRatingCreateModel
{
    public int Rating { get; set; }
    public string Comment { get; set; }
}

public class CustomerOrderPositionItem
{
    public Guid Id { get; set; }
    public Guid DishId { get; set; }
    public string Title { get; set; }
    public decimal Price { get; set; }
    public int Count { get; set; }
}

public class CustomerRestaurantOrderDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
}

public class CustomerOrderStatusOrderDto
{
    public int Status { get; set; }
    public string Message { get; set; }
}

/// <summary>
/// Fields common to order read shapes, including a group id alongside the order id and a nested
/// status with a numeric code and a message.
/// </summary>
public class CustomerOrderBaseDto
{
    public Guid Id { get; set; }
    public Guid GroupId { get; set; }
    public DateTime Date { get; set; }
    public string Address { get; set; }
    public CustomerRestaurantOrderDto Restaurant { get; set; }
    public CustomerOrderStatusOrderDto OrderStatus { get; set; }
    public bool IsTakeAway { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
}

public class CustomerOrderDto : CustomerOrderBaseDto
{
    public int DeliveryTime { get; set; }
    public IEnumerable<CustomerOrderPositionItem> Positions { get; set; }
    public string AddressDetails { get; set; }
}

/// <summary>
/// The payment view: the total with its compensated and purse parts as decimals, the minimum order
/// sum as a whole int, and flags for a bound card, whether binding is allowed and bank debt.
/// </summary>
public class CustomerOrderPaymentDetails : CustomerOrderBaseDto
{
    public int MinOrderSum { get; set; }
    public string ExtendedCode { get; set; }
    public string Message { get; set; }
    public decimal Sum { get; set; }
    public decimal CompensationSum { get; set; }
    public decimal PurseSum { get; set; }
    public bool HasBindingCard { get; set; }
    public bool IsAllowToBindCard { get; set; }
    public bool HasBankDebt { get; set; }
}
