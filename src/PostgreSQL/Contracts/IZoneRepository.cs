/*
 * Declares zone access: listing a restaurant's zones as DTOs, fetching one, creating from a model
 * and deleting.
 */
using telmeRex.Models.Zone.Common;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface IZoneRepository
{
    Task<ZoneDto[]> GetZonesAsync(Guid restaurantId);
    Task<Zone> GetZoneAsync(Guid id, bool isTracking = false);
    Task<Zone> CreateZoneAsync(ZoneCreateModel model);
    Task<bool> DeleteZoneAsync(Zone zone);
}
