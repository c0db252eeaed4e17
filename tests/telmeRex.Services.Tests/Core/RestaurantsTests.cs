/*
 * Tests the restaurant listing, the lookup and dictionary methods, rating, opening hours, the
 * payment and offer filters, sort orders, and the list and city caches. Points are seeded through
 * the fixture, optionally placed a given distance north of a fixed coordinate.
 * AddUserOfPointsAsync then creates a user who can see exactly those points. Every test composes
 * its own services after seeding, and Cache_switch changes the cache settings on that composed
 * instance while it runs.
 */
using telmeRex.MSSQL.Dtos.Restaurants;
using telmeRex.MSSQL.Models;
using telmeRex.Services.Models.Filters;
using telmeRex.Utils;
using Xunit;

namespace telmeRex.Services.Tests.Core;

public class RestaurantsTests(CoreFixture fixture) : IClassFixture<CoreFixture>
{
    /// <summary>
    /// This is the reference position that distance and sort tests measure from.
    /// </summary>
    private const double Latitude = 55.75, Longitude = 37.61;

    private Task<CateringPoint> AddPointAsync(string name, double kmNorth, int daysAgo = 0, Action<CateringPoint> point = null)
    {
        // Dividing by 111.2 turns kilometres into degrees of latitude, so kmNorth 1, 5 and 10 put
        // points roughly that many kilometres away. daysAgo moves the published date back.
        return fixture.AddPointAsync(name, p =>
        {
            (p.Latitude, p.Longitude, p.PublishedDateUtc) = (Latitude + kmNorth / 111.2, Longitude, DateTime.UtcNow.AddDays(-daysAgo));
            point?.Invoke(p);
        });
    }

    private static string Names(IEnumerable<RestaurantListInfo> restaurants) => string.Join(" ", restaurants.Select(r => r.Name));

    [Fact]
    public async Task Restaurant_list()
    {
        var city = await fixture.AddAsync(new City { Name = "Kazan" });
        // City is cleared and CityId set, so the point links to the Kazan row created above.
        var alpha = await AddPointAsync("Alpha", 1, point: p => (p.City, p.CityId, p.Client) = (null, city.Id, new Client { LegalEntity = "OOO Alpha" }));
        // Beta gets product type 9, which Payment_filter shows is what makes a point appear under
        // the QR filter.
        var beta = await AddPointAsync("Beta", 10, 10, p => (p.City, p.CityId, p.Products) = (null, city.Id, [new CateringPoint_Product { ProductTypeId = 9 }]));
        var user = await fixture.AddUserOfPointsAsync([alpha, beta], client: c => (c.City, c.CityId, c.IsQRPaymentAllow) = (null, city.Id, true));
        using var core = fixture.Compose();

        var list = await core.Restaurants.GetRestaurantsListAsync(user.Name, latitude: Latitude, longitude: Longitude);
        var v3 = await core.Restaurants.GetRestaurantsListV3Async(user.Name, new RestaurantListFilter { Latitude = Latitude, Longitude = Longitude });
        var model = await core.Restaurants.GetRestaurantModelAsync(alpha.Id, user.Name);
        var details = await core.Restaurants.GetRestaurantDetailsAsync(beta.Id, user.Name);
        // Only Alpha was published within the last day. Beta was published 10 days ago, so it is
        // left out.
        var fresh = core.Restaurants.GetNewRestaurantsForUser(user.Name, DateTime.UtcNow.AddDays(-1), 1);

        Assert.Equal(2, list.Total);
        Assert.Equal(["Alpha", "Beta"], list.Items.Select(r => r.Name));
        Assert.Equal("Alpha Beta", Names(v3));
        // Alpha sits about 1 km north of the reference, so a distance between 0.9 and 1.1 is
        // expected.
        Assert.InRange(v3[0].Distance!.Value, 0.9, 1.1);
        Assert.Equal(("Alpha", true, "Beta", true), (model.Name, model.CardPayment, details.Name, details.QrPayment));
        Assert.Equal("OOO Alpha", core.Restaurants.GetRestaurantInfo(alpha.Id).LegalEntity);
        Assert.Equal("Alpha", Assert.Single(fresh).Name);
        // The city filter for product type 9 must include Kazan through Beta.
        Assert.Contains(await core.Restaurants.SelectCitiesOfRestaurantsAsync(new RestaurantCityFilter { ProductTypes = [9] }), c => c.Name == "Kazan");
    }

