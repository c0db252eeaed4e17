/*
 * Reads and writes a customer's delivery addresses through the restaurant EF Core context. Listing
 * uses no tracking and projects straight into DTOs ordered by city, then street. Create, update
 * and delete each save at once. Fill copies the four address fields for both create and update, so
 * CustomerId is set only on create.
 */
using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Order.Customer.CustomerDeliveryAddress;
using telmeRex.PostgreSQL.Restaurant.Contracts;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant.Repositories;

public class CustomerAddressRepository(RestaurantDbContext context) : ICustomerAddressRepository
{
    private readonly RestaurantDbContext _context = context;

    public Task<CustomerDeliveryAddressIdentifiedDto[]> SelectDeliveryAddressAsync(Guid customerId)
    {
        return _context.CustomerDeliveryAddresses.AsNoTracking()
            .Where(x => x.CustomerId == customerId)
            .OrderBy(x => x.City).ThenBy(x => x.Street)
            .Select(x => new CustomerDeliveryAddressIdentifiedDto
            {
                Id = x.Id, City = x.City, Street = x.Street, House = x.House, Flat = x.Flat
            })
            .ToArrayAsync();
    }

    public Task<bool> IsAddressExistAsync(Guid customerId, string city, string street, string house, string flat, Guid? exceptId = null)
    {
        // Matches the exact city, street, house and flat of one customer. When editing, pass
        // exceptId so the address being changed does not count as its own duplicate. With null,
        // x.Id != exceptId holds for every row and nothing is excluded.
        return _context.CustomerDeliveryAddresses.AnyAsync(x =>
            x.CustomerId == customerId && x.City == city && x.Street == street && x.House == house && x.Flat == flat && x.Id != exceptId);
    }

    public async Task<Guid> CreateDeliveryAddressAsync(Guid customerId, CustomerDeliveryAddressDto model)
    {
        var address = new CustomerDeliveryAddress { CustomerId = customerId };
        Fill(address, model);
        _context.CustomerDeliveryAddresses.Add(address);
        await _context.SaveChangesAsync();
        return address.Id;
    }

    /// <summary>
    /// Loads without tracking unless asked. Pass isTracking true when the result goes to
    /// UpdateDeliveryAddressAsync: that method only sets properties and saves, and the context
    /// saves nothing for an entity it does not track.
    /// </summary>
    public Task<CustomerDeliveryAddress> FindDeliveryAddressAsync(Guid id, bool isTracking = false)
    {
        var query = _context.CustomerDeliveryAddresses.AsQueryable();
        return (isTracking ? query : query.AsNoTracking()).FirstOrDefaultAsync(x => x.Id == id);
    }

    public async Task UpdateDeliveryAddressAsync(CustomerDeliveryAddress address, CustomerDeliveryAddressDto model)
    {
        Fill(address, model);
        await _context.SaveChangesAsync();
    }

    public async Task DeleteDeliveryAddressAsync(CustomerDeliveryAddress address)
    {
        _context.CustomerDeliveryAddresses.Remove(address);
        await _context.SaveChangesAsync();
    }

    private static void Fill(CustomerDeliveryAddress address, CustomerDeliveryAddressDto model)
    {
        address.City = model.City;
        address.Street = model.Street;
        address.House = model.House;
        address.Flat = model.Flat;
    }
}
