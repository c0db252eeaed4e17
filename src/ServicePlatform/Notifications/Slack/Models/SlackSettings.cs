/*
 * Configuration for the Slack sender: the API base address and the bearer token.
 */
namespace telmeRex.ServicePlatform.Notifications.Slack.Models;

public class SlackSettings
{
    public string BaseUrl { get; set; }
    public string Token { get; set; }
}
