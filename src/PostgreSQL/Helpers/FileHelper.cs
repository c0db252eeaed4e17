/*
 * Builds a storage key from an id folder, a name and the original extension: logo with photo.png
 * gives {id}/logo.png.
 */
namespace telmeRex.PostgreSQL.Restaurant.Helpers;

public static class FileHelper
{
    public static string GetFileName(Guid id, string name, string originalFileName)
    {
        return $"{id}/{name}{Path.GetExtension(originalFileName)}";
    }
}
