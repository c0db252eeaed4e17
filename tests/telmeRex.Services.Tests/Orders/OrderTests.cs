/*
 * Exercises the customer and restaurant order services end to end. It covers drafts and their
 * positions, the checks that refuse bad drafts, payment answers from the core, group orders, and
 * the status path through creation, acceptance, assembly, delivery, rating and cancellation.
 * Orders live in the platform database, while users, staff and catering points live in a
 * separately composed core that the customer service reaches through ApiCoreWrapper. Each test
 * builds its own restaurant and menu and signs in customers through HttpContext claims or managers
 * through the platform fixture. It swaps the signed-in identity between calls to act as different
 * parties.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using telmeRex.HttpWrappers;
using telmeRex.Models.Common;
using telmeRex.Models.Order.Common;
using telmeRex.Models.Order.Customer;
using telmeRex.Models.Zone.Common;
using telmeRex.MSSQL.Models;
using telmeRex.MSSQL.Repositories;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.PostgreSQL.Restaurant.Repositories;
using telmeRex.Services.Tests.Core;
using telmeRex.Services.Tests.Platform;
using telmeRex.Shared.Enums;
using telmeRex.Utils;
using Xunit;

namespace telmeRex.Services.Tests.Orders;

public class OrderTests(PlatformFixture platform, CoreFixture coreFixture) : IClassFixture<PlatformFixture>, IClassFixture<CoreFixture>, IDisposable
{
    /// <summary>
    /// xUnit creates a class instance per test, so every test gets its own composed core, disposed
    /// in Dispose, and its own organisation id.
    /// </summary>
    private readonly telmeRex.Services.Tests.Core.Core _core = coreFixture.Compose();
    /// <summary>
    /// Every customer signed in through SignIn belongs to this organisation, and restaurants built
    /// with allowed set to true are linked to it.
    /// </summary>
    private readonly Guid _organisationId = Guid.NewGuid();
    /// <summary>
    /// Noon today is the order date. The schedules built here cover the whole day on every weekday,
    /// so this time always falls within opening hours.
    /// </summary>
    private readonly DateTime _noon = DateTime.Today.AddHours(12);

    public void Dispose() => _core.Dispose();

    /// <summary>
    /// This is a property rather than a field, so each access builds a new service through
    /// NewRequest and every call starts with an empty change tracker, much like a fresh request.
    /// </summary>
    private CustomerOrderService Customer => new(NewRequest(), new OrderRepository(platform.Context),
        new DishRepository(platform.Context, platform.ImageSettings), platform.Restaurants, new MenuRepository(platform.Context),
        platform.UserAccessor, NullLogger<CustomerOrderService>.Instance,
        new ApiCoreWrapper(_core.Customers, new PaymentOpportunityService(new StaffRepository(_core.Context),
            new TransactionRepository(_core.Context), new AlfaRepository(_core.Context), new DayOffCalendarRepository(_core.Context)),
            new StaffRepository(_core.Context), platform.UserAccessor));

    /// <summary>
    /// Built the same way as Customer but without the core wrapper. Its calls act for whoever
    /// platform.SignIn set last, normally the restaurant's manager.
    /// </summary>
    private RestaurantOrderService Restaurant => new(NewRequest(), new OrderRepository(platform.Context), platform.Restaurants,
        new DishRepository(platform.Context, platform.ImageSettings), new MenuRepository(platform.Context), platform.UserAccessor);

    /// <summary>
    /// Clears the tracked entities of the single shared context, so a service reads what earlier
    /// steps saved rather than stale tracked copies. Anything a test changes on the context itself
    /// must therefore be saved before the next service access.
    /// </summary>
    private UnitOfWork NewRequest()
    {
        platform.Context.ChangeTracker.Clear();
        return platform.UnitOfWork;
    }

    /// <summary>
    /// Returns a restaurant with one active menu started a day ago, two dishes, an all-day
    /// schedule, a free delivery zone and a matching catering point in the core. Passing allowed as
    /// false leaves the restaurant unlinked from the test's organisation.
    /// </summary>
    private async Task<(Restaurant Restaurant, Dish Soup, Dish Pie, Guid ManagerId)> AddRestaurantWithMenuAsync(bool allowed = true)
    {
        var managerId = Guid.NewGuid();
        var restaurant = await platform.AddRestaurantAsync("Orders", managerId);
        var category = new Category { Title = "Hot", Menu = new Menu { RestaurantId = restaurant.Id, IsActive = true, DateFrom = DateTime.UtcNow.AddDays(-1) } };
        // The deleted category sits in the same menu and also holds the soup, so the soup has two
        // category links, one of them deleted.
        var old = new Category { Title = "Old", IsDeleted = true, Menu = category.Menu };
        var soup = new Dish { Title = "Borscht", Price = 25050, DishCategories = [new DishCategory { Category = category }, new DishCategory { Category = old }] };
        var pie = new Dish { Title = "Pie", Price = 9900, DishCategories = [new DishCategory { Category = category }] };
        platform.Context.AddRange(soup, pie, new RestaurantSchedule
        {
            RestaurantId = restaurant.Id, DateFrom = DateOnly.MinValue, Days = [0, 1, 2, 3, 4, 5, 6], TimeFrom = TimeOnly.MinValue, TimeTo = TimeOnly.MaxValue
        });
        if (allowed)
        {
            platform.Context.Add(new AllowedRestaurant { OrganisationId = _organisationId, RestaurantId = restaurant.Id });
        }

        await platform.Context.SaveChangesAsync();
        // A price of 0 makes delivery free. The zone is the same longitude 37–38, latitude 55–56
        // square used elsewhere, with the Draft coordinates at its middle.
        await platform.Zones.CreateZoneAsync(new ZoneCreateModel
        {
            RestaurantId = restaurant.Id, DeliveryTime = 30, Price = 0,
            Coordinates = [new ZonePoint(37.0, 55.0), new ZonePoint(38.0, 55.0), new ZonePoint(38.0, 56.0), new ZonePoint(37.0, 56.0)]
        });
        // NewId ties the core's catering point to the platform restaurant id.
        await coreFixture.AddAsync(new CateringPoint { Name = "Orders", NewId = restaurant.Id });
        // Clearing here keeps the tracked soup and pie from shadowing what services later load.
        platform.Context.ChangeTracker.Clear();
        return (restaurant, soup, pie, managerId);
    }

    /// <summary>
    /// Compensation is set through the callback given to AddUserAsync. The default of 500 is enough
    /// for the one-pie join, which costs 99.00.
    /// </summary>
    private Task<User> NewCustomerAsync(decimal compensation = 500) => coreFixture.AddUserAsync(s => s.Compensation = compensation);

    private void SignIn(User user)
    {
        // Replaces the HttpContext with a principal carrying the staff record's platform user id,
        // the test organisation and the core user id. Giving ClaimsIdentity an authentication type
        // marks it as authenticated.
        platform.HttpContextAccessor.HttpContext = new DefaultHttpContext
        {
            User = new ClaimsPrincipal(new ClaimsIdentity(
                [new Claim("UserId", user.Staff.NewUserId.ToString()), new Claim("OrganisationId", _organisationId.ToString()), new Claim("UserIntId", user.Id.ToString())], "test"))
        };
    }

    /// <summary>
    /// Every dish is ordered with count 2, delivered to the square's middle at noon today. Listing
    /// a dish twice yields two items for it.
    /// </summary>
    private CustomerOrderCreateModel Draft(Guid restaurantId, params Dish[] dishes) => new()
    {
        RestaurantId = restaurantId, Date = _noon, Address = "Arbat 1", Coordinates = new ZonePoint(37.5, 55.5),
        Dishes = dishes.Select(x => new CustomerOrderPositionCreateItemBase { Id = x.Id, Count = 2 }).ToArray()
    };

    [Fact]
    public async Task Customer_drafts_an_order_and_changes_it_and_its_positions()
    {
        var (restaurant, soup, pie, _) = await AddRestaurantWithMenuAsync();
        SignIn(await NewCustomerAsync());

        // Soup listed twice gives two items of count 2, which the draft merges into one position
        // of count 4 at the dish price of 25050.
        var draft = await Customer.CreateOrderAsync(Draft(restaurant.Id, soup, soup));
        Assert.Equal((soup.Id, 25050m, 4), (Assert.Single(draft.Positions).DishId, draft.Positions.Single().Price, draft.Positions.Single().Count));
        Assert.Equal("Черновик", draft.OrderStatus.Message);

        await Customer.UpdateOrderAsync(draft.Id, new CustomerOrderUpdateModel { Date = _noon, Address = "Arbat 2" });
        // Pie is not yet in the order, so adding it works. Adding a dish that is already present
        // is refused, as the next test shows.
        var added = await Customer.AddPositionToOrderAsync(new OrderPositionAddItem { OrderId = draft.Id, Dish = pie.Id, Count = 1 });
        Assert.Equal(3, (await Customer.UpdatePositionAsync(added.Id, new OrderPositionUpdateModel { Count = 3 })).Count);
        // draft.Positions still holds the soup position from creation, so deleting it leaves only
        // the pie at count 3.
        Assert.True(await Customer.DeletePositionAsync(draft.Positions.Single().Id));

        var order = await Customer.GetOrderAsync(draft.Id);
        // The address comes from the update and the delivery time of 30 from the zone.
        Assert.Equal(("Arbat 2", 30), (order.Address, order.DeliveryTime));
        Assert.Equal(("Pie", 3), (Assert.Single(order.Positions).Title, order.Positions.Single().Count));
        Assert.Equal(draft.Id, Assert.Single((await Customer.GetOrdersAsync(new CustomerOrdersPageFilter())).Items).Id);

        // The customer is new, so the list held only this order and is empty after the delete.
        Assert.True(await Customer.DeleteOrderAsync(draft.Id));
        Assert.Empty((await Customer.GetOrdersAsync(new CustomerOrdersPageFilter())).Items);
    }

    [Fact]
    public async Task Draft_checks_refuse_a_wrong_restaurant_address_menu_dish_or_access()
    {
        var (restaurant, soup, _, _) = await AddRestaurantWithMenuAsync();
        var (notAllowed, otherSoup, _, _) = await AddRestaurantWithMenuAsync(allowed: false);
        SignIn(await NewCustomerAsync());

        // Each draft below is built to break one rule: an unknown restaurant, a point outside the
        // zone, a dish from another restaurant's menu, and a restaurant not allowed for the
        // organisation.
        Assert.Equal("0008", (await Assert.ThrowsAsync<ResultNullParameterException>(() => Customer.CreateOrderAsync(Draft(Guid.NewGuid())))).Code);
        var far = Draft(restaurant.Id, soup);
        far.Coordinates = new ZonePoint(30.3, 59.9);
        Assert.Equal("0143", (await Assert.ThrowsAsync<ValidationParameterException>(() => Customer.CreateOrderAsync(far))).Code);
        Assert.Equal("0012", (await Assert.ThrowsAsync<ResultNullParameterException>(() => Customer.CreateOrderAsync(Draft(restaurant.Id, otherSoup)))).Code);
        // otherSoup belongs to notAllowed's own menu, so only the missing organisation link is
        // wrong here.
        Assert.Equal("0018", (await Assert.ThrowsAsync<ResultNullParameterException>(() => Customer.CreateOrderAsync(Draft(notAllowed.Id, otherSoup)))).Code);

        var draft = await Customer.CreateOrderAsync(Draft(restaurant.Id, soup));
        // Soup is already in the draft, so adding it again is refused instead of raising its
        // count.
        Assert.Equal("0087", (await Assert.ThrowsAsync<ValidationParameterException>(() =>
            Customer.AddPositionToOrderAsync(new OrderPositionAddItem { OrderId = draft.Id, Dish = soup.Id, Count = 1 }))).Code);
        Assert.Equal("0014", (await Assert.ThrowsAsync<ResultNullParameterException>(() => Customer.GetOrderAsync(Guid.NewGuid()))).Code);

        // The menu is read straight from the context and saved before the next Customer access,
        // because that access clears the tracker.
        var menu = platform.Context.Menus.Single(x => x.RestaurantId == restaurant.Id);
        menu.IsActive = false;
        await platform.Context.SaveChangesAsync();
        // With its only menu inactive, a new draft for the restaurant fails on the menu.
        Assert.Equal("0010", (await Assert.ThrowsAsync<ResultNullParameterException>(() => Customer.CreateOrderAsync(Draft(restaurant.Id, soup)))).Code);

        // A second customer of the same organisation still can't read or change the first
        // customer's order.
        SignIn(await NewCustomerAsync());
        Assert.Equal("0002", (await Assert.ThrowsAsync<AccessDeniedException>(() => Customer.GetOrderAsync(draft.Id))).Code);
        Assert.Equal("0002", (await Assert.ThrowsAsync<AccessDeniedException>(() => Customer.DeletePositionAsync(draft.Positions.Single().Id))).Code);
    }

    [Fact]
    public async Task Paying_asks_the_core_and_creates_the_order_from_its_draft()
    {
        var (restaurant, soup, _, _) = await AddRestaurantWithMenuAsync();
        SignIn(await NewCustomerAsync(compensation: 1000));
        var draft = await Customer.CreateOrderAsync(Draft(restaurant.Id, soup));

        // The soup price of 25050 times count 2 gives 50100, reported as 501.00. Compensation of
        // 1000 covers it in full, so the core answers with code 0.
        var details = await Customer.GetOrderPaymentDetailsAsync(draft.Id, new CustomerOrderPaymentDetailsModel { OrderDate = _noon });
        Assert.Equal(("0", 501.00m, 501.00m), (details.ExtendedCode, details.Sum, details.CompensationSum));

        var created = await Customer.CreateOrderFromDraftAsync(draft.Id);
        Assert.Equal(((int)OrderStatus.Created, "0"), (created.OrderStatus.Status, created.ExtendedCode));
        // The draft has already become an order, so a second attempt is refused.
        Assert.Equal("0083", (await Assert.ThrowsAsync<ValidationParameterException>(() => Customer.CreateOrderFromDraftAsync(draft.Id))).Code);
    }

    [Fact]
    public async Task The_cores_refusal_and_a_closed_restaurant_reach_the_customer()
    {
        var (restaurant, soup, _, _) = await AddRestaurantWithMenuAsync();
        // Compensation of 100 is below the 501.00 this order costs.
        SignIn(await NewCustomerAsync(compensation: 100));
        var draft = await Customer.CreateOrderAsync(Draft(restaurant.Id, soup));

        // Unlike joining, creating from a draft does not throw on the core's refusal. The result
        // carries the core's code 3 and its message instead.
        var refused = await Customer.CreateOrderFromDraftAsync(draft.Id);
        Assert.Equal(("3", "Суммы вашей компенсации не достаточно для оплаты заказа"), (refused.ExtendedCode, refused.Message));

        // Removing every schedule closes the restaurant, and the payment details then report code
        // 0101.
        platform.Context.RestaurantSchedules.RemoveRange(platform.Context.RestaurantSchedules.Where(x => x.RestaurantId == restaurant.Id));
        await platform.Context.SaveChangesAsync();
        Assert.Equal("0101", (await Customer.GetOrderPaymentDetailsAsync(draft.Id, new CustomerOrderPaymentDetailsModel { OrderDate = _noon })).ExtendedCode);
    }

    [Fact]
    public async Task A_colleague_joins_a_group_order_when_the_core_says_they_can_pay()
    {
        var (restaurant, soup, pie, _) = await AddRestaurantWithMenuAsync();
        SignIn(await NewCustomerAsync());
        var draft = await Customer.CreateOrderAsync(Draft(restaurant.Id, soup));

        SignIn(await NewCustomerAsync());
        // The joining colleague passes only dishes. Group and address come from the first draft,
        // and the join produces a separate order with its own id.
        var joined = await Customer.JoinToOrderAsync(draft.GroupId, new CustomerOrderJoinModel { Dishes = [new() { Id = pie.Id, Count = 1 }] });
        Assert.Equal((draft.GroupId, "Arbat 1", pie.Id), (joined.GroupId, joined.Address, Assert.Single(joined.Positions).DishId));
        Assert.NotEqual(draft.Id, joined.Id);

        Assert.Equal("0016", (await Assert.ThrowsAsync<ResultNullParameterException>(() =>
            Customer.JoinToOrderAsync(Guid.NewGuid(), new CustomerOrderJoinModel()))).Code);
        SignIn(await NewCustomerAsync(compensation: 10));
        // Compensation of 10 can't pay for one soup at 250.50. Here the core's refusal code 3
        // arrives as the exception's code.
        Assert.Equal("3", (await Assert.ThrowsAsync<ValidationParameterException>(() =>
            Customer.JoinToOrderAsync(draft.GroupId, new CustomerOrderJoinModel { Dishes = [new() { Id = soup.Id, Count = 1 }] }))).Code);
    }

    [Fact]
    public async Task The_restaurant_handles_an_order_and_the_customer_receives_and_rates_it()
    {
        var (restaurant, soup, pie, managerId) = await AddRestaurantWithMenuAsync();
        // Kept so the customer's HttpContext can be restored after platform.SignIn switches the
        // same accessor to the manager.
        var customer = platform.HttpContextAccessor;
        SignIn(await NewCustomerAsync(compensation: 1000));
        var customerContext = customer.HttpContext;
        var draft = await Customer.CreateOrderAsync(Draft(restaurant.Id, soup));
        await Customer.CreateOrderFromDraftAsync(draft.Id);

        // The manager id passed to AddRestaurantAsync lets this user work on the restaurant's
        // orders, while the organisation id here is random.
        platform.SignIn(managerId, Guid.NewGuid());
        var added = await Restaurant.AddPositionToOrderAsync(new OrderPositionAddItem { OrderId = draft.Id, Dish = pie.Id, Count = 1 });
        Assert.Equal(2, (await Restaurant.UpdatePositionAsync(added.Id, new OrderPositionUpdateModel { Count = 2 })).Count);
        Assert.True(await Restaurant.DeletePositionAsync(added.Id));
        // A freshly created order can't be assembled; it has to be accepted first.
        Assert.Equal("0083", (await Assert.ThrowsAsync<ValidationParameterException>(() => Restaurant.SetOrderAssembledAsync(draft.Id))).Code);
        Assert.Equal((byte)OrderStatus.Accepted, (await Restaurant.SetOrderAcceptedAsync(draft.Id)).Status);
        // Assembly moves the order straight to Delivering.
        Assert.Equal((byte)OrderStatus.Delivering, (await Restaurant.SetOrderAssembledAsync(draft.Id)).Status);

        customer.HttpContext = customerContext;
        // Once the order is delivering, the customer can no longer cancel it.
        Assert.Equal("0083", (await Assert.ThrowsAsync<ValidationParameterException>(() => Customer.CancelOrderAsync(draft.Id))).Code);
        Assert.Equal("Доставлен", (await Customer.SetOrderDeliveredAsync(draft.Id)).OrderStatus.Message);
        await Customer.CreateOrderRatingAsync(draft.Id, new CustomerOrderRatingCreateModel { Rating = 5 });
        // An order takes only one rating, so the second one is refused.
        Assert.Equal("0072", (await Assert.ThrowsAsync<ValidationParameterException>(() =>
            Customer.CreateOrderRatingAsync(draft.Id, new CustomerOrderRatingCreateModel { Rating = 4 }))).Code);

        // A random user who manages no restaurant is denied the cancel.
        platform.SignIn(Guid.NewGuid(), Guid.NewGuid());
        Assert.Equal("0002", (await Assert.ThrowsAsync<AccessDeniedException>(() => Restaurant.CancelOrderAsync(draft.Id))).Code);
    }

    [Fact]
    public async Task Orders_are_cancelled_by_the_customer_or_by_the_restaurant()
    {
        var (restaurant, soup, _, managerId) = await AddRestaurantWithMenuAsync();
        // Compensation of 2000 leaves room for two orders of 501.00 each.
        SignIn(await NewCustomerAsync(compensation: 2000));
        var byCustomer = await Customer.CreateOrderAsync(Draft(restaurant.Id, soup));
        var byRestaurant = await Customer.CreateOrderAsync(Draft(restaurant.Id, soup));
        // A draft can't be cancelled; only the order created from it can.
        Assert.Equal("0083", (await Assert.ThrowsAsync<ValidationParameterException>(() => Customer.CancelOrderAsync(byCustomer.Id))).Code);
        await Customer.CreateOrderFromDraftAsync(byCustomer.Id);
        await Customer.CreateOrderFromDraftAsync(byRestaurant.Id);

        Assert.Equal("Отменён", (await Customer.CancelOrderAsync(byCustomer.Id)).OrderStatus.Message);
        platform.SignIn(managerId, Guid.NewGuid());
        Assert.Equal((byte)OrderStatus.Cancel, (await Restaurant.CancelOrderAsync(byRestaurant.Id)).Status);
        // An order cancelled by the restaurant can't be accepted afterwards.
        Assert.Equal("0083", (await Assert.ThrowsAsync<ValidationParameterException>(() => Restaurant.SetOrderAcceptedAsync(byRestaurant.Id))).Code);
    }
}
