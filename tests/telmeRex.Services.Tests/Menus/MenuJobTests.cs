/*
 * Runs the restaurant and customer menu services end to end on the platform database. The tests
 * cover the menu, category and dish lifecycles, xlsx import, dish images stored through S3, what a
 * customer sees, and the migration of legacy menus. Each service is taken from MenuWorld with a
 * new context, so every step reads what earlier steps committed, and direct checks open one more
 * context with NewContext. After a delete, the matching get is expected to throw
 * ResultNullParameterException with the code of the missing item: 0010 for a menu, 0011 for a
 * category and 0012 for a dish.
 */
using System.Text;
using Amazon.Runtime;
using Amazon.S3;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using S3StandIn;
using telmeRex.Models.Category.Customer;
using telmeRex.Models.Category.Restaurant;
using telmeRex.Models.Dish.Customer;
using telmeRex.Models.Dish.Restaurant;
using telmeRex.Models.Legacy;
using telmeRex.Models.Menu.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Services.Tests.Platform;
using telmeRex.Utils;
using Xunit;

namespace telmeRex.Services.Tests.Menus;

public class MenuJobTests(PlatformFixture platform) : IClassFixture<PlatformFixture>
{
    private readonly MenuWorld _world = new(platform);

    [Fact]
    public async Task Menus_are_created_listed_found_updated_and_deleted()
    {
        var (_, restaurantId) = await _world.ManagedRestaurantAsync("Menu house");
        // The menu starts seven days ahead and is inactive by default, and the returned DTO
        // already carries the restaurant's title.
        var created = await _world.MenuAsync(restaurantId, DateTime.UtcNow.AddDays(7));
        Assert.Equal("Menu house", created.Restaurant.Title);

        var page = await _world.Menus.GetMenusAsync(new RestaurantMenuPageFilter { RestaurantId = restaurantId });
        Assert.Equal(created.Id, Assert.Single(page.Items).Id);

        var dateFrom = DateTime.UtcNow.AddDays(14);
        await _world.Menus.UpdateMenuAsync(created.Id,
            new RestaurantMenuUpdateModel { Title = "Spring", IsActive = true, DateFrom = dateFrom });
        var found = await _world.Menus.GetMenuAsync(created.Id);
        Assert.Equal("Spring", found.Title);
        Assert.True(found.IsActive);
        // The date is compared within one millisecond, since the round trip through the database
        // may not keep every tick of a DateTime.
        Assert.Equal(dateFrom, found.DateFrom, TimeSpan.FromMilliseconds(1));

        Assert.True(await _world.Menus.DeleteMenuAsync(created.Id));
        var gone = await Assert.ThrowsAsync<ResultNullParameterException>(() => _world.Menus.GetMenuAsync(created.Id));
        Assert.Equal("0010", gone.Code);
    }

    [Fact]
    public async Task An_xlsx_menu_is_imported_with_categories_dishes_prices_in_kopecks_and_params()
    {
        var (_, restaurantId) = await _world.ManagedRestaurantAsync("Import house");
        var date = DateTime.UtcNow.AddDays(10).ToString("yyyy-MM-dd");
        // Three rows in two categories: the Borscht price is the text 250.50, the Solyanka price
        // is the number 320 with no weight, and Compote has only a weight and kcal.
        var file = MenuWorld.MenuFile(date,
            ["S1", "Borscht", "Soups", "Beet, cabbage", "300 g", "250.50", "5", "7", "12", "180", "borscht.jpg"],
            ["S2", "Solyanka", "Soups", "Meat, olives", "", 320, "", "", "", "", null],
            ["D1", "Compote", "Drinks", "Berries", "0.3 l", "90", "", "", "", "60", null]);

        var menu = await _world.Menus.ImportMenuAsync(new RestaurantMenuImport { RestaurantId = restaurantId, Csv = file });

        // The date from row 2 is expected back as that day in local time, converted to UTC.
        Assert.Equal(DateTime.Parse(date).ToUniversalTime(), menu.DateFrom);
        Assert.Equal("Import house", menu.Restaurant.Title);
        var categories = await _world.Categories.GetCategoriesAsync(new RestaurantCategoryPageFilter { MenuId = menu.Id });
        // Categories are expected in the order they first appear in the file.
        Assert.Equal(["Soups", "Drinks"], categories.Items.Select(x => x.Title));
        var dishes = await _world.Dishes.GetDishesAsync(new RestaurantDishPageFilter { MenuId = menu.Id });
        // Prices become kopecks: 250.50 gives 25050, 90 gives 9000 and 320 gives 32000. Borscht
        // keeps five params (weight, proteins, fat, carbs, kcal), Compote keeps two and Solyanka
        // none, so empty cells and the structure column add no param.
        Assert.Equal([("Borscht", 25050, 5), ("Compote", 9000, 2), ("Solyanka", 32000, 0)],
            dishes.Items.Select(x => (x.Title, x.Price, x.Params.Length)));

        await using var context = _world.NewContext();
        var borscht = dishes.Items.First(x => x.Title == "Borscht");
        var borschtParams = await context.DishParams.Where(x => x.DishId == borscht.Id).OrderBy(x => x.Title).ToListAsync();
        // Param titles are fixed strings set by the import, not the header text of the sheet.
        Assert.Contains(borschtParams, x => x.Title == "Вес/Объем" && x.Value == "300 g");
        Assert.Contains(borschtParams, x => x.Title == "Ккал" && x.Value == "180");
        // The bare file name from the Image column comes back prefixed with the image base
        // address.
        Assert.Equal("https://images.test/borscht.jpg", borscht.Image);
    }

