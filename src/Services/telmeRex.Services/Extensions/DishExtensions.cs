/*
 * Extension that flattens a dish entity into the restaurant dish DTO. It attaches the given menu
 * id, builds the image address from the base url, and reduces the linked categories, params and
 * additions to id arrays.
 */
using telmeRex.Models.Dish.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.Services.Extensions
{
    public static class DishExtensions
    {
        public static RestaurantDishDto ConvertToDishDto(this Dish dish, Guid menuId, string url)
        {
            // The three navigation collections are enumerated here and must be non-null.
            // Categories use CategoryId, params use their own Id, and additions use each entry's
            // DishId.
            return new RestaurantDishDto
            {
                Id = dish.Id,
                Title = dish.Title,
                Description = dish.Description,
                Price = dish.Price,
                Image = ImageHelper.GetDishImageUrl(url, dish.Image),
                IsAddition = dish.IsAddition,
                IsHidden = dish.IsHidden,
                MenuId = menuId,
                Categories = dish.DishCategories.Select(x => x.CategoryId).ToArray(),
                Params = dish.DishParams.Select(x => x.Id).ToArray(),
                Additions = dish.Additions.Select(x => x.DishId).ToArray(),
                CreatedAt = dish.CreatedAt,
                UpdatedAt = dish.UpdatedAt,
                IsDeleted = dish.IsDeleted
            };
        }
    }
}
