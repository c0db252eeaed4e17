/*
 * Declares brand data access: a paged admin listing with search, existence and title checks,
 * fetching by id, creating, updating and deleting.
 */
using telmeRex.Models.Brand.Admin;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IBrandRepository
{
    Task<PagedList<AdminBrandDto>> GetBrandsAsync(int page, int count, string search);
    Task<bool> IsBrandTitleExistAsync(string title, Guid? exceptId = null);
    Task<bool> IsBrandExistAsync(Guid id);
    Task<bool> IsBrandHasNotDeletedRestaurantsAsync(Guid id);
    /// <summary>
    /// Tracking is off unless isTracking is passed as true.
    /// </summary>
    Task<Brand> GetBrandAsync(Guid id, bool isTracking = false);
    Task<Brand> CreateBrandAsync(AdminBrandCreate model);
    Task<Brand> UpdateBrandAsync(Brand brand, AdminBrandCreate model);
    Task<bool> DeleteBrandAsync(Brand brand);
}
