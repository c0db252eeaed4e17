/*
 * Contract that saves a dish image for a dish id, returning a string, and deletes an image by id.
 */
using telmeRex.Models.Dish.Restaurant;

namespace telmeRex.Services.Contracts;

public interface IRestaurantImageService
{
    Task<string> SaveDishImageAsync(Guid dishId, RestaurantDishImageModel model);
    Task<bool> DeleteDishImageAsync(Guid id);
}
