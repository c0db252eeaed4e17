/*
 * Application settings, read-only through IServiceSettings and settable on ServiceSettings: the
 * website domain, the restaurant manager's notification mail, and client id lists for each
 * restriction group.
 */
namespace telmeRex.Services.Models;

public interface IServiceSettings
{
    string WebsiteDomain { get; }
    NotificationSettings NotificationSettings { get; }
    ClientRestrictionSettings ClientRestrictionSettings { get; }
}

public class ServiceSettings : IServiceSettings
{
    public string WebsiteDomain { get; set; }
    public NotificationSettings NotificationSettings { get; set; }
    public ClientRestrictionSettings ClientRestrictionSettings { get; set; }
}

public class NotificationSettings
{
    public string RestaurantManagerMail { get; set; }
}

public class ClientRestrictionSettings
{
    public int[] DalromexClientIds { get; set; } = [];
    public int[] CylenoClientIds { get; set; } = [];
    public int[] VkClientIds { get; set; } = [];
    /// <summary>
    /// Unlike the three arrays above it has no initialiser, so it is null unless assigned.
    /// </summary>
    public int[] JoinDeliveryClientIds { get; set; }
}

public interface IBankServiceSettings;
