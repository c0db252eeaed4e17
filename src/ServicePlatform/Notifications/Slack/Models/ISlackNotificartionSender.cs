/*
 * Contract for posting a text message to a Slack channel under a given user name.
 */
namespace telmeRex.ServicePlatform.Notifications.Slack.Models;

public interface ISlackNotificartionSender
{
    Task SendMessageAsync(string text, string channel, string user);
}
