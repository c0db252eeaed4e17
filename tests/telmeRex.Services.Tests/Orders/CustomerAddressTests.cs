/*
 * Drives the customer delivery-address service against the shared platform database, building a
 * new service on every access so each call uses the fixture's current unit of work and signed-in
 * user. One test walks a single address through create, update, list and delete. The other checks
 * that a repeated city-and-street pair, an unknown id and another customer's address are each
 * refused with their own error code. Each test first signs in a new random user, so addresses left
 * by other tests never appear in the lists.
 */
using Microsoft.Extensions.Logging.Abstractions;
using telmeRex.Models.Order.Customer.CustomerDeliveryAddress;
using telmeRex.PostgreSQL.Restaurant.Repositories;
using telmeRex.Services.Tests.Platform;
using telmeRex.Utils;
using Xunit;

namespace telmeRex.Services.Tests.Orders;

public class CustomerAddressTests(PlatformFixture platform) : IClassFixture<PlatformFixture>
{
    private CustomerAddressService Service => new(NullLogger<CustomerAddressService>.Instance, platform.UnitOfWork,
        new CustomerAddressRepository(platform.Context), platform.UserAccessor);

    [Fact]
    public async Task Customer_lists_creates_updates_and_deletes_delivery_addresses()
    {
        platform.SignIn(Guid.NewGuid(), Guid.NewGuid());
        // Only the house number changes in the update, so the single listed address must keep the
        // same id and carry house "2".
        var id = await Service.CreateDeliveryAddressAsync(new CustomerDeliveryAddressDto { City = "Moscow", Street = "Arbat", House = "1" });
        await Service.UpdateDeliveryAddressAsync(id, new CustomerDeliveryAddressDto { City = "Moscow", Street = "Arbat", House = "2" });

        var address = Assert.Single(await Service.SelectAddressAsync());
        Assert.Equal((id, "2"), (address.Id, address.House));

        await Service.DeleteDeliveryAddressesAsync(id);
        Assert.Empty(await Service.SelectAddressAsync());
    }

    [Fact]
    public async Task Address_checks_refuse_duplicates_missing_and_foreign_addresses()
    {
        platform.SignIn(Guid.NewGuid(), Guid.NewGuid());
        // Kazan/Baumana without a house is the pair that is repeated below, yet the same street
        // with house 5 is still accepted.
        var first = await Service.CreateDeliveryAddressAsync(new CustomerDeliveryAddressDto { City = "Kazan", Street = "Baumana" });
        var second = await Service.CreateDeliveryAddressAsync(new CustomerDeliveryAddressDto { City = "Kazan", Street = "Pushkina" });
        await Service.CreateDeliveryAddressAsync(new CustomerDeliveryAddressDto { City = "Kazan", Street = "Baumana", House = "5" });

        Assert.Equal("0147", (await Assert.ThrowsAsync<ValidationParameterException>(() =>
            Service.CreateDeliveryAddressAsync(new CustomerDeliveryAddressDto { City = "Kazan", Street = "Baumana" }))).Code);
        // Moving the second address onto the first one's city and street is refused with the same
        // code as creating that pair again.
        Assert.Equal("0147", (await Assert.ThrowsAsync<ValidationParameterException>(() =>
            Service.UpdateDeliveryAddressAsync(second, new CustomerDeliveryAddressDto { City = "Kazan", Street = "Baumana" }))).Code);
        Assert.Equal("0023", (await Assert.ThrowsAsync<ResultNullParameterException>(() => Service.DeleteDeliveryAddressesAsync(Guid.NewGuid()))).Code);

        // Switching to another random user makes the first address foreign, so deleting it gives
        // an access error rather than the not-found code.
        platform.SignIn(Guid.NewGuid(), Guid.NewGuid());
        Assert.Equal("0002", (await Assert.ThrowsAsync<AccessDeniedException>(() => Service.DeleteDeliveryAddressesAsync(first))).Code);
    }
}
