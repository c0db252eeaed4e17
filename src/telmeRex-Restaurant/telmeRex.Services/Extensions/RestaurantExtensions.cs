/*
 * Maps a restaurant entity to two admin DTOs. The full AdminRestaurantDto also carries the nested
 * brand and image values built from a base url. The smaller AdminRestaurantCreateDto is the type
 * that CreateRestaurantAsync returns.
 */
using telmeRex.Models.Restaurant.Admin;
using telmeRex.PostgreSQL.Restaurant.Helpers;

namespace telmeRex.Services.Extensions
{
    /// <summary>
    /// Расширения для работы с моделью ресторана.
    /// </summary>
    public static class RestaurantExtensions
    {
        /// <summary>
        /// Преобразует модель у модель администратора ресторана.
        /// </summary>
        /// <param name="restaurant">Ресторан.</param>
        /// <param name="url">Url сервиса картинок</param>
        /// <returns></returns>
        public static AdminRestaurantDto ConvertToRestaurantDto(this PostgreSQL.Restaurant.Models.Restaurant restaurant,
            string url)
        {
            // restaurant.Brand is dereferenced directly, so a null Brand throws
            // NullReferenceException. Logo and Background are not copied as they are: each stored
            // value is passed with url to ImageHelper, and its result is used. All other fields,
            // including Settings and Kitchens, are copied unchanged. The output sets IsActive but
            // has no IsDeleted, so deleted state is not part of this DTO.
            return new AdminRestaurantDto()
            {
                Id = restaurant.Id,
                Brand = new telmeRex.Models.Restaurant.Common.CommonRestaurantBrandDto()
                {
                    Id = restaurant.Brand.Id,
                    Title = restaurant.Brand.Title
                },
                Title = restaurant.Title,
                Logo = ImageHelper.GetRestaurantLogoUrl(url, restaurant.Logo),
                Background = ImageHelper.GetRestaurantBackgroundUrl(url, restaurant.Background),
                Address = restaurant.Address,
                HasDelivery = restaurant.HasDelivery,
                HasTakeAway = restaurant.HasTakeAway,
                HasDiscount = restaurant.HasDiscount,
                HasGift = restaurant.HasGift,
                Kitchens = restaurant.Kitchens,
                IsActive = restaurant.IsActive,
                Settings = restaurant.Settings,
                CreatedAt = restaurant.CreatedAt,
                UpdatedAt = restaurant.UpdatedAt
            };
        }
    
        /// <summary>
        /// Преобразует модель у модель администратора ресторана.
        /// </summary>
        /// <param name="restaurant">Ресторан.</param>
        /// <returns></returns>
        public static AdminRestaurantCreateDto ConvertToRestaurantCreateDto(this PostgreSQL.Restaurant.Models.Restaurant restaurant)
        {
            // Carries only BrandId rather than a nested brand, so unlike ConvertToRestaurantDto it
            // needs no loaded Brand and no url. Logo, background, Kitchens, Settings and every
            // flag except HasDelivery and IsActive are not set here. A caller needing them must
            // use ConvertToRestaurantDto.
            return new AdminRestaurantCreateDto()
            {
                Id = restaurant.Id,
                BrandId = restaurant.BrandId,
                Title = restaurant.Title,
                Address = restaurant.Address,
                HasDelivery = restaurant.HasDelivery,
                IsActive = restaurant.IsActive,
                CreatedAt = restaurant.CreatedAt,
                UpdatedAt = restaurant.UpdatedAt
            };
        }
    }
}
