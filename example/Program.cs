/*
 * Runs an end-to-end demo against a throwaway PostgreSQL database. It drops and recreates the
 * database, then wires repositories and services by hand around one shared RestaurantDbContext. It
 * then creates a brand, a restaurant under that brand and a delivery zone for the restaurant,
 * searches for the restaurant, and tries to delete the brand. The hand-made HTTP context supplies
 * the claims that UserAccessor reads for the search service. Each step passes the id returned by
 * the one before, so the steps cannot be reordered.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using telmeRex.Models.Brand.Admin;
using telmeRex.Models.Common;
using telmeRex.Models.Restaurant.Admin;
using telmeRex.Models.Zone.Common;
using telmeRex.PostgreSQL.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Repositories;
using telmeRex.Services;
using telmeRex.Services.Helpers;
using telmeRex.Utils;

// Only the server part comes from the environment, and the database name is appended below. If the
// variable is missing, the program stops before touching any database.
var server = Environment.GetEnvironmentVariable("TELMEREX_PG")
    ?? throw new InvalidOperationException("Set TELMEREX_PG, e.g. Host=localhost;Port=5432;Username=postgres");

await using var context = new RestaurantDbContext(RestaurantDbContext.CreateOptions(server + ";Database=telmerex_example"));
// Dropping first means every run starts from an empty schema built from the current model.
// EnsureCreatedAsync builds the tables directly from the model, without migrations.
await context.Database.EnsureDeletedAsync();
await context.Database.EnsureCreatedAsync();

// The claim values are fresh GUIDs on every run, so nothing created here is tied to a lasting user
// or organisation.
var httpContextAccessor = new HttpContextAccessor
{
    HttpContext = new DefaultHttpContext
    {
        User = new ClaimsPrincipal(new ClaimsIdentity(
            [new Claim("UserId", Guid.NewGuid().ToString()), new Claim("OrganisationId", Guid.NewGuid().ToString()), new Claim(ClaimTypes.Role, "A")],
            "example"))
    }
};
var imageSettings = Options.Create(new ImageSettings { UrlPath = "https://images.example/" });
// The unit of work and all repositories receive the same context instance, so they share one
// change tracker.
var unitOfWork = new UnitOfWork(context);
var brands = new BrandRepository(context);
var restaurants = new RestaurantRepository(context, imageSettings);

var brandService = new AdminBrandService(unitOfWork, brands);
// NullLogger discards everything, so this service writes no log output in the demo.
var restaurantService = new AdminRestaurantService(NullLogger<AdminRestaurantService>.Instance, restaurants, brands, imageSettings);
var zoneService = new AdminZoneService(unitOfWork, new ZoneRepository(context), restaurants);
var searchService = new RestaurantService(restaurants, new UserAccessor(httpContextAccessor));

var brand = await brandService.CreateBrandAsync(new AdminBrandCreate { Title = "Pelmeni House" });
Console.WriteLine($"Brand created: {brand.Title} ({brand.Id})");

var restaurant = await restaurantService.CreateRestaurantAsync(new AdminRestaurantCreateModel
{
    BrandId = brand.Id, Title = "Pelmeni House on Arbat", Address = "Arbat 10", HasDelivery = true, IsActive = true
});
Console.WriteLine($"Restaurant created: {restaurant.Title}, {restaurant.Address}");

var zone = await zoneService.CreateZoneAsync(new ZoneCreateModel
{
    RestaurantId = restaurant.Id,
    Coordinates = [new ZonePoint(37.58, 55.74), new ZonePoint(37.61, 55.74), new ZonePoint(37.61, 55.76), new ZonePoint(37.58, 55.76)],
    DeliveryTime = 40,
    Price = 9900,
    Days = [1, 2, 3, 4, 5]
});
Console.WriteLine($"Delivery zone created with {zone.Coordinates.Length} points, delivery in {zone.DeliveryTime} min");

// The query is lower-case, while both the title and the address spell Arbat with a capital.
var found = await searchService.SearchRestaurantsAsync(1, 10, "arbat");
Console.WriteLine($"Search \"arbat\" found {found.Total}: {string.Join(", ", found.Items.Select(x => x.Title))}");

try
{
    // Only ValidationParameterException is caught and printed here; any other exception from the
    // delete still ends the program.
    await brandService.DeleteBrandAsync(brand.Id);
}
catch (ValidationParameterException ex)
{
    Console.WriteLine($"Deleting the brand is refused: {ex.Message} ({ex.Code})");
}
