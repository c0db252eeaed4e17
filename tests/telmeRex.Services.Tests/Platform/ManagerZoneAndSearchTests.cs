/*
 * These integration tests drive the manager, zone and restaurant search services against the real
 * database of the shared PlatformFixture. Each service property builds a fresh service over the
 * fixture's single context and user accessor, so a `platform.SignIn` call made earlier in a test
 * decides the user every later call sees. Every test adds its own restaurants with new brands and
 * ids, and uses new Guids for users. That keeps its lists and checks apart from rows left by other
 * tests in the same database.
 */
using telmeRex.Models.Common;
using telmeRex.Models.Manager.Admin;
using telmeRex.Models.Zone.Common;
using telmeRex.Utils;
using Xunit;

namespace telmeRex.Services.Tests.Platform;

public class ManagerZoneAndSearchTests(PlatformFixture platform) : IClassFixture<PlatformFixture>
{
    /// <summary>
    /// The `UnitOfWork` and repositories come from fixture properties that also build new instances
    /// on each read, but all of them share one context.
    /// </summary>
    private AdminManagerService ManagerService => new(platform.UnitOfWork, platform.Managers, platform.Restaurants, platform.Brands);
    private AdminZoneService AdminZoneService => new(platform.UnitOfWork, platform.Zones, platform.Restaurants);
    private RestaurantZoneService RestaurantZoneService => new(platform.UnitOfWork, platform.Zones, platform.Restaurants, platform.UserAccessor);
    private RestaurantService RestaurantService => new(platform.Restaurants, platform.UserAccessor);

    /// <summary>
    /// The four corners form a closed square of points, and the center is left null unless one is
    /// given. The price, minimum sum, delivery time and days are fixed so reads can be compared
    /// against known numbers.
    /// </summary>
    private static ZoneCreateModel Square(Guid restaurantId, Center center = null) => new()
    {
        RestaurantId = restaurantId,
        Coordinates = [new ZonePoint(37.60, 55.70), new ZonePoint(37.70, 55.70), new ZonePoint(37.70, 55.80), new ZonePoint(37.60, 55.80)],
        Center = center,
        DeliveryTime = 45,
        MinOrderSum = 100000,
        Price = 15000,
        Days = [1, 2, 3]
    };

    [Fact]
    public async Task Managers_are_created_listed_by_brand_and_restaurant_updated_and_deleted()
    {
        // The fixture gives each restaurant a brand of its own, so filtering by this brand can
        // match only the manager created below.
        var restaurant = await platform.AddRestaurantAsync("Managed");
        var created = await ManagerService.CreateManagerAsync(new AdminManagerCreateModel
        {
            UserId = Guid.NewGuid(), Username = "ivanov", FirstName = "Ivan", LastName = "Ivanov", Restaurants = [restaurant.Id]
        });
        // A created manager is expected to carry exactly one role, "Manager".
        Assert.Equal(["Manager"], created.Roles);

        var byBrand = await ManagerService.GetManagersAsync(new AdminManagerPageFilter { BrandId = restaurant.BrandId });
        var byRestaurant = await ManagerService.GetManagersAsync(new AdminManagerPageFilter { RestaurantId = restaurant.Id });
        Assert.Equal(created.Id, Assert.Single(byBrand.Items).Id);
        Assert.Equal(created.Id, Assert.Single(byRestaurant.Items).Id);

        // An empty restaurant list on update must remove the existing link, which the restaurant
        // filter two lines below confirms.
        var updated = await ManagerService.UpdateManagerAsync(created.Id, new AdminManagerUpdateModel
        {
            Username = "ivanov2", FirstName = "Ivan", LastName = "Petrov", Restaurants = []
        });
        Assert.Equal("Petrov", updated.LastName);
        Assert.Empty((await ManagerService.GetManagersAsync(new AdminManagerPageFilter { RestaurantId = restaurant.Id })).Items);

        Assert.True(await ManagerService.DeleteManagerAsync(created.Id));
        // A second delete of the same id returns false instead of throwing.
        Assert.False(await ManagerService.DeleteManagerAsync(created.Id));
    }

    [Fact]
    public async Task Manager_checks_refuse_duplicates_and_missing_records()
    {
        var restaurant = await platform.AddRestaurantAsync("Checks");
        var model = new AdminManagerCreateModel { UserId = Guid.NewGuid(), Username = "taken", Restaurants = [restaurant.Id] };
        await ManagerService.CreateManagerAsync(model);
        // A manager with no restaurants at all is still accepted, and its username is the one the
        // update check below collides with.
        var other = await ManagerService.CreateManagerAsync(new AdminManagerCreateModel { UserId = Guid.NewGuid(), Username = "other" });

        // Reusing the first manager's UserId under a different username is refused with code 0074,
        // so the UserId alone counts as the duplicate.
        Assert.Equal("0074", (await Assert.ThrowsAsync<ValidationParameterException>(() => ManagerService.CreateManagerAsync(
            new AdminManagerCreateModel { UserId = model.UserId, Username = "new" }))).Code);
        // An unknown restaurant id fails with code 0008 here, in the restaurant filter below and
        // in zone creation, so that code follows a missing restaurant across services.
        Assert.Equal("0008", (await Assert.ThrowsAsync<ResultNullParameterException>(() => ManagerService.CreateManagerAsync(
            new AdminManagerCreateModel { UserId = Guid.NewGuid(), Username = "fresh", Restaurants = [Guid.NewGuid()] }))).Code);
        Assert.Equal("0005", (await Assert.ThrowsAsync<ResultNullParameterException>(() => ManagerService.UpdateManagerAsync(
            Guid.NewGuid(), new AdminManagerUpdateModel { Username = "x" }))).Code);
        // Renaming to a username another manager holds gives 0075, a different code from the
        // duplicate-UserId case on create.
        Assert.Equal("0075", (await Assert.ThrowsAsync<ValidationParameterException>(() => ManagerService.UpdateManagerAsync(
            other.Id, new AdminManagerUpdateModel { Username = "taken" }))).Code);
        Assert.Equal("0007", (await Assert.ThrowsAsync<ResultNullParameterException>(() => ManagerService.GetManagersAsync(
            new AdminManagerPageFilter { BrandId = Guid.NewGuid() }))).Code);
        Assert.Equal("0008", (await Assert.ThrowsAsync<ResultNullParameterException>(() => ManagerService.GetManagersAsync(
            new AdminManagerPageFilter { RestaurantId = Guid.NewGuid() }))).Code);
    }

