/*
 * Handles the menus of a restaurant, including bulk import from flat rows and finding the menu
 * currently in force. Import builds a menu, its categories and its dishes as one object graph and
 * writes them with a single SaveChangesAsync, linking dishes to categories through navigations.
 * Update and delete attach a detached menu before changing it.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Menu.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Services.Extensions;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class MenuRepository(RestaurantDbContext context) : IMenuRepository
{
    private readonly RestaurantDbContext _context = context;

    private IQueryable<Menu> Menus => _context.Menus.Where(x => !x.IsDeleted);

    public async Task<PagedList<RestaurantMenuDto>> GetMenusAsync(RestaurantMenuPageFilter filter)
    {
        // Menus of the restaurant come newest DateFrom first.
        var menus = await Menus.AsNoTracking().Include(x => x.Restaurant)
            .Where(x => x.RestaurantId == filter.RestaurantId)
            .OrderByDescending(x => x.DateFrom)
            .ToPagedListAsync(filter.Page, filter.Count);
        return new PagedList<RestaurantMenuDto>(menus.Items.Select(x => x.ConvertToMenuDto()).ToList(),
            menus.Total, filter.Page, filter.Count);
    }

    public async Task<Menu> CreateMenuAsync(RestaurantMenuCreateModel model)
    {
        var menu = new Menu { RestaurantId = model.RestaurantId, CreatedAt = DateTime.UtcNow };
        Fill(menu, model);
        _context.Menus.Add(menu);
        await _context.SaveChangesAsync();
        return menu;
    }

    public Task<Menu> GetMenuAsync(Guid id, bool asNoTracking = false)
    {
        var query = Menus.Include(x => x.Restaurant);
        return (asNoTracking ? query.AsNoTrackingWithIdentityResolution() : query).FirstOrDefaultAsync(x => x.Id == id);
    }

    public async Task<Menu> UpdateMenuAsync(Menu menu, RestaurantMenuUpdateModel model)
    {
        Track(menu);
        Fill(menu, model);
        await _context.SaveChangesAsync();
        return menu;
    }

    public async Task<bool> DeleteMenuAsync(Menu menu)
    {
        Track(menu);
        menu.IsDeleted = true;
        menu.UpdatedAt = DateTime.UtcNow;
        return await _context.SaveChangesAsync() > 0;
    }

    public async Task<Menu> ImportMenuAsync(List<RestaurantMenuImportItem> items, Guid restaurantId)
    {
        var now = DateTime.UtcNow;
        // items must not be empty, since First throws. The first row's DateFrom dates the whole
        // menu and its title.
        var dateFrom = items.First().DateFrom;
        var menu = new Menu
        {
            RestaurantId = restaurantId,
            Title = $"Меню от {dateFrom:dd.MM.yyyy}",
            IsActive = true,
            DateFrom = dateFrom,
            CreatedAt = now,
            UpdatedAt = now
        };
        // Category titles are deduplicated in first-seen order, and that position becomes Sort.
        // Rows with Soups, Salads, Soups give Soups 0 and Salads 1.
        menu.Categories = items.Select(x => x.Category).Distinct()
            .Select((title, index) => new Category { Title = title, Sort = index, CreatedAt = now, UpdatedAt = now })
            .ToList();
        // The keys are unique because the titles were deduplicated, so ToDictionary cannot throw
        // on a repeat.
        var categories = menu.Categories.ToDictionary(x => x.Title);
        _context.Menus.Add(menu);

        // Rows that share a DishCode become one dish. Its fields come from the first row, and it
        // is linked to every distinct category in the group.
        foreach (var group in items.GroupBy(x => x.DishCode))
        {
            var item = group.First();
            // Links set the Category navigation, so EF fills CategoryId and the category's MenuId
            // from the graph on save. DishParams tuples give title then value.
            _context.Dishes.Add(new Dish
            {
                Title = item.DishTitle,
                Description = item.DishStructure,
                Price = item.DishPrice,
                Image = item.DishImage,
                CreatedAt = now,
                UpdatedAt = now,
                DishCategories = group.Select(x => x.Category).Distinct()
                    .Select(x => new DishCategory { Category = categories[x] }).ToList(),
                DishParams = item.DishParams.Select(x => new DishParam { Title = x.Item1, Value = x.Item2 }).ToList()
            });
        }

        await _context.SaveChangesAsync();
        return menu;
    }

    public Task<Guid> GetActiveMenuIdAsync(Guid restaurantId)
    {
        var now = DateTime.UtcNow;
        // A menu is current when it is active, already started and not yet ended, with DateTo
        // exclusive. Among several, the latest DateFrom wins. Guid.Empty comes back when none
        // match.
        return Menus.Where(x => x.RestaurantId == restaurantId && x.IsActive && x.DateFrom <= now
                                && (x.DateTo == null || x.DateTo > now))
            .OrderByDescending(x => x.DateFrom)
            .Select(x => x.Id)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Attach snapshots the current values, so Track runs before Fill for the edits to be detected.
    /// </summary>
    private void Track(Menu menu)
    {
        if (_context.Entry(menu).State == EntityState.Detached)
        {
            _context.Attach(menu);
        }
    }

    private static void Fill(Menu menu, RestaurantMenuUpdateModel model)
    {
        menu.Title = model.Title;
        menu.IsActive = model.IsActive;
        menu.DateFrom = model.DateFrom;
        menu.DateTo = model.DateTo;
        menu.UpdatedAt = DateTime.UtcNow;
    }
}
