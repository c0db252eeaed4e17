/*
 * Address contract built on the Dadata library's Suggestion<Address> type. Search takes a filter
 * and a count that defaults to 10.
 */
using Dadata.Model;
using telmeRex.Models.Address.Customer;

namespace telmeRex.Services.Contracts;

public interface IDaDataService
{
    Task<Suggestion<Address>> SuggestAddressAsync(string address);
    Task<IEnumerable<AddressItem>> SearchAddressAsync(CustomerAddressSearchFilter filter, int count = 10);
}
