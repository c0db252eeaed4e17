/*
 * Declares permission checks on whether a user or staff member may use a restaurant.
 */
using telmeRex.MSSQL.Models;
using telmeRex.Utils;

namespace telmeRex.Services.Contracts;

public interface ICustomerService
{
    bool CheckAllowedRestaurant(int restaurantId, string userName);
    /// <summary>
    /// productId falls back to CateringPointProductType.Any when the caller omits it.
    /// </summary>
    bool CheckAllowedCateringPointClients(int restaurantId, Staff staff, CateringPointProductType productId = CateringPointProductType.Any);
}
