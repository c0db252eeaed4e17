/*
 * Admin operations on brands. Each write or lookup first checks the brand repository and throws a
 * validation or not-found exception before any change is made. The repository's database object is
 * then mapped to an admin DTO with ConvertToBrandDto. Listing passes page, count and search
 * straight to the repository and returns its paged list unchanged.
 */
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.Models.Brand.Admin;
using telmeRex.Services.Contracts;
using telmeRex.Services.Extensions;
using telmeRex.Utils;

namespace telmeRex.Services;

public class AdminBrandService(
    IUnitOfWork unitOfWork,
    IBrandRepository repo) : IAdminBrandService
{
    private readonly IUnitOfWork _unitOfWork = unitOfWork;
    private readonly IBrandRepository _repo = repo;

    public async Task<PagedList<AdminBrandDto>> GetBrandsAsync(AdminBrandPageFilter filter)
    {
        return await _repo.GetBrandsAsync(filter.Page, filter.Count, filter.Search);
    }

    public async Task<AdminBrandDto> CreateBrandAsync(AdminBrandCreate model)
    {
        // A duplicate title fails with a validation exception, and nothing is created.
        if (await _repo.IsBrandTitleExistAsync(model.Title))
        {
            throw new ValidationParameterException("Title has to be unique", "0073");
        }

        var brandDbo = await _repo.CreateBrandAsync(model);
        return brandDbo.ConvertToBrandDto();
    }

    public async Task<AdminBrandDto> GetBrandAsync(Guid id)
    {
        var brandDbo = await _repo.GetBrandAsync(id);
        if (brandDbo is null)
        {
            throw new ResultNullParameterException("Brand not found", "0007");
        }

        return brandDbo.ConvertToBrandDto();
    }

    public async Task<AdminBrandDto> UpdateBrandAsync(Guid id, AdminBrandCreate model)
    {
        // Unlike creation, this check also receives the brand's own id. It runs before the
        // existence lookup, so a clashing title is reported even when the id matches no brand.
        if (await _repo.IsBrandTitleExistAsync(model.Title, id))
        {
            throw new ValidationParameterException("Title has to be unique", "0073");
        }

        // The true argument appears on every lookup in these services that comes before a write or
        // delete; read-only lookups such as GetBrandAsync omit it.
        var brandDbo = await _repo.GetBrandAsync(id, true);
        if (brandDbo is null)
        {
            throw new ResultNullParameterException("Brand not found", "0007");
        }

        var updatedBrandDbo = await _repo.UpdateBrandAsync(brandDbo, model);
        return updatedBrandDbo.ConvertToBrandDto();
    }

    public async Task<bool> DeleteBrandAsync(Guid id)
    {
        // An unknown id returns false rather than throwing. The check for restaurants that are not
        // deleted runs only for a brand that exists, and it blocks the delete with a validation
        // exception.
        var brand = await _repo.GetBrandAsync(id, true);
        if (brand is null)
        {
            return false;
        }

        if (await _repo.IsBrandHasNotDeletedRestaurantsAsync(id))
        {
            throw new ValidationParameterException("Brand has restaurants", "0064");
        }

        return await _repo.DeleteBrandAsync(brand);
    }
}
