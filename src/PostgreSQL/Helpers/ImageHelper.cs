/*
 * Joins a base URL and a stored file name into an image URL for logos, backgrounds and dish
 * images.
 */
namespace telmeRex.PostgreSQL.Restaurant.Helpers;

public static class ImageHelper
{
    public static string GetRestaurantLogoUrl(string url, string logo) => GetUrl(url, logo);

    public static string GetRestaurantBackgroundUrl(string url, string background) => GetUrl(url, background);

    public static string GetDishImageUrl(string url, string image) => GetUrl(url, image);

    private static string GetUrl(string url, string fileName)
    {
        // A null or empty file name gives null. Trailing slashes on url are trimmed, so files/
        // with a/b.png gives files/a/b.png; url must be non-null when a name is present.
        return string.IsNullOrEmpty(fileName) ? null : $"{url.TrimEnd('/')}/{fileName}";
    }
}
