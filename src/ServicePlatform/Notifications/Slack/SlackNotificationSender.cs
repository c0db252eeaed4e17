/*
 * Posts a message to Slack's chat.postMessage endpoint, using the HttpClient and settings supplied
 * through dependency injection.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.Extensions.Options;
using telmeRex.ServicePlatform.Notifications.Slack.Models;

namespace telmeRex.ServicePlatform.Notifications.Slack;

public class SlackNotificationSender : ISlackNotificartionSender
{
    private readonly HttpClient _httpClient;
    private readonly SlackSettings _settings;

    public SlackNotificationSender(HttpClient httpClient, IOptions<SlackSettings> settings)
    {
        _httpClient = httpClient;
        _settings = settings.Value;
    }

    public async Task SendMessageAsync(string text, string channel, string user)
    {
        // Uri joins relative paths the way a browser does, so BaseUrl needs a trailing slash. A
        // base ending in /api/ targets /api/chat.postMessage, while one ending in /api would
        // target /chat.postMessage.
        using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(_settings.BaseUrl), "chat.postMessage"))
        {
            Content = JsonContent.Create(new { channel, text, username = user })
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _settings.Token);

        using var response = await _httpClient.SendAsync(request);
        // Throws HttpRequestException on a non-success status; the response body is never read.
        response.EnsureSuccessStatusCode();
    }
}
