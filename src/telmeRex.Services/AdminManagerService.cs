/*
 * Admin management of managers. Create and update first check that identity fields are unique and
 * that IsRestaurantsExistAsync accepts the listed restaurants. Only then do they pass the write to
 * the manager repository and map the result with ConvertToManagerDto. Deletion returns false for
 * an unknown id. Listing checks the optional brand and restaurant filters against their own
 * repositories before querying managers.
 */
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.Models.Manager.Admin;
using telmeRex.Services.Contracts;
using telmeRex.Services.Extensions;
using telmeRex.Utils;

namespace telmeRex.Services;

public class AdminManagerService(
    IUnitOfWork unitOfWork,
    IManagerRepository repo,
    IRestaurantRepository restaurantRepo,
    IBrandRepository brandRepo) : IAdminManagerService
{
    private readonly IUnitOfWork _unitOfWork = unitOfWork;
    private readonly IManagerRepository _repo = repo;
    private readonly IRestaurantRepository _restaurantRepo = restaurantRepo;
    private readonly IBrandRepository _brandRepo = brandRepo;

    public async Task<AdminManagerDto> CreateManagerAsync(AdminManagerCreateModel model)
    {
        // User id and username are checked together in one call, so the exception does not say
        // which of the two collided.
        if (await _repo.IsManagerExistAsync(model.UserId, model.Username))
        {
            throw new ValidationParameterException("UserId or username must be unique",
                "0074");
        }

        var isRestaurantsExist = await _restaurantRepo.IsRestaurantsExistAsync(model.Restaurants);
        if (!isRestaurantsExist)
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        var managerDbo = await _repo.CreateManagerAsync(model);
        return managerDbo.ConvertToManagerDto();
    }

    public async Task<AdminManagerDto> UpdateManagerAsync(Guid id, AdminManagerUpdateModel model)
    {
        var existedManager = await _repo.GetManagerAsync(id, true);
        if (existedManager is null)
        {
            throw new ResultNullParameterException("Manager not found", "0005");
        }

        // The uniqueness query runs only when the username actually changes, because && skips it
        // otherwise. A manager saved with its own unchanged username therefore never collides with
        // itself.
        if (existedManager.Username != model.Username && await _repo.IsManagerExistAsync(model.Username))
        {
            throw new ValidationParameterException("Username must be unique",
                "0075");
        }

        // Restaurants are checked after the manager is loaded and the username tested, so an
        // unknown manager is reported before an unknown restaurant.
        var isRestaurantsExist = await _restaurantRepo.IsRestaurantsExistAsync(model.Restaurants);
        if (!isRestaurantsExist)
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        return (await _repo.UpdateManagerAsync(existedManager, model)).ConvertToManagerDto();
    }

    public async Task<bool> DeleteManagerAsync(Guid id)
    {
        var manager = await _repo.GetManagerAsync(id, true);
        if (manager is null)
        {
            return false;
        }

        return await _repo.DeleteManagerAsync(manager);
    }

    public async Task<PagedList<AdminManagerDto>> GetManagersAsync(AdminManagerPageFilter filter)
    {
        // Each filter id is checked only when supplied; a null filter skips its check. The brand
        // is checked before the restaurant, so when both are unknown the brand error is thrown and
        // the restaurant is never queried.
        if (filter.BrandId is not null && !await _brandRepo.IsBrandExistAsync((Guid)filter.BrandId))
        {
            throw new ResultNullParameterException("Brand not found", "0007");
        }

        if (filter.RestaurantId is not null && !await _restaurantRepo.IsRestaurantExistAsync((Guid)filter.RestaurantId))
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        return await _repo.GetManagersAsync(filter);
    }
}
