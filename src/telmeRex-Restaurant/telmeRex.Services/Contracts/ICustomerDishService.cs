/*
 * Customer-facing read-only contract that returns dishes as a paged list filtered by
 * CustomerDishPageFilter.
 */
using telmeRex.Models.Dish.Customer;
using telmeRex.PostgreSQL.Restaurant.Helpers;

namespace telmeRex.Services.Contracts
{
    public interface ICustomerDishService
    {
        Task<PagedList<CustomerDishDto>> GetDishesAsync(CustomerDishPageFilter filter);
    }
}
