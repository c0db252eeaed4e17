/*
 * Admin contract for managers. Create and update take separate input models, delete reports its
 * result as a bool, and listing is paged by AdminManagerPageFilter.
 */
using telmeRex.Models.Manager.Admin;
using telmeRex.PostgreSQL.Restaurant.Helpers;

namespace telmeRex.Services.Contracts;

public interface IAdminManagerService
{
    Task<AdminManagerDto> CreateManagerAsync(AdminManagerCreateModel model);
    Task<AdminManagerDto> UpdateManagerAsync(Guid id, AdminManagerUpdateModel model);
    Task<bool> DeleteManagerAsync(Guid id);
    Task<PagedList<AdminManagerDto>> GetManagersAsync(AdminManagerPageFilter filter);
}
