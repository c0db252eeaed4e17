/*
 * Customer-facing category listing. It resolves the restaurant, then that restaurant's active
 * menu, and passes the filter, the menu id and the restaurant's time zone to the category
 * repository, which returns the paged list.
 */
using telmeRex.Models.Category.Customer;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.Services.Contracts;
using telmeRex.Utils;

namespace telmeRex.Services;

public class CustomerCategoryService(
    IUnitOfWork unitOfWork,
    ICategoryRepository repo,
    IRestaurantRepository restaurantRepo,
    IMenuRepository menuRepo) : ICustomerCategoryService
{
    private readonly IUnitOfWork _unitOfWork = unitOfWork;
    private readonly ICategoryRepository _repo = repo;
    private readonly IRestaurantRepository _restaurantRepo = restaurantRepo;
    private readonly IMenuRepository _menuRepo = menuRepo;

    public async Task<PagedList<CustomerCategoryDto>> GetCategoriesAsync(CustomerCategoryPageFilter filter)
    {
        // FindRestaurantDtoAsync is used instead of an existence check because the restaurant's
        // TimeZone is needed later for the category query.
        var restaurant = await _restaurantRepo.FindRestaurantDtoAsync(filter.RestaurantId);
        if (restaurant is null)
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        var menuId = await _menuRepo.GetActiveMenuIdAsync(filter.RestaurantId);
        // Guid.Empty from GetActiveMenuIdAsync is treated as no active menu and stops the request
        // before categories are read.
        if (menuId == Guid.Empty)
        {
            throw new ResultNullParameterException("Menu not found", "0010");
        }

        return await _repo.GetCategoriesAsync(filter, menuId, restaurant.TimeZone);
    }
}
