/*
 * Lets a restaurant manager move an order through its statuses and edit the order's dish
 * positions, with every change written through the order repository. Each public method first
 * loads the order or position, then checks that the current user manages the order's restaurant,
 * then checks the order status, and only then calls the matching repository method. The result is
 * converted to a DTO with the extension converters. Because of this order, a missing record is
 * reported before an access error, and an access error before a status error.
 */
using telmeRex.Models.Order.Common;
using telmeRex.Models.Order.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.Services.Contracts;
using telmeRex.Services.Extensions;
using telmeRex.Shared.Enums;
using telmeRex.Utils;

namespace telmeRex.Services;

public class RestaurantOrderService : IRestaurantOrderService
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly IOrderRepository _repo;
    private readonly IRestaurantRepository _restaurantRepo;
    private readonly IDishRepository _dishRepo;
    private readonly IMenuRepository _menuRepo;
    /// <summary>
    /// Gives the current user's Guid, which is used for the manager check and, on status changes,
    /// is also passed to the repository.
    /// </summary>
    private readonly IUserAccessor _userAccessor;

    public RestaurantOrderService(IUnitOfWork unitOfWork, IOrderRepository repo, IRestaurantRepository restaurantRepo, IDishRepository dishRepo, IMenuRepository menuRepo, IUserAccessor userAccessor)
    {
        _unitOfWork = unitOfWork;
        _repo = repo;
        _restaurantRepo = restaurantRepo;
        _dishRepo = dishRepo;
        _menuRepo = menuRepo;
        _userAccessor = userAccessor;
    }

    /// <summary>
    /// Moves an order to assembled, which is only allowed from Accepted, so the path is Created,
    /// then Accepted, then assembled.
    /// </summary>
    public async Task<RestaurantOrderDto> SetOrderAssembledAsync(Guid id)
    {
        var existedOrder = await _repo.GetOrderAsync(id, true, false);

        if (existedOrder == null)
        {
            throw new ResultNullParameterException("Order not found", "0014");
        }

        var userId = _userAccessor.GetUserGuid();

        // The manager check uses the order's own RestaurantId, so a manager of one restaurant
        // cannot change another restaurant's orders.
        if (!await _restaurantRepo.IsRestaurantManagerAsync(existedOrder.RestaurantId, userId))
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        if (existedOrder.Status != (byte)OrderStatus.Accepted)
        {
            throw new ValidationParameterException("Order is not in valid status", "0083");
        }

        return (await _repo.SetOrderAssembledAsync(existedOrder, userId)).ConvertToRestaurantOrderDto();
    }

    public async Task<RestaurantOrderDto> CancelOrderAsync(Guid id)
    {
        var existedOrder = await _repo.GetOrderAsync(id, true, false);

        if (existedOrder == null)
        {
            throw new ResultNullParameterException("Order not found", "0014");
        }

        var userId = _userAccessor.GetUserGuid();

        if (!await _restaurantRepo.IsRestaurantManagerAsync(existedOrder.RestaurantId, userId))
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        // Cancelling is allowed from Created or Accepted, so an order that is already assembled is
        // refused with code 0083.
        if (existedOrder.Status is not ((byte)OrderStatus.Accepted or (byte)OrderStatus.Created))
        {
            throw new ValidationParameterException("Order is not in valid status", "0083");
        }

        return (await _repo.CancelOrderAsync(existedOrder, userId)).ConvertToRestaurantOrderDto();
    }

    public async Task<RestaurantOrderDto> SetOrderAcceptedAsync(Guid id)
    {
        var existedOrder = await _repo.GetOrderAsync(id, true, false);

        if (existedOrder == null)
        {
            throw new ResultNullParameterException("Order not found", "0014");
        }

        var userId = _userAccessor.GetUserGuid();

        if (!await _restaurantRepo.IsRestaurantManagerAsync(existedOrder.RestaurantId, userId))
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        // Accepting is only allowed from Created, so accepting the same order twice fails on the
        // second call.
        if (existedOrder.Status != (byte)OrderStatus.Created)
        {
            throw new ValidationParameterException("Order is not in valid status", "0083");
        }

        return (await _repo.SetOrderAcceptedAsync(existedOrder, userId)).ConvertToRestaurantOrderDto();
    }

    /// <summary>
    /// Adds a dish to an order that is still Created, taking the dish's price at the time it is
    /// added rather than any price from the request.
    /// </summary>
    public async Task<PositionDto> AddPositionToOrderAsync(OrderPositionAddItem item)
    {
        var existedOrder = await _repo.GetOrderAsync(item.OrderId);

        if (existedOrder == null)
        {
            throw new ResultNullParameterException("Order not found", "0014");
        }

        if (!await _restaurantRepo.IsRestaurantManagerAsync(existedOrder.RestaurantId, _userAccessor.GetUserGuid()))
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        if (existedOrder.Status != (byte)OrderStatus.Created)
        {
            throw new ValidationParameterException("Order is not in valid status", "0083");
        }

        // The dish must belong to this restaurant's active menu, found here by the order's
        // restaurant.
        var menuId = await _menuRepo.GetActiveMenuIdAsync(existedOrder.RestaurantId);

        var dish = await _dishRepo.GetDishAsync(item.Dish, false, true);

        // All returns true for an empty list, so a dish with no categories counts as not found. A
        // dish whose categories are all deleted, or all in another menu, is also rejected with
        // 0012.
        if (dish == null 
            || dish.IsHidden
            || dish.DishCategories.All(x => x.Category.IsDeleted || x.Category.MenuId != menuId))
        {
            throw new ResultNullParameterException("Dish not found", "0012");
        }

        // Each dish can appear in an order only once; to change the quantity, use
        // UpdatePositionAsync instead.
        if (await _repo.IsExistOrderDishAsync(item.OrderId, dish.Id))
        {
            throw new ValidationParameterException("Position exists", "0087");
        }

        return (await _repo.AddPositionToOrderAsync(item.OrderId, dish.Id, dish.Price, item.Count)).ConvertToPositionDto(dish.Title);
    }

    /// <summary>
    /// Reaches the restaurant and status through existedPosition.Order, so it needs
    /// GetOrderPositionAsync to return the position with its Order filled in.
    /// </summary>
    public async Task<PositionDto> UpdatePositionAsync(Guid id, OrderPositionUpdateModel model)
    {
        var existedPosition = await _repo.GetOrderPositionAsync(id);

        if (existedPosition == null)
        {
            throw new ResultNullParameterException("Position not found", "0015");
        }

        if (!await _restaurantRepo.IsRestaurantManagerAsync(existedPosition.Order.RestaurantId, _userAccessor.GetUserGuid()))
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        if (existedPosition.Order.Status != (byte)OrderStatus.Created)
        {
            throw new ValidationParameterException("Order is not in valid status", "0083");
        }

        return (await _repo.UpdateOrderPositionAsync(existedPosition, model)).ConvertToPositionDto(); 
    }

    public async Task<bool> DeletePositionAsync(Guid id)
    {
        var position = await _repo.GetOrderPositionAsync(id);

        if (position == null)
        {
            // An unknown position returns false instead of throwing, unlike UpdatePositionAsync.
            // The access and status checks still throw.
            return false;
        }

        if (!await _restaurantRepo.IsRestaurantManagerAsync(position.Order.RestaurantId, _userAccessor.GetUserGuid()))
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        if (position.Order.Status != (byte)OrderStatus.Created)
        {
            throw new ValidationParameterException("Order is not in valid status", "0083");
        }

        return await _repo.DeleteOrderPositionAsync(position);
    }
}
