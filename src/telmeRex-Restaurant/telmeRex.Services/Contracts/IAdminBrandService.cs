/*
 * Admin contract for brands. It offers a paged, filtered listing and create, read, update and
 * delete by Guid. Update reuses the create model, AdminBrandCreate, as its input.
 */
using telmeRex.Models.Brand.Admin;
using telmeRex.PostgreSQL.Restaurant.Helpers;

namespace telmeRex.Services.Contracts
{
    public interface IAdminBrandService
    {
        Task<PagedList<AdminBrandDto>> GetBrandsAsync(AdminBrandPageFilter filter);
        Task<AdminBrandDto> CreateBrandAsync(AdminBrandCreate model);
        Task<AdminBrandDto> UpdateBrandAsync(Guid id, AdminBrandCreate brandUpdate);
        Task<bool> DeleteBrandAsync(Guid id);
        Task<AdminBrandDto> GetBrandAsync(Guid id);
    }
}
