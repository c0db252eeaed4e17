/*
 * Returns the lowercase hex MD5 of a stream, read from its current position to the end.
 */
using System.Security.Cryptography;

namespace telmeRex.PostgreSQL.Restaurant.Helpers;

public static class Hasher
{
    public static async Task<string> GetHashAsync(Stream stream)
    {
        return Convert.ToHexStringLower(await MD5.HashDataAsync(stream));
    }
}
