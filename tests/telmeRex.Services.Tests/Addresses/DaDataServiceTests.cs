/*
 * Tests DaDataService as resolved from a DI container with only a token configured. They cover
 * suggesting one address from free text, searching by text within a region code and by a point,
 * and the empty and partial results.
 */
using Microsoft.Extensions.DependencyInjection;
using telmeRex.Models.Address.Customer;
using telmeRex.Services.Contracts;
using telmeRex.Services.Helpers;
using Xunit;

namespace telmeRex.Services.Tests.Addresses;

public class DaDataServiceTests
{
    private static IDaDataService Compose()
    {
        var services = new ServiceCollection();
        services.Configure<DaDataSettings>(s => s.Token = "test-token");
        services.AddScoped<IDaDataService, DaDataService>();
        return services.BuildServiceProvider().GetRequiredService<IDaDataService>();
    }

    [Fact]
    public async Task SuggestsAnAddress_AndSearchesByTextAndByCoordinates()
    {
        var service = Compose();

        var suggestion = await service.SuggestAddressAsync("Москва Тверская 18");
        Assert.Equal("г Москва, ул Тверская, д 18", suggestion.value);

        var byText = (await service.SearchAddressAsync(new CustomerAddressSearchFilter { Search = "Тверская 12", KladrId = "7800000000000" })).ToList();
        var found = Assert.Single(byText);
        Assert.Equal(("г Санкт-Петербург, ул Тверская, д 12", 59.94682, 30.38611, "RU-SPE", "7800000000000"),
            (found.Address, found.Latitude, found.Longitude, found.RegionIsoCode, found.KladrId));

        // The expected addresses are on Тверская in Moscow, near the point, although the text says
        // Невский, so here the point decides the result.
        var byPoint = await service.SearchAddressAsync(new CustomerAddressSearchFilter { Lat = 55.7571, Lng = 37.6137, Search = "Невский" });
        Assert.Equal(new[] { "г Москва, ул Тверская, д 1", "г Москва, ул Тверская, д 3" }, byPoint.Select(a => a.Address));
    }

    [Fact]
    public async Task NoMatch_SuggestGivesNull_AndSearchLeavesOutAddressesWithoutCoordinates()
    {
        var service = Compose();

        // An unmatched query gives null rather than throwing.
        Assert.Null(await service.SuggestAddressAsync("Владивосток"));

        // Twenty are asked for but six come back. As the test name states, matches that lack
        // coordinates, such as the one on Строителей, are dropped.
        var found = await service.SearchAddressAsync(new CustomerAddressSearchFilter { Search = "Москва ул", KladrId = "7700000000000" }, 20);
        Assert.Equal(6, found.Count());
        Assert.DoesNotContain(found, a => a.Address.Contains("Строителей"));
    }
}
