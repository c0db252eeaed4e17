/*
 * Creates and changes customer orders, their positions and their ratings. Each order belongs to a
 * group. CreateOrderAsync starts a group with a fresh GroupId, JoinToOrderAsync adds or extends
 * the calling customer's own order in an existing group, and GetGroupOrderAsync returns the
 * group's earliest order. Status changes go through SetStatusAsync. The update, status and delete
 * methods expect an order loaded with tracking.
 */
using Microsoft.EntityFrameworkCore;
using NetTopologySuite.Geometries;
using telmeRex.Models.Order.Common;
using telmeRex.Models.Order.Customer;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Services.Extensions;
using telmeRex.Shared.Enums;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class OrderRepository(RestaurantDbContext context) : IOrderRepository
{
    private readonly RestaurantDbContext _context = context;

    private IQueryable<Order> Orders => _context.Orders.Where(x => !x.IsDeleted).Include(x => x.Restaurant);

    /// <summary>
    /// The filtered Include loads only non-deleted positions, each with its dish. The restaurant
    /// comes with its schedules and the order with its zone.
    /// </summary>
    private IQueryable<Order> FullOrders => Orders
        .Include(x => x.Restaurant).ThenInclude(x => x.RestaurantSchedules)
        .Include(x => x.Zone)
        .Include(x => x.OrderPositions.Where(p => !p.IsDeleted)).ThenInclude(x => x.Dish);

    public async Task<PagedList<CustomerOrderDto>> GetOrdersAsync(CustomerOrdersPageFilter filter, Guid customerId)
    {
        var orders = await FullOrders.AsNoTracking()
            .Where(x => x.CustomerId == customerId)
            .OrderByDescending(x => x.CreatedAt)
            .ToPagedListAsync(filter.Page, filter.Count);
        return new PagedList<CustomerOrderDto>(orders.Items.Select(x => x.ConvertToOrderDto()).ToList(),
            orders.Total, filter.Page, filter.Count);
    }

    /// <summary>
    /// fullInfo picks FullOrders, which adds positions, dishes, zone and restaurant schedules. With
    /// isTracking false, changes to the result are not saved.
    /// </summary>
    public Task<Order> GetOrderAsync(Guid id, bool isTracking = false, bool fullInfo = false)
    {
        var query = fullInfo ? FullOrders : Orders;
        return (isTracking ? query : query.AsNoTracking()).FirstOrDefaultAsync(x => x.Id == id);
    }

    public Task<Order> GetGroupOrderAsync(Guid groupId)
    {
        // Sorting by creation time returns the first order placed in the group, with its zone. The
        // result is null when the group has no live order.
        return Orders.AsNoTracking().Include(x => x.Zone)
            .Where(x => x.GroupId == groupId)
            .OrderBy(x => x.CreatedAt)
            .FirstOrDefaultAsync();
    }

    public async Task<Order> CreateOrderAsync(CustomerOrderCreateModel model, CustomerOrderPositionItem[] dishItems,
        Guid zoneId, Guid customerId)
    {
        // Point takes X then Y, so longitude goes first. The SRID records the coordinate system of
        // the stored point.
        var order = new Order
        {
            GroupId = Guid.NewGuid(),
            CustomerId = customerId,
            RestaurantId = model.RestaurantId,
            ZoneId = zoneId,
            Status = (byte)OrderStatus.Draft,
            Coordinates = new Point(model.Coordinates.Lng, model.Coordinates.Lat) { SRID = 4326 },
            IsTakeAway = model.IsTakeAway,
            CreatedAt = DateTime.UtcNow
        };
        Fill(order, model);
        AddPositions(order, dishItems);
        _context.Orders.Add(order);
        await _context.SaveChangesAsync();
        return order;
    }

    public async Task<Order> JoinToOrderAsync(Guid groupId, CustomerOrderJoinModel model,
        CustomerOrderPositionItem[] dishItems, string address, DateTime date, Guid restaurantId, Guid zoneId,
        Guid customerId, Point coordinates)
    {
        // The customer's own order in the group is loaded with tracking, together with its live
        // positions, so repeat joins by the same customer extend the same order.
        var order = await _context.Orders.Include(x => x.OrderPositions.Where(p => !p.IsDeleted))
            .FirstOrDefaultAsync(x => x.GroupId == groupId && x.CustomerId == customerId && !x.IsDeleted);
        if (order is null)
        {
            order = new Order
            {
                GroupId = groupId,
                CustomerId = customerId,
                RestaurantId = restaurantId,
                ZoneId = zoneId,
                Status = (byte)OrderStatus.Draft,
                Address = address,
                Date = date,
                Coordinates = coordinates,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };
            _context.Orders.Add(order);
        }

        // Dishes already in the order are skipped, and their counts stay as they were. The Where
        // runs lazily while positions are added, so a dish repeated in dishItems is added only
        // once: an order holding A, joined with items A, B, B, gains B once.
        AddPositions(order, dishItems.Where(x => order.OrderPositions.All(p => p.DishId != x.DishId)));
        await _context.SaveChangesAsync();
        return order;
    }

    public async Task<Order> UpdateOrderAsync(Order order, CustomerOrderUpdateModel model)
    {
        Fill(order, model);
        await _context.SaveChangesAsync();
        return order;
    }

    /// <summary>
    /// Each status method only stores the new status and the update time. Transitions are not
    /// checked here, so callers decide which change is allowed.
    /// </summary>
    public Task<Order> CreateOrderFromDraftAsync(Order order) => SetStatusAsync(order, OrderStatus.Created);

    public Task<Order> CancelOrderAsync(Order order, Guid userId) => SetStatusAsync(order, OrderStatus.Cancel);

    public Task<Order> SetOrderDeliveredAsync(Order order, Guid userId) => SetStatusAsync(order, OrderStatus.Delivered);

    public Task<Order> SetOrderAcceptedAsync(Order order, Guid userId) => SetStatusAsync(order, OrderStatus.Accepted);

    public Task<Order> SetOrderAssembledAsync(Order order, Guid userId) => SetStatusAsync(order, OrderStatus.Delivering);

    /// <summary>
    /// Soft delete only; the positions are left as they are.
    /// </summary>
    public async Task<bool> DeleteOrderAsync(Order order)
    {
        order.IsDeleted = true;
        order.UpdatedAt = DateTime.UtcNow;
        return await _context.SaveChangesAsync() > 0;
    }

    public Task<bool> IsExistOrderDishAsync(Guid orderId, Guid dishId)
    {
        return _context.OrderPositions.AnyAsync(x => x.OrderId == orderId && x.DishId == dishId && !x.IsDeleted);
    }

    /// <summary>
    /// The position is linked by OrderId directly, so the order does not need to be loaded.
    /// </summary>
    public async Task<OrderPosition> AddPositionToOrderAsync(Guid orderId, Guid dishId, decimal price, int count)
    {
        var position = NewPosition(dishId, price, count);
        position.OrderId = orderId;
        _context.OrderPositions.Add(position);
        await _context.SaveChangesAsync();
        return position;
    }

    public Task<OrderPosition> GetOrderPositionAsync(Guid id)
    {
        // The position is loaded with tracking, so UpdateOrderPositionAsync and
        // DeleteOrderPositionAsync can save it. Positions of a deleted order count as missing.
        return _context.OrderPositions.Include(x => x.Order).Include(x => x.Dish)
            .FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted && !x.Order.IsDeleted);
    }

    public async Task<OrderPosition> UpdateOrderPositionAsync(OrderPosition position, OrderPositionUpdateModel model)
    {
        position.Count = model.Count;
        position.UpdatedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();
        return position;
    }

    public async Task<bool> DeleteOrderPositionAsync(OrderPosition position)
    {
        position.IsDeleted = true;
        position.UpdatedAt = DateTime.UtcNow;
        return await _context.SaveChangesAsync() > 0;
    }

    public Task<bool> IsExistOrderRatingAsync(Guid orderId, Guid customerId)
    {
        return _context.OrderRatings.AnyAsync(x => x.OrderId == orderId && x.CustomerId == customerId);
    }

    public async Task CreateOrderRatingAsync(Guid orderId, Guid restaurantId, CustomerOrderRatingCreateModel model,
        Guid customerId)
    {
        _context.OrderRatings.Add(new OrderRating
        {
            OrderId = orderId,
            RestaurantId = restaurantId,
            CustomerId = customerId,
            Rating = model.Rating,
            Comment = model.Comment,
            CreatedAt = DateTime.UtcNow
        });
        await _context.SaveChangesAsync();
    }

    private async Task<Order> SetStatusAsync(Order order, OrderStatus status)
    {
        // Status is stored as the byte of the OrderStatus value.
        order.Status = (byte)status;
        order.UpdatedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();
        return order;
    }

    /// <summary>
    /// Fill overwrites date, address, address details, phone and comment. Restaurant, zone,
    /// coordinates and positions are not touched.
    /// </summary>
    private static void Fill(Order order, CustomerOrderUpdateModel model)
    {
        order.Date = model.Date;
        order.Address = model.Address;
        order.AddressDetails = model.AddressDetails;
        order.Phone = model.Phone;
        order.Comment = model.Comment;
        order.UpdatedAt = DateTime.UtcNow;
    }

    private static void AddPositions(Order order, IEnumerable<CustomerOrderPositionItem> dishItems)
    {
        foreach (var item in dishItems)
        {
            order.OrderPositions.Add(NewPosition(item.DishId, item.Price, item.Count));
        }
    }

    /// <summary>
    /// Price is stored on the position as passed in, so later changes to the dish's price do not
    /// alter it.
    /// </summary>
    private static OrderPosition NewPosition(Guid dishId, decimal price, int count)
    {
        return new OrderPosition
        {
            DishId = dishId, Price = price, Count = count, CreatedAt = DateTime.UtcNow, UpdatedAt = DateTime.UtcNow
        };
    }
}
