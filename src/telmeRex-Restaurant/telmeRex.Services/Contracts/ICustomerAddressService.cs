/*
 * Customer contract for stored delivery addresses. Listing returns entries with their ids,
 * creation returns the new id, and update and delete take that id.
 */
using telmeRex.Models.Order.Customer.CustomerDeliveryAddress;

namespace telmeRex.Services.Contracts
{
    public interface ICustomerAddressService
    {
        Task<CustomerDeliveryAddressIdentifiedDto[]> SelectAddressAsync();
        Task<Guid> CreateDeliveryAddressAsync(CustomerDeliveryAddressDto deliveryAddress);
        Task UpdateDeliveryAddressAsync(Guid id, CustomerDeliveryAddressDto newDeliveryAddress);
        Task DeleteDeliveryAddressesAsync(Guid id);
    }
}
