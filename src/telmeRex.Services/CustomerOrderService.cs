/*
 * Implements the customer side of ordering: a customer builds a draft order for a restaurant,
 * edits its dish positions, validates and prices it through the payment API, and turns it into a
 * placed order. After that the customer can cancel it, confirm delivery or rate it. Methods that
 * act on an existing order or position read the caller from IUserAccessor and reject orders owned
 * by another customer, and the status changes they make are guarded by a check on OrderStatus.
 * Dish lists from requests pass through GetDishItem, which checks them against the restaurant's
 * active menu and merges repeats. Draft validation and placement share GetValidateOrderAsync and
 * GetChecksResultOrderAsync, which report restaurant, zone and dish problems as response codes
 * instead of exceptions.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using telmeRex.HttpWrappers.Interfaces;
using telmeRex.Models.Dish.Common;
using telmeRex.Models.Order.Common;
using telmeRex.Models.Order.Customer;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Extensions;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Services.Contracts;
using telmeRex.Services.Extensions;
using telmeRex.Shared.Enums;
using telmeRex.Utils;

namespace telmeRex.Services;

public class CustomerOrderService : ICustomerOrderService
{
    /// <summary>
    /// Collaborators are injected once through the constructor. _userAccessor supplies the current
    /// user's Guid, organisation id and request id. _apiCoreWrapper supplies the payment checks.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;
    private readonly IOrderRepository _repo;
    private readonly IDishRepository _dishRepo;
    private readonly IRestaurantRepository _restaurantRepo;
    private readonly IMenuRepository _menuRepo;
    private readonly IUserAccessor _userAccessor;
    private readonly ILogger<CustomerOrderService> _logger;
    private readonly IApiCoreWrapper _apiCoreWrapper;

    public CustomerOrderService(
        IUnitOfWork unitOfWork,
        IOrderRepository repo,
        IDishRepository dishRepo,
        IRestaurantRepository restaurantRepo,
        IMenuRepository menuRepo,
        IUserAccessor userAccessor,
        ILogger<CustomerOrderService> logger,
        IApiCoreWrapper apiCoreWrapper)
    {
        _unitOfWork = unitOfWork;
        _repo = repo;
        _dishRepo = dishRepo;
        _restaurantRepo = restaurantRepo;
        _menuRepo = menuRepo;
        _userAccessor = userAccessor;
        _logger = logger;
        _apiCoreWrapper = apiCoreWrapper;
    }

    public async Task<PagedList<CustomerOrderDto>> GetOrdersAsync(CustomerOrdersPageFilter filter)
    {
        // Lists only the caller's orders, because the current user Guid is passed to the
        // repository together with the paging filter.
        return await _repo.GetOrdersAsync(filter, _userAccessor.GetUserGuid());
    }

    public async Task<CustomerOrderDto?> GetOrderAsync(Guid id)
    {
        // Existence is checked before ownership, so a missing order gives code 0014 and another
        // customer's order gives 0002.
        var order = await _repo.GetOrderAsync(id, false, true);
        if (order == null)
        {
            throw new ResultNullParameterException("Order not found", "0014");
        }

        if (order.CustomerId != _userAccessor.GetUserGuid())
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        return order.ConvertToOrderDto();
    }

    public async Task<CustomerOrderDto> CreateOrderAsync(CustomerOrderCreateModel model)
    {
        // The request id is captured once and put at the start of every log line, so all entries
        // for one call can be matched up.
        var requestId = _userAccessor.GetRequestId();
        var customerId = _userAccessor.GetUserGuid();

        _logger.LogInformation(
            "{RequestId} - Started saving draft order (RestaurantId = {restaurantId}, CustomerId = {customerId})",
            requestId, model.RestaurantId, customerId);

        // The checks run in a fixed order: restaurant, delivery zone, active menu, dishes, then
        // organisation permission. The first failure throws, and the repository's CreateOrderAsync
        // is reached only after all of them pass.
        var restaurantDto = await _restaurantRepo.FindRestaurantDtoAsync(model.RestaurantId);
        if (restaurantDto == null || !restaurantDto.IsActive)
        {
            _logger.LogError("{RequestId} - Failed to create order draft ({@Order}): Restaurant not found", requestId,
                model);
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        // NetTopologySuite's Point takes X then Y, so longitude goes first. A null zone for that
        // point is reported to the caller as a wrong address.
        var zone = await _restaurantRepo.GetRestaurantZoneAsync(restaurantDto.Id,
            new NetTopologySuite.Geometries.Point(model.Coordinates.Lng, model.Coordinates.Lat));
        if (zone == null)
        {
            _logger.LogError("{RequestId} - Failed to create order draft ({@Order}): Zone not found", requestId, model);
            throw new ValidationParameterException("Wrong address", "0143");
        }

        var menuId = await _menuRepo.GetActiveMenuIdAsync(model.RestaurantId);
        // Guid.Empty is what this code treats as the restaurant having no active menu.
        if (menuId == Guid.Empty)
        {
            _logger.LogError("{RequestId} - Failed to create order draft ({@Order}): Menu not found", requestId, model);
            throw new ResultNullParameterException("Menu not found", "0010");
        }

        // Materialised once because GetDishItem returns a deferred query, and the result is reused
        // below both for saving and for building the response.
        var dishItems = (await GetDishItem(model.Dishes, menuId)).ToArray();
        
        var organisationId = _userAccessor.GetOrganisationId();

        // Permission depends on the caller's organisation, not on the customer. Because it is
        // checked after dish validation, an invalid dish reports 0012 before a forbidden
        // restaurant would report 0018.
        var isAllowed = await _restaurantRepo.IsRestaurantAllowedAsync(organisationId, restaurantDto.Id);
        if (!isAllowed)
        {
            _logger.LogError("{RequestId} - Failed to create order draft ({@Order}): Restaurant not allowed", requestId, model);
            throw new ResultNullParameterException("Restaurant not allowed", "0018");
        }
        
        var order = await _repo.CreateOrderAsync(model, dishItems, zone.Id, customerId);
        _logger.LogInformation("{RequestId} - Order draft saved (Id = {Id})", requestId, order.Id);

        // The saved entity is given the zone loaded above so ConvertToOrderDto can read it.
        // JoinWithPositions pairs the merged dish items with the stored order positions for the
        // response.
        order.Zone = zone;
        var items = dishItems.JoinWithPositions(order.OrderPositions);
        return order.ConvertToOrderDto(restaurantDto, items);
    }

    public async Task<CustomerOrderDto> UpdateOrderAsync(Guid id, CustomerOrderUpdateModel model)
    {
        var requestId = _userAccessor.GetRequestId();
        var customerId = _userAccessor.GetUserGuid();

        _logger.LogInformation("{RequestId} - Started updating draft order (id = {id}), CustomerId = {customerId})",
            requestId, id, customerId);

        // Loaded with the second flag set, the one GetValidateOrderAsync passes as tracking, since
        // this entity is handed to the repository for updating.
        var order = await _repo.GetOrderAsync(id, true, true);
        if (order == null)
        {
            _logger.LogError("{RequestId} - Failed to update order (id = {id}): Order not found", requestId, id);
            throw new ResultNullParameterException("Order not found", "0014");
        }

        if (order.CustomerId != customerId)
        {
            _logger.LogError("{RequestId} - Failed to update order (id = {id}): Access denied (customerId = {customerId})",
                requestId, id, customerId);
            throw new AccessDeniedException("Access denied", "0002");
        }

        // Only drafts can be edited here. Placed orders in Created status can still change through
        // the position methods.
        if (order.Status != (int)OrderStatus.Draft)
        {
            _logger.LogError("{RequestId} - Failed to update order (id = {id}): Order is not in valid status {status}",
                requestId, id, order.Status);
            throw new ValidationParameterException("Order is not in valid status", "0083");
        }

        var result = await _repo.UpdateOrderAsync(order, model);
        _logger.LogInformation("{RequestId} - Successfully updated (Id = {Id})", requestId, result.Id);

        return result.ConvertToOrderDto();
    }

    public async Task<CustomerOrderBaseDto> CancelOrderAsync(Guid id)
    {
        var order = await _repo.GetOrderAsync(id, true);
        if (order == null)
        {
            throw new ResultNullParameterException("Order not found", "0014");
        }

        if (order.CustomerId != _userAccessor.GetUserGuid())
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        // Cancellation is allowed only while the order is Created or AwaitingPayment. The owner's
        // id is passed to the repository together with the order.
        if (order.Status != ((byte)OrderStatus.Created) && order.Status != ((byte)OrderStatus.AwaitingPayment))
        {
            throw new ValidationParameterException("Order is not in valid status", "0083");
        }

        var result = await _repo.CancelOrderAsync(order, order.CustomerId);

        return result.ConvertToOrderBaseDto();
    }

    public async Task<CustomerOrderBaseDto> SetOrderDeliveredAsync(Guid id)
    {
        var order = await _repo.GetOrderAsync(id, true);
        if (order == null)
        {
            throw new ResultNullParameterException("Order not found", "0014");
        }

        if (order.CustomerId != _userAccessor.GetUserGuid())
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        // The customer may confirm delivery only for an order that is currently in Delivering
        // status.
        if (order.Status != ((byte)OrderStatus.Delivering))
        {
            throw new ValidationParameterException("Order is not in valid status", "0083");
        }

        var result = await _repo.SetOrderDeliveredAsync(order, order.CustomerId);

        return result.ConvertToOrderBaseDto();
    }

    public async Task<CustomerOrderPaymentDetails> GetOrderPaymentDetailsAsync(Guid id,
        CustomerOrderPaymentDetailsModel model)
    {
        var requestId = _userAccessor.GetRequestId();
        _logger.LogInformation("{RequestId} - Order validation started (id = {id})", requestId, id);

        // This path only reads the order, so tracking is off. CreateOrderFromDraftAsync calls the
        // same helper with tracking on.
        var order = await GetValidateOrderAsync(id, requestId, false, "validate");

        // Availability problems come back as a code and a message rather than an exception, so the
        // caller gets a normal payment-details response explaining why the draft cannot proceed.
        var (isError, responseCode, responseMessage) = await GetChecksResultOrderAsync(order, model.OrderDate, requestId,
            "validate");
        if (isError)
        {
            return order.ConvertToOrderPaymentDto(responseCode!, responseMessage!);
        }

        // The amount is the sum of Price × Count over positions not marked deleted, divided by
        // 100. For example, positions of 15000 × 2 and 5000 × 1 give 35000 / 100 = 350. The
        // request's model.OrderDate, not the stored order date, is used here and in the schedule
        // checks above.
        var paymentResponse = await _apiCoreWrapper.GetCustomerPaymentOpportunity(
            order.Id,
            order.OrderPositions.Where(x => !x.IsDeleted).Sum(x => x.Price * x.Count) / 100,
            order.RestaurantId,
            order.IsTakeAway, orderDate: model.OrderDate);

        return order.ConvertToOrderPaymentDto(paymentResponse);
    }

    public async Task<CustomerOrderPaymentDetails> CreateOrderFromDraftAsync(Guid id)
    {
        var requestId = _userAccessor.GetRequestId();
        _logger.LogInformation("{RequestId} - Order creation started (id = {id})", requestId, id);

        // Loaded with tracking on because the repository later turns this same entity into a
        // placed order.
        var existedOrder = await GetValidateOrderAsync(id, requestId, true, "create");

        // Uses the date stored on the draft, not a date from the request.
        var (isError, responseCode, responseMessage) = await GetChecksResultOrderAsync(existedOrder, existedOrder.Date,
            requestId, "create");
        if (isError)
        {
            return existedOrder.ConvertToOrderPaymentDto(responseCode!, responseMessage!);
        }

        var paymentResponse = await _apiCoreWrapper.GetCustomerPaymentOpportunity(
            existedOrder.Id,
            existedOrder.OrderPositions.Where(x => !x.IsDeleted).Sum(x => x.Price * x.Count) / 100,
            existedOrder.RestaurantId,
            existedOrder.IsTakeAway, orderDate: existedOrder.Date);

        // ExtendedCode "0" is the only value treated as success. Any other code returns the
        // draft's DTO with a message, and the repository is not called, so the order stays a
        // draft.
        if (paymentResponse.ExtendedCode != "0")
        {
            _logger.LogError("{RequestId} - Failed to create order (id = {id}): {message}", requestId, id,
                paymentResponse.Message);

            // Code "3" chooses between two limit messages, depending on whether the payment
            // details report a bound card. Every other non-zero code gets the same message about
            // the employer's settings.
            var message = paymentResponse.ExtendedCode switch
            {
                "3" => paymentResponse.Details.HasBindingCard
                    ? "Суммы личного лимита не достаточно для оплаты. Пожалуйста, увеличьте лимит"
                    : "Суммы вашей компенсации не достаточно для оплаты заказа",
                _ => "Не можем провести оплату вашего заказа в связи настройками, установленными вашим работодателем."
            };

            return existedOrder.ConvertToOrderPaymentDto(paymentResponse, message);
        }

        // Reached only after the restaurant, zone, dish and payment checks all pass. The response
        // is built from the entity the repository returns.
        var order = await _repo.CreateOrderFromDraftAsync(existedOrder);
        _logger.LogInformation("{RequestId} - Order created (id = {Id})", requestId, order.Id);

        return order.ConvertToOrderPaymentDto(paymentResponse);
    }

    public async Task<CustomerOrderDto> JoinToOrderAsync(Guid groupId, CustomerOrderJoinModel model)
    {
        var requestId = _userAccessor.GetRequestId();
        var customerId = _userAccessor.GetUserGuid();

        _logger.LogInformation("{RequestId} - Started join to the order (GroupId = {GroupId}, CustomerId = {CustomerId})",
            requestId, groupId, customerId);

        // The group is found by its group id. The new order then copies address, date, restaurant,
        // zone and coordinates from the group's order, so the joining customer supplies only the
        // join model and its dishes.
        var order = await _repo.GetGroupOrderAsync(groupId);
        if (order == null)
        {
            _logger.LogError("{RequestId} - Failed to join order (groupId = {groupId}): Group not found", requestId, groupId);
            throw new ResultNullParameterException("Group not found", "0016");
        }

        var menuId = await _menuRepo.GetActiveMenuIdAsync(order.RestaurantId);
        if (menuId == Guid.Empty)
        {
            _logger.LogError("{RequestId} - Failed to join order (groupId = {groupId}): Menu not found (restaurantId = {restaurantId})", 
                requestId, groupId, order.RestaurantId);
            throw new ResultNullParameterException("Menu not found", "0010");
        }
        
        var dishItems = (await GetDishItem(model.Dishes, menuId)).ToArray();
        
        var organisationId = _userAccessor.GetOrganisationId();

        var isAllowed = await _restaurantRepo.IsRestaurantAllowedAsync(organisationId, order.RestaurantId);
        if (!isAllowed)
        {
            _logger.LogError("{RequestId} - Failed to join order (groupId = {id}): Restaurant not allowed (restaurantId = {restaurantId}), organisationId = {organisationId}", 
                requestId, groupId, order.RestaurantId, organisationId);
            throw new ResultNullParameterException("Restaurant not allowed", "0018");
        }

        // The group's fixed order date, not the current time, decides whether the dishes' category
        // schedules allow them.
        if (!await _dishRepo.IsValidCategoriesDishesScheduleAsync(dishItems.Select(x => x.DishId), order.Date))
        {
            _logger.LogError("{RequestId} - Failed to join order (groupId = {groupId}): Dishes has categories that are not available at this time {date}", requestId, groupId, order.Date);
            throw new ValidationParameterException($"Dishes has categories that are not available at this time {order.Date}", "0086");
        }

        // Only the joining customer's own dishes are priced: merged Price × Count, summed and
        // divided by 100. Any status other than OK aborts the join, using the message and extended
        // code from the payment response.
        var hasCapability = await _apiCoreWrapper.HasPayCapabilityAsync(dishItems.Sum(x => x.Price * x.Count) / 100);
        if (hasCapability.StatusCode() != HttpStatusCode.OK)
        {
            _logger.LogError("{RequestId} - Failed to join order (groupId = {groupId}): {message}", requestId, groupId, hasCapability.Message);
            throw new ValidationParameterException(hasCapability.Message, hasCapability.ExtendedCode());
        }
        
        var existedOrder = await _repo.JoinToOrderAsync(order.GroupId, model, dishItems, order.Address, order.Date,
            order.RestaurantId, order.ZoneId!.Value, customerId, order.Coordinates);
        // The new order's Zone is filled from the group's order before conversion. The response
        // uses the group restaurant's id and title.
        existedOrder.Zone = order.Zone;

        _logger.LogInformation("{RequestId} - Successfully joined (Id = {Id})", requestId, existedOrder.Id);

        var items = dishItems.JoinWithPositions(existedOrder.OrderPositions);
        return existedOrder.ConvertToOrderDto(new() { Id = order.Restaurant.Id, Title = order.Restaurant.Title }, items);
    }

    public async Task<PositionDto> AddPositionToOrderAsync(OrderPositionAddItem item)
    {
        // Positions can be added while the order is Draft or Created.
        var order = await _repo.GetOrderAsync(item.OrderId, false);
        if (order == null)
        {
            throw new ResultNullParameterException("Order not found", "0014");
        }

        var userId = _userAccessor.GetUserGuid();
        if (order.CustomerId != userId)
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        if (order.Status is not (byte)OrderStatus.Draft and not (byte)OrderStatus.Created)
        {
            throw new ValidationParameterException("Order is not in valid status", "0083");
        }

        // The dish must belong to a category that is not deleted and sits in the restaurant's
        // current active menu.
        var menuId = await _menuRepo.GetActiveMenuIdAsync(order.RestaurantId);
        
        var dish = await _dishRepo.GetDishAsync(item.Dish, fullInfo: true);
        // A dish with no categories also fails here, because All over an empty set is true. A
        // hidden dish, or one whose categories are all deleted or from another menu, is reported
        // as not found.
        if (dish == null || dish.IsHidden || dish.DishCategories.All(x => x.Category.IsDeleted || x.Category.MenuId != menuId))
        {
            throw new ResultNullParameterException("Dish not found", "0012");
        }
        
        // Checked in memory against the dish's loaded categories at the order's date, using
        // IsValidCategoriesDishesSchedule.
        if (!IsValidCategoriesDishesSchedule(dish.DishCategories.Select(x => x.Category), order.Date))
        {
            throw new ValidationParameterException(
                $"Dishes has categories that are not available at this time {order.Date}", "0086");
        }
        
        // A dish already present in the order is rejected with 0087 rather than merged into its
        // existing position.
        if (await _repo.IsExistOrderDishAsync(item.OrderId, dish.Id))
        {
            throw new ValidationParameterException("Position exists", "0087");
        }

        // The price saved on the position is the dish's current price from the database, not a
        // value from the request.
        var position = await _repo.AddPositionToOrderAsync(item.OrderId, dish.Id, dish.Price, item.Count);

        return position.ConvertToPositionDto(dish.Title); 
    }

    public async Task<PositionDto> UpdatePositionAsync(Guid id, OrderPositionUpdateModel model)
    {
        // The position is loaded with its Order, which supplies the owner, status and date used by
        // the checks below.
        var existedPosition = await _repo.GetOrderPositionAsync(id);

        if (existedPosition == null)
        {
            throw new ResultNullParameterException("Position not found", "0015");
        }

        if (existedPosition.Order.CustomerId != _userAccessor.GetUserGuid())
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        if (existedPosition.Order.Status is not (byte) OrderStatus.Draft and not (byte) OrderStatus.Created)
        {
            throw new ValidationParameterException("Order is not in valid status", "0083");
        }
        
        // Only this position's dish is rechecked, against the order's date, using the repository's
        // version of the schedule rule.
        if (!await _dishRepo.IsValidCategoriesDishesScheduleAsync(new List<Guid> { existedPosition.DishId }, existedPosition.Order.Date))
        {
            throw new ValidationParameterException(
                $"Dishes has categories that are not available at this time {existedPosition.Order.Date}", "0086");
        }

        var result = await _repo.UpdateOrderPositionAsync(existedPosition, model);

        return result.ConvertToPositionDto();
    }

    public async Task<bool> DeletePositionAsync(Guid id)
    {
        // A missing position returns false instead of throwing, unlike the access and status
        // failures below.
        var existedPosition = await _repo.GetOrderPositionAsync(id);
        if (existedPosition == null)
        {
            return false;
        }

        if (existedPosition.Order.CustomerId != _userAccessor.GetUserGuid())
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        if (existedPosition.Order.Status is not (byte) OrderStatus.Draft and not (byte) OrderStatus.Created)
        {
            throw new ValidationParameterException("Order is not in valid status", "0083");
        }

        return await _repo.DeleteOrderPositionAsync(existedPosition);
    }

    public async Task<CustomerOrderBaseDto> CreateOrderRatingAsync(Guid orderId, CustomerOrderRatingCreateModel model)
    {
        var order = await _repo.GetOrderAsync(orderId);
        if (order == null)
        {
            throw new ResultNullParameterException("Order not found", "0014");
        }

        var customerId = _userAccessor.GetUserGuid();
        if (order.CustomerId != customerId)
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        // A rating is allowed only after delivery and only once per customer per order. A second
        // attempt fails with 0072.
        if (order.Status != ((byte) OrderStatus.Delivered))
        {
            throw new ValidationParameterException("Order is not in valid status", "0083");
        }

        var isExist = await _repo.IsExistOrderRatingAsync(orderId, customerId);
        if (isExist)
        {
            throw new ValidationParameterException("Rate already exists", "0072");
        }

        await _repo.CreateOrderRatingAsync(orderId, order.RestaurantId, model, customerId);

        return order.ConvertToOrderBaseDto();
    }

    public async Task<bool> DeleteOrderAsync(Guid id)
    {
        // A missing order returns false rather than throwing, and only drafts can be deleted.
        var order = await _repo.GetOrderAsync(id, true);
        if (order == null)
        {
            return false;
        }

        if (order.CustomerId != _userAccessor.GetUserGuid())
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        if (order.Status != (byte)OrderStatus.Draft)
        {
            throw new ValidationParameterException("Order is not in valid status", "0083");
        }

        return await _repo.DeleteOrderAsync(order);
    }
    
    /// <summary>
    /// Validates the requested dishes against one menu and merges repeats. The result is a deferred
    /// LINQ join, so callers materialise it with ToArray.
    /// </summary>
    private async Task<IEnumerable<CustomerOrderPositionItem>> GetDishItem(IReadOnlyCollection<CustomerOrderPositionCreateItemBase> items, Guid menuId)
    {
        // An empty request returns an empty list without touching the database, so a draft can be
        // saved with no dishes. Such a draft then fails with 0102 at validation.
        if (items.Count == 0)
        {
            return new List<CustomerOrderPositionItem>(0);
        }

        var query = _dishRepo.GetDishCategories(items.Select(x => x.Id), menuId);
        // The query yields one row per dish and category pair. The projection plus Distinct
        // removes repeated rows but keeps each category's deleted flag.
        var dishDb = await query
            .Select(dc => new {
                dc.Dish.Id,
                dc.Dish.Title,
                dc.Dish.IsDeleted,
                dc.Dish.IsHidden,
                dc.Dish.Price,
                CategoryIsDeleted = dc.Category.IsDeleted
            })
            .Distinct()
            .ToArrayAsync();

        // Each distinct requested id needs at least one row where the dish is neither deleted nor
        // hidden and that category is not deleted. A dish listed in several categories passes if
        // any one of them is live; otherwise the whole request fails with 0012.
        foreach (var item in items.DistinctBy(x => x.Id))
        {
            var exists = dishDb.Any(x =>
                x.Id == item.Id &&
                !x.IsDeleted &&
                !x.IsHidden &&
                !x.CategoryIsDeleted);

            if (!exists)
            {
                _logger.LogError("{RequestId} - Dish not found (DishId = {DishId}, MenuId ={MenuId})", 
                    _userAccessor.GetRequestId(), item.Id, menuId);
                throw new ResultNullParameterException("Dish not found", "0012");
            }
        }

        // Repeated ids are merged and their counts added, so [A×2, A×1, B×1] becomes A×3 and B×1.
        // dishDb is cut to one row per dish; price and title are dish fields, so every row for a
        // dish carries the same values.
        return from dishItem in items.GroupBy(x => x.Id)
            join dishStateDb in dishDb.DistinctBy(x => x.Id) on dishItem.Key equals dishStateDb.Id
            select new CustomerOrderPositionItem
            {
                DishId = dishStateDb.Id,
                Count = dishItem.Sum(x => x.Count),
                Price = dishStateDb.Price,
                Title = dishStateDb.Title
            };
    }
    
    /// <summary>
    /// Returns true if at least one category is not deleted and either has no schedule or has an
    /// entry whose Days contains the .NET DayOfWeek number (Sunday = 0) and whose range covers the
    /// time. Seconds are dropped and both ends are inclusive: Wednesday 14:59:40 becomes day 3 at
    /// 14:59, which matches Days {1..5} from 09:00 to 14:59. An empty category list gives false.
    /// </summary>
    private static bool IsValidCategoriesDishesSchedule(IEnumerable<Category> categories, DateTime dateTime)
    {
        var currentTime = new TimeOnly(dateTime.Hour, dateTime.Minute);

        return categories.Any(x => !x.IsDeleted && (x.Schedule == null ||
                                                    x.Schedule.Any(s => s.Days.Contains((int) dateTime.DayOfWeek) &&
                                                                        (s.TimeFrom <= currentTime && s.TimeTo >= currentTime))));
    }
    
    /// <summary>
    /// Shared guard for validating and for placing a draft: the order must exist, belong to the
    /// caller and be in Draft status. methodName only fills in the log messages.
    /// </summary>
    private async Task<Order> GetValidateOrderAsync(Guid id, string requestId, bool tracking, string methodName)
    {
        var order = await _repo.GetOrderAsync(id, tracking, true);
        if (order == null)
        {
            _logger.LogError("{RequestId} - Failed to {method} order (id = {id}): Order not found", requestId, methodName,
                id);
            throw new ResultNullParameterException("Order not found", "0014");
        }

        var customerId = _userAccessor.GetUserGuid();
        if (order.CustomerId != customerId)
        {
            _logger.LogError(
                "{RequestId} - Failed to {method} order (id = {id}): Access denied (customerId = {customerId})", requestId,
                methodName, id, customerId);
            throw new AccessDeniedException("Access denied", "0002");
        }

        if (order.Status != (byte) OrderStatus.Draft)
        {
            _logger.LogError("{RequestId} - Failed to {method} order (id = {id}): Order is not in valid status {status}",
                requestId, methodName, id, order.Status);
            throw new ValidationParameterException("Order is not in valid status", "0083");
        }

        return order;
    }
    
    /// <summary>
    /// Returns (true, code, message) on the first failed check and (false, null, null) when every
    /// check passes. Restaurant checks come first, then the delivery zone, then positions and menu,
    /// then dish availability.
    /// </summary>
    private async Task<(bool isError, string? responseCode, string? responseMessage)> GetChecksResultOrderAsync(
        Order order, DateTime orderDate, string requestId, string methodName)
    {
        // The restaurant must be active, offer the chosen mode (delivery or takeaway), and be open
        // at orderDate once the order's preparation minutes are taken into account.
        if (!order.Restaurant.IsActive || (!order.IsTakeAway && !order.Restaurant.HasDelivery) || (order.IsTakeAway && !order.Restaurant.HasTakeAway) ||
            !order.Restaurant.RestaurantSchedules.IsRestaurantOpenForCustomer(orderDate, order.GetPreparationMinutes()))
        {
            _logger.LogError(
                "{RequestId} - Failed to {methodName} order (id = {id}): Restaurant is closed (restaurantId = {restaurantId})",
                requestId, methodName, order.Id, order.RestaurantId);

            return
                (true, "0101",
                    "К сожалению, ресторан сейчас закрыт или больше не доставляет на данный адрес. Но вы можете сделать заказ в других ресторанах.");
        }

        // Takeaway orders skip this check. Delivery orders need a ZoneId whose zone is not
        // deleted.
        if (!order.IsTakeAway)
        {
            if (!order.ZoneId.HasValue || order.Zone.IsDeleted)
            {
                _logger.LogError(
                    "{RequestId} - Failed to {methodName} order (id = {id}): Zone is deleted (zoneId = {zoneId})",
                    requestId, methodName, order.Id, order.ZoneId);

                return
                    (true, "0101",
                        "К сожалению, ресторан сейчас закрыт или больше не доставляет на данный адрес. Но вы можете сделать заказ в других ресторанах.");
            }
        }

        // Counts every position, including deleted ones. An order whose positions are all deleted
        // still fails below, because dishes is then either empty or longer than orderPositions.
        if (order.OrderPositions.Count == 0)
        {
            _logger.LogError("{RequestId} - Failed to {methodName} order (id = {id}): Order should has dishes", requestId, methodName, order.Id);

            return
                (true, "0102",
                    "Некоторые блюда больше не доступны для заказа. Пожалуйста, оформите заказ заново");
        }

        var menuId = await _menuRepo.GetActiveMenuIdAsync(order.RestaurantId);
        if (menuId == Guid.Empty)
        {
            _logger.LogError("{RequestId} - Failed to {methodName} order (id = {id}): Menu not found (restaurantId = {restaurantId})", 
                requestId, methodName, order.Id, order.RestaurantId);
            
            return
                (true, "0102",
                    "Некоторые блюда больше не доступны для заказа. Пожалуйста, оформите заказ заново");
        }
        
        // Only positions not marked deleted are checked from here on.
        var orderPositions = order.OrderPositions.Where(x => !x.IsDeleted).ToArray();
        
        var dishes = await _dishRepo.GetDishCategoryItemAsync(orderPositions, menuId);

        var currentTime = new TimeOnly(orderDate.Hour, orderDate.Minute);
        // The repository must return as many rows as there are live positions, and any length
        // mismatch fails. DishIsNotAvailable then tests each row against the weekday and the
        // minute-truncated time.
        if (dishes.Length == 0 || orderPositions.Length != dishes.Length || dishes.Any(x => x.DishIsNotAvailable(orderDate.DayOfWeek, currentTime)))
        {
            _logger.LogError(
                "{RequestId} - Failed to {methodName} order (id = {id}): Some dishes not found or hascategories that are not available at this time {date}",
                requestId, methodName, order.Id, orderDate);

            return
                (true, "0102",
                    "Некоторые блюда больше не доступны для заказа. Пожалуйста, оформите заказ заново");
        }

        return (false, null, null);
    }
}