    [Fact]
    public async Task Dictionaries_and_rating()
    {
        var type = await fixture.AddAsync(new DicCateringPointType { Name = "Кафе" });
        var offer = await fixture.AddAsync(new DicSpecialOfferType { Id = (int)SpecialOfferType.Gift, Name = "Подарок" });
        var cuisine = await fixture.AddAsync(new Cuisine { Name = "Итальянская" });
        var point = await fixture.AddPointAsync("Trattoria", p =>
        {
            (p.TypeId, p.MinLunchPrice) = (type.Id, 350);
            p.CateringPoint_Cuisine = [new CateringPoint_Cuisine { CuisineId = cuisine.Id }];
            p.SpecialOffers = [new CateringPoint_SpecialOffer { SpecialOfferTypeId = offer.Id }];
        });
        var user = await fixture.AddUserOfPointsAsync([point]);
        using var core = fixture.Compose();

        core.Restaurants.SaveRating(user.Name, point.Id, 5);

        Assert.Contains(new KeyValuePair<int, string>(type.Id, "Кафе"), core.Restaurants.GetRestaurantsTypes().Cast<KeyValuePair<int, string>>());
        Assert.Contains(new KeyValuePair<int, string>(offer.Id, "Подарок"), core.Restaurants.GetSpecialOffersTypes().Cast<KeyValuePair<int, string>>());
        // Each cuisine icon URL is expected to be built from the test image base plus the cuisine
        // id.
        Assert.Contains(core.Restaurants.GetCuisines().Cast<CuisineModel>(), c => c.Icon == $"https://telmerex.test/images/cuisines/{cuisine.Id}.svg");
        Assert.Equal("Итальянская", Assert.Single(await core.Restaurants.GetAvailableCuisinesAsync(user.Name)).Name);
        var offers = await core.Restaurants.GetSpecialOfferFiltersAsync(user.Name);
        // The Gift offer sets Gifts, no Menu offer leaves MenuDiscount false, and BusinessLunch is
        // expected true for a point whose only lunch setting is MinLunchPrice.
        Assert.Equal((true, false, true), (offers.Gifts, offers.MenuDiscount, offers.BusinessLunch));
        Assert.Equal(5, (await core.Restaurants.GetRestaurantModelAsync(point.Id, user.Name)).Rating);
    }

    [Fact]
    public async Task Restaurant_open_past_midnight_is_open()
    {
        // Work time starts at the current local minute, rounded down.
        var from = TimeSpan.FromMinutes(Math.Floor(DateTime.Now.TimeOfDay.TotalMinutes));
        // The end time is 1439 minutes later, modulo 1440, which is the minute before the start,
        // so it falls below the start. For example, a 10:15 start gives a 10:14 end, and such a
        // point must count as open now.
        var point = await fixture.AddPointAsync("Night bar", p => (p.WorkTimeFrom, p.WorkTimeTo) = (from, TimeSpan.FromMinutes((from.TotalMinutes + 1439) % 1440)));
        var user = await fixture.AddUserOfPointsAsync([point]);
        using var core = fixture.Compose();

        Assert.True(Assert.Single(await core.Restaurants.GetRestaurantsListV3Async(user.Name, new RestaurantListFilter())).IsOpen);
    }

    [Fact]
    public void Rating_is_between_1_and_5()
    {
        using var core = fixture.Compose();

        // Ratings of 0 and 6 fall outside 1 to 5 and must throw ArgumentException before the user
        // or point is looked at.
        Assert.Throws<ArgumentException>(() => core.Restaurants.SaveRating("any", 1, 0));
        Assert.Throws<ArgumentException>(() => core.Restaurants.SaveRating("any", 1, 6));
    }

    /// <summary>
    /// The columns are the client's card and QR permissions, the QR and card filters, and the
    /// expected names. The QR point has product type 9, and the Card point has nothing extra.
    /// </summary>
    [Theory]
    [InlineData(true, true, false, false, "Card QR")]
    [InlineData(true, true, true, false, "QR")]
    [InlineData(true, true, false, true, "Card")]
    [InlineData(false, true, false, false, "QR")]
    [InlineData(false, false, false, false, "")]
    public async Task Payment_filter(bool clientCard, bool clientQr, bool qr, bool card, string expected)
    {
        var byCard = await fixture.AddPointAsync("Card");
        var byQr = await fixture.AddPointAsync("QR", p => p.Products = [new CateringPoint_Product { ProductTypeId = 9 }]);
        var user = await fixture.AddUserOfPointsAsync([byCard, byQr], client: c => (c.IsCardTelmeRexAllow, c.IsQRPaymentAllow) = (clientCard, clientQr));
        using var core = fixture.Compose();

        var list = await core.Restaurants.GetRestaurantsListV3Async(user.Name, new RestaurantListFilter { QrPayment = qr, CardPayment = card });

        Assert.Equal(expected, Names(list));
    }

