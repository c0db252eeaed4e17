/*
 * Restaurant-side zone contract with the same list, create and delete operations as the admin zone
 * contract.
 */
using telmeRex.Models.Zone.Common;

namespace telmeRex.Services.Contracts
{
    public interface IRestaurantZoneService
    {
        Task<bool> DeleteZoneAsync(Guid id);
        Task<ZoneDto[]> GetZonesAsync(Guid restaurantId);
        Task<ZoneDto> CreateZoneAsync(ZoneCreateModel model);
    }
}
