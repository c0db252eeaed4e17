/*
 * Checks that the restaurant and customer menu services refuse bad requests with the expected
 * exception type and code, using data built through MenuWorld on the platform database. Each test
 * first creates a restaurant managed by the signed-in user, with menus, categories and dishes as
 * needed. It then sends requests that touch another manager's data, ids that do not exist, menus
 * that have already started, items from mismatched menus, or a file that cannot be read. The
 * Refused helper awaits the call and compares only the Code of the thrown exception.
 */
using telmeRex.Models.Category.Customer;
using telmeRex.Models.Category.Restaurant;
using telmeRex.Models.Dish.Customer;
using telmeRex.Models.Dish.Restaurant;
using telmeRex.Models.Menu.Restaurant;
using telmeRex.Services.Tests.Platform;
using telmeRex.Utils;
using Xunit;

namespace telmeRex.Services.Tests.Menus;

public class MenuCheckTests(PlatformFixture platform) : IClassFixture<PlatformFixture>
{
    private readonly MenuWorld _world = new(platform);

    /// <summary>
    /// Assert.ThrowsAsync&lt;T&gt; passes only when the exception is exactly T and not a subclass,
    /// so each refusal is pinned to both its type and its code.
    /// </summary>
    private static async Task Refused<T>(string code, Func<Task> call) where T : ParameterException
    {
        Assert.Equal(code, (await Assert.ThrowsAsync<T>(call)).Code);
    }

    [Fact]
    public async Task A_manager_of_another_restaurant_is_refused()
    {
        var (_, restaurantId) = await _world.ManagedRestaurantAsync("Not mine");
        var menu = await _world.MenuAsync(restaurantId, DateTime.UtcNow.AddDays(3));
        var category = await _world.CategoryAsync(menu.Id, "Mains");
        var dish = await _world.DishAsync(menu.Id, category.Id, "Steak");
        // Signing in as a fresh manager after the setup means every call below comes from someone
        // who does not manage the restaurant, so each is expected to fail with 0002.
        platform.SignIn(Guid.NewGuid(), Guid.NewGuid());

        await Refused<AccessDeniedException>("0002", () => _world.Menus.GetMenusAsync(new RestaurantMenuPageFilter { RestaurantId = restaurantId }));
        await Refused<AccessDeniedException>("0002", () => _world.Menus.DeleteMenuAsync(menu.Id));
        await Refused<AccessDeniedException>("0002", () => _world.Categories.GetCategoryAsync(category.Id));
        await Refused<AccessDeniedException>("0002", () => _world.Dishes.GetDishAsync(dish.Id));
        // A null S3 service is enough here because the call is expected to be refused before any
        // image is stored.
        await Refused<AccessDeniedException>("0002", () => _world.Images(null).SaveDishImageAsync(dish.Id, new RestaurantDishImageModel()));
    }

    [Fact]
    public async Task Missing_restaurants_menus_categories_dishes_and_additions_are_not_found()
    {
        var (_, restaurantId) = await _world.ManagedRestaurantAsync("Missing things");
        var menu = await _world.MenuAsync(restaurantId, DateTime.UtcNow.AddDays(3));
        var category = await _world.CategoryAsync(menu.Id, "Salads");

        // A random RestaurantId gives 0008 on both the restaurant and the customer side; random
        // menu, category, dish and addition ids give 0010, 0011, 0012 and 0022.
        await Refused<ResultNullParameterException>("0008", () => _world.Menus.GetMenusAsync(new RestaurantMenuPageFilter { RestaurantId = Guid.NewGuid() }));
        await Refused<ResultNullParameterException>("0008", () => _world.CustomerCategories.GetCategoriesAsync(new CustomerCategoryPageFilter { RestaurantId = Guid.NewGuid() }));
        await Refused<ResultNullParameterException>("0010", () => _world.Categories.CreateCategoryAsync(new RestaurantCategoryCreateModel { MenuId = Guid.NewGuid(), Title = "x" }));
        // The restaurant exists, but its only menu is inactive and starts in three days, so the
        // customer side finds no menu and answers 0010.
        await Refused<ResultNullParameterException>("0010", () => _world.CustomerDishes.GetDishesAsync(new CustomerDishPageFilter { RestaurantId = restaurantId }));
        await Refused<ResultNullParameterException>("0011", () => _world.Dishes.GetDishesAsync(new RestaurantDishPageFilter { MenuId = menu.Id, CategoryId = Guid.NewGuid() }));
        await Refused<ResultNullParameterException>("0011", () => _world.DishAsync(menu.Id, Guid.NewGuid(), "Caesar"));
        await Refused<ResultNullParameterException>("0012", () => _world.Dishes.GetDishAsync(Guid.NewGuid()));
        await Refused<ResultNullParameterException>("0012", () => _world.Images(null).SaveDishImageAsync(Guid.NewGuid(), new RestaurantDishImageModel()));
        await Refused<ResultNullParameterException>("0022", () => _world.DishAsync(menu.Id, category.Id, "Greek", additions: Guid.NewGuid()));
    }