    [Fact]
    public async Task Categories_are_created_listed_found_updated_and_deleted()
    {
        var (_, restaurantId) = await _world.ManagedRestaurantAsync("Category house");
        var menu = await _world.MenuAsync(restaurantId, DateTime.UtcNow.AddDays(3));
        // A schedule for weekdays 1 to 5, from 12:00 to 15:00.
        var lunch = new CategorySchedule { Days = [1, 2, 3, 4, 5], TimeFrom = new TimeOnly(12, 0), TimeTo = new TimeOnly(15, 0) };
        var created = await _world.Categories.CreateCategoryAsync(new RestaurantCategoryCreateModel
        {
            MenuId = menu.Id, Title = "Business lunch", Code = "BL", Sort = 2, Schedule = [lunch]
        });
        await _world.CategoryAsync(menu.Id, "Desserts");

        // The search matches only Business lunch, not Desserts.
        var page = await _world.Categories.GetCategoriesAsync(new RestaurantCategoryPageFilter { MenuId = menu.Id, Search = "lunch" });
        Assert.Equal(created.Id, Assert.Single(page.Items).Id);
        var found = await _world.Categories.GetCategoryAsync(created.Id);
        Assert.Equal([1, 2, 3, 4, 5], Assert.Single(found.Schedule).Days);
        Assert.Equal(new TimeOnly(15, 0), found.Schedule[0].TimeTo);

        var updated = await _world.Categories.UpdateCategoryAsync(created.Id,
            new RestaurantCategoryUpdateModel { Title = "Lunch", Sort = 1 });
        // The update model has no Schedule and the updated category comes back with none, so an
        // update replaces the schedule rather than keeping the old one.
        Assert.Null(updated.Schedule);
        Assert.Equal("Lunch", (await _world.Categories.GetCategoryAsync(created.Id)).Title);

        Assert.True(await _world.Categories.DeleteCategoryAsync(created.Id));
        var gone = await Assert.ThrowsAsync<ResultNullParameterException>(() => _world.Categories.GetCategoryAsync(created.Id));
        Assert.Equal("0011", gone.Code);
    }

    [Fact]
    public async Task Dishes_are_created_with_additions_listed_found_updated_and_deleted()
    {
        var (_, restaurantId) = await _world.ManagedRestaurantAsync("Dish house");
        var menu = await _world.MenuAsync(restaurantId, DateTime.UtcNow.AddDays(3));
        var pizza = await _world.CategoryAsync(menu.Id, "Pizza");
        var extras = await _world.CategoryAsync(menu.Id, "Extras");
        // Cheese is an addition priced 5000 in the extras category, which lets it be attached to
        // other dishes of the same menu.
        var cheese = await _world.DishAsync(menu.Id, extras.Id, "Extra cheese", 5000, isAddition: true);

        // The positional arguments give price 49000, mark the dish as not an addition, and attach
        // cheese as its one addition.
        var created = await _world.DishAsync(menu.Id, pizza.Id, "Margherita", 49000, false, cheese.Id);
        Assert.Equal([cheese.Id], created.Additions);

        var page = await _world.Dishes.GetDishesAsync(new RestaurantDishPageFilter { MenuId = menu.Id, CategoryId = pizza.Id });
        Assert.Equal(created.Id, Assert.Single(page.Items).Id);
        Assert.Equal(menu.Id, (await _world.Dishes.GetDishAsync(created.Id)).MenuId);

        // The update replaces both lists: categories become pizza and extras, and the empty
        // Additions removes cheese.
        var updated = await _world.Dishes.UpdateDishAsync(created.Id, new RestaurantDishUpdateModel
        {
            Title = "Margherita XL", Price = 59000, Categories = [pizza.Id, extras.Id], Additions = []
        });
        Assert.Equal(59000, updated.Price);
        // Both sides are sorted because the order of the returned categories is not part of the
        // check.
        Assert.Equal(new[] { pizza.Id, extras.Id }.Order(), updated.Categories.Order());
        Assert.Empty(updated.Additions);

        Assert.True(await _world.Dishes.DeleteDishAsync(created.Id));
        var gone = await Assert.ThrowsAsync<ResultNullParameterException>(() => _world.Dishes.GetDishAsync(created.Id));
        Assert.Equal("0012", gone.Code);
    }

