/*
 * Great-circle distance in kilometres between two optional coordinate pairs by the haversine
 * formula; any missing coordinate gives null.
 */
namespace telmeRex.Utils.GeoLocation;

public static class GeoCalculations
{
    private const double EarthRadiusKm = 6371;

    public static double? CalculateDistance(double? latitude1, double? longitude1, double? latitude2, double? longitude2)
    {
        if (latitude1 == null || longitude1 == null || latitude2 == null || longitude2 == null)
        {
            return null;
        }

        var dLat = ToRadians(latitude2.Value - latitude1.Value);
        var dLon = ToRadians(longitude2.Value - longitude1.Value);
        var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(ToRadians(latitude1.Value)) * Math.Cos(ToRadians(latitude2.Value)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        // a is the haversine of the central angle and Atan2 recovers the angle; one degree of
        // latitude gives about 6371 × π / 180 ≈ 111.2 km.
        return EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
    }

    private static double ToRadians(double degrees) => degrees * Math.PI / 180;
}
