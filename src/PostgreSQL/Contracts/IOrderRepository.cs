/*
 * Declares order data access for customers: paged history, fetching by id or group, creating,
 * joining a group order, updating, converting a draft, status changes, deleting, managing
 * positions and ratings.
 */
using NetTopologySuite.Geometries;
using telmeRex.Models.Order.Common;
using telmeRex.Models.Order.Customer;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IOrderRepository
{
    Task<PagedList<CustomerOrderDto>> GetOrdersAsync(CustomerOrdersPageFilter filter, Guid customerId);
    /// <summary>
    /// The two flags, isTracking and fullInfo, both default to false.
    /// </summary>
    Task<Order> GetOrderAsync(Guid id, bool isTracking = false, bool fullInfo = false);
    Task<Order> GetGroupOrderAsync(Guid groupId);
    Task<Order> CreateOrderAsync(CustomerOrderCreateModel model, CustomerOrderPositionItem[] dishItems, Guid zoneId, Guid customerId);
    /// <summary>
    /// Joining takes the address, date, restaurant, zone, customer and point as separate arguments,
    /// while creation takes only the model, the dish items, the zone and the customer.
    /// </summary>
    Task<Order> JoinToOrderAsync(Guid groupId, CustomerOrderJoinModel model, CustomerOrderPositionItem[] dishItems,
        string address, DateTime date, Guid restaurantId, Guid zoneId, Guid customerId, Point coordinates);
    Task<Order> UpdateOrderAsync(Order order, CustomerOrderUpdateModel model);
    Task<Order> CreateOrderFromDraftAsync(Order order);
    /// <summary>
    /// Each status method takes the order and the acting user's id, and returns an Order.
    /// </summary>
    Task<Order> CancelOrderAsync(Order order, Guid userId);
    Task<Order> SetOrderDeliveredAsync(Order order, Guid userId);
    Task<Order> SetOrderAcceptedAsync(Order order, Guid userId);
    Task<Order> SetOrderAssembledAsync(Order order, Guid userId);
    Task<bool> DeleteOrderAsync(Order order);
    Task<bool> IsExistOrderDishAsync(Guid orderId, Guid dishId);
    /// <summary>
    /// Price is a decimal here, while Dish.Price is an int.
    /// </summary>
    Task<OrderPosition> AddPositionToOrderAsync(Guid orderId, Guid dishId, decimal price, int count);
    Task<OrderPosition> GetOrderPositionAsync(Guid id);
    Task<OrderPosition> UpdateOrderPositionAsync(OrderPosition position, OrderPositionUpdateModel model);
    Task<bool> DeleteOrderPositionAsync(OrderPosition position);
    /// <summary>
    /// Rating existence is checked for a pair of order and customer.
    /// </summary>
    Task<bool> IsExistOrderRatingAsync(Guid orderId, Guid customerId);
    Task CreateOrderRatingAsync(Guid orderId, Guid restaurantId, CustomerOrderRatingCreateModel model, Guid customerId);
}
