/*
 * Stores managers and their restaurant links. Creation and update share Fill, which rebuilds the
 * link list from the model. Updates expect a manager loaded by GetManagerAsync with tracking, so
 * both the fields and the links are saved. Deletion removes the row outright. The listing filters
 * by brand or restaurant through those links.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Manager.Admin;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class ManagerRepository(RestaurantDbContext context) : IManagerRepository
{
    private readonly RestaurantDbContext _context = context;

    public Task<bool> IsManagerExistAsync(Guid userId, string username)
    {
        // Returns true when either the user id or the username is taken, so a clash on either
        // value counts.
        return _context.Managers.AnyAsync(x => x.UserId == userId || x.Username == username);
    }

    public Task<bool> IsManagerExistAsync(string username)
    {
        return _context.Managers.AnyAsync(x => x.Username == username);
    }

    public Task<Manager> GetManagerAsync(Guid id, bool isTracking = false)
    {
        var query = _context.Managers.Include(x => x.ManagerRestaurants).AsQueryable();
        return (isTracking ? query : query.AsNoTracking()).FirstOrDefaultAsync(x => x.Id == id);
    }

    public async Task<Manager> CreateManagerAsync(AdminManagerCreateModel model)
    {
        var manager = new Manager { UserId = model.UserId, Role = ManagerRole.Manager };
        Fill(manager, model);
        _context.Managers.Add(manager);
        await _context.SaveChangesAsync();
        return manager;
    }

    public async Task<Manager> UpdateManagerAsync(Manager manager, AdminManagerUpdateModel model)
    {
        Fill(manager, model);
        await _context.SaveChangesAsync();
        return manager;
    }

    public async Task<bool> DeleteManagerAsync(Manager manager)
    {
        _context.Managers.Remove(manager);
        return await _context.SaveChangesAsync() > 0;
    }

    public Task<PagedList<AdminManagerDto>> GetManagersAsync(AdminManagerPageFilter filter)
    {
        var query = _context.Managers.AsNoTracking();
        // Both filters can apply at once and then combine with AND.
        if (filter.BrandId is not null)
        {
            query = query.Where(x => x.ManagerRestaurants.Any(r => r.Restaurant.BrandId == filter.BrandId));
        }

        if (filter.RestaurantId is not null)
        {
            query = query.Where(x => x.ManagerRestaurants.Any(r => r.RestaurantId == filter.RestaurantId));
        }

        // Managers are ordered by last name, then first name. The single role becomes a
        // one-element array holding its enum name.
        return query.OrderBy(x => x.LastName).ThenBy(x => x.FirstName)
            .Select(x => new AdminManagerDto
            {
                Id = x.Id,
                FirstName = x.FirstName,
                LastName = x.LastName,
                Roles = new[] { x.Role.ToString() }
            })
            .ToPagedListAsync(filter.Page, filter.Count);
    }

    private static void Fill(Manager manager, AdminManagerUpdateModel model)
    {
        manager.Username = model.Username;
        manager.FirstName = model.FirstName;
        manager.LastName = model.LastName;
        // The links are replaced with a new list each time, with repeated restaurant ids removed.
        // EF also sets ManagerId through the navigation when saving, which covers a new manager
        // whose Id is not yet assigned.
        manager.ManagerRestaurants = model.Restaurants.Distinct()
            .Select(x => new ManagerRestaurant { ManagerId = manager.Id, RestaurantId = x })
            .ToList();
    }
}
