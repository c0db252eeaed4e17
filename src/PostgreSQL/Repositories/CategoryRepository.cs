/*
 * Serves the categories of a menu to restaurant staff and to customers, with soft-deleted rows
 * filtered out through Categories. The staff listing pages in the database. The customer listing
 * loads the whole menu, applies each category's schedule in memory and then pages. Updates and
 * deletes accept a detached or a tracked entity and attach it before changing fields. Fill sets
 * the editable fields for both create and update.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Category.Customer;
using telmeRex.Models.Category.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Services.Extensions;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class CategoryRepository(RestaurantDbContext context) : ICategoryRepository
{
    private readonly RestaurantDbContext _context = context;

    private IQueryable<Category> Categories => _context.Categories.Where(x => !x.IsDeleted);

    public async Task<PagedList<RestaurantCategoryDto>> GetCategoriesAsync(int page, int count, Guid menuId, string search)
    {
        var query = Categories.AsNoTracking().Where(x => x.MenuId == menuId);
        if (!string.IsNullOrWhiteSpace(search))
        {
            query = query.Where(x => EF.Functions.ILike(x.Title, $"%{search.Trim()}%"));
        }

        // Paging happens on entities and conversion to DTOs runs afterwards in memory, so Total
        // counts the matching categories.
        var categories = await query.OrderBy(x => x.Sort).ThenBy(x => x.Title).ToPagedListAsync(page, count);
        return new PagedList<RestaurantCategoryDto>(categories.Items.Select(x => x.ConvertToCategoryDto()).ToList(),
            categories.Total, page, count);
    }

    public async Task<PagedList<CustomerCategoryDto>> GetCategoriesAsync(CustomerCategoryPageFilter filter, Guid menuId, string timeZone)
    {
        // timeZone is a system time zone id. An unknown id makes the conversion throw, and an
        // empty one falls back to UTC.
        var now = string.IsNullOrEmpty(timeZone) ? DateTime.UtcNow : TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, timeZone);
        var time = TimeOnly.FromDateTime(now);
        var categories = await Categories.AsNoTracking().Where(x => x.MenuId == menuId)
            .OrderBy(x => x.Sort).ThenBy(x => x.Title).ToListAsync();
        // A null Schedule means the category is always shown. Otherwise one entry must list
        // today's DayOfWeek number (Sunday is 0) and bracket the current time inclusively. An
        // empty schedule list hides the category.
        var shown = categories.Where(x => x.Schedule == null || x.Schedule.Any(s =>
                s.Days.Contains((int)now.DayOfWeek) && s.TimeFrom <= time && s.TimeTo >= time))
            .ToList();
        // Paging follows the schedule filter, so Total is the visible count. For example, page 2
        // with count 10 skips the first 10 visible categories.
        var items = shown.Skip((filter.Page - 1) * filter.Count).Take(filter.Count)
            .Select(x => new CustomerCategoryDto { Id = x.Id, Title = x.Title, Description = x.Description, Sort = x.Sort })
            .ToList();
        return new PagedList<CustomerCategoryDto>(items, shown.Count, filter.Page, filter.Count);
    }

    public IQueryable<Category> GetCategories(IEnumerable<Guid> ids)
    {
        var list = ids.ToArray();
        // The ids are copied to an array so EF can translate Contains into SQL. This query skips
        // the IsDeleted filter and runs only when the caller enumerates it.
        return _context.Categories.Where(x => list.Contains(x.Id));
    }

    public Task<bool> IsCategoryExistAsync(Guid id) => Categories.AnyAsync(x => x.Id == id);

    public Task<Category> GetCategoryAsync(Guid id, bool asNoTracking = false)
    {
        var query = Categories.Include(x => x.Menu);
        // Identity resolution lets a non-tracked result still share one Menu instance per key.
        return (asNoTracking ? query.AsNoTrackingWithIdentityResolution() : query).FirstOrDefaultAsync(x => x.Id == id);
    }

    public async Task<Category> CreateCategoryAsync(RestaurantCategoryCreateModel model)
    {
        var category = new Category { MenuId = model.MenuId, CreatedAt = DateTime.UtcNow };
        Fill(category, model);
        _context.Categories.Add(category);
        await _context.SaveChangesAsync();
        return category;
    }

    public async Task<Category> UpdateCategoryAsync(Category category, RestaurantCategoryUpdateModel model)
    {
        Track(category);
        Fill(category, model);
        await _context.SaveChangesAsync();
        return category;
    }

    public async Task<bool> DeleteCategoryAsync(Category category)
    {
        Track(category);
        category.IsDeleted = true;
        category.UpdatedAt = DateTime.UtcNow;
        return await _context.SaveChangesAsync() > 0;
    }

    /// <summary>
    /// Attach marks the entity Unchanged and snapshots its current values. It must therefore run
    /// before Fill, or the edits would look like the originals and not be saved.
    /// </summary>
    private void Track(Category category)
    {
        if (_context.Entry(category).State == EntityState.Detached)
        {
            _context.Attach(category);
        }
    }

    private static void Fill(Category category, RestaurantCategoryUpdateModel model)
    {
        category.Title = model.Title;
        category.Description = model.Description;
        category.Code = model.Code;
        category.Sort = model.Sort;
        category.Schedule = model.Schedule;
        category.UpdatedAt = DateTime.UtcNow;
    }
}
