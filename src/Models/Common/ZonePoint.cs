/*
 * A point with longitude before latitude in double precision, and a float circle center with a
 * radius.
 */
namespace telmeRex.Models.Common;

public record ZonePoint(double Lng, double Lat);

public class Center
{
    public float Lat { get; set; }
    public float Lng { get; set; }
    public float Radius { get; set; }
}
