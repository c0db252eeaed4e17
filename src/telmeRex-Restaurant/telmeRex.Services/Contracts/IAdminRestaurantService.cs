/*
 * Admin contract for restaurants: paged listing, single lookup, creation, deletion and settings
 * changes, plus allowed-restaurant links and schedules. Creation returns the narrower
 * AdminRestaurantCreateDto, while lookups and settings changes return AdminRestaurantDto. Settings
 * can be changed for one restaurant by id, or for several at once through
 * AdminRestaurantsSettingsModel.
 */
using telmeRex.Models.AllowedRestaurant.Admin;
using telmeRex.Models.Restaurant.Admin;
using telmeRex.Models.Schedule.Admin;
using telmeRex.PostgreSQL.Restaurant.Helpers;

namespace telmeRex.Services.Contracts
{
    public interface IAdminRestaurantService
    {
        Task<PagedList<AdminRestaurantDto>> GetRestaurantsAsync(AdminRestaurantPageFilter filter);
        Task<AdminRestaurantDto> GetRestaurantAsync(Guid id);
        Task<AdminRestaurantCreateDto> CreateRestaurantAsync(AdminRestaurantCreateModel model);
        Task<bool> DeleteRestaurantAsync(Guid id);
        Task<AdminRestaurantDto> ChangeSettingsRestaurantAsync(Guid id, AdminRestaurantSettingsModel model);
        Task CreateAllowedRestaurantsAsync(AdminAllowedRestaurantCreateModel model);
        /// <summary>
        /// Takes the same model type as CreateAllowedRestaurantsAsync.
        /// </summary>
        Task DeleteAllowedRestaurantsAsync(AdminAllowedRestaurantCreateModel model);
        Task<IEnumerable<AdminRestaurantDto>> ChangeSettingsRestaurantsAsync(AdminRestaurantsSettingsModel model);
        Task<AdminRestaurantScheduleDto> CreateRestaurantScheduleAsync(Guid restaurantId, AdminRestaurantScheduleModel model);
        Task<bool> DeleteRestaurantScheduleAsync(Guid id);
    }
}
