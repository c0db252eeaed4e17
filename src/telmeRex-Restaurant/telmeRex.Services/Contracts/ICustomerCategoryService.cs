/*
 * Customer-facing read-only contract that returns categories as a paged list filtered by
 * CustomerCategoryPageFilter.
 */
using telmeRex.Models.Category.Customer;
using telmeRex.PostgreSQL.Restaurant.Helpers;

namespace telmeRex.Services.Contracts
{
    public interface ICustomerCategoryService
    {
        Task<PagedList<CustomerCategoryDto>> GetCategoriesAsync(CustomerCategoryPageFilter filter);
    }
}
