/*
 * Stages menus, categories, dishes, dish-category links and dish parameters in the shared context
 * with AddRangeAsync. No method here saves, so the caller writes them with SaveChangesAsync on
 * that same context.
 */
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class LegacyMigrationRepository(RestaurantDbContext context) : ILegacyMigrationRepository
{
    private readonly RestaurantDbContext _context = context;

    public Task MigrateMenusAsync(List<Menu> menus) => _context.Menus.AddRangeAsync(menus);

    public Task MigrateCategoriesAsync(List<Category> categories) => _context.Categories.AddRangeAsync(categories);

    public Task MigrateDishesAsync(List<Dish> dishes) => _context.Dishes.AddRangeAsync(dishes);

    public Task MigrateDishCategoriesAsync(List<DishCategory> dishCategories) => _context.DishCategories.AddRangeAsync(dishCategories);

    public Task MigrateDishParamsAsync(List<DishParam> dishParams) => _context.DishParams.AddRangeAsync(dishParams);
}
