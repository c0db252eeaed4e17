/*
 * Customer contract for the order lifecycle: listing, reading, creating, updating, cancelling,
 * marking delivered, rating and deleting orders. Payment details come either for an existing order
 * plus a model, or from a draft order by id. Orders can be joined by group id. Positions are
 * added, updated and removed one at a time, using the Order.Common types that the restaurant-side
 * order contract also uses.
 */
using telmeRex.Models.Order.Common;
using telmeRex.Models.Order.Customer;
using telmeRex.PostgreSQL.Restaurant.Helpers;

namespace telmeRex.Services.Contracts
{
    public interface ICustomerOrderService
    {
        Task<PagedList<CustomerOrderDto>> GetOrdersAsync(CustomerOrdersPageFilter filter);
        Task<CustomerOrderDto> GetOrderAsync(Guid id);
        Task<CustomerOrderDto> CreateOrderAsync(CustomerOrderCreateModel model);
        Task<CustomerOrderDto> UpdateOrderAsync(Guid id, CustomerOrderUpdateModel model);
        Task<CustomerOrderBaseDto> CancelOrderAsync(Guid id);
        Task<CustomerOrderBaseDto> SetOrderDeliveredAsync(Guid id);
        Task<CustomerOrderPaymentDetails> GetOrderPaymentDetailsAsync(Guid id, CustomerOrderPaymentDetailsModel model);
        Task<CustomerOrderPaymentDetails> CreateOrderFromDraftAsync(Guid id);
        Task<CustomerOrderDto> JoinToOrderAsync(Guid groupId, CustomerOrderJoinModel model);
        Task<PositionDto> AddPositionToOrderAsync(OrderPositionAddItem item);
        Task<PositionDto> UpdatePositionAsync(Guid id, OrderPositionUpdateModel model);
        Task<bool> DeletePositionAsync(Guid id);
        Task<CustomerOrderBaseDto> CreateOrderRatingAsync(Guid orderId, CustomerOrderRatingCreateModel model);
        Task<bool> DeleteOrderAsync(Guid id);
    }
}
