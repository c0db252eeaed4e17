/*
 * Provides one PostgreSQL database per test class, created on start and dropped at the end, along
 * with repositories, a unit of work and a user accessor that are all built over the same
 * `RestaurantDbContext`. `SignIn` swaps the HTTP context that `UserAccessor` reads, which sets the
 * user for every service the tests build afterwards. `AddRestaurantAsync` seeds a restaurant with
 * a new brand and an optional linked manager, then detaches everything it saved.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using telmeRex.PostgreSQL.Restaurant;
using telmeRex.PostgreSQL.Restaurant.Models;
using telmeRex.PostgreSQL.Restaurant.Repositories;
using telmeRex.Services.Helpers;
using telmeRex.Utils;
using Xunit;

namespace telmeRex.Services.Tests.Platform;

public class PlatformFixture : IAsyncLifetime
{
    public RestaurantDbContext Context { get; private set; }
    public HttpContextAccessor HttpContextAccessor { get; } = new();
    public UserAccessor UserAccessor { get; }
    public IOptions<ImageSettings> ImageSettings { get; } = Options.Create(new ImageSettings { UrlPath = "https://images.test/" });

    public PlatformFixture()
    {
        UserAccessor = new UserAccessor(HttpContextAccessor);
    }

    /// <summary>
    /// These properties build a new instance on each read, but they all wrap the one `Context`, so
    /// they share its change tracking.
    /// </summary>
    public UnitOfWork UnitOfWork => new(Context);
    public BrandRepository Brands => new(Context);
    public RestaurantRepository Restaurants => new(Context, ImageSettings);
    public ManagerRepository Managers => new(Context);
    public ZoneRepository Zones => new(Context);

    public async Task InitializeAsync()
    {
        // The connection string names a new database for each fixture, so separate test classes do
        // not share rows.
        Context = new RestaurantDbContext(RestaurantDbContext.CreateOptions(TestDatabase.NewConnectionString("platform")));
        await Context.Database.EnsureCreatedAsync();
    }

    public async Task DisposeAsync()
    {
        await Context.Database.EnsureDeletedAsync();
        await Context.DisposeAsync();
    }

    public void SignIn(Guid userId, Guid organisationId, params string[] roles)
    {
        // The claims use the literal types "UserId" and "OrganisationId", and each role becomes a
        // standard role claim.
        var claims = new List<Claim> { new("UserId", userId.ToString()), new("OrganisationId", organisationId.ToString()) };
        claims.AddRange(roles.Select(x => new Claim(ClaimTypes.Role, x)));
        // A non-empty authentication type makes the identity count as authenticated. Each call
        // replaces the previous user completely.
        HttpContextAccessor.HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity(claims, "test")) };
    }

    public async Task<Restaurant> AddRestaurantAsync(string title = "Pizzeria", Guid? managerUserId = null)
    {
        // The random suffix gives every restaurant a separate brand with a distinct title, even
        // when titles repeat.
        var brand = new Brand { Title = title + " brand " + Guid.NewGuid().ToString("N")[..6], CreatedAt = DateTime.UtcNow };
        var restaurant = new Restaurant
        {
            Brand = brand,
            Title = title,
            Address = "Lenina 1",
            TimeZone = "Europe/Moscow",
            HasDelivery = true,
            IsActive = true,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        };
        Context.Restaurants.Add(restaurant);
        if (managerUserId is not null)
        {
            // The manager is linked through a `ManagerRestaurant` row, and the user id in its
            // username keeps each username distinct.
            Context.Managers.Add(new Manager
            {
                UserId = managerUserId.Value,
                Username = "manager-" + managerUserId,
                ManagerRestaurants = [new ManagerRestaurant { Restaurant = restaurant }]
            });
        }

        await Context.SaveChangesAsync();
        // Clearing the tracker makes later service calls read from the database instead of reusing
        // these instances. The returned entity is detached, but its keys are already set by
        // `SaveChangesAsync`.
        Context.ChangeTracker.Clear();
        return restaurant;
    }
}
