/*
 * Manages dishes, their links to categories and additions, their image file names and lookups of
 * dish categories for order positions. A dish belongs to a menu only through DishCategory rows
 * that point at that menu's categories, and MenuDishes uses this for both the staff and the
 * customer listings. Updates and deletes attach a detached dish first, then change fields, then
 * save. Image URLs are built from the configured UrlPath.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using telmeRex.Models.Dish.Common;
using telmeRex.Models.Dish.Customer;
using telmeRex.Models.Dish.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Extensions;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Services.Extensions;
using telmeRex.Utils;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class DishRepository(RestaurantDbContext context, IOptions<ImageSettings> settings) : IDishRepository
{
    private readonly RestaurantDbContext _context = context;
    private readonly ImageSettings _settings = settings.Value;

    private IQueryable<Dish> Dishes => _context.Dishes.Where(x => !x.IsDeleted);

    public async Task<PagedList<RestaurantDishDto>> GetDishesAsync(int page, int count, Guid menuId, Guid? categoryId, string search)
    {
        var query = MenuDishes(menuId, categoryId);
        if (!string.IsNullOrWhiteSpace(search))
        {
            query = query.Where(x => EF.Functions.ILike(x.Title, $"%{search.Trim()}%"));
        }

        var dishes = await query.OrderBy(x => x.Title).ToPagedListAsync(page, count);
        return new PagedList<RestaurantDishDto>(
            dishes.Items.Select(x => x.ConvertToDishDto(menuId, _settings.UrlPath)).ToList(), dishes.Total, page, count);
    }

    /// <summary>
    /// Hidden dishes are dropped for customers. Categories lists every category id linked to the
    /// dish, not only those of this menu, and Additions lists the linked addition dish ids.
    /// </summary>
    public async Task<PagedList<CustomerDishDto>> GetDishesAsync(CustomerDishPageFilter filter, Guid menuId)
    {
        var dishes = await MenuDishes(menuId, filter.CategoryId).Where(x => !x.IsHidden)
            .OrderBy(x => x.Title).ToPagedListAsync(filter.Page, filter.Count);
        return new PagedList<CustomerDishDto>(dishes.Items.Select(x => new CustomerDishDto
        {
            Id = x.Id,
            Title = x.Title,
            Description = x.Description,
            Price = x.Price,
            Image = ImageHelper.GetDishImageUrl(_settings.UrlPath, x.Image),
            IsAddition = x.IsAddition,
            Categories = x.DishCategories.Select(c => c.CategoryId).ToArray(),
            Additions = x.Additions.Select(a => a.DishId).ToArray(),
            Params = x.DishParams.Select(p => new CustomerDishParamDto { Title = p.Title, Value = p.Value }).ToArray()
        }).ToList(), dishes.Total, filter.Page, filter.Count);
    }

    public IQueryable<DishCategory> GetDishCategories(IEnumerable<Guid> ids)
    {
        var list = ids.ToArray();
        // Returns the links for any dish in ids without checking whether dishes or categories are
        // deleted. The query runs when it is enumerated.
        return _context.DishCategories.Where(x => list.Contains(x.DishId));
    }

    public IQueryable<DishCategory> GetDishCategories(IEnumerable<Guid> ids, Guid menuId)
    {
        return GetDishCategories(ids).Where(x => x.Category.MenuId == menuId);
    }

    public async Task<bool> IsValidCategoriesDishesScheduleAsync(IEnumerable<Guid> dishIds, DateTime date)
    {
        // Distinct removes repeated ids. An empty list makes All return true.
        var ids = dishIds.Distinct().ToArray();
        var categories = await GetDishCategories(ids).AsNoTracking()
            .Select(x => new { x.DishId, x.Category })
            .ToListAsync();
        var time = TimeOnly.FromDateTime(date);
        // For each dish, the categories it is linked to are handed to IsAvailableAt with the
        // weekday and time of date. If one dish fails, the result is false.
        return ids.All(id => categories.Where(x => x.DishId == id).Select(x => x.Category).IsAvailableAt(date.DayOfWeek, time));
    }

    public async Task<DishCategoryItem[]> GetDishCategoryItemAsync(OrderPosition[] positions, Guid menuId)
    {
        var ids = positions.Select(x => x.DishId).ToArray();
        // Dish is loaded through the link even when it is soft-deleted, which is how IsDeleted can
        // be reported. Dishes with no link to this menu are absent from the result.
        var dishCategories = await GetDishCategories(ids, menuId).AsNoTracking()
            .Include(x => x.Dish).Include(x => x.Category)
            .ToListAsync();
        // Links are grouped per dish, so a dish in two categories yields one item with both. The
        // flags come from the first row, because every row of a group carries the same dish.
        return dishCategories.GroupBy(x => x.Dish.Id)
            .Select(x => new DishCategoryItem
            {
                DishId = x.Key,
                IsDeleted = x.First().Dish.IsDeleted,
                IsHidden = x.First().Dish.IsHidden,
                Categories = x.Select(c => c.Category).ToArray()
            })
            .ToArray();
    }

    public Task<Dish> GetDishAsync(Guid id, bool isTracking = false, bool fullInfo = false)
    {
        // Category and Menu are always loaded so callers can reach the owning menu. fullInfo adds
        // parameters and additions.
        IQueryable<Dish> query = Dishes.Include(x => x.DishCategories).ThenInclude(x => x.Category).ThenInclude(x => x.Menu);
        if (fullInfo)
        {
            query = query.Include(x => x.DishParams).Include(x => x.Additions);
        }

        return (isTracking ? query : query.AsNoTrackingWithIdentityResolution()).FirstOrDefaultAsync(x => x.Id == id);
    }

    public async Task<Dish> CreateDishAsync(RestaurantDishCreateModel model)
    {
        // Distinct keeps a repeated id in the model from producing two identical links.
        var dish = new Dish
        {
            CreatedAt = DateTime.UtcNow,
            DishCategories = model.Categories.Distinct().Select(x => new DishCategory { CategoryId = x }).ToList(),
            Additions = model.Additions.Distinct().Select(x => new DishAddition { DishId = x }).ToList()
        };
        Fill(dish, model);
        _context.Dishes.Add(dish);
        await _context.SaveChangesAsync();
        return dish;
    }

    public async Task<Dish> UpdateDishAsync(Dish dish, RestaurantDishUpdateModel model)
    {
        Track(dish);
        Fill(dish, model);
        // Links are compared rather than replaced. With links {A,B} and model {B,C}, A is removed,
        // B is kept and C is added.
        dish.DishCategories.RemoveAll(x => !model.Categories.Contains(x.CategoryId));
        dish.DishCategories.AddRange(model.Categories.Except(dish.DishCategories.Select(x => x.CategoryId))
            .Select(x => new DishCategory { CategoryId = x }).ToList());
        dish.Additions.RemoveAll(x => !model.Additions.Contains(x.DishId));
        dish.Additions.AddRange(model.Additions.Except(dish.Additions.Select(x => x.DishId))
            .Select(x => new DishAddition { DishId = x }).ToList());
        await _context.SaveChangesAsync();
        // The dish is read again without tracking, with its params and additions, to return what
        // the database now holds.
        return await GetDishAsync(dish.Id, fullInfo: true);
    }

    public async Task<bool> DeleteDishAsync(Dish dish)
    {
        Track(dish);
        dish.IsDeleted = true;
        dish.UpdatedAt = DateTime.UtcNow;
        return await _context.SaveChangesAsync() > 0;
    }

    public async Task SaveDishImageAsync(Dish dish, string fileName)
    {
        Track(dish);
        dish.Image = fileName;
        dish.UpdatedAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();
    }

    public async Task<bool> DeleteDishImageAsync(Dish dish)
    {
        Track(dish);
        dish.Image = null;
        dish.UpdatedAt = DateTime.UtcNow;
        return await _context.SaveChangesAsync() > 0;
    }

    private IQueryable<Dish> MenuDishes(Guid menuId, Guid? categoryId)
    {
        // A dish is in the menu when any of its links points to a non-deleted category of that
        // menu. When categoryId is given, that link must also match it.
        return Dishes.AsNoTracking()
            .Include(x => x.DishCategories).Include(x => x.DishParams).Include(x => x.Additions)
            .Where(x => x.DishCategories.Any(c => c.Category.MenuId == menuId && !c.Category.IsDeleted
                                                  && (categoryId == null || c.CategoryId == categoryId)));
    }

    private void Track(Dish dish)
    {
        if (_context.Entry(dish).State == EntityState.Detached)
        {
            _context.Attach(dish);
        }
    }

    /// <summary>
    /// Fill leaves the image, the links and the creation time alone; create and update both pass
    /// through it.
    /// </summary>
    private static void Fill(Dish dish, RestaurantDishUpdateModel model)
    {
        dish.Title = model.Title;
        dish.Description = model.Description;
        dish.Price = model.Price;
        dish.IsAddition = model.IsAddition;
        dish.IsHidden = model.IsHidden;
        dish.UpdatedAt = DateTime.UtcNow;
    }
}
