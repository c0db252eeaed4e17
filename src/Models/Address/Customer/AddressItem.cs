/*
 * Carries one address result with its coordinates, region ISO code and KLADR id.
 */
namespace telmeRex.Models.Address.Customer;

public class AddressItem
{
    public string Address { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public string RegionIsoCode { get; set; }
    public string KladrId { get; set; }
}
