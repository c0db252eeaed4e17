/*
 * Restaurant-side order contract. It moves an order to accepted, assembled or cancelled, each
 * returning RestaurantOrderDto. Its position editing has the same signatures as the customer order
 * contract.
 */
using telmeRex.Models.Order.Common;
using telmeRex.Models.Order.Restaurant;

namespace telmeRex.Services.Contracts
{
    public interface IRestaurantOrderService
    {
        Task<RestaurantOrderDto> SetOrderAssembledAsync(Guid id);
        Task<RestaurantOrderDto> CancelOrderAsync(Guid id);
        Task<RestaurantOrderDto> SetOrderAcceptedAsync(Guid id);
        Task<PositionDto> AddPositionToOrderAsync(OrderPositionAddItem item);
        Task<PositionDto> UpdatePositionAsync(Guid id, OrderPositionUpdateModel model);
        Task<bool> DeletePositionAsync(Guid id);
    }
}
