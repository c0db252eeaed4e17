/*
 * Looks up addresses through the DaData suggestion client, either by free text or by coordinates.
 * One client is built from the configured token in the constructor and shared by both methods.
 * SuggestAddressAsync keeps only the best match. SearchAddressAsync maps each match that has
 * coordinates into an AddressItem.
 */
using Dadata;
using Dadata.Model;
using Microsoft.Extensions.Options;
using telmeRex.Models.Address.Customer;
using telmeRex.Services.Contracts;
using telmeRex.Services.Helpers;
using System.Globalization;

namespace telmeRex.Services
{
    public class DaDataService : IDaDataService
    {
        private readonly SuggestClientAsync _daDataClient;

        public DaDataService(IOptions<DaDataSettings> config)
        {
            _daDataClient = new SuggestClientAsync(config.Value.Token);
        }

        public async Task<Suggestion<Address?>?> SuggestAddressAsync(string address)
        {
            // Up to five suggestions are requested, but only the first is returned, or null when
            // the list is empty.
            var response = await _daDataClient.SuggestAddress(address, 5);

            return response.suggestions.Any() ? response.suggestions.First() : null;
        }

        public async Task<IEnumerable<AddressItem>> SearchAddressAsync(CustomerAddressSearchFilter filter, int count)
        {
            SuggestResponse<Address> suggestResponse;

            // Coordinates take priority over search text. Reverse geocoding with radius 100 is
            // used only when both are present. Otherwise the text search is boosted toward the
            // filter's KLADR id.
            if (filter.Lat.HasValue && filter.Lng.HasValue)
            {
                suggestResponse = await _daDataClient.Geolocate(filter.Lat.Value, filter.Lng.Value, 100, count);
            }
            else
            {
                var request = new SuggestAddressRequest(filter.Search, count);

                request.locations_boost = new[] {
                    new Address() {kladr_id = filter.KladrId },
                };

                suggestResponse = await _daDataClient.SuggestAddress(request);
            }

            // Suggestions lacking latitude or longitude are dropped before parsing. Invariant
            // culture parses dot decimals on any server locale. The returned query is deferred and
            // runs when enumerated.
            return suggestResponse.suggestions
                .Where(x => !string.IsNullOrWhiteSpace(x.data.geo_lat) && !string.IsNullOrWhiteSpace(x.data.geo_lon))
                .Select(x =>
                {
                    return new AddressItem()
                    {
                        Address = x.value,
                        Latitude = double.Parse(x.data.geo_lat, CultureInfo.InvariantCulture),
                        Longitude = double.Parse(x.data.geo_lon, CultureInfo.InvariantCulture),
                        RegionIsoCode = x.data.region_iso_code,
                        KladrId = x.data.kladr_id
                    };
                });
        }
    }
}
