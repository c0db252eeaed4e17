/*
 * Admin contract to list a restaurant's zones, create one from ZoneCreateModel and delete one by
 * id.
 */
using telmeRex.Models.Zone.Common;

namespace telmeRex.Services.Contracts
{
    public interface IAdminZoneService
    {
        Task<ZoneDto[]> GetZonesAsync(Guid restaurantId);
        Task<bool> DeleteZoneAsync(Guid id);
        Task<ZoneDto> CreateZoneAsync(ZoneCreateModel model);
    }
}
