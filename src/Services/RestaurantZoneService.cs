/*
 * Handles a restaurant's delivery zones: deleting, listing and creating them. Every operation
 * requires the caller to be a manager of the zone's restaurant, with no role-based bypass. Listing
 * and creating throw when the restaurant doesn't exist, while deleting returns false when the zone
 * is missing.
 */
using telmeRex.Models.Zone.Common;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.Services.Extensions;
using System;
using System.Threading.Tasks;
using telmeRex.Services.Contracts;
using telmeRex.Utils;

namespace telmeRex.Services;

public class RestaurantZoneService : IRestaurantZoneService
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly IZoneRepository _repo;
    private readonly IRestaurantRepository _restaurantRepository;
    private readonly IUserAccessor _userAccessor;

    public RestaurantZoneService(IUnitOfWork unitOfWork, IZoneRepository repo, IRestaurantRepository restaurantRepository, IUserAccessor userAccessor)
    {
        _unitOfWork = unitOfWork;
        _repo = repo;
        _restaurantRepository = restaurantRepository;
        _userAccessor = userAccessor;
    }

    /// <summary>
    /// Удалить зону
    /// </summary>
    /// <returns>bool</returns>
    /// <exception cref="ResultNullParameterException"/>
    /// <exception cref="AccessDeniedException"/>
    public async Task<bool> DeleteZoneAsync(Guid id)
    {
        var zone = await _repo.GetZoneAsync(id, true);
        if (zone is null)
        {
            // A missing zone yields false instead of an exception.
            return false;
        }
        // Access is checked against the restaurant the stored zone belongs to, not against any id
        // supplied by the caller.
        if (!await _restaurantRepository.IsRestaurantManagerAsync(zone.RestaurantId, _userAccessor.GetUserGuid()))
        {
            // Access Denied
            throw new AccessDeniedException("Access denied", "0002");
        }
        return await _repo.DeleteZoneAsync(zone);
    }

    /// <summary>
    /// Получить зоны доставки выбраного ресторана
    /// </summary>
    ///<exception cref="ResultNullParameterException"/>
    public async Task<ZoneDto[]> GetZonesAsync(Guid restaurantId)
    {
        // Existence is checked before access, so an unknown id reports not-found rather than
        // access denied.
        if (!await _restaurantRepository.IsRestaurantExistAsync(restaurantId))
        {
            // result null
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }
        
        if (!await _restaurantRepository.IsRestaurantManagerAsync(restaurantId, _userAccessor.GetUserGuid()))
        {
            // Access Denied
            throw new AccessDeniedException("Access denied", "0002");
        }
        
        return await _repo.GetZonesAsync(restaurantId);
    }

    /// <summary>
    /// Создать зону доставки для ресторана
    /// </summary>
    ///<exception cref="ResultNullParameterException"/>
    public async Task<ZoneDto> CreateZoneAsync(ZoneCreateModel model)
    {
        if (!await _restaurantRepository.IsRestaurantExistAsync(model.RestaurantId))
        {
            // result null
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }
        
        if (!await _restaurantRepository.IsRestaurantManagerAsync(model.RestaurantId, _userAccessor.GetUserGuid()))
        {
            // Access Denied
            throw new AccessDeniedException("Access denied", "0002");
        }

        // The repository creates the zone only after both checks pass, and the result is then
        // converted to a DTO by an extension method.
        var zone = await _repo.CreateZoneAsync(model);
        
        return zone.ConvertToZoneDto();
    }
}
