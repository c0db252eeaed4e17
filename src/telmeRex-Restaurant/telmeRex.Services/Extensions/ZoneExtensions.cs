/*
 * Maps a Zone entity to ZoneDto. It flattens the stored polygon into ZonePoint pairs and the
 * optional center into a lat/lng/radius object, and copies the price, time and day fields as they
 * are.
 */
using telmeRex.Models.Common;
using telmeRex.Models.Zone.Common;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.Services.Extensions
{
    /// <summary>
    /// Расширения для работы с моделью зоны ресторана.
    /// </summary>
    public static class ZoneExtensions
    {
        /// <summary>
        /// Преобразует модель у модель администратора ресторана.
        /// </summary>
        /// <param name="zone">Зона ресторана.</param>
        /// <returns></returns>
        public static ZoneDto ConvertToZoneDto(this Zone zone)
        {
            // Each coordinate becomes ZonePoint(X, Y), in stored order. zone.Coordinates must be
            // non-null or the Select throws. For the center, Y goes to Lat and X goes to Lng. For
            // example, X 37.6 and Y 55.7 give Lat 55.7 and Lng 37.6. All three center values are
            // narrowed from their stored type to float, and a null Center yields a null Center.
            return new ZoneDto()
            {
                Id = zone.Id,
                RestaurantId = zone.RestaurantId,
                Coordinates = zone.Coordinates.Coordinates.Select(x => new ZonePoint(x.X, x.Y)).ToArray(),
                DeliveryTime = zone.DeliveryTime,
                MinOrderSum = zone.MinOrderSum,
                Price = zone.Price,
                Center = zone.Center == null ? null : new Center()
                {
                    Lat = (float)zone.Center.Value.Y,
                    Lng = (float)zone.Center.Value.X,
                    Radius = (float)zone.Center.Value.Radius
                },
                TimeFrom = zone.TimeFrom,
                TimeTo = zone.TimeTo,
                Days = zone.Days
            };
        }
    }
}