    [Fact]
    public async Task Admin_creates_lists_and_deletes_delivery_zones()
    {
        var restaurant = await platform.AddRestaurantAsync("Zoned");

        // Only this zone gets a center, so the read-back below tells the zones apart by id and
        // checks that the center values survive.
        var zone = await AdminZoneService.CreateZoneAsync(Square(restaurant.Id, new Center { Lat = 55.75f, Lng = 37.65f, Radius = 3 }));
        await AdminZoneService.CreateZoneAsync(Square(restaurant.Id));

        var zones = await AdminZoneService.GetZonesAsync(restaurant.Id);
        Assert.Equal(2, zones.Length);
        var withCenter = zones.Single(x => x.Id == zone.Id);
        // The float latitude is compared to 3 decimal places, so small rounding in storage does
        // not fail the test.
        Assert.Equal(55.75f, withCenter.Center.Lat, 3);
        // `Assert.Contains` uses default equality, so this passes only if a ZonePoint read back
        // equals a new one built from the same numbers.
        Assert.Contains(new ZonePoint(37.70, 55.80), withCenter.Coordinates);
        Assert.Equal(15000, withCenter.Price);

        Assert.True(await AdminZoneService.DeleteZoneAsync(zone.Id));
        Assert.Single(await AdminZoneService.GetZonesAsync(restaurant.Id));
        Assert.Equal("0008", (await Assert.ThrowsAsync<ResultNullParameterException>(
            () => AdminZoneService.CreateZoneAsync(Square(Guid.NewGuid())))).Code);
    }

    [Fact]
    public async Task Restaurant_manager_handles_zones_of_their_own_restaurant_only()
    {
        var managerUserId = Guid.NewGuid();
        var own = await platform.AddRestaurantAsync("Own", managerUserId);
        var foreign = await platform.AddRestaurantAsync("Foreign");
        // The signed-in user is the one `AddRestaurantAsync` linked to the "Own" restaurant, and
        // no roles are given.
        platform.SignIn(managerUserId, Guid.NewGuid());

        var zone = await RestaurantZoneService.CreateZoneAsync(Square(own.Id));
        Assert.Equal(zone.Id, Assert.Single(await RestaurantZoneService.GetZonesAsync(own.Id)).Id);
        Assert.True(await RestaurantZoneService.DeleteZoneAsync(zone.Id));

        Assert.Equal("0002", (await Assert.ThrowsAsync<AccessDeniedException>(() => RestaurantZoneService.CreateZoneAsync(Square(foreign.Id)))).Code);
        Assert.Equal("0002", (await Assert.ThrowsAsync<AccessDeniedException>(() => RestaurantZoneService.GetZonesAsync(foreign.Id))).Code);
        // The zone on the other restaurant is made through the admin service, which takes no user
        // accessor, so the delete check below has a real foreign zone to refuse.
        var foreignZone = await AdminZoneService.CreateZoneAsync(Square(foreign.Id));
        Assert.Equal("0002", (await Assert.ThrowsAsync<AccessDeniedException>(() => RestaurantZoneService.DeleteZoneAsync(foreignZone.Id))).Code);
        // An unknown restaurant gives 0008 rather than the access code 0002.
        Assert.Equal("0008", (await Assert.ThrowsAsync<ResultNullParameterException>(() => RestaurantZoneService.GetZonesAsync(Guid.NewGuid()))).Code);
    }

    [Fact]
    public async Task Admins_find_every_restaurant_and_a_manager_only_those_they_manage()
    {
        var managerUserId = Guid.NewGuid();
        // The random 8-character part keeps restaurants from other tests in the shared database
        // out of this search's results.
        var term = "Search " + Guid.NewGuid().ToString("N")[..8];
        var managed = await platform.AddRestaurantAsync(term + " managed", managerUserId);
        await platform.AddRestaurantAsync(term + " other");

        // Under the "A" role the search must count both restaurants that match the term.
        platform.SignIn(Guid.NewGuid(), Guid.NewGuid(), "A");
        Assert.Equal(2, (await RestaurantService.SearchRestaurantsAsync(1, 10, term)).Total);

        platform.SignIn(managerUserId, Guid.NewGuid());
        // The spaces around the term must not stop it matching. As a plain user, the manager gets
        // back only the restaurant linked to them.
        var found = await RestaurantService.SearchRestaurantsAsync(1, 10, " " + term + " ");
        Assert.Equal(managed.Id, Assert.Single(found.Items).Id);
    }
}
