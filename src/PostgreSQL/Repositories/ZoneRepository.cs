/*
 * Stores and reads a restaurant's delivery zones as PostGIS polygons. Zones are soft-deleted:
 * reads skip rows with IsDeleted set, and DeleteZoneAsync only sets that flag. The flag is saved
 * only when the zone came from GetZoneAsync with isTracking true.
 */
using Microsoft.EntityFrameworkCore;
using NetTopologySuite.Geometries;
using NpgsqlTypes;
using telmeRex.Models.Zone.Common;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Services.Extensions;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class ZoneRepository(RestaurantDbContext context) : IZoneRepository
{
    private readonly RestaurantDbContext _context = context;

    public async Task<ZoneDto[]> GetZonesAsync(Guid restaurantId)
    {
        var zones = await _context.Zones.AsNoTracking()
            .Where(x => x.RestaurantId == restaurantId && !x.IsDeleted)
            .ToListAsync();
        return zones.Select(x => x.ConvertToZoneDto()).ToArray();
    }

    public Task<Zone> GetZoneAsync(Guid id, bool isTracking = false)
    {
        var query = _context.Zones.Where(x => !x.IsDeleted);
        return (isTracking ? query : query.AsNoTracking()).FirstOrDefaultAsync(x => x.Id == id);
    }

    public async Task<Zone> CreateZoneAsync(ZoneCreateModel model)
    {
        // Client coordinates become NTS coordinates with X as longitude and Y as latitude,
        // matching SRID 4326 and the zone lookup in RestaurantRepository.
        var points = model.Coordinates.Select(x => new Coordinate(x.Lng, x.Lat)).ToList();
        // LinearRing needs a closed ring, so the first vertex is appended when the last one
        // differs: [A, B, C] becomes [A, B, C, A]. An already closed list is left as is, and an
        // empty list skips this step.
        if (points.Count > 0 && !points[0].Equals2D(points[^1]))
        {
            points.Add(points[0]);
        }

        var zone = new Zone
        {
            RestaurantId = model.RestaurantId,
            Coordinates = new Polygon(new LinearRing(points.ToArray())) { SRID = 4326 },
            Center = model.Center == null ? null : new NpgsqlCircle(model.Center.Lng, model.Center.Lat, model.Center.Radius),
            DeliveryTime = model.DeliveryTime,
            MinOrderSum = model.MinOrderSum,
            Price = model.Price,
            TimeFrom = model.TimeFrom,
            TimeTo = model.TimeTo,
            Days = model.Days
        };
        _context.Zones.Add(zone);
        await _context.SaveChangesAsync();
        return zone;
    }

    public async Task<bool> DeleteZoneAsync(Zone zone)
    {
        zone.IsDeleted = true;
        return await _context.SaveChangesAsync() > 0;
    }
}