    [Fact]
    public async Task Started_menus_and_imports_starting_in_the_past_are_refused()
    {
        var (_, restaurantId) = await _world.ManagedRestaurantAsync("Started");
        // Starting a day ago makes this menu already started, so updating or deleting it, or
        // updating its dishes, gives 0066.
        var started = await _world.MenuAsync(restaurantId, DateTime.UtcNow.AddDays(-1));
        var category = await _world.CategoryAsync(started.Id, "Breakfast");
        var dish = await _world.DishAsync(started.Id, category.Id, "Omelette");
        var update = new RestaurantMenuUpdateModel { Title = "Later", DateFrom = DateTime.UtcNow.AddDays(1) };

        await Refused<ValidationParameterException>("0066", () => _world.Menus.UpdateMenuAsync(started.Id, update));
        await Refused<ValidationParameterException>("0066", () => _world.Menus.DeleteMenuAsync(started.Id));
        await Refused<ValidationParameterException>("0066", () => _world.Dishes.UpdateDishAsync(dish.Id,
            new RestaurantDishUpdateModel { Title = "Omelette", Categories = [category.Id] }));

        // An import dated two days ago is refused with 0080; the eleven row values fill sheet
        // columns 2 to 12, from code through image.
        var pastFile = MenuWorld.MenuFile(DateTime.UtcNow.AddDays(-2).ToString("yyyy-MM-dd"), ["B1", "Pancakes", "Breakfast", "Flour", "", "150", "", "", "", "", null]);
        await Refused<ValidationParameterException>("0080", () => _world.Menus.ImportMenuAsync(new RestaurantMenuImport { RestaurantId = restaurantId, Csv = pastFile }));
    }

    [Fact]
    public async Task Categories_and_additions_must_share_the_menu_and_additions_must_be_additions()
    {
        var (_, restaurantId) = await _world.ManagedRestaurantAsync("Additions");
        var menu = await _world.MenuAsync(restaurantId, DateTime.UtcNow.AddDays(3));
        // A second menu of the same restaurant, starting in 30 days, supplies a category and an
        // addition that belong to another menu.
        var other = await _world.MenuAsync(restaurantId, DateTime.UtcNow.AddDays(30));
        var category = await _world.CategoryAsync(menu.Id, "Pasta");
        var otherCategory = await _world.CategoryAsync(other.Id, "Pasta");
        var plain = await _world.DishAsync(menu.Id, category.Id, "Carbonara");
        var foreignSauce = await _world.DishAsync(other.Id, otherCategory.Id, "Pesto", isAddition: true);

        // Categories from two menus give 0077, an addition from the other menu gives 0078, and a
        // plain dish used as an addition gives 0079.
        await Refused<ValidationParameterException>("0077", () => _world.Dishes.CreateDishAsync(new RestaurantDishCreateModel
        {
            MenuId = menu.Id, Title = "Two menus", Categories = [category.Id, otherCategory.Id]
        }));
        await Refused<ValidationParameterException>("0078", () => _world.DishAsync(menu.Id, category.Id, "Bolognese", additions: foreignSauce.Id));
        await Refused<ValidationParameterException>("0079", () => _world.DishAsync(menu.Id, category.Id, "Arrabbiata", additions: plain.Id));
    }

    [Fact]
    public async Task A_file_the_parser_cannot_read_is_refused()
    {
        var (_, restaurantId) = await _world.ManagedRestaurantAsync("Bad file");
        // The price column holds the word cheap instead of a number.
        var badPrice = MenuWorld.MenuFile(DateTime.UtcNow.AddDays(5).ToString("yyyy-MM-dd"), ["P1", "Pie", "Bakery", "Apples", "", "cheap", "", "", "", "", null]);

        var refused = await Assert.ThrowsAsync<ValidationParameterException>(() =>
            _world.Menus.ImportMenuAsync(new RestaurantMenuImport { RestaurantId = restaurantId, Csv = badPrice }));
        Assert.Equal("Data error on line 2", refused.Message);
    }
}
