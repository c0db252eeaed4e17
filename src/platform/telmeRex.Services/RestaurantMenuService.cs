/*
 * Manages restaurant menus for the signed-in manager: listing, reading, creating, updating,
 * deleting and importing them from a CSV upload. Each public method first confirms that the
 * restaurant exists or the menu is found. It then asks the restaurant repository whether the
 * current user manages that restaurant, and only after that calls the menu repository. Updates and
 * deletes are refused once a menu's DateFrom has passed in UTC, so a menu can change only before
 * it starts. Results are mapped to RestaurantMenuDto through ConvertToMenuDto.
 */
using telmeRex.Models.Menu.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Helpers;
using telmeRex.Services.Contracts;
using telmeRex.Services.Extensions;
using telmeRex.Utils;

namespace telmeRex.Services;

public class RestaurantMenuService : IRestaurantMenuService
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly IMenuRepository _repo;
    private readonly IRestaurantRepository _restaurantRepo;
    private readonly IUserAccessor _userAccessor;
    private readonly IMenuFileParserService _parserService;

    public RestaurantMenuService(IUnitOfWork unitOfWork, IMenuRepository repo, IRestaurantRepository restaurantRepo, IUserAccessor userAccessor, IMenuFileParserService parserService)
    {
        _unitOfWork = unitOfWork;
        _repo = repo;
        _restaurantRepo = restaurantRepo;
        _userAccessor = userAccessor;
        _parserService = parserService;
    }

    public async Task<PagedList<RestaurantMenuDto>> GetMenusAsync(RestaurantMenuPageFilter filter)
    {
        if (!await _restaurantRepo.IsRestaurantExistAsync(filter.RestaurantId))
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        if (!await _restaurantRepo.IsRestaurantManagerAsync(filter.RestaurantId, _userAccessor.GetUserGuid()))
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        return await _repo.GetMenusAsync(filter);
    }

    public async Task<RestaurantMenuDto> CreateMenuAsync(RestaurantMenuCreateModel model)
    {
        // The looked-up DTO serves both as the existence check and as the restaurant data passed
        // to ConvertToMenuDto below.
        var restaurantDto = await _restaurantRepo.FindRestaurantDtoAsync(model.RestaurantId);

        if (restaurantDto == null)
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        if (!await _restaurantRepo.IsRestaurantManagerAsync(model.RestaurantId, _userAccessor.GetUserGuid()))
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        return (await _repo.CreateMenuAsync(model)).ConvertToMenuDto(restaurantDto);
    }

    public async Task<RestaurantMenuDto> GetMenuAsync(Guid id)
    {
        var menu = await _repo.GetMenuAsync(id);

        // A menu whose restaurant carries the IsDeleted flag is reported as not found, with the
        // same code as a missing menu.
        if (menu == null || menu.Restaurant.IsDeleted)
        {
            throw new ResultNullParameterException("Menu not found", "0010");
        }

        if (!await _restaurantRepo.IsRestaurantManagerAsync(menu.RestaurantId, _userAccessor.GetUserGuid()))
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        return menu.ConvertToMenuDto();
    }

    public async Task<RestaurantMenuDto> UpdateMenuAsync(Guid id, RestaurantMenuUpdateModel model)
    {
        var existedMenu = await _repo.GetMenuAsync(id, true);

        if (existedMenu == null)
        {
            throw new ResultNullParameterException("Menu not found", "0010");
        }
        
        // Unlike GetMenuAsync, a deleted restaurant here yields the restaurant-not-found code 0008
        // rather than 0010.
        if (existedMenu.Restaurant.IsDeleted)
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        if (!await _restaurantRepo.IsRestaurantManagerAsync(existedMenu.RestaurantId, _userAccessor.GetUserGuid()))
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        // The check compares against UTC now. A menu with DateFrom yesterday is already active and
        // rejected with 0066, while one dated tomorrow can still be edited.
        if (existedMenu.DateFrom < DateTime.UtcNow)
        {
            throw new ValidationParameterException("Menu already activated", "0066");
        }

        return (await _repo.UpdateMenuAsync(existedMenu, model)).ConvertToMenuDto();
    }

    public async Task<bool> DeleteMenuAsync(Guid id)
    {
        var menu = await _repo.GetMenuAsync(id, true);

        // A missing menu yields false rather than an exception, so callers can tell "nothing to
        // delete" from a refusal.
        if (menu == null)
        {
            return false;
        }

        if (!await _restaurantRepo.IsRestaurantManagerAsync(menu.RestaurantId, _userAccessor.GetUserGuid()))
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        if (menu.DateFrom < DateTime.UtcNow)
        {
            throw new ValidationParameterException("Menu already activated", "0066");
        }

        return await _repo.DeleteMenuAsync(menu);
    }

    public async Task<RestaurantMenuDto> ImportMenuAsync(RestaurantMenuImport model)
    {
        // The CSV is parsed before the restaurant and access checks. items.First() throws
        // InvalidOperationException if parsing yields no items, and only the first item's DateFrom
        // is compared with the current UTC time.
        var items = _parserService.ParseFile(model.Csv.OpenReadStream());

        if (items.First().DateFrom < DateTime.UtcNow)
        {
            throw new ValidationParameterException("DateFrom must be greater then current date", "0080");
        }

        var restaurantDto = await _restaurantRepo.FindRestaurantDtoAsync(model.RestaurantId);

        if (restaurantDto == null)
        {
            throw new ResultNullParameterException("Restaurant not found", "0008");
        }

        if (!await _restaurantRepo.IsRestaurantManagerAsync(model.RestaurantId, _userAccessor.GetUserGuid()))
        {
            throw new AccessDeniedException("Access denied", "0002");
        }

        // The restaurant DTO fetched above is reused to build the returned menu DTO.
        return (await _repo.ImportMenuAsync(items, model.RestaurantId)).ConvertToMenuDto(restaurantDto);
    }
}
