// A stand-in for the Slack Web API, for runs and tests: a small HTTP server on 127.0.0.1 (a free port)
// that takes POST /api/chat.postMessage as the project's Slack sender sends it (JSON: channel, text,
// username) and keeps the messages in memory for the caller to read. It answers {"ok": true, ...}.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace SlackStub;

public record SlackMessage(string Channel, string Text, string Username, string Authorization);

public sealed class SlackStubServer : IAsyncDisposable
{
    private readonly WebApplication _app;

    private SlackStubServer(WebApplication app)
    {
        _app = app;
    }

    public ConcurrentQueue<SlackMessage> Messages { get; } = new();

    public string BaseUrl { get; private set; }

    public static async Task<SlackStubServer> StartAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var server = new SlackStubServer(builder.Build());
        server._app.MapPost("/api/chat.postMessage", async (HttpContext context) =>
        {
            using var body = await JsonDocument.ParseAsync(context.Request.Body);
            string Read(string name) => body.RootElement.TryGetProperty(name, out var value) ? value.GetString() : null;
            var message = new SlackMessage(Read("channel"), Read("text"), Read("username"), context.Request.Headers.Authorization.ToString());
            server.Messages.Enqueue(message);
            return Results.Json(new { ok = true, channel = message.Channel, ts = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString() });
        });
        await server._app.StartAsync();
        var address = server._app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        server.BaseUrl = address.TrimEnd('/') + "/api/";
        return server;
    }

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}
