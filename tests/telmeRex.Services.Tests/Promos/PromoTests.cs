/*
 * These tests cover restaurant promos from creation through listing, update and deletion. They
 * also cover the overlap check and the access rules between a manager and restaurants they do not
 * manage. Each test instance starts its own Slack stub server, and `PromoService` sends creation
 * notices to that stub, so a test can read exactly what was posted. Promos for restaurants the
 * user does not manage are seeded after signing in with the "A" role. The test then signs in as
 * the manager before running its checks.
 */
using Microsoft.Extensions.Options;
using SlackStub;
using telmeRex.Models.Promo;
using telmeRex.Models.Promo.Common;
using telmeRex.Models.Promo.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Repositories;
using telmeRex.ServicePlatform.Notifications.Slack;
using telmeRex.ServicePlatform.Notifications.Slack.Models;
using telmeRex.Services.Helpers;
using telmeRex.Services.Tests.Platform;
using telmeRex.Shared.Enums;
using telmeRex.Utils;
using Xunit;

namespace telmeRex.Services.Tests.Promos;

public class PromoTests(PlatformFixture platform) : IClassFixture<PlatformFixture>, IAsyncLifetime
{
    /// <summary>
    /// `Today` is read once, so every date in the tests is a fixed offset from the same UTC
    /// midnight.
    /// </summary>
    private static readonly DateTime Today = DateTime.UtcNow.Date;
    private SlackStubServer _slack;

    /// <summary>
    /// xUnit makes a new class instance for every test, so each test gets a new stub and an empty
    /// message list.
    /// </summary>
    public async Task InitializeAsync() => _slack = await SlackStubServer.StartAsync();

    public async Task DisposeAsync() => await _slack.DisposeAsync();

    private RestaurantPromoService PromoService => new(
        platform.UnitOfWork,
        new PromoRepository(platform.Context),
        platform.Restaurants,
        platform.UserAccessor,
        new SlackNotificationSender(new HttpClient(), Options.Create(new SlackSettings { BaseUrl = _slack.BaseUrl, Token = "xoxb-test" })),
        Options.Create(new CommonSetting { SlackChanellPromoCreate = "#promos", SlackUserPromoCreate = "promo-bot" }));

    /// <summary>
    /// The overlap search is a separate service, built with only the promo repository and the user
    /// accessor.
    /// </summary>
    private PromoService IntersectionService => new(new PromoRepository(platform.Context), platform.UserAccessor);

    /// <summary>
    /// The promo is a 15 discount with a minimum order of 1000, for both delivery and takeaway,
    /// over the given period. Tests change only the dates and the restaurant list.
    /// </summary>
    private static RestaurantPromoCreateModel Discount(DateTime from, DateTime to, params Guid[] restaurantIds) => new()
    {
        RestaurantIds = restaurantIds.ToList(),
        PeriodMode = PeriodMode.Period,
        DateFrom = from,
        DateTo = to,
        Type = PromoType.Discount,
        TypeData = new PromoTypeData { Discount = 15 },
        ProductTypes = [PromoProductType.Delivery, PromoProductType.TakeAway],
        ConditionType = PromoConditionType.MinSum,
        ConditionData = new PromoConditionData { MinOrderSum = 1000 }
    };

    private async Task<RestaurantPromoDto> CreateOneAsync(Guid restaurantId, DateTime from, DateTime to)
    {
        // Creation returns null on success. The promo is then found by restaurant and exact
        // period, and exactly one must exist.
        Assert.Null(await PromoService.CreatePromosAsync(Discount(from, to, restaurantId)));
        var page = await PromoService.GetPromosAsync(new RestaurantPromoFilter { RestaurantIds = [restaurantId], From = from, To = to });
        return Assert.Single(page.Items);
    }

