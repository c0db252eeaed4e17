/*
 * Admin operations on the zones of a restaurant. Listing and creation first confirm through the
 * restaurant repository that the restaurant exists and throw a not-found exception otherwise.
 * Deletion loads the zone and returns false when it is absent. The zone repository's results are
 * returned as built, except that creation maps its result through ConvertToZoneDto.
 */
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.Models.Zone.Common;
using telmeRex.Services.Contracts;
using telmeRex.Services.Extensions;
using telmeRex.Utils;

namespace telmeRex.Services;

public class AdminZoneService(
    IUnitOfWork unitOfWork,
    IZoneRepository repo,
    IRestaurantRepository restaurantRepo) : IAdminZoneService
{
    private readonly IUnitOfWork _unitOfWork = unitOfWork;
    private readonly IZoneRepository _repo = repo;
    private readonly IRestaurantRepository _restaurantRepo = restaurantRepo;

    public async Task<ZoneDto[]> GetZonesAsync(Guid restaurantId)
    {
        if (!await _restaurantRepo.IsRestaurantExistAsync(restaurantId))
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        return await _repo.GetZonesAsync(restaurantId);
    }

    public async Task<bool> DeleteZoneAsync(Guid id)
    {
        var zone = await _repo.GetZoneAsync(id, true);
        if (zone is null)
        {
            return false;
        }

        return await _repo.DeleteZoneAsync(zone);
    }

    public async Task<ZoneDto> CreateZoneAsync(ZoneCreateModel model)
    {
        // The restaurant id comes from the model itself, so a zone is created only for a
        // restaurant that passes this check.
        if (!await _restaurantRepo.IsRestaurantExistAsync(model.RestaurantId))
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        return (await _repo.CreateZoneAsync(model)).ConvertToZoneDto();
    }
}
