/*
 * Plain settings holder with two strings naming a Slack channel and a Slack user.
 */
namespace telmeRex.Services.Helpers;

public class CommonSetting
{
    public string SlackChanellPromoCreate { get; set; }
    public string SlackUserPromoCreate { get; set; }
}
