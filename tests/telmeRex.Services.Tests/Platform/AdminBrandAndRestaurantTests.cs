/*
 * Tests the admin brand and restaurant services against the shared platform fixture. It covers
 * brand create, read, search, update and delete, unique titles, and brands that stay while
 * restaurants use them. It also covers restaurants filtered by brand, single and bulk settings
 * changes, organisation allow-lists, and weekly schedules with an intersection check. Services are
 * rebuilt from the fixture's repositories on each access. The fixture's database is shared by all
 * tests of the class, so assertions are narrowed to ids a test created itself.
 */
using Microsoft.Extensions.Logging.Abstractions;
using telmeRex.Models.AllowedRestaurant.Admin;
using telmeRex.Models.Brand.Admin;
using telmeRex.Models.Restaurant.Admin;
using telmeRex.Models.Schedule.Admin;
using telmeRex.Utils;
using Xunit;

namespace telmeRex.Services.Tests.Platform;

public class AdminBrandAndRestaurantTests(PlatformFixture platform) : IClassFixture<PlatformFixture>
{
    private AdminBrandService BrandService => new(platform.UnitOfWork, platform.Brands);

    private AdminRestaurantService RestaurantService =>
        new(NullLogger<AdminRestaurantService>.Instance, platform.Restaurants, platform.Brands, platform.ImageSettings);

    [Fact]
    public async Task Brands_are_created_found_listed_updated_and_deleted()
    {
        var created = await BrandService.CreateBrandAsync(new AdminBrandCreate { Title = "Sushi Wok" });
        await BrandService.CreateBrandAsync(new AdminBrandCreate { Title = "Burger Hall" });

        Assert.Equal("Sushi Wok", (await BrandService.GetBrandAsync(created.Id)).Title);
        // The search "wok" finds "Sushi Wok", so matching ignores case, and Burger Hall is left
        // out of the single result.
        var page = await BrandService.GetBrandsAsync(new AdminBrandPageFilter { Page = 1, Count = 10, Search = "wok" });
        Assert.Equal(created.Id, Assert.Single(page.Items).Id);

        var updated = await BrandService.UpdateBrandAsync(created.Id, new AdminBrandCreate { Title = "Sushi Wok 2" });
        Assert.Equal("Sushi Wok 2", updated.Title);

        // The delete returns true, after which looking up the brand fails with code 0007.
        Assert.True(await BrandService.DeleteBrandAsync(created.Id));
        var notFound = await Assert.ThrowsAsync<ResultNullParameterException>(() => BrandService.GetBrandAsync(created.Id));
        Assert.Equal("0007", notFound.Code);
    }

    [Fact]
    public async Task Brand_title_must_be_unique_and_a_brand_with_restaurants_stays()
    {
        var restaurant = await platform.AddRestaurantAsync("Unique check");
        // The brand created by AddRestaurantAsync for this restaurant supplies both the title to
        // repeat and a brand that is in use.
        var brand = await platform.Brands.GetBrandAsync(restaurant.BrandId);

        var duplicate = await Assert.ThrowsAsync<ValidationParameterException>(
            () => BrandService.CreateBrandAsync(new AdminBrandCreate { Title = brand.Title }));
        Assert.Equal("0073", duplicate.Code);

        var inUse = await Assert.ThrowsAsync<ValidationParameterException>(() => BrandService.DeleteBrandAsync(brand.Id));
        Assert.Equal("0064", inUse.Code);
    }

    [Fact]
    public async Task Restaurants_are_created_listed_by_brand_changed_and_deleted()
    {
        // The Guid suffix keeps the title unique, since a repeated brand title is refused.
        var brand = await BrandService.CreateBrandAsync(new AdminBrandCreate { Title = "Shawarma " + Guid.NewGuid() });
        var created = await RestaurantService.CreateRestaurantAsync(new AdminRestaurantCreateModel
        {
            BrandId = brand.Id, Title = "Shawarma on Tverskaya", Address = "Tverskaya 5", HasDelivery = true, IsActive = true
        });

        // Filtering by brand and searching "tverskaya" narrows the page to the one restaurant
        // created here.
        var page = await RestaurantService.GetRestaurantsAsync(new AdminRestaurantPageFilter { BrandId = brand.Id, Search = "tverskaya" });
        Assert.Equal(created.Id, Assert.Single(page.Items).Id);

        // Setting IsActive to false still leaves the restaurant readable through
        // GetRestaurantAsync below, and the returned model carries its brand.
        var changed = await RestaurantService.ChangeSettingsRestaurantAsync(created.Id,
            new AdminRestaurantSettingsModel { HasTakeAway = true, Kitchens = ["arabic"], IsActive = false });
        Assert.True(changed.HasTakeAway);
        Assert.Equal(brand.Title, changed.Brand.Title);
        Assert.Equal(["arabic"], (await RestaurantService.GetRestaurantAsync(created.Id)).Kitchens);

        Assert.True(await RestaurantService.DeleteRestaurantAsync(created.Id));
        var notFound = await Assert.ThrowsAsync<ResultNullParameterException>(() => RestaurantService.GetRestaurantAsync(created.Id));
        Assert.Equal("0008", notFound.Code);
    }

