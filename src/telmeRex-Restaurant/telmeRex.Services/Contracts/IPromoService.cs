using telmeRex.Models.Promo;
using telmeRex.Models.Promo.Restaurant;

namespace telmeRex.Services.Contracts;

/// <summary>
/// Сервис по работе с промоакциями.
/// </summary>
public interface IPromoService
{
    /// <summary>
    /// Получить пересечения промоакций.
    /// </summary>
    Task<List<RestaurantPromoDto>> GetPromosIntersectionsAsync(CheckIntersectionsModel model);
}
