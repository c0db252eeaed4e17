namespace telmeRex.PostgreSQL.Restaurant.Helpers;

public static class ImageHelper
{
    public static string GetRestaurantLogoUrl(string url, string logo) => GetUrl(url, logo);

    public static string GetRestaurantBackgroundUrl(string url, string background) => GetUrl(url, background);

    private static string GetUrl(string url, string fileName)
    {
        return string.IsNullOrEmpty(fileName) ? null : $"{url.TrimEnd('/')}/{fileName}";
    }
}