    [Fact]
    public async Task A_dish_image_reaches_S3_replaces_the_old_one_and_is_deleted()
    {
        // Starts a local S3-compatible server in a fresh temp folder, so stored objects can be
        // checked as files on disk.
        await using var s3 = await S3Server.StartAsync(Path.Combine(Path.GetTempPath(), "telmerex-s3-" + Guid.NewGuid().ToString("N")));
        // ForcePathStyle puts the bucket in the URL path, since a local endpoint has no host name
        // per bucket.
        using var client = new AmazonS3Client(new BasicAWSCredentials("test", "test"),
            new AmazonS3Config { ServiceURL = s3.ServiceUrl, ForcePathStyle = true });
        var s3Service = new S3Service(NullLogger<S3Service>.Instance, client, Options.Create(new S3Settings { Bucket = "dishes" }));
        var (_, restaurantId) = await _world.ManagedRestaurantAsync("Image house");
        var menu = await _world.MenuAsync(restaurantId, DateTime.UtcNow.AddDays(3));
        var category = await _world.CategoryAsync(menu.Id, "Burgers");
        var dish = await _world.DishAsync(menu.Id, category.Id, "Cheeseburger");

        // Each save returns the object key, and the second save must remove the first object.
        var first = await _world.Images(s3Service).SaveDishImageAsync(dish.Id, new RestaurantDishImageModel { File = File("a.png", "first") });
        var second = await _world.Images(s3Service).SaveDishImageAsync(dish.Id, new RestaurantDishImageModel { File = File("b.png", "second") });

        Assert.Equal("second", await System.IO.File.ReadAllTextAsync(s3.GetObjectPath("dishes", second)));
        Assert.False(System.IO.File.Exists(s3.GetObjectPath("dishes", first)));
        // The dish image is the returned key under the image base address.
        Assert.Equal("https://images.test/" + second, (await _world.Dishes.GetDishAsync(dish.Id)).Image);

        // Deleting removes the stored object and clears the dish's image.
        Assert.True(await _world.Images(s3Service).DeleteDishImageAsync(dish.Id));
        Assert.False(System.IO.File.Exists(s3.GetObjectPath("dishes", second)));
        Assert.Null((await _world.Dishes.GetDishAsync(dish.Id)).Image);
    }

    [Fact]
    public async Task The_customer_sees_the_active_menu_with_categories_shown_by_their_schedule()
    {
        var (_, restaurantId) = await _world.ManagedRestaurantAsync("Customer house");
        // Three active menus start 30 days ago, a day ago and in five days; the customer is
        // expected to see only the one that started a day ago.
        await _world.MenuAsync(restaurantId, DateTime.UtcNow.AddDays(-30), isActive: true);
        var menu = await _world.MenuAsync(restaurantId, DateTime.UtcNow.AddDays(-1), isActive: true);
        await _world.MenuAsync(restaurantId, DateTime.UtcNow.AddDays(5), isActive: true);
        var always = await _world.CategoryAsync(menu.Id, "Always");
        var allDay = await _world.Categories.CreateCategoryAsync(new RestaurantCategoryCreateModel
        {
            MenuId = menu.Id, Title = "All day", Sort = 1,
            Schedule = [new CategorySchedule { Days = [0, 1, 2, 3, 4, 5, 6], TimeFrom = TimeOnly.MinValue, TimeTo = TimeOnly.MaxValue }]
        });
        // A schedule with no days never shows its category.
        await _world.Categories.CreateCategoryAsync(new RestaurantCategoryCreateModel
        {
            MenuId = menu.Id, Title = "Never", Sort = 2,
            Schedule = [new CategorySchedule { Days = [], TimeFrom = TimeOnly.MinValue, TimeTo = TimeOnly.MaxValue }]
        });
        var soup = await _world.DishAsync(menu.Id, always.Id, "Soup", 30000);
        // A hidden dish in the same category must not reach the customer.
        await _world.Dishes.CreateDishAsync(new RestaurantDishCreateModel
        {
            MenuId = menu.Id, Categories = [always.Id], Title = "Secret", Price = 1, IsHidden = true
        });

        var categories = await _world.CustomerCategories.GetCategoriesAsync(new CustomerCategoryPageFilter { RestaurantId = restaurantId });
        // Always has no schedule and All day covers every day and time, so both are shown, while
        // Never is left out.
        Assert.Equal([always.Id, allDay.Id], categories.Items.Select(x => x.Id));
        var dishes = await _world.CustomerDishes.GetDishesAsync(new CustomerDishPageFilter { RestaurantId = restaurantId, CategoryId = always.Id });
        var shown = Assert.Single(dishes.Items);
        Assert.Equal((soup.Id, 30000), (shown.Id, shown.Price));
    }

