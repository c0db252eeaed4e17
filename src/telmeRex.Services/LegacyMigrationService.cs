/*
 * Imports a legacy menu payload inside one unit of work. Menus, categories, dishes, dish-category
 * links and dish parameters are each mapped through LegacyMapper and passed to the repository in
 * that order, and only then is everything committed. Any exception, including a mapping failure or
 * a null request part, is logged and reported as false instead of propagating.
 */
using Microsoft.Extensions.Logging;
using telmeRex.Models.Legacy;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.Services.Contracts;

namespace telmeRex.Services;

public class LegacyMigrationService : ILegacyMigrationService
{
    private readonly ILegacyMigrationRepository _legacyMigrationRepository;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<LegacyMigrationService> _logger;

    public LegacyMigrationService(ILegacyMigrationRepository legacyMigrationRepository, IUnitOfWork unitOfWork, ILogger<LegacyMigrationService> logger)
    {
        _legacyMigrationRepository = legacyMigrationRepository;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    public async Task<bool> MigrateAsync(MigrateRequest request)
    {
        try
        {
            // Each part is fully materialised with ToList before its repository call, and the
            // calls are awaited one after another.
            var menuList = request!.MenuMigration.Menus.Select(entity => LegacyMapper.MapToMenu(entity)).ToList();
            await _legacyMigrationRepository.MigrateMenusAsync(menuList);

            var categoryList = request.MenuMigration.Categories.Select(entity =>LegacyMapper.MapToCategory(entity)).ToList();
            await _legacyMigrationRepository.MigrateCategoriesAsync(categoryList);

            var dishList = request.MenuMigration.Dishes.Select(entity => LegacyMapper.MapToDish(entity)).ToList();
            await _legacyMigrationRepository.MigrateDishesAsync(dishList);

            var dishCategoryList = request.MenuMigration.DishCategories.Select(entity => LegacyMapper.MapToDishCategory(entity)).ToList();
            await _legacyMigrationRepository.MigrateDishCategoriesAsync(dishCategoryList);
            
            // SelectMany is needed because one legacy dish-params entry maps to a sequence of
            // rows, all flattened into one list.
            var dishParamsList = request.MenuMigration.DishParams.SelectMany(entity => LegacyMapper.MapToDishParams(entity)).ToList();
            await _legacyMigrationRepository.MigrateDishParamsAsync(dishParamsList);

            // The commit comes only after every part has been handed over. A failure earlier
            // returns false without reaching it.
            await _unitOfWork.CommitAsync();

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to migrate incoming data");
            return false;
        }
    }
}
