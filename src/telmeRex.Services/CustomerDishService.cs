/*
 * Customer-facing dish listing. It confirms the restaurant, resolves its active menu and, when the
 * filter names a category, confirms that the category exists. It then asks the dish repository for
 * a page of dishes from that menu.
 */
using telmeRex.Models.Dish.Customer;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.Services.Contracts;
using telmeRex.Utils;

namespace telmeRex.Services;

public class CustomerDishService(
    IUnitOfWork unitOfWork,
    IDishRepository repo,
    IRestaurantRepository restaurantRepo,
    ICategoryRepository categoryRepo,
    IMenuRepository menuRepo) : ICustomerDishService
{
    private readonly IUnitOfWork _unitOfWork = unitOfWork;
    private readonly IDishRepository _dishRepository = repo;
    private readonly IRestaurantRepository _restaurantRepo = restaurantRepo;
    private readonly ICategoryRepository _categoryRepo = categoryRepo;
    private readonly IMenuRepository _menuRepo = menuRepo;

    public async Task<PagedList<CustomerDishDto>> GetDishesAsync(CustomerDishPageFilter filter)
    {
        if (!await _restaurantRepo.IsRestaurantExistAsync(filter.RestaurantId))
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        // As in the category listing, Guid.Empty means the restaurant has no active menu, and the
        // request ends with a not-found exception.
        var menuId = await _menuRepo.GetActiveMenuIdAsync(filter.RestaurantId);
        if (menuId == Guid.Empty)
        {
            throw new ResultNullParameterException("Menu not found", "0010");
        }

        // The category check takes only the category id, not the menu or restaurant, and it is
        // skipped when the filter's CategoryId is null.
        if (filter.CategoryId is not null && !await _categoryRepo.IsCategoryExistAsync((Guid)filter.CategoryId))
        {
            throw new ResultNullParameterException("Category not found", "0011");
        }

        // The dish query receives the resolved active menu id together with the filter; no time
        // zone is passed here, unlike the category query.
        return await _dishRepository.GetDishesAsync(filter, menuId);
    }
}