    [Fact]
    public async Task Promos_are_created_with_a_slack_notice_listed_updated_and_deleted()
    {
        var manager = Guid.NewGuid();
        var first = await platform.AddRestaurantAsync("Sushi One", manager);
        var second = await platform.AddRestaurantAsync("Sushi Two", manager);
        var foreign = await platform.AddRestaurantAsync("Foreign", Guid.NewGuid());
        platform.SignIn(Guid.NewGuid(), Guid.NewGuid(), "A");
        await CreateOneAsync(foreign.Id, Today.AddDays(10), Today.AddDays(20));
        // The seeding above also posted a notice, so the stub is cleared and only the manager's
        // creation is counted.
        _slack.Messages.Clear();
        platform.SignIn(manager, Guid.NewGuid());

        Assert.Null(await PromoService.CreatePromosAsync(Discount(Today.AddDays(10), Today.AddDays(20), first.Id, second.Id)));
        // An empty restaurant list gives a non-null result, and the single-message check below
        // shows it posts no notice.
        Assert.NotNull(await PromoService.CreatePromosAsync(Discount(Today.AddDays(10), Today.AddDays(20))));

        var message = Assert.Single(_slack.Messages);
        // The channel and username come from `CommonSetting`, and the authorization header is
        // "Bearer " followed by the configured token.
        Assert.Equal(("#promos", "promo-bot", "Bearer xoxb-test"), (message.Channel, message.Username, message.Authorization));
        // Only the text up to the period is compared, because the dates after it change from day
        // to day.
        Assert.StartsWith("*Новая акция для заведения(й):* Sushi One, Sushi Two\n*Тип акции:* Скидка - 15 %\n*Тип получения:* Доставка, Самовывоз\n*Условие применения:* При заказе от 1000 рублей\n*Срок действия:* с ", message.Text);

        // The foreign restaurant in the filter is dropped without an error, so only the manager's
        // two promos come back.
        var mine = await PromoService.GetPromosAsync(new RestaurantPromoFilter { RestaurantIds = [first.Id, second.Id, foreign.Id] });
        Assert.Equal(new[] { first.Id, second.Id }.Order(), mine.Items.Select(x => x.RestaurantId).Order());
        Assert.All(mine.Items, x => Assert.Equal((15, 1000m, true), (x.TypeData.Discount.Value, x.ConditionData.MinOrderSum.Value, x.IsActive)));

        var promo = mine.Items.Single(x => x.RestaurantId == first.Id);
        var updated = await PromoService.UpdatePromoAsync(promo.Id, new RestaurantPromoUpdateModel { DateFrom = Today.AddDays(30), DateTo = Today.AddDays(40) });
        Assert.Equal((Today.AddDays(30), Today.AddDays(40)), (updated.DateFrom, updated.DateTo.Value));

        Assert.True(await PromoService.DeletePromoAsync(promo.Id));
        var left = await PromoService.GetPromosAsync(new RestaurantPromoFilter { RestaurantIds = [first.Id, second.Id] });
        Assert.Equal(second.Id, Assert.Single(left.Items).RestaurantId);
    }

    [Fact]
    public async Task Intersections_are_the_actual_promos_of_the_managers_restaurants_in_the_period()
    {
        var manager = Guid.NewGuid();
        var restaurant = await platform.AddRestaurantAsync("Intersections", manager);
        var foreign = await platform.AddRestaurantAsync("Foreign intersections", Guid.NewGuid());
        platform.SignIn(Guid.NewGuid(), Guid.NewGuid(), "A");
        var winter = await CreateOneAsync(restaurant.Id, Today.AddDays(10), Today.AddDays(20));
        await CreateOneAsync(restaurant.Id, Today.AddDays(50), Today.AddDays(60));
        await CreateOneAsync(foreign.Id, Today.AddDays(10), Today.AddDays(20));
        platform.SignIn(manager, Guid.NewGuid());

        // The window from day 15 to 30 overlaps the day 10–20 promos but not the day 50–60 one.
        // The foreign day 10–20 promo is left out because the manager does not manage that
        // restaurant.
        var found = await IntersectionService.GetPromosIntersectionsAsync(new CheckIntersectionsModel
        {
            RestaurantIds = [restaurant.Id, foreign.Id], From = Today.AddDays(15), To = Today.AddDays(30)
        });

        Assert.Equal(winter.Id, Assert.Single(found).Id);
    }

    [Fact]
    public async Task Create_returns_each_refused_restaurant_and_saves_nothing()
    {
        var manager = Guid.NewGuid();
        var busy = await platform.AddRestaurantAsync("Busy", manager);
        var free = await platform.AddRestaurantAsync("Free", manager);
        var foreign = await platform.AddRestaurantAsync("Not mine", Guid.NewGuid());
        platform.SignIn(manager, Guid.NewGuid());
        await CreateOneAsync(busy.Id, Today.AddDays(10), Today.AddDays(20));
        _slack.Messages.Clear();
        var unknown = Guid.NewGuid();

        // In the expected result, the unknown id gets 0008, the foreign restaurant 0002, and
        // "busy" 0148 because its day 10–20 promo overlaps days 15–25. Refusals keep the input
        // order, and "free" is not listed.
        var refused = await PromoService.CreatePromosAsync(Discount(Today.AddDays(15), Today.AddDays(25), unknown, foreign.Id, busy.Id, free.Id));

        Assert.Equal(new[] { (unknown, "0008"), (foreign.Id, "0002"), (busy.Id, "0148") },
            refused.Select(x => (x.RestaurantId, x.ErrorCode)));
        // The refused restaurant is described by its title and address, joined by a comma and a
        // space.
        Assert.Equal("Busy, Lenina 1", refused[2].RestaurantTitle);
        Assert.Empty(_slack.Messages);
        // One refusal in the batch means nothing is saved, even for the restaurant that passed,
        // and no notice is posted.
        Assert.Empty((await PromoService.GetPromosAsync(new RestaurantPromoFilter { RestaurantIds = [free.Id] })).Items);
    }

