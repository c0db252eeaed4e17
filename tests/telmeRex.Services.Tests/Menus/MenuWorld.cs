/*
 * Builds the menu services for the tests, each on its own RestaurantDbContext that opens the
 * platform database by its connection string. Every read of a service property creates a new
 * context and a new service, and the unit of work and repositories inside that one service share
 * its context. The helper methods create a managed restaurant, menus, categories and dishes
 * through these services. MenuFile writes an xlsx sheet in the layout that the menu import reads.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using OfficeOpenXml;
using telmeRex.Models.Category.Restaurant;
using telmeRex.Models.Dish.Restaurant;
using telmeRex.Models.Menu.Restaurant;
using telmeRex.PostgreSQL.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Repositories;
using telmeRex.Services.Contracts;
using telmeRex.Services.Helpers;
using telmeRex.Services.Tests.Platform;

namespace telmeRex.Services.Tests.Menus;

// Composes the services as a web API would: each service gets the context of its own request.
public class MenuWorld(PlatformFixture platform)
{
    /// <summary>
    /// Uses the connection string of the platform context, so it sees what the platform fixture and
    /// the services wrote; the caller disposes it.
    /// </summary>
    public RestaurantDbContext NewContext() =>
        new(RestaurantDbContext.CreateOptions(platform.Context.Database.GetConnectionString()));

    /// <summary>
    /// Compose runs the lambda at once, so the unit of work and every repository of this service
    /// take the same new context c.
    /// </summary>
    public RestaurantMenuService Menus => Compose(c => new RestaurantMenuService(new UnitOfWork(c), new MenuRepository(c),
        Restaurants(c), platform.UserAccessor, new MenuFileParserService(NullLogger<MenuFileParserService>.Instance)));

    public RestaurantCategoryService Categories => Compose(c => new RestaurantCategoryService(new UnitOfWork(c),
        new CategoryRepository(c), new MenuRepository(c), Restaurants(c), platform.UserAccessor));

    public RestaurantDishService Dishes => Compose(c => new RestaurantDishService(new UnitOfWork(c), Dish(c),
        new MenuRepository(c), new CategoryRepository(c), Restaurants(c), platform.UserAccessor, platform.ImageSettings));

    /// <summary>
    /// The S3 service is passed in per call, and tests that expect a refusal pass null.
    /// </summary>
    public RestaurantImageService Images(IS3Service s3) => Compose(c => new RestaurantImageService(
        NullLogger<RestaurantImageService>.Instance, Dish(c), Restaurants(c), platform.UserAccessor, s3));

    public CustomerCategoryService CustomerCategories => Compose(c => new CustomerCategoryService(new UnitOfWork(c),
        new CategoryRepository(c), Restaurants(c), new MenuRepository(c)));

    public CustomerDishService CustomerDishes => Compose(c => new CustomerDishService(new UnitOfWork(c), Dish(c),
        Restaurants(c), new CategoryRepository(c), new MenuRepository(c)));

    /// <summary>
    /// Migration gets no user accessor and no restaurant repository.
    /// </summary>
    public LegacyMigrationService Migration => Compose(c => new LegacyMigrationService(new LegacyMigrationRepository(c),
        new UnitOfWork(c), NullLogger<LegacyMigrationService>.Instance));

    // Signs in in the caller's flow (not inside an async method, whose HttpContext would not flow back).
    public Task<(Guid Manager, Guid RestaurantId)> ManagedRestaurantAsync(string title)
    {
        var manager = Guid.NewGuid();
        // Signs in with a new manager id and a second random Guid, so later calls run as this
        // restaurant's manager.
        platform.SignIn(manager, Guid.NewGuid());
        return AddRestaurantAsync(title, manager);
    }

    private async Task<(Guid, Guid)> AddRestaurantAsync(string title, Guid manager) =>
        (manager, (await platform.AddRestaurantAsync(title, manager)).Id);

    /// <summary>
    /// The title embeds the start date in round-trip format, which gives menus of one restaurant
    /// distinct titles when their dates differ.
    /// </summary>
    public Task<RestaurantMenuDto> MenuAsync(Guid restaurantId, DateTime dateFrom, bool isActive = false) =>
        Menus.CreateMenuAsync(new RestaurantMenuCreateModel
        {
            RestaurantId = restaurantId, Title = "Menu " + dateFrom.ToString("O"), DateFrom = dateFrom, IsActive = isActive
        });

    public Task<RestaurantCategoryDto> CategoryAsync(Guid menuId, string title) =>
        Categories.CreateCategoryAsync(new RestaurantCategoryCreateModel { MenuId = menuId, Title = title });

    /// <summary>
    /// Additions is a params array, so any ids after isAddition become the additions, and passing
    /// none gives an empty array.
    /// </summary>
    public Task<RestaurantDishDto> DishAsync(Guid menuId, Guid categoryId, string title, int price = 10000,
        bool isAddition = false, params Guid[] additions) =>
        Dishes.CreateDishAsync(new RestaurantDishCreateModel
        {
            MenuId = menuId, Categories = [categoryId], Title = title, Price = price, IsAddition = isAddition, Additions = additions
        });

    // Columns as MenuFileParserService reads them: date (row 2 only), code, title, category, structure,
    // weight, price, proteins, fat, carbohydrates, kcal, image.
    public static IFormFile MenuFile(string dateFrom, params object[][] rows)
    {
        using var package = new ExcelPackage();
        var sheet = package.Workbook.Worksheets.Add("Menu");
        string[] header = ["Date", "Code", "Title", "Category", "Structure", "Weight", "Price", "Proteins", "Fat", "Carbs", "Kcal", "Image"];
        for (var column = 0; column < header.Length; column++)
        {
            sheet.Cells[1, column + 1].Value = header[column];
        }

        sheet.Cells[2, 1].Value = dateFrom;
        for (var row = 0; row < rows.Length; row++)
        {
            for (var column = 0; column < rows[row].Length; column++)
            {
                sheet.Cells[row + 2, column + 2].Value = rows[row][column];
            }
        }

        // The bytes are taken before the package is disposed, and the form file reads them from a
        // new stream.
        var bytes = package.GetAsByteArray();
        return new FormFile(new MemoryStream(bytes), 0, bytes.Length, "csv", "menu.xlsx");
    }

    /// <summary>
    /// Both repositories get the platform's image settings.
    /// </summary>
    private RestaurantRepository Restaurants(RestaurantDbContext context) => new(context, platform.ImageSettings);

    private DishRepository Dish(RestaurantDbContext context) => new(context, platform.ImageSettings);

    /// <summary>
    /// Each call builds a fresh context, so two reads of the same property never share tracked
    /// entities.
    /// </summary>
    private T Compose<T>(Func<RestaurantDbContext, T> create) => create(NewContext());
}
