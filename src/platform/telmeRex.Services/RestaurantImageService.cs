/*
 * Stores and removes dish pictures in S3 storage for restaurant managers, keeping the dish
 * record's Image field in step with the stored object. Both methods load the dish, reach its
 * restaurant through the first category link, and check that the current user manages that
 * restaurant before touching storage. Saving hashes the upload to build the object name, uploads
 * it, drops the previous object and then records the new name; deleting clears the record first
 * and removes the object only if that succeeds.
 */
using Microsoft.Extensions.Logging;
using telmeRex.Models.Dish.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.Services.Contracts;
using telmeRex.Utils;
using Hasher = telmeRex.PostgreSQL.Restaurant.Helpers.Hasher;

namespace telmeRex.Services;

public class RestaurantImageService : IRestaurantImageService
{
    private readonly ILogger<RestaurantImageService> _logger;
    private readonly IDishRepository _dishRepo;
    private readonly IRestaurantRepository _restaurantRepo;
    private readonly IUserAccessor _userAccessor;
    private readonly IS3Service _s3Service;

    public RestaurantImageService(ILogger<RestaurantImageService> logger, IDishRepository dishRepo, IRestaurantRepository restaurantRepo, IUserAccessor userAccessor, IS3Service s3Service)
    {
        _logger = logger;
        _dishRepo = dishRepo;
        _restaurantRepo = restaurantRepo;
        _userAccessor = userAccessor;
        _s3Service = s3Service;
    }

    public async Task<string> SaveDishImageAsync(Guid dishId, RestaurantDishImageModel model)
    {
        var dish = await _dishRepo.GetDishAsync(dishId);

        if (dish == null)
        {
            throw new ResultNullParameterException("Dish not found", "0012");
        }

        // The restaurant is reached through the dish's first category link; First() throws
        // InvalidOperationException when the dish has none.
        if (!await _restaurantRepo.IsRestaurantManagerAsync(dish.DishCategories.First().Category.Menu.RestaurantId, _userAccessor.GetUserGuid()))
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        await using var stream = model.File.OpenReadStream();

        var hash = await Hasher.GetHashAsync(stream);

        // Hashing reads the stream to its end, so it is rewound here; without this the upload
        // would read no bytes.
        stream.Position = 0;

        var fileName = FileHelper.GetFileName(dishId, hash, model.File.FileName);

        await _s3Service.UploadFileAsync(stream, fileName);

        // When the computed name equals the stored one, the upload has overwritten that same key,
        // so deleting it would remove the file just written.
        if (!string.IsNullOrEmpty(dish.Image) && dish.Image != fileName)
        {
            await _s3Service.DeleteFileAsync(dish.Image);
        }

        try
        {
            await _dishRepo.SaveDishImageAsync(dish, fileName);

            return fileName;
        }
        catch (Exception e)
        {
            // The error is logged with the dish id and rethrown unchanged, so callers still see
            // the original exception.
            _logger.LogError(e, "Failed to save dish image (DishId = {dishId}: {message}", dishId, e.Message);

            throw;
        }
    }

    public async Task<bool> DeleteDishImageAsync(Guid id)
    {
        var dish = await _dishRepo.GetDishAsync(id);

        if (dish == null || string.IsNullOrWhiteSpace(dish.Image))
        {
            return false;
        }

        if (!await _restaurantRepo.IsRestaurantManagerAsync(dish.DishCategories.First().Category.Menu.RestaurantId, _userAccessor.GetUserGuid()))
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        var image = dish.Image;

        // The storage object is deleted only after the repository reports success, so a failed
        // record update leaves the file in place.
        var result = await _dishRepo.DeleteDishImageAsync(dish);

        if (result)
        {
            await _s3Service.DeleteFileAsync(image);
        }

        return result;
    }
}
