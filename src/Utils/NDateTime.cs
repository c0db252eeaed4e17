/*
 * A static UtcNow that returns DateTime.UtcNow on each read.
 */
namespace telmeRex.Utils;

public static class NDateTime
{
    public static DateTime UtcNow => DateTime.UtcNow;
}
