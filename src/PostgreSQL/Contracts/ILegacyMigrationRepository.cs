/*
 * Declares bulk migration steps for menus, categories, dishes, dish-category links and dish
 * parameters; each step takes a list of entities such as LegacyMapper produces.
 */
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface ILegacyMigrationRepository
{
    Task MigrateMenusAsync(List<Menu> menus);
    Task MigrateCategoriesAsync(List<Category> categories);
    Task MigrateDishesAsync(List<Dish> dishes);
    Task MigrateDishCategoriesAsync(List<DishCategory> dishCategories);
    Task MigrateDishParamsAsync(List<DishParam> dishParams);
}
