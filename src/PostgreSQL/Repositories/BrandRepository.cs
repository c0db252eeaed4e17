/*
 * Reads and writes brands through the shared EF Core context, treating rows with IsDeleted set as
 * absent. Queries go through the Brands filter. Updates rely on the brand having been loaded with
 * tracking, so that SaveChangesAsync sees the changed properties. Deletion only flags the row.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Brand.Admin;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class BrandRepository(RestaurantDbContext context) : IBrandRepository
{
    private readonly RestaurantDbContext _context = context;

    /// <summary>
    /// Every brand query except the restaurant check starts here, so soft-deleted brands never
    /// match.
    /// </summary>
    private IQueryable<Brand> Brands => _context.Brands.Where(x => !x.IsDeleted);

    public Task<PagedList<AdminBrandDto>> GetBrandsAsync(int page, int count, string search)
    {
        var query = Brands.AsNoTracking();
        if (!string.IsNullOrWhiteSpace(search))
        {
            // ILike matches case-insensitively in PostgreSQL, and wrapping the trimmed term in %
            // lets it match anywhere in the title.
            query = query.Where(x => EF.Functions.ILike(x.Title, $"%{search.Trim()}%"));
        }

        return query.OrderBy(x => x.Title)
            .Select(x => new AdminBrandDto { Id = x.Id, Title = x.Title, CreatedAt = x.CreatedAt })
            .ToPagedListAsync(page, count);
    }

    public Task<bool> IsBrandTitleExistAsync(string title, Guid? exceptId = null)
    {
        // With exceptId null the inequality holds for every row, so every title counts. Passing
        // the edited brand's id keeps its own title from counting.
        return Brands.AnyAsync(x => x.Title == title && x.Id != exceptId);
    }

    public Task<bool> IsBrandExistAsync(Guid id) => Brands.AnyAsync(x => x.Id == id);

    public Task<bool> IsBrandHasNotDeletedRestaurantsAsync(Guid id)
    {
        return _context.Restaurants.AnyAsync(x => x.BrandId == id && !x.IsDeleted);
    }

    public Task<Brand> GetBrandAsync(Guid id, bool isTracking = false)
    {
        var query = isTracking ? Brands : Brands.AsNoTracking();
        return query.FirstOrDefaultAsync(x => x.Id == id);
    }

    public async Task<Brand> CreateBrandAsync(AdminBrandCreate model)
    {
        var brand = new Brand { Title = model.Title, CreatedAt = DateTime.UtcNow };
        _context.Brands.Add(brand);
        await _context.SaveChangesAsync();
        return brand;
    }

    /// <summary>
    /// The brand must come from GetBrandAsync with isTracking true; otherwise the change is not
    /// tracked and nothing is written.
    /// </summary>
    public async Task<Brand> UpdateBrandAsync(Brand brand, AdminBrandCreate model)
    {
        brand.Title = model.Title;
        await _context.SaveChangesAsync();
        return brand;
    }

    public async Task<bool> DeleteBrandAsync(Brand brand)
    {
        brand.IsDeleted = true;
        return await _context.SaveChangesAsync() > 0;
    }
}
