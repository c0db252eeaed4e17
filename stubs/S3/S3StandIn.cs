// Stand-in for Amazon S3, for the tests and the example: a small HTTP server on 127.0.0.1 that keeps
// objects as files in a folder. It answers PUT and DELETE of /{bucket}/{key}, as AmazonS3Client sends them
// with path-style addressing (ForcePathStyle), and GET to read an object back. It is not S3.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;

namespace S3StandIn;

public sealed class S3Server : IAsyncDisposable
{
    private readonly WebApplication _app;

    public string Folder { get; }
    public string ServiceUrl { get; }

    private S3Server(WebApplication app, string folder, string serviceUrl)
    {
        _app = app;
        Folder = folder;
        ServiceUrl = serviceUrl;
    }

    public static async Task<S3Server> StartAsync(string folder)
    {
        Directory.CreateDirectory(folder);
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var app = builder.Build();

        app.MapPut("/{bucket}/{**key}", async (HttpContext context, string bucket, string key) =>
        {
            var path = GetPath(folder, bucket, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            await using (var file = File.Create(path))
            {
                await context.Request.Body.CopyToAsync(file);
            }

            context.Response.Headers.ETag = "\"" + Guid.NewGuid().ToString("N") + "\"";
            return Results.Ok();
        });
        app.MapDelete("/{bucket}/{**key}", (string bucket, string key) =>
        {
            File.Delete(GetPath(folder, bucket, key));
            return Results.NoContent();
        });
        app.MapGet("/{bucket}/{**key}", (string bucket, string key) =>
        {
            var path = GetPath(folder, bucket, key);
            return File.Exists(path) ? Results.File(path) : Results.NotFound();
        });

        await app.StartAsync();
        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return new S3Server(app, folder, address);
    }

    public string GetObjectPath(string bucket, string key) => GetPath(Folder, bucket, key);

    private static string GetPath(string folder, string bucket, string key)
    {
        return Path.Combine(folder, bucket, Uri.UnescapeDataString(key));
    }

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}
