using telmeRex.Models.Promo;
using telmeRex.Models.Promo.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.Services.Contracts;

namespace telmeRex.Services;

public class PromoService : IPromoService
{
    private readonly IPromoRepository _promoRepository;
    private readonly IUserAccessor _userAccessor;
    
    public PromoService(IPromoRepository promoRepository, IUserAccessor userAccessor)
    {
        _promoRepository = promoRepository;
        _userAccessor = userAccessor;
    }

    /// <summary>
    /// Searching for intersections of promos by dates and by restaurants
    /// </summary>
    /// <param name="model">
    /// Model of searching dates and restaurant info
    /// </param>
    /// <returns>List of intersected promo</returns>
    public async Task<List<RestaurantPromoDto>> GetPromosIntersectionsAsync(CheckIntersectionsModel model)
    {
        var result = await _promoRepository.GetPromosAsync(new RestaurantPromoFilter()
        {
            RestaurantIds = model.RestaurantIds,
            From = model.From,
            To = model.To,
            UserId = !_userAccessor.IsInRole("A") ? _userAccessor.GetUserGuid() : null,
            UsePagination = false,
            IsActual = true
        });
        
        return result.Items.ToList();
    }
}
