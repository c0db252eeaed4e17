/*
 * Customer contract for a paged, filtered restaurant listing and for one restaurant's details. The
 * details call also takes a filter alongside the id.
 */
using telmeRex.Models.Restaurant.Customer;
using telmeRex.PostgreSQL.Restaurant.Helpers;

namespace telmeRex.Services.Contracts
{
    public interface ICustomerRestaurantService
    {
        Task<PagedList<CustomerRestaurantDto>> GetRestaurantsAsync(CustomerRestaurantPageFilter filter);
        Task<CustomerRestaurantDetailsDto> GetRestaurantDetailsAsync(Guid id,
            CustomerRestaurantDetailsFilter filter);
    }
}