    [Fact]
    public async Task The_customer_sees_the_menu_of_a_restaurant_with_no_time_zone()
    {
        var (_, restaurantId) = await _world.ManagedRestaurantAsync("No zone house");
        await using (var context = _world.NewContext())
        {
            // ExecuteUpdateAsync writes the null time zone straight to the database, and this
            // context is disposed before the services open their own.
            await context.Restaurants.Where(x => x.Id == restaurantId).ExecuteUpdateAsync(x => x.SetProperty(r => r.TimeZone, (string)null));
        }

        var menu = await _world.MenuAsync(restaurantId, DateTime.UtcNow.AddDays(-1), isActive: true);
        var category = await _world.CategoryAsync(menu.Id, "Always");

        var categories = await _world.CustomerCategories.GetCategoriesAsync(new CustomerCategoryPageFilter { RestaurantId = restaurantId });
        // With no time zone, the unscheduled category is still shown.
        Assert.Equal(category.Id, Assert.Single(categories.Items).Id);
    }

    [Fact]
    public async Task Legacy_menus_are_migrated_in_one_commit_or_not_at_all()
    {
        var restaurant = await platform.AddRestaurantAsync("Legacy house");
        var menuId = Guid.NewGuid();
        var categoryId = Guid.NewGuid();
        var dishId = Guid.NewGuid();
        // One legacy menu with one category, one dish linked to it, and one params row holding
        // weight and kcal.
        var request = new MigrateRequest
        {
            MenuMigration = new MenuMigration
            {
                Menus = [new LegacyMenu { Id = menuId, RestaurantId = restaurant.Id, Title = "Old menu", IsActive = true, DateFrom = DateTime.UtcNow.AddYears(-1) }],
                Categories = [new LegacyCategory { Id = categoryId, MenuId = menuId, Title = "Hot" }],
                Dishes = [new LegacyDish { Id = dishId, Title = "Plov", Price = 45000 }],
                DishCategories = [new LegacyDishCategory { DishId = dishId, CategoryId = categoryId }],
                DishParams = [new LegacyDishParams { DishId = dishId, Weight = "350 g", Kcal = "600" }]
            }
        };

        Assert.True(await _world.Migration.MigrateAsync(request));
        var dishes = await _world.CustomerDishes.GetDishesAsync(new CustomerDishPageFilter { RestaurantId = restaurant.Id });
        var plov = Assert.Single(dishes.Items);
        Assert.Equal(("Plov", 45000, categoryId), (plov.Title, plov.Price, Assert.Single(plov.Categories)));
        // The single params row turns into two params with the same titles the import uses; they
        // are sorted because their order is not checked.
        Assert.Equal(["Вес/Объем", "Ккал"], plov.Params.Select(x => x.Title).Order());

        var orphanDishId = Guid.NewGuid();
        // A dish linked to a category that exists nowhere, so the migration must report false and
        // leave the dish unsaved, committing nothing from the request.
        var broken = new MigrateRequest
        {
            MenuMigration = new MenuMigration
            {
                Dishes = [new LegacyDish { Id = orphanDishId, Title = "Lost" }],
                DishCategories = [new LegacyDishCategory { DishId = orphanDishId, CategoryId = Guid.NewGuid() }]
            }
        };
        Assert.False(await _world.Migration.MigrateAsync(broken));
        await using var context = _world.NewContext();
        Assert.False(await context.Dishes.AnyAsync(x => x.Id == orphanDishId));
    }

    /// <summary>
    /// Wraps the text as an uploaded form file with the field name file and the given file name.
    /// </summary>
    private static IFormFile File(string name, string content)
    {
        var bytes = Encoding.UTF8.GetBytes(content);
        return new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", name);
    }
}