    [Fact]
    public async Task Update_refuses_a_missing_a_foreign_a_started_and_an_intersecting_promo()
    {
        var manager = Guid.NewGuid();
        var restaurant = await platform.AddRestaurantAsync("Updates", manager);
        var foreign = await platform.AddRestaurantAsync("Foreign updates", Guid.NewGuid());
        platform.SignIn(Guid.NewGuid(), Guid.NewGuid(), "A");
        var foreignPromo = await CreateOneAsync(foreign.Id, Today.AddDays(10), Today.AddDays(20));
        // A promo starting five days ago can still be created under the "A" role, and it supplies
        // the already-started case below.
        var started = await CreateOneAsync(restaurant.Id, Today.AddDays(-5), Today.AddDays(5));
        var promo = await CreateOneAsync(restaurant.Id, Today.AddDays(10), Today.AddDays(20));
        platform.SignIn(manager, Guid.NewGuid());
        var model = new RestaurantPromoUpdateModel { DateFrom = Today.AddDays(3), DateTo = Today.AddDays(20) };

        Assert.Equal("0017", (await Assert.ThrowsAsync<ResultNullParameterException>(() => PromoService.UpdatePromoAsync(Guid.NewGuid(), model))).Code);
        Assert.Equal("0002", (await Assert.ThrowsAsync<AccessDeniedException>(() => PromoService.UpdatePromoAsync(foreignPromo.Id, model))).Code);
        // 0082 is expected even though the new days 3–20 would also overlap the day 10–20 promo,
        // so the started check wins over the overlap check.
        Assert.Equal("0082", (await Assert.ThrowsAsync<ValidationParameterException>(() => PromoService.UpdatePromoAsync(started.Id, model))).Code);
        // Days 3–20 run into the started promo, which lasts until day 5, so the move is refused as
        // an overlap with 0081.
        Assert.Equal("0081", (await Assert.ThrowsAsync<ValidationParameterException>(() => PromoService.UpdatePromoAsync(promo.Id, model))).Code);
    }

    [Fact]
    public async Task Update_with_only_an_end_date_checks_intersections_from_the_kept_start()
    {
        var manager = Guid.NewGuid();
        var restaurant = await platform.AddRestaurantAsync("End dates", manager);
        platform.SignIn(manager, Guid.NewGuid());
        var promo = await CreateOneAsync(restaurant.Id, Today.AddDays(30), Today.AddDays(40));
        await CreateOneAsync(restaurant.Id, Today.AddDays(5), Today.AddDays(10));

        // Only the end moves, from day 40 to 41. The overlap check has to use the kept start on
        // day 30, because a range starting earlier could reach the day 5–10 promo.
        var updated = await PromoService.UpdatePromoAsync(promo.Id, new RestaurantPromoUpdateModel { DateTo = Today.AddDays(41) });

        Assert.Equal((Today.AddDays(30), Today.AddDays(41)), (updated.DateFrom, updated.DateTo.Value));
    }

    [Fact]
    public async Task Delete_gives_false_for_a_missing_promo_and_refuses_a_foreign_one()
    {
        var foreign = await platform.AddRestaurantAsync("Foreign deletes", Guid.NewGuid());
        platform.SignIn(Guid.NewGuid(), Guid.NewGuid(), "A");
        var foreignPromo = await CreateOneAsync(foreign.Id, Today.AddDays(10), Today.AddDays(20));
        // The new user has no roles and manages no restaurant.
        platform.SignIn(Guid.NewGuid(), Guid.NewGuid());

        // A missing promo returns false instead of throwing, unlike update, which throws with
        // 0017.
        Assert.False(await PromoService.DeletePromoAsync(Guid.NewGuid()));
        var denied = await Assert.ThrowsAsync<AccessDeniedException>(() => PromoService.DeletePromoAsync(foreignPromo.Id));
        // The exception message names the promo's restaurant as its title and address.
        Assert.Equal(("0002", "Foreign deletes, Lenina 1"), (denied.Code, denied.Message));
    }
}