    [Fact]
    public async Task Restaurant_checks_refuse_a_missing_or_deleted_brand_and_missing_restaurants()
    {
        var missingBrand = await Assert.ThrowsAsync<ResultNullParameterException>(() =>
            RestaurantService.GetRestaurantsAsync(new AdminRestaurantPageFilter { BrandId = Guid.NewGuid() }));
        Assert.Equal("0007", missingBrand.Code);

        var restaurant = await platform.AddRestaurantAsync("Brand gone");
        // The brand is deleted straight through the repository while its restaurant stays. Reading
        // that restaurant then fails on the brand with code 0007.
        var brand = await platform.Brands.GetBrandAsync(restaurant.BrandId, true);
        await platform.Brands.DeleteBrandAsync(brand);
        var deletedBrand = await Assert.ThrowsAsync<ResultNullParameterException>(() => RestaurantService.GetRestaurantAsync(restaurant.Id));
        Assert.Equal("0007", deletedBrand.Code);

        // A single unknown id among the requested restaurants makes the bulk change throw with the
        // restaurant code 0008.
        var missing = await Assert.ThrowsAsync<ResultNullParameterException>(() => RestaurantService.ChangeSettingsRestaurantsAsync(
            new AdminRestaurantsSettingsModel { RestaurantIds = [restaurant.Id, Guid.NewGuid()] }));
        Assert.Equal("0008", missing.Code);
    }

    [Fact]
    public async Task Settings_of_several_restaurants_change_together()
    {
        var first = await platform.AddRestaurantAsync("First");
        var second = await platform.AddRestaurantAsync("Second");

        // One call sets the same flags on both restaurants and returns the changed restaurants.
        var changed = await RestaurantService.ChangeSettingsRestaurantsAsync(new AdminRestaurantsSettingsModel
        {
            RestaurantIds = [first.Id, second.Id], HasGift = true, IsActive = true
        });

        Assert.All(changed, x => Assert.True(x.HasGift));
        Assert.True((await RestaurantService.GetRestaurantAsync(second.Id)).HasGift);
    }

    [Fact]
    public async Task Allowed_restaurants_of_an_organisation_are_created_and_deleted()
    {
        var restaurant = await platform.AddRestaurantAsync("Allowed");
        var model = new AdminAllowedRestaurantCreateModel { OrganisationId = Guid.NewGuid(), RestaurantsIds = [restaurant.Id] };

        await RestaurantService.CreateAllowedRestaurantsAsync(model);
        Assert.Contains(platform.Context.AllowedRestaurants, x => x.OrganisationId == model.OrganisationId);
        // A second delete of the same link is refused with 0019, and linking an unknown restaurant
        // is refused with 0008.
        await RestaurantService.DeleteAllowedRestaurantsAsync(model);

        var notAllowed = await Assert.ThrowsAsync<ResultNullParameterException>(() => RestaurantService.DeleteAllowedRestaurantsAsync(model));
        Assert.Equal("0019", notAllowed.Code);
        var missing = await Assert.ThrowsAsync<ResultNullParameterException>(() => RestaurantService.CreateAllowedRestaurantsAsync(
            new AdminAllowedRestaurantCreateModel { OrganisationId = model.OrganisationId, RestaurantsIds = [Guid.NewGuid()] }));
        Assert.Equal("0008", missing.Code);
    }

    [Fact]
    public async Task Schedules_are_created_refused_when_they_intersect_and_deleted()
    {
        var restaurant = await platform.AddRestaurantAsync("Scheduled");
        // An open-ended schedule for days 1 to 5, from nine to six.
        var weekdays = new AdminRestaurantScheduleModel
        {
            DateFrom = new DateOnly(2026, 1, 1), Days = [1, 2, 3, 4, 5], TimeFrom = new TimeOnly(9, 0), TimeTo = new TimeOnly(18, 0)
        };
        var schedule = await RestaurantService.CreateRestaurantScheduleAsync(restaurant.Id, weekdays);
        Assert.Equal(restaurant.Id, schedule.RestaurantId);

        var weekend = new AdminRestaurantScheduleModel
        {
            DateFrom = new DateOnly(2026, 1, 1), Days = [0, 6], TimeFrom = new TimeOnly(9, 0), TimeTo = new TimeOnly(18, 0)
        };
        // Days 0 and 6 share no day with 1–5, so the same dates and hours are accepted.
        await RestaurantService.CreateRestaurantScheduleAsync(restaurant.Id, weekend);

        // Day 5 is in the weekday set and the month lies inside the open-ended weekday range. The
        // hours 17–23 overlap 9–18 between 17 and 18, so this schedule intersects.
        var overlapping = new AdminRestaurantScheduleModel
        {
            DateFrom = new DateOnly(2026, 6, 1), DateTo = new DateOnly(2026, 6, 30), Days = [5], TimeFrom = new TimeOnly(17, 0), TimeTo = new TimeOnly(23, 0)
        };
        var intersection = await Assert.ThrowsAsync<ValidationParameterException>(
            () => RestaurantService.CreateRestaurantScheduleAsync(restaurant.Id, overlapping));
        Assert.Equal("0076", intersection.Code);

        // With the weekday schedule gone nothing overlaps, so the same model is accepted. Deleting
        // the already deleted schedule then returns false rather than throwing.
        Assert.True(await RestaurantService.DeleteRestaurantScheduleAsync(schedule.Id));
        await RestaurantService.CreateRestaurantScheduleAsync(restaurant.Id, overlapping);
        Assert.False(await RestaurantService.DeleteRestaurantScheduleAsync(schedule.Id));
    }
}
