/*
 * Lists, creates, updates and deletes delivery addresses for the current customer, whose id always
 * comes from IUserAccessor rather than from the request body. Create and update reject an address
 * whose City, Street, House and Flat already exist for that customer, raising code 0147. Update
 * and delete first load the stored address and pass it through Validate, which throws for a
 * missing address or one owned by another customer before any write happens. Each failure in
 * Validate is logged with the request id from the accessor.
 */
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.Models.Order.Customer.CustomerDeliveryAddress;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.Utils;
using Microsoft.Extensions.Logging;
using telmeRex.Services.Contracts;

namespace telmeRex.Services;

public class CustomerAddressService(
    ILogger<CustomerAddressService> logger,
    IUnitOfWork unitOfWork,
    ICustomerAddressRepository customerAddressRepo,
    IUserAccessor userAccessor) : ICustomerAddressService
{
    private readonly ILogger<CustomerAddressService> _logger = logger;
    private readonly ICustomerAddressRepository _customerAddressRepo = customerAddressRepo;
    private readonly IUserAccessor _userAccessor = userAccessor;

    public async Task<CustomerDeliveryAddressIdentifiedDto[]> SelectAddressAsync()
    {
        var customerId = _userAccessor.GetUserGuid();
        return await _customerAddressRepo.SelectDeliveryAddressAsync(customerId);
    }

    public async Task<Guid> CreateDeliveryAddressAsync(CustomerDeliveryAddressDto deliveryAddress)
    {
        var customerId = _userAccessor.GetUserGuid();

        // The duplicate check is scoped to this customer, so two customers may save the same
        // address.
        var isAddressExists = await _customerAddressRepo
            .IsAddressExistAsync(customerId, deliveryAddress.City, deliveryAddress.Street, deliveryAddress.House, deliveryAddress.Flat);

        if (isAddressExists)
        {
            throw new ValidationParameterException("Address already exists", "0147");
        }

        return await _customerAddressRepo.CreateDeliveryAddressAsync(customerId, deliveryAddress);
    }

    public async Task UpdateDeliveryAddressAsync(Guid id, CustomerDeliveryAddressDto newDeliveryAddress)
    {
        var customerId = _userAccessor.GetUserGuid();

        CustomerDeliveryAddress? existDeliveryAddressDbo = await _customerAddressRepo.FindDeliveryAddressAsync(id, true);
        // Validate throws on a null record, so the null-forgiving use of existDeliveryAddressDbo
        // below is only reached with a loaded address.
        Validate(id, existDeliveryAddressDbo, customerId);

        var isAddressExists = await _customerAddressRepo
            .IsAddressExistAsync(customerId, newDeliveryAddress.City, newDeliveryAddress.Street, newDeliveryAddress.House, newDeliveryAddress.Flat, id);

        if (isAddressExists)
        {
            throw new ValidationParameterException("Address already exists", "0147");
        }

        await _customerAddressRepo.UpdateDeliveryAddressAsync(existDeliveryAddressDbo!, newDeliveryAddress);
    }

    public async Task DeleteDeliveryAddressesAsync(Guid id)
    {
        var customerId = _userAccessor.GetUserGuid();

        CustomerDeliveryAddress? deliveryAddressDbo = await _customerAddressRepo.FindDeliveryAddressAsync(id, true);
        // Deletion is allowed only after the same not-found and ownership checks used by update.
        Validate(id, deliveryAddressDbo, customerId);

        await _customerAddressRepo.DeleteDeliveryAddressAsync(deliveryAddressDbo!);
    }

    /// <summary>
    /// The null check must come before the ownership check, which reads CustomerId; not-found
    /// raises code 0023 and a foreign owner raises AccessDeniedException with code 0002.
    /// </summary>
    private void Validate(Guid id, CustomerDeliveryAddress? existDeliveryAddress, Guid customerId)
    {
        string requestId = _userAccessor.GetRequestId();

        if (existDeliveryAddress is null)
        {
            _logger.LogError("{RequestId} - Failed to change customer delivery address (id = {id}): Address not found", requestId, id);
            throw new ResultNullParameterException("Address not found", "0023");
        }

        if (existDeliveryAddress.CustomerId != customerId)
        {
            _logger.LogError("{RequestId} - Failed to change customer delivery address (id = {id}): Access denied (customerId = {customerId})",
                requestId, id, customerId);
            throw new AccessDeniedException("Access denied", "0002");
        }
    }
}
