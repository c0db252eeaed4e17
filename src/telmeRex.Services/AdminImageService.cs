/*
 * Uploads restaurant images to S3 and records the stored file name in the restaurant repository.
 * Logo and background saves load the restaurant first, build a file name from the restaurant id
 * and a fixed tag, upload, and then update the restaurant record. Gallery image saves check only
 * that the restaurant exists, name the file by a hash of its contents, upload, and then insert an
 * image record whose Source is returned. In every save the upload runs before the database write.
 */
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.Models.Restaurant.Admin;
using telmeRex.PostgreSQL.Restaurant.Models;
using Microsoft.Extensions.Logging;
using telmeRex.Services.Contracts;
using telmeRex.Utils;

namespace telmeRex.Services;

public class AdminImageService(
    ILogger<AdminImageService> logger,
    IRestaurantRepository repo,
    IS3Service s3Service) : IAdminImageService
{
    private readonly ILogger<AdminImageService> _logger = logger;
    private readonly IRestaurantRepository _repo = repo;
    private readonly IS3Service _s3Service = s3Service;

    public async Task SaveRestaurantLogoAsync(Guid id, AdminRestaurantLogoModel model)
    {
        // A missing restaurant throws here, before anything is uploaded to S3.
        var restaurant = await GetRestaurantAsync(id);

        var fileName = FileHelper.GetFileName(id, "logo", model.File.FileName);
        await using var stream = model.File.OpenReadStream();
        await _s3Service.UploadFileAsync(stream, fileName);

        await _repo.UpdateLogoAsync(restaurant, fileName);
    }

    public async Task SaveRestaurantBackgroundAsync(Guid id, AdminRestaurantBackgroundModel model)
    {
        var restaurant = await GetRestaurantAsync(id);

        var fileName = FileHelper.GetFileName(id, "background", model.File.FileName);
        await using var stream = model.File.OpenReadStream();
        await _s3Service.UploadFileAsync(stream, fileName);

        await _repo.UpdateBackgroundAsync(restaurant, fileName);
    }

    public async Task<string> SaveRestaurantImageAsync(Guid restaurantId,
        AdminRestaurantImageModel model)
    {
        // Only existence is checked here, since the image becomes a new record rather than a
        // change to the restaurant entity.
        if (!await _repo.IsRestaurantExistAsync(restaurantId))
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        await using var stream = model.File.OpenReadStream();

        // Hashing reads through the stream, so the position must go back to 0 or the upload would
        // start from where the hash left off instead of sending the whole file.
        var fileHash = await Hasher.GetHashAsync(stream);
        stream.Position = 0;

        var fileName = FileHelper.GetFileName(restaurantId, fileHash, model.File.FileName);
        try
        {
            await _s3Service.UploadFileAsync(stream, fileName);
            var restaurantImageDbo = await _repo.CreateRestaurantImageAsync(restaurantId, fileName);
            return restaurantImageDbo.Source;
        }
        catch (Exception ex)
        {
            // Errors from either the upload or the insert are logged with the restaurant id and
            // then rethrown unchanged.
            _logger.LogError(ex, "Failed to save restaurant image (RestaurantId = {restaurantId}: {message}",
                restaurantId, ex.Message);
            throw;
        }
    }

    private async Task<Restaurant> GetRestaurantAsync(Guid id)
    {
        // Shared by the logo and background saves; throws with code 0008 so callers never receive
        // null.
        var restaurantDbo = await _repo.GetRestaurantAsync(id, true);
        if (restaurantDbo is null)
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        return restaurantDbo;
    }
}
