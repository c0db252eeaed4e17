/*
 * Request shape registering a device's push token with its device id and info.
 */
namespace telmeRex.API.Shared.Auth;

public class UserPushTokenCreateModel
{
    public string FCMToken { get; set; }
    public string DeviceId { get; set; }
    public string DeviceInfo { get; set; }
}
