/*
 * Declares manager data access: existence checks, fetching, creating, updating, deleting and paged
 * listing.
 */
using telmeRex.Models.Manager.Admin;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IManagerRepository
{
    /// <summary>
    /// There are two existence checks: one takes a user id and a username, the other only a
    /// username.
    /// </summary>
    Task<bool> IsManagerExistAsync(Guid userId, string username);
    Task<bool> IsManagerExistAsync(string username);
    Task<Manager> GetManagerAsync(Guid id, bool isTracking = false);
    Task<Manager> CreateManagerAsync(AdminManagerCreateModel model);
    Task<Manager> UpdateManagerAsync(Manager manager, AdminManagerUpdateModel model);
    Task<bool> DeleteManagerAsync(Manager manager);
    Task<PagedList<AdminManagerDto>> GetManagersAsync(AdminManagerPageFilter filter);
}
