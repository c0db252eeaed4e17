/*
 * Two extension overloads map a menu entity to the restaurant menu DTO and differ only in where
 * the nested restaurant summary comes from. One reads the menu's own Restaurant navigation, the
 * other reads a separately supplied common restaurant DTO. Every other field is copied straight
 * from the menu.
 */
using telmeRex.Models.Menu.Restaurant;
using telmeRex.Models.Restaurant.Common;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.Services.Extensions
{
    public static class MenuExtensions
    {
        /// <summary>
        /// Dereferences menu.Restaurant three times, so the navigation must be loaded; a null
        /// Restaurant throws NullReferenceException.
        /// </summary>
        public static RestaurantMenuDto ConvertToMenuDto(this Menu menu)
        {
            return new RestaurantMenuDto
            {
                Id = menu.Id,
                Restaurant = new RestaurantRestMenuDto
                {
                    Id = menu.Restaurant.Id,
                    Title = menu.Restaurant.Title,
                    Address = menu.Restaurant.Address
                },
                Title = menu.Title,
                IsActive = menu.IsActive,
                DateFrom = menu.DateFrom,
                DateTo = menu.DateTo,
                CreatedAt = menu.CreatedAt,
                UpdatedAt = menu.UpdatedAt,
                IsDeleted = menu.IsDeleted
            };
        }

        /// <summary>
        /// menu.Restaurant is never read here, so this overload works without that navigation. The
        /// summary takes the passed DTO's id, title and address.
        /// </summary>
        public static RestaurantMenuDto ConvertToMenuDto(this Menu menu, CommonRestaurantDto restaurant)
        {
            return new RestaurantMenuDto
            {
                Id = menu.Id,
                Restaurant = new RestaurantRestMenuDto
                {
                    Id = restaurant.Id,
                    Title = restaurant.Title,
                    Address = restaurant.Address
                },
                Title = menu.Title,
                IsActive = menu.IsActive,
                DateFrom = menu.DateFrom,
                DateTo = menu.DateTo,
                CreatedAt = menu.CreatedAt,
                UpdatedAt = menu.UpdatedAt,
                IsDeleted = menu.IsDeleted
            };
        }
    }
}
