/*
 * Folder where images are saved and the URL prefix for serving them.
 */
namespace telmeRex.Utils;

public class ImageSettings
{
    public string Path { get; set; }
    public string UrlPath { get; set; }
}
