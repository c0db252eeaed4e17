/*
 * A customer delivery address as city, street, house and flat, with a subclass that adds the id.
 */
namespace telmeRex.Models.Order.Customer.CustomerDeliveryAddress;

public class CustomerDeliveryAddressDto
{
    public string City { get; set; }
    public string Street { get; set; }
    public string House { get; set; }
    public string Flat { get; set; }
}

public class CustomerDeliveryAddressIdentifiedDto : CustomerDeliveryAddressDto
{
    public Guid Id { get; set; }
}
