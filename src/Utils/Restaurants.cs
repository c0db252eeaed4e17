/*
 * Display helpers for restaurants: a logo URL, which falls back to a default image when no logo id
 * is set, and opening-hours checks.
 */
namespace telmeRex.Utils;

public static class LogoPathBuilder
{
    public static string LogoPath(int? logoId, string websiteDomain)
    {
        return logoId == null
            ? websiteDomain + "/images/default_restaurant_logo_v2.png"
            : $"{websiteDomain}/Image/Logo?id={logoId}";
    }
}

public static class WorkingHours
{
    public static bool IsOpen(TimeSpan? from, TimeSpan? to, DateTime localTime)
    {
        // Missing bounds count as open. When from > to the range spans midnight: for 22:00–02:00,
        // the time 01:00 gives true. Equal bounds give closed.
        return from == null || to == null || (from <= to
            ? from <= localTime.TimeOfDay && localTime.TimeOfDay < to
            : from <= localTime.TimeOfDay || localTime.TimeOfDay < to);
    }

    public static string Text(TimeSpan? from, TimeSpan? to)
    {
        return from == null || to == null ? null : $"{from:hh\\:mm}-{to:hh\\:mm}";
    }
}
