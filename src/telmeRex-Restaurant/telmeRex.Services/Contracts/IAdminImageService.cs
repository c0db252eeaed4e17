/*
 * Admin contract for saving a restaurant's logo, background and other images by restaurant id.
 * Only the general image save returns a string.
 */
using telmeRex.Models.Restaurant.Admin;

namespace telmeRex.Services.Contracts;

public interface IAdminImageService
{
    Task SaveRestaurantLogoAsync(Guid id, AdminRestaurantLogoModel model);
    Task SaveRestaurantBackgroundAsync(Guid id, AdminRestaurantBackgroundModel model);
    Task<string> SaveRestaurantImageAsync(Guid id, AdminRestaurantImageModel model);
}
