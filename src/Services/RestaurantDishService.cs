/*
 * Manager-side create, read, update, delete and listing of restaurant dishes. Each method loads
 * the dish, menu or categories, rejects missing or soft-deleted ones, and confirms through the
 * restaurant repository that the current user manages the owning restaurant. Only then does it
 * hand persistence to the dish repository and map the result to a DTO using the configured image
 * URL path. Create and update also require every category and addition to sit in a single menu,
 * with CheckDishAdditions validating the additions. Update further refuses when any involved menu
 * is active or has started. Failures are raised as typed exceptions carrying a code.
 */
using System.Collections.Immutable;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using telmeRex.Models.Common;
using telmeRex.Models.Dish.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Services.Contracts;
using telmeRex.Services.Extensions;
using telmeRex.Utils;

namespace telmeRex.Services;

/// <inheritdoc cref="IRestaurantDishService"/>
public class RestaurantDishService : IRestaurantDishService
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly IDishRepository _dishRepository;
    private readonly IMenuRepository _menuRepo;
    private readonly ICategoryRepository _categoryRepo;
    private readonly IRestaurantRepository _restaurantRepo;
    private readonly IUserAccessor _userAccessor;
    /// <summary>
    /// Its UrlPath value is passed to ConvertToDishDto by every method that returns a dish.
    /// </summary>
    private readonly IOptions<ImageSettings> _settings;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="unitOfWork">Unit of work</param>
    /// <param name="repo">Dish repository</param>
    /// <param name="menuRepo">Menu repository</param>
    /// <param name="categoryRepo">Category repository</param>
    /// <param name="restaurantRepo">Restaurant repository</param>
    /// <param name="settings">Image settings</param>
    /// <param name="userAccessor">User Accessor</param>
    public RestaurantDishService(IUnitOfWork unitOfWork,
        IDishRepository repo,
        IMenuRepository menuRepo,
        ICategoryRepository categoryRepo,
        IRestaurantRepository restaurantRepo,
        IUserAccessor userAccessor,
        IOptions<ImageSettings> settings)
    {
        _unitOfWork = unitOfWork;
        _dishRepository = repo;
        _menuRepo = menuRepo;
        _categoryRepo = categoryRepo;
        _restaurantRepo = restaurantRepo;
        _userAccessor = userAccessor;
        _settings = settings;
    }

    /// <inheritdoc cref="IRestaurantDishService.GetDishesAsync"/>
    public async Task<PagedList<RestaurantDishDto>> GetDishesAsync(RestaurantDishPageFilter filter)
    {
        // The menu is checked first, so a missing menu reports 0010 before the category or access
        // checks run.
        var menu = await _menuRepo.GetMenuAsync(filter.MenuId, false);
        if (menu == null)
            throw new ResultNullParameterException("Menu not found", "0010");

        // The category is checked only when the filter supplies one, and only for existence, not
        // for membership in the filtered menu.
        if (filter.CategoryId.HasValue && !await _categoryRepo.IsCategoryExistAsync(filter.CategoryId.Value))
            throw new ResultNullParameterException("Category not found", "0011");

        if (!await _restaurantRepo.IsRestaurantManagerAsync(menu.RestaurantId, _userAccessor.GetUserGuid()))
            throw new AccessDeniedException("Access denied", "0002");

        return await _dishRepository.GetDishesAsync(filter.Page,
            filter.Count, filter.MenuId, filter.CategoryId, filter.Search);
    }

    /// <inheritdoc cref="IRestaurantDishService.CreateDishAsync"/>
    public async Task<RestaurantDishDto> CreateDishAsync(RestaurantDishCreateModel model)
    {
        // validations
        var dbCategories=await _categoryRepo.GetCategories(model.Categories)
            .Select(category => new
            {
                Id = category.Id,
                IsDeleted = category.IsDeleted,
                MenuId = category.MenuId,
                MenuIsDeleted = category.Menu.IsDeleted,
                MenuIsActive = category.Menu.IsActive,
                MenuDateFrom = category.Menu.DateFrom,
                RestaurantId = category.Menu.RestaurantId
            }).ToListAsync();
        // Left join of the requested ids against the loaded rows: each requested id is paired with
        // its row, or with null when none came back. For example, requested [A, B] with only A
        // found gives (A, rowA) and (B, null), and the next check throws 0011.
        var categories = model.Categories.GroupJoin(dbCategories, mc => mc, dbc => dbc.Id, (mc, leftJoinResult) => new { mc, leftJoinResult })
            .SelectMany(s => s.leftJoinResult.DefaultIfEmpty(), (s, dbc) => new { s.mc, Category = dbc }).ToList();
        // An empty Categories list passes this check, but then FirstOrDefault below finds nothing
        // and the call fails with 0010.
        if(categories.Any(x => x.Category == null || x.Category.IsDeleted))
            throw new ResultNullParameterException("Category not found", "0011");
        // The first category in the target menu supplies the restaurant used for the access check.
        var dbCategory=categories.FirstOrDefault(x => x.Category.MenuId == model.MenuId);
        if(dbCategory==null || dbCategory.Category.MenuIsDeleted)
            throw new ResultNullParameterException("Menu not found", "0010");
        if (!await _restaurantRepo.IsRestaurantManagerAsync(dbCategory.Category.RestaurantId, _userAccessor.GetUserGuid()))
            throw new AccessDeniedException("Access denied", "0002");

                // Runs after the access check. Because the line above guarantees one category in
                // model.MenuId, passing this means all categories are in that menu.
                if (categories.DistinctBy(x => x.Category.MenuId).Count() > 1)
                    throw new ValidationParameterException("Categories cannot be from different menus", "0077");
                // Additions must belong to the same menu the dish is being created in.
                await CheckDishAdditions(model.Additions, model.MenuId);
                var dish= await _dishRepository.CreateDishAsync(model);
                // The DTO reports model.MenuId, which the checks above tie to every category.
                return dish.ConvertToDishDto(model.MenuId, _settings.Value.UrlPath);
    }

    /// <inheritdoc cref="IRestaurantDishService.GetDishAsync"/>
    public async Task<RestaurantDishDto> GetDishAsync(Guid id)
    {
        var dish = await _dishRepository.GetDishAsync(id, false, true);
        // A dish is hidden if any of its categories, or any of their menus, is deleted.
        if (dish == null || dish.DishCategories.Any(x => x.Category.IsDeleted || x.Category.Menu.IsDeleted))
            throw new ResultNullParameterException("Dish not found","0012");

        // The restaurant comes from the first category; create and update reject categories from
        // different menus, so each category yields the same restaurant.
        if (!await _restaurantRepo.IsRestaurantManagerAsync(dish.DishCategories.First().Category.Menu.RestaurantId,
                _userAccessor.GetUserGuid()))
            throw new AccessDeniedException("Access denied", "0002");
        return dish.ConvertToDishDto(dish.DishCategories.First().Category.MenuId, _settings.Value.UrlPath);
    }

    /// <inheritdoc cref="IRestaurantDishService.UpdateDishAsync"/>
    public async Task<RestaurantDishDto> UpdateDishAsync(Guid id, RestaurantDishUpdateModel model)
    {
        // validations
        var dish = await _dishRepository.GetDishAsync(id, true, true);
        if (dish == null)
            throw new ResultNullParameterException("Dish not found","0012");

        // Union of current and requested category ids, with duplicates removed. For example,
        // current [A] and requested [A, B] gives [A, B]. The old categories therefore take part in
        // every check below.
        var dishCategories = dish.DishCategories.Select(x => x.CategoryId).Union(model.Categories).ToImmutableArray();
        var dbCategories = await _categoryRepo.GetCategories(dishCategories)
            .Select(category => new
            {
                Id = category.Id,
                IsDeleted = category.IsDeleted,
                MenuId = category.MenuId,
                MenuIsDeleted = category.Menu.IsDeleted,
                MenuIsActive = category.Menu.IsActive,
                MenuDateFrom = category.Menu.DateFrom,
                RestaurantId = category.Menu.RestaurantId
            }).ToListAsync();
        // The same left join as in creation: an id with no loaded row pairs with null and fails
        // with 0011.
        var categories = dishCategories.GroupJoin(dbCategories, mc => mc, dbc => dbc.Id, (mc, leftJoinResult) => new { mc, leftJoinResult })
            .SelectMany(s => s.leftJoinResult.DefaultIfEmpty(), (s, dbc) => new { s.mc, Category = dbc }).ToList();
        if(categories.Any(x => x.Category == null || x.Category.IsDeleted))
            throw new ResultNullParameterException("Category not found", "0011");
        if(categories.Any(x => x.Category.MenuIsDeleted))
            throw new ResultNullParameterException("Menu not found", "0010");
        var dbCategory=categories.First().Category;
        if (!await _restaurantRepo.IsRestaurantManagerAsync(dbCategory.RestaurantId, _userAccessor.GetUserGuid()))
            throw new AccessDeniedException("Access denied", "0002");
        // Editing is blocked when any involved menu is active.
        if(categories.Any(x => x.Category.MenuIsActive))
            throw new ValidationParameterException("Menu already activated", "0066");
        // Editing is also blocked when a menu's DateFrom is already past in UTC. For example, a
        // menu that starts yesterday is rejected even if inactive, with the same 0066 code.
        if (categories.Any(x => x.Category.MenuDateFrom < DateTime.UtcNow))
            throw new ValidationParameterException("Menu already activated", "0066");
        // Since the dish's current categories are in the union, requesting categories from another
        // menu fails here, so an update cannot move a dish to a different menu.
        if (categories.DistinctBy(x => x.Category.MenuId).Count() > 1)
            throw new ValidationParameterException("Categories cannot be from different menus", "0077");
        await CheckDishAdditions(model.Additions, dbCategory.MenuId);

        var newDish = await _dishRepository.UpdateDishAsync(dish, model);
        return newDish.ConvertToDishDto(newDish.DishCategories.First().Category.MenuId, _settings.Value.UrlPath);
    }

    /// <inheritdoc cref="IRestaurantDishService.DeleteDishAsync"/>
    public async Task<bool> DeleteDishAsync(Guid id)
    {
        // Unlike get and update, a missing dish returns false rather than throwing, and deleted
        // categories or menus are not checked.
        var dish = await _dishRepository.GetDishAsync(id,true,true);
        if (dish == null)
            return false;
        if (!await _restaurantRepo.IsRestaurantManagerAsync(dish.DishCategories.First().Category.Menu.RestaurantId,
                _userAccessor.GetUserGuid()))
            throw new AccessDeniedException("Access denied", "0002");
        return await _dishRepository.DeleteDishAsync(dish);
    }

    /// <summary>
    /// Checks that every id refers to a non-deleted addition dish whose categories all lie in
    /// menuId.
    /// </summary>
    private async Task CheckDishAdditions(Guid[] ids, Guid menuId)
    {
        // An empty array skips every query and check.
        if(ids.Length>0)
        {
            // Each dish-category link becomes dish id, flags and the category's menu. Distinct
            // collapses links of one dish that share a menu, so a dish in two menus produces two
            // rows.
            var dishCategories = await _dishRepository.GetDishCategories(ids)
                .Select(dc => new
                {
                    Id = dc.Dish.Id,
                    IsDeleted = dc.Dish.IsDeleted,
                    IsAddition = dc.Dish.IsAddition,
                    MenuId = dc.Category.MenuId
                })
                .Distinct()
                .ToArrayAsync();
            // Left join from requested ids: an id with no category link pairs with null and fails
            // below as not found. A dish with rows in two menus appears twice.
            var add=ids.GroupJoin(dishCategories, dId => dId, add => add.Id, (dId, leftJoinResult) =>  new { dId, leftJoinResult })
                .SelectMany(s => s.leftJoinResult.DefaultIfEmpty(), (s, add) => new { Id = s.dId, Dish = add }).ToList();
            if (add.Any(x => x.Dish == null || x.Dish.IsDeleted))
                throw new ResultNullParameterException("Dish addition not found", "0022");
            // Every row must match menuId, so a dish linked to any other menu fails here.
            if (add.Any(x => x.Dish.MenuId != menuId))
                throw new ValidationParameterException("Dish additions cannot be from different menus", "0078");
            var result = add.Where(x => !x.Dish.IsAddition)
                .Select(x => x.Id).ToArray();
            // All non-addition ids are reported together, e.g. "Dish (id=x, y) is not addition".
            if (result.Length != 0)
                throw new ValidationParameterException($"Dish (id={string.Join(", ",result)}) is not addition", "0079");
        }
    }
}
