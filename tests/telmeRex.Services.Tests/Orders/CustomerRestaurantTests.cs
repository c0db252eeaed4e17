/*
 * Checks what a signed-in customer sees of restaurants. Only restaurants allowed for the
 * customer's organisation are listed, and details for a map point carry delivery terms only when
 * the point lies inside a zone of that restaurant. The first test builds everything by hand before
 * signing in: an allowed and a not-allowed restaurant, an all-week schedule and a square zone. The
 * second test shows that details of a restaurant never allowed for the organisation are refused.
 */
using telmeRex.Models.AllowedRestaurant.Admin;
using telmeRex.Models.Common;
using telmeRex.Models.Restaurant.Customer;
using telmeRex.Models.Zone.Common;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Services.Tests.Platform;
using telmeRex.Utils;
using Xunit;

namespace telmeRex.Services.Tests.Orders;

public class CustomerRestaurantTests(PlatformFixture platform) : IClassFixture<PlatformFixture>
{
    private CustomerRestaurantService Service => new(platform.UnitOfWork, platform.Restaurants, platform.UserAccessor);

    [Fact]
    public async Task Customer_sees_the_organisations_restaurants_and_details_for_a_delivery_point()
    {
        var organisationId = Guid.NewGuid();
        var allowed = await platform.AddRestaurantAsync("Allowed for customer");
        await platform.AddRestaurantAsync("Not allowed");
        await platform.Restaurants.CreateAllowedRestaurantsAsync(new AdminAllowedRestaurantCreateModel
        {
            OrganisationId = organisationId, RestaurantsIds = [allowed.Id]
        });
        // Every weekday from minimum to maximum time keeps the restaurant open whatever the clock
        // says when the test runs, so IsOpen can be asserted.
        platform.Context.RestaurantSchedules.Add(new RestaurantSchedule
        {
            RestaurantId = allowed.Id, DateFrom = new DateOnly(2020, 1, 1), Days = [0, 1, 2, 3, 4, 5, 6],
            TimeFrom = TimeOnly.MinValue, TimeTo = TimeOnly.MaxValue
        });
        await platform.Context.SaveChangesAsync();
        // The zone is the square between longitude 37–38 and latitude 55–56. ZonePoint takes
        // longitude first, which is why the filter point Lat 55.5, Lng 37.5 falls inside it.
        await platform.Zones.CreateZoneAsync(new ZoneCreateModel
        {
            RestaurantId = allowed.Id, DeliveryTime = 30, Price = 19900, MinOrderSum = 50000,
            Coordinates = [new ZonePoint(37.0, 55.0), new ZonePoint(38.0, 55.0), new ZonePoint(38.0, 56.0), new ZonePoint(37.0, 56.0)]
        });
        platform.SignIn(Guid.NewGuid(), organisationId);

        var restaurant = Assert.Single((await Service.GetRestaurantsAsync(new CustomerRestaurantPageFilter())).Items);
        Assert.Equal(allowed.Id, restaurant.Id);
        Assert.True(restaurant.IsOpen);

        var inside = await Service.GetRestaurantDetailsAsync(allowed.Id, new CustomerRestaurantDetailsFilter { Lat = 55.5, Lng = 37.5 });
        // This point lies far outside the square, so the service still answers but leaves the
        // delivery price null instead of throwing.
        var outside = await Service.GetRestaurantDetailsAsync(allowed.Id, new CustomerRestaurantDetailsFilter { Lat = 59.9, Lng = 30.3 });
        Assert.Equal((30, 19900), (inside.DeliveryTime, inside.DeliveryPrice));
        Assert.Null(outside.DeliveryPrice);
    }

    [Fact]
    public async Task Details_of_a_restaurant_the_organisation_may_not_use_are_refused()
    {
        var restaurant = await platform.AddRestaurantAsync("Elsewhere");
        // The restaurant is never allowed for this new organisation, so details are refused with
        // the restaurant code 0008 rather than an access error.
        platform.SignIn(Guid.NewGuid(), Guid.NewGuid());

        var error = await Assert.ThrowsAsync<ResultNullParameterException>(() =>
            Service.GetRestaurantDetailsAsync(restaurant.Id, new CustomerRestaurantDetailsFilter { Lat = 55.5, Lng = 37.5 }));
        Assert.Equal("0008", error.Code);
    }
}
