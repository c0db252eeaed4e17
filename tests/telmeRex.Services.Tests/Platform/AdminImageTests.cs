/*
 * Checks that the admin image service writes restaurant logos, backgrounds and gallery images to
 * S3 and records their keys on the restaurant. Each test starts a local S3 server on its own
 * temporary directory with a client pointed at it. The service is built on a real S3Service for
 * the images bucket. Written objects are read back straight from the server's files so their
 * contents can be compared.
 */
using System.Text;
using Amazon.Runtime;
using Amazon.S3;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using S3StandIn;
using telmeRex.Models.Restaurant.Admin;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.Utils;
using Xunit;

namespace telmeRex.Services.Tests.Platform;

public class AdminImageTests(PlatformFixture platform) : IClassFixture<PlatformFixture>, IAsyncLifetime
{
    private const string Bucket = "images";
    private S3Server _s3;
    private AmazonS3Client _s3Client;

    public async Task InitializeAsync()
    {
        // IAsyncLifetime runs this before each test and DisposeAsync after it, so every test gets
        // its own server and folder.
        _s3 = await S3Server.StartAsync(Path.Combine(Path.GetTempPath(), "telmerex-s3-" + Guid.NewGuid().ToString("N")));
        // Path-style addressing puts the bucket in the URL path rather than the host name, so
        // requests go to ServiceUrl as given.
        _s3Client = new AmazonS3Client(new BasicAWSCredentials("test", "test"),
            new AmazonS3Config { ServiceURL = _s3.ServiceUrl, ForcePathStyle = true });
    }

    public async Task DisposeAsync()
    {
        _s3Client.Dispose();
        await _s3.DisposeAsync();
    }

    private AdminImageService Service => new(NullLogger<AdminImageService>.Instance, platform.Restaurants,
        new S3Service(NullLogger<S3Service>.Instance, _s3Client, Options.Create(new S3Settings { Bucket = Bucket })));

    /// <summary>
    /// Wraps UTF-8 text as an uploaded form file under the field name "file" with the given file
    /// name.
    /// </summary>
    private static IFormFile File(string name, string content)
    {
        var bytes = Encoding.UTF8.GetBytes(content);
        return new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", name);
    }

    [Fact]
    public async Task Logo_background_and_gallery_images_reach_S3_and_the_restaurant_records_them()
    {
        var restaurant = await platform.AddRestaurantAsync("With images");

        await Service.SaveRestaurantLogoAsync(restaurant.Id, new AdminRestaurantLogoModel { File = File("logo.png", "logo bytes") });
        await Service.SaveRestaurantBackgroundAsync(restaurant.Id, new AdminRestaurantBackgroundModel { File = File("bg.jpg", "background bytes") });
        var source = await Service.SaveRestaurantImageAsync(restaurant.Id, new AdminRestaurantImageModel { File = File("hall.jpg", "hall bytes") });

        var saved = await platform.Restaurants.GetRestaurantAsync(restaurant.Id);
        // The logo key is made of the restaurant id and the uploaded file name.
        Assert.Equal($"{restaurant.Id}/logo.png", saved.Logo);
        Assert.Equal("logo bytes", await System.IO.File.ReadAllTextAsync(_s3.GetObjectPath(Bucket, saved.Logo)));
        Assert.Equal("background bytes", await System.IO.File.ReadAllTextAsync(_s3.GetObjectPath(Bucket, saved.Background)));
        // The gallery call returns the object key, which is also stored as the Source of a
        // RestaurantImages row.
        Assert.Equal("hall bytes", await System.IO.File.ReadAllTextAsync(_s3.GetObjectPath(Bucket, source)));
        Assert.Contains(platform.Context.RestaurantImages, x => x.RestaurantId == restaurant.Id && x.Source == source);
    }

    [Fact]
    public async Task Images_of_a_missing_restaurant_are_refused()
    {
        var logo = await Assert.ThrowsAsync<ResultNullParameterException>(() =>
            Service.SaveRestaurantLogoAsync(Guid.NewGuid(), new AdminRestaurantLogoModel { File = File("logo.png", "x") }));
        var image = await Assert.ThrowsAsync<ResultNullParameterException>(() =>
            Service.SaveRestaurantImageAsync(Guid.NewGuid(), new AdminRestaurantImageModel { File = File("a.png", "x") }));
        // Both uploads for an unknown restaurant fail with the restaurant code 0008.
        Assert.Equal(["0008", "0008"], new[] { logo.Code, image.Code });
    }
}
