/*
 * Stores one customer's delivery address, split into city, street, house and flat strings.
 */
namespace telmeRex.PostgreSQL.Restaurant.Models;

public class CustomerDeliveryAddress
{
    public Guid Id { get; set; }
    public Guid CustomerId { get; set; }
    public string City { get; set; }
    public string Street { get; set; }
    public string House { get; set; }
    public string Flat { get; set; }
}
