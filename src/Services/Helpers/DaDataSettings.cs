/*
 * Plain settings holder carrying two strings, a token and a secret.
 */
namespace telmeRex.Services.Helpers;

public class DaDataSettings
{
    public string Token { get; set; }

    public string Secret { get; set; }
}
