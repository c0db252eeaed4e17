/*
 * Contract for a customer's delivery addresses: list them, check for a duplicate before saving,
 * create, load by id, update and delete. Update and delete take the entity itself, as
 * FindDeliveryAddressAsync returns it.
 */
using telmeRex.Models.Order.Customer.CustomerDeliveryAddress;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Contracts;

public interface ICustomerAddressRepository
{
    Task<CustomerDeliveryAddressIdentifiedDto[]> SelectDeliveryAddressAsync(Guid customerId);
    Task<bool> IsAddressExistAsync(Guid customerId, string city, string street, string house, string flat, Guid? exceptId = null);
    Task<Guid> CreateDeliveryAddressAsync(Guid customerId, CustomerDeliveryAddressDto model);
    Task<CustomerDeliveryAddress> FindDeliveryAddressAsync(Guid id, bool isTracking = false);
    Task UpdateDeliveryAddressAsync(CustomerDeliveryAddress address, CustomerDeliveryAddressDto model);
    Task DeleteDeliveryAddressAsync(CustomerDeliveryAddress address);
}
