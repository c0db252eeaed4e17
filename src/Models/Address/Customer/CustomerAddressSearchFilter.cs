/*
 * Filters an address search by optional coordinates, free text or KLADR id.
 */
namespace telmeRex.Models.Address.Customer;

public class CustomerAddressSearchFilter
{
    public double? Lat { get; set; }
    public double? Lng { get; set; }
    public string Search { get; set; }
    public string KladrId { get; set; }
}
