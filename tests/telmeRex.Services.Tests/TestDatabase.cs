/*
 * Builds a connection string that names a new database for each call, using the server from
 * `TELMEREX_PG`, and throws if that variable is unset.
 */
namespace telmeRex.Services.Tests;

public static class TestDatabase
{
    public static string NewConnectionString(string prefix)
    {
        var server = Environment.GetEnvironmentVariable("TELMEREX_PG")
            ?? throw new InvalidOperationException("TELMEREX_PG is not set (tests/telmeRex.Services.Tests/test.runsettings)");
        return $"{server};Database={prefix}_{Guid.NewGuid():N}";
    }
}