    [Theory]
    [InlineData("search", "Sushi Bar")]
    [InlineData("menu discount", "Pizza Roma")]
    [InlineData("lunch", "Sushi Bar")]
    [InlineData("lunch or gifts", "Burger Hall Sushi Bar")]
    [InlineData("cuisine", "Burger Hall")]
    public async Task List_filters(string filterBy, string expected)
    {
        var cuisine = await fixture.AddAsync(new Cuisine { Name = "Американская" });
        // Pizza Roma has a Menu offer. Sushi Bar has an address and a lunch start time. Burger
        // Hall has a Gift offer and the new cuisine.
        var points = new[]
        {
            await fixture.AddPointAsync("Pizza Roma", p => p.SpecialOffers = [new CateringPoint_SpecialOffer { SpecialOfferTypeId = (int)SpecialOfferType.Menu }]),
            await fixture.AddPointAsync("Sushi Bar", p => (p.Address, p.LunchTimeFrom) = ("Ленина пр-кт, д. 12", TimeSpan.FromHours(12))),
            await fixture.AddPointAsync("Burger Hall", p =>
            {
                p.SpecialOffers = [new CateringPoint_SpecialOffer { SpecialOfferTypeId = (int)SpecialOfferType.Gift }];
                p.CateringPoint_Cuisine = [new CateringPoint_Cuisine { CuisineId = cuisine.Id }];
            })
        };
        var user = await fixture.AddUserOfPointsAsync(points);
        var filter = new RestaurantListFilter();
        // The switch only picks which filter property to set. Each arm ends in a string, through
        // the assignment or ToString, so that all arms share one type, and the result is
        // discarded.
        _ = filterBy switch
        {
            "search" => filter.SearchText = "проспект Ленина 12",
            "menu discount" => (filter.MenuDiscount = true).ToString(),
            "lunch" => (filter.BusinessLunch = true).ToString(),
            "lunch or gifts" => (filter.BusinessLunch = filter.Gifts = true).ToString(),
            _ => (filter.CuisineTypes = [cuisine.Id]).ToString()
        };
        using var core = fixture.Compose();

        Assert.Equal(expected, Names(await core.Restaurants.GetRestaurantsListV3Async(user.Name, filter)));
    }

    [Theory]
    [InlineData(null, "Near Middle Far")]
    [InlineData(1, "Far Middle Near")]
    [InlineData(2, "Middle Far Near")]
    [InlineData(3, "Far Near Middle")]
    public async Task Sort_order(int? sortType, string expected)
    {
        // Near is 1 km away, rated 4, with no transactions, published 10 days ago. Middle is 5 km
        // away, rated 1, with 2 transactions, published 5 days ago. Far is 10 km away, rated 5,
        // with 1 transaction, published today.
        var near = await AddPointAsync("Near", 1, 10);
        var middle = await AddPointAsync("Middle", 5, 5);
        var far = await AddPointAsync("Far", 10);
        var user = await fixture.AddUserOfPointsAsync([near, middle, far]);
        foreach (var (point, rating, transactions) in new[] { (near, 4, 0), (middle, 1, 2), (far, 5, 1) })
        {
            await fixture.AddAsync(new CateringPointRating { CateringPointId = point.Id, UserId = user.Id, Rating = (short)rating });
            for (var i = 0; i < transactions; i++)
            {
                await fixture.AddAsync(new Transaction { StaffId = user.StaffId!.Value, CateringPointId = point.Id, Sum = 1, DateTimeUtc = DateTime.UtcNow, DateCreatedUtc = DateTime.UtcNow });
            }
        }

        using var core = fixture.Compose();

        // With no sort type, points come nearest first. Sort 1 orders by rating (5, 4, 1), sort 2
        // by transaction count (2, 1, 0), and sort 3 is expected to give Far, Near, Middle.
        var list = await core.Restaurants.GetRestaurantsListV3Async(user.Name, new RestaurantListFilter { Latitude = Latitude, Longitude = Longitude, SortType = sortType });

        Assert.Equal(expected, Names(list));
    }

    [Fact]
    public async Task Cache_switch()
    {
        var user = await fixture.AddUserOfPointsAsync([await fixture.AddPointAsync("First")]);
        using var core = fixture.Compose();
        var cities = new RestaurantCityFilter();
        Task<List<RestaurantListInfo>> ListAsync() => core.Restaurants.GetRestaurantsListV3Async(user.Name, new RestaurantListFilter());
        async Task AllowAsync(string cityName)
        {
            var point = await fixture.AddPointAsync("Next", p => p.City = new City { Name = cityName });
            // The allow-list entry is keyed by the user's client, so the new point becomes visible
            // to this user.
            await fixture.AddAsync(new AllowedCateringPointClient { ClientId = user.Staff.ClientId, CateringPointId = point.Id });
        }

        Assert.Single(await ListAsync());
        await AllowAsync("Perm");
        // With caching off, the newly allowed point shows up at once.
        Assert.Equal(2, (await ListAsync()).Count);
        // Both caches are turned on for 600 seconds, and the next two calls fill them before Sochi
        // is added.
        core.RestaurantSettings.RestaurantsListCacheSettings = core.RestaurantSettings.CitiesOfRestaurantsCacheSettings = new() { IsCacheEnabled = true, CacheLifeSeconds = 600 };
        await ListAsync();
        await core.Restaurants.SelectCitiesOfRestaurantsAsync(cities);
        await AllowAsync("Sochi");

        // Answers come from the cache, so the list still has 2 points and the cities leave out
        // Sochi.
        Assert.Equal(2, (await ListAsync()).Count);
        Assert.DoesNotContain(await core.Restaurants.SelectCitiesOfRestaurantsAsync(cities), c => c.Name == "Sochi");
        core.RestaurantSettings.CitiesOfRestaurantsCacheSettings = new();
        // Resetting the city cache settings to a new, default instance is expected to stop
        // caching, so Sochi appears.
        Assert.Contains(await core.Restaurants.SelectCitiesOfRestaurantsAsync(cities), c => c.Name == "Sochi");
    }
}
