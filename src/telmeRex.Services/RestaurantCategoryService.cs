/*
 * Handles menu categories for restaurant managers: listing, creating, reading, updating and
 * deleting them. Each method first loads the menu or category and rejects a missing one. Delete
 * returns false in that case, while the others throw a not-found exception. It then asks the
 * restaurant repository whether the current user from the user accessor manages the owning
 * restaurant, throwing access denied if not. Only then does it call the category repository,
 * converting entities to DTOs where a single category is returned.
 */
using telmeRex.Models.Category.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.Services.Contracts;
using telmeRex.Services.Extensions;
using telmeRex.Utils;

namespace telmeRex.Services
{
	public class RestaurantCategoryService : IRestaurantCategoryService
	{
		private readonly IUnitOfWork _unitOfWork;
		private readonly ICategoryRepository _repo;
		private readonly IMenuRepository _menuRepo;
		private readonly IRestaurantRepository _restaurantRepo;
		private readonly IUserAccessor _userAccessor;

		public RestaurantCategoryService(IUnitOfWork unitOfWork, ICategoryRepository repo, IMenuRepository menuRepo, IRestaurantRepository restaurantRepo, IUserAccessor userAccessor)
		{
			_unitOfWork = unitOfWork;
			_repo = repo;
			_menuRepo = menuRepo;
			_restaurantRepo = restaurantRepo;
			_userAccessor = userAccessor;
		}

		public async Task<PagedList<RestaurantCategoryDto>> GetCategoriesAsync(RestaurantCategoryPageFilter filter)
		{
			var existedMenu = await _menuRepo.GetMenuAsync(filter.MenuId, asNoTracking: false);
			
			if (existedMenu == null)
			{
				throw new ResultNullParameterException("Menu not found", "0010");
			}

			if (!await _restaurantRepo.IsRestaurantManagerAsync(existedMenu.RestaurantId, _userAccessor.GetUserGuid()))
			{
				throw new AccessDeniedException("Access denied", "0002");
			}

			// Paging, count and search go straight to the repository, so only categories of the
			// menu checked above are listed.
			return await _repo.GetCategoriesAsync(filter.Page, filter.Count, filter.MenuId, filter.Search);
		}

		public async Task<RestaurantCategoryDto> CreateCategoryAsync(RestaurantCategoryCreateModel model)
		{
			var existedMenu = await _menuRepo.GetMenuAsync(model.MenuId, asNoTracking: false);

			if (existedMenu == null)
			{
				throw new ResultNullParameterException("Menu not found", "0010");
			}

			if (!await _restaurantRepo.IsRestaurantManagerAsync(existedMenu.RestaurantId, _userAccessor.GetUserGuid()))
			{
				throw new AccessDeniedException("Access denied", "0002");
			}

			// The create model, including its MenuId, is passed unchanged to the repository after
			// the checks above.
			var result = await _repo.CreateCategoryAsync(model);
			
			return result.ConvertToCategoryDto();
		}

		public async Task<RestaurantCategoryDto> GetCategoryAsync(Guid id)
		{
			var category = await _repo.GetCategoryAsync(id, asNoTracking: false);

			// A category whose menu is marked deleted is reported with the same not-found code
			// 0011 as a missing category.
			if (category == null || category.Menu.IsDeleted == true)
			{
				throw new ResultNullParameterException("Category not found", "0011");
			}

			if (!await _restaurantRepo.IsRestaurantManagerAsync(category.Menu.RestaurantId, _userAccessor.GetUserGuid()))
			{
				throw new AccessDeniedException("Access denied", "0002");
			}

			return category.ConvertToCategoryDto();
		}

		public async Task<RestaurantCategoryDto> UpdateCategoryAsync(Guid id, RestaurantCategoryUpdateModel model)
		{
			// The category is loaded untracked and passed with the model to the repository's
			// update.
			var existedCategory = await _repo.GetCategoryAsync(id, asNoTracking: true);

			if (existedCategory == null)
			{
				throw new ResultNullParameterException("Category not found", "0011");
			}

			// Here a deleted menu yields the menu code 0010 rather than the category code 0011
			// used when reading.
			if(existedCategory.Menu.IsDeleted)
			{
				throw new ResultNullParameterException("Menu not found", "0010");
			}

			if (!await _restaurantRepo.IsRestaurantManagerAsync(existedCategory.Menu.RestaurantId, _userAccessor.GetUserGuid()))
			{
				throw new AccessDeniedException("Access denied", "0002");
			}

			var result = await _repo.UpdateCategoryAsync(existedCategory, model);
			
			return result.ConvertToCategoryDto();
		}

		public async Task<bool> DeleteCategoryAsync(Guid id)
		{
			var category = await _repo.GetCategoryAsync(id, asNoTracking: true);

			// A missing category gives false instead of an exception, and the menu's deleted flag
			// is not checked before deletion.
			if (category == null)
			{
				return false;
			}
			if (!await _restaurantRepo.IsRestaurantManagerAsync(category.Menu.RestaurantId, _userAccessor.GetUserGuid()))
			{
				throw new AccessDeniedException("Access denied", "0002");
			}

			return await _repo.DeleteCategoryAsync(category);
		}
	}
}
