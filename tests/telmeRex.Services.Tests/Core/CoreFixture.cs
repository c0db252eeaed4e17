/*
 * Builds the shared ground for the core service tests. CoreFixture creates a PostgreSQL database
 * for a test class and seeds the reference rows the services look up. Its helpers save users,
 * points and other entities, each through its own short-lived context. Core wires the real
 * services by hand over one more context, with AlfaAcquiringStandIn as the bank client, a memory
 * cache and fixed options. SignIn puts a user into the HTTP context that the services read.
 */
using System.Security.Claims;
using BankStandIn;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using telmeRex.MSSQL;
using telmeRex.MSSQL.Models;
using telmeRex.MSSQL.Repositories;
using telmeRex.Services.Helpers;
using telmeRex.Services.Models;
using telmeRex.Services.Models.Restaurants;
using telmeRex.Utils;
using Xunit;

namespace telmeRex.Services.Tests.Core;

public class CoreFixture : IAsyncLifetime
{
    /// <summary>
    /// Set in InitializeAsync; every NewContext call, including the one in DisposeAsync, depends on
    /// it.
    /// </summary>
    private DbContextOptions<CoreDbContext> _options;

    /// <summary>
    /// A unique temp folder per fixture, created on start and deleted with its contents on dispose.
    /// Core points ImageSettings.Path at it, so avatar tests can read the saved files back.
    /// </summary>
    public string AvatarPath { get; } = Path.Combine(Path.GetTempPath(), "core-avatars-" + Guid.NewGuid().ToString("N"));
    public CustomerAppConfig AppConfig { get; } = new();
    /// <summary>
    /// RestaurantManagerMail is the address the Partners test expects on every queued partner
    /// email.
    /// </summary>
    public ServiceSettings Settings { get; } = new()
    {
        WebsiteDomain = "https://telmerex.test",
        NotificationSettings = new NotificationSettings { RestaurantManagerMail = "partners@telmerex.test" },
        ClientRestrictionSettings = new ClientRestrictionSettings()
    };

    public async Task InitializeAsync()
    {
        _options = new DbContextOptionsBuilder<CoreDbContext>().UseNpgsql(TestDatabase.NewConnectionString("core")).Options;
        Directory.CreateDirectory(AvatarPath);
        await using var context = NewContext();
        await context.Database.EnsureCreatedAsync();
        // Seeded because AddUserAsync links every user to role CH and SignIn claims it.
        context.Roles.Add(new Role { Id = "CH" });
        // Notification 57 is the template the limit test finds queued; the service fills its
        // @-marked placeholders.
        context.DicNotifications.Add(new DicNotification { Id = 57, SubjectText = "Лимит изменён", MessageBody = "@CustomerName: @Header @Sum @Period" });
        // Order staff statuses 0 through 14, so any status id in that range has a row, such as 2,
        // which is set on cancel.
        context.DicOrderStaffStatuses.AddRange(Enumerable.Range(0, 15).Select(id => new DicOrderStaffStatus { Id = id }));
        context.DicOrderTypes.AddRange(Enum.GetValues<DicOrderType.Values>().Select(v => new DicOrderType { Id = (int)v }));
        await context.SaveChangesAsync();
    }

    public async Task DisposeAsync()
    {
        await using var context = NewContext();
        await context.Database.EnsureDeletedAsync();
        Directory.Delete(AvatarPath, true);
    }

    /// <summary>
    /// Each call gives a new context. The helpers below dispose theirs, so the entities they return
    /// are no longer tracked.
    /// </summary>
    public CoreDbContext NewContext() => new(_options);

    public Core Compose() => new(this);

    /// <summary>
    /// Saves a user with staff, client, city and the CH role in one SaveChanges. The callbacks run
    /// after the defaults, so they can change any of them. The defaults drive the tests' numbers:
    /// Compensation 500 is the limit, so 200 spent leaves 300, and an 800 sum splits into 500
    /// compensation and 300 surcharge. The Guid in the name keeps users apart in the shared
    /// database.
    /// </summary>
    public async Task<User> AddUserAsync(Action<Staff> staff = null, Action<Client> client = null)
    {
        await using var context = NewContext();
        var newClient = new Client { FactAddress = "Office 1", City = new City { Name = "Moscow" }, IsDeliveryAllow = true, IsTakeAwayAllow = true };
        client?.Invoke(newClient);
        var newStaff = new Staff
        {
            Client = newClient,
            NewUserId = Guid.NewGuid(),
            FirstName = "Ivan",
            SecondName = "Petrov",
            Email = "ivan@client.test",
            Compensation = 500,
            CompensationOnWeekends = true,
            СhargeOnWeekends = true
        };
        staff?.Invoke(newStaff);
        var user = new User { Name = "user-" + Guid.NewGuid().ToString("N"), Staff = newStaff, User_Role = [new User_Role { RoleId = "CH" }] };
        context.Users.Add(user);
        await context.SaveChangesAsync();
        return user;
    }

    /// <summary>
    /// Adds any entity graph in its own context and saves it, so keys generated on insert are set
    /// on the returned object.
    /// </summary>
    public async Task<T> AddAsync<T>(T entity) where T : class
    {
        await using var context = NewContext();
        context.Add(entity);
        await context.SaveChangesAsync();
        return entity;
    }

    /// <summary>
    /// A published point in a city with time zone 3 and one product of type 0. The callback may
    /// change these before saving.
    /// </summary>
    public async Task<CateringPoint> AddPointAsync(string name, Action<CateringPoint> point = null)
    {
        var newPoint = new CateringPoint
        {
            Name = name,
            Address = "Street 1",
            PublishedDateUtc = DateTime.UtcNow,
            City = new City { Name = "Moscow", TimeZone = 3 },
            Products = [new CateringPoint_Product { ProductTypeId = 0 }]
        };
        point?.Invoke(newPoint);
        return await AddAsync(newPoint);
    }

    /// <summary>
    /// The points must already be saved, because their Id is read here. The client callback runs
    /// last, after card use and the allowed points are set, with each point in a new
    /// AllowedRestaurantsGroup.
    /// </summary>
    public Task<User> AddUserOfPointsAsync(CateringPoint[] points, Action<Staff> staff = null, Action<Client> client = null)
    {
        return AddUserAsync(staff, c =>
        {
            c.IsCardTelmeRexAllow = true;
            c.AllowedCateringPointClients = points
                .Select(p => new AllowedCateringPointClient { CateringPointId = p.Id, AllowedRestaurantsGroup = new AllowedRestaurantsGroup() })
                .ToList();
            client?.Invoke(c);
        });
    }

    /// <summary>
    /// Returns a minute window (from, to) that does not contain the current local time. At 14:30 it
    /// gives (60, 120), which is 01:00–02:00. At 09:00 it gives (1320, 1380), which is 22:00–23:00.
    /// </summary>
    public static (int From, int To) MinutesExcludingNow()
    {
        return DateTime.Now.Hour >= 12 ? (60, 120) : (22 * 60, 23 * 60);
    }
}

/// <summary>
/// Holds one test's services, built by hand. All of them share one CoreDbContext, so a change saved
/// by one service is visible to the next in the same test. Several repositories and two
/// PaymentOpportunityService instances are created separately but wrap that same context.
/// </summary>
public sealed class Core : IDisposable
{
    public CoreDbContext Context { get; }
    /// <summary>
    /// Shared with the UserAccessor inside CustomerService. SignIn replaces its HttpContext, so
    /// services that read the current user see whoever signed in last.
    /// </summary>
    public HttpContextAccessor HttpContextAccessor { get; } = new();
    public CustomerService Customers { get; }
    public PartnerService Partners { get; }
    public TransactionService Transactions { get; }
    public ReportsService Reports { get; }
    public RestaurantsService Restaurants { get; }
    public DebtOrdersService Debts { get; }
    public CoreOrderService Orders { get; }
    public AlfaAcquiringStandIn Bank { get; } = new();
    public MemoryCache Cache { get; } = new(new MemoryCacheOptions());
    public RestaurantServiceSettings RestaurantSettings { get; } = new();

    public Core(CoreFixture fixture)
    {
        Context = fixture.NewContext();
        var staff = new StaffRepository(Context);
        var transactions = new TransactionRepository(Context);
        var alfa = new AlfaRepository(Context);
        var dayOff = new DayOffCalendarRepository(Context);
        var emails = new EmailNotificationRepository(Context);
        Customers = new CustomerService(
            fixture.Settings,
            new PaymentOpportunityService(staff, transactions, alfa, dayOff),
            new UnitOfWork(Context),
            staff,
            transactions,
            new CardsRepository(Context),
            new UserRepository(Context),
            dayOff,
            alfa,
            new UserAccessor(HttpContextAccessor),
            emails,
            new StorageService(),
            Options.Create(new ImageSettings { Path = fixture.AvatarPath, UrlPath = "https://images.test/avatars/" }),
            new FixedOptionsMonitor<CustomerAppConfig>(fixture.AppConfig),
            new OrderStaffRepository(Context),
            new UserPushTokenRepository(Context),
            new CateringPointCoreRepository(Context));
        Partners = new PartnerService(fixture.Settings, emails);
        var users = new UserRepository(Context);
        var opportunity = new PaymentOpportunityService(staff, transactions, alfa, dayOff);
        Transactions = new TransactionService(fixture.Settings, transactions, users, opportunity,
            staff, new TransactionBaseRepository(Context, staff, opportunity), Customers);
        Reports = new ReportsService(fixture.Settings, new JoinOrderStaffRepository(Context), transactions, staff, users, new ReportRepository(Context), alfa);
        Restaurants = new RestaurantsService(fixture.Settings, Customers, staff, new CateringPointCoreRepository(Context), dayOff,
            new FixedOptionsMonitor<RestaurantServiceSettings>(RestaurantSettings), Cache);
        Debts = new DebtOrdersService(fixture.Settings, staff, alfa, Bank);
        Orders = new CoreOrderService(fixture.Settings, new OrderStaffRepository(Context));
    }

    /// <summary>
    /// Builds claims from the user's staff Guid and int id, with role CH; the organisation id is a
    /// new Guid on every call. user.Staff must be loaded, as it is on users that AddUserAsync
    /// returns.
    /// </summary>
    public void SignIn(User user)
    {
        var claims = new List<Claim>
        {
            new("UserId", user.Staff.NewUserId.ToString()),
            new("OrganisationId", Guid.NewGuid().ToString()),
            new("UserIntId", user.Id.ToString()),
            new(ClaimTypes.Role, "CH")
        };
        HttpContextAccessor.HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(new ClaimsIdentity(claims, "test")) };
    }

    public void Dispose()
    {
        Context.Dispose();
        Cache.Dispose();
    }
}

public class CoreOrderService(IServiceSettings settings, OrderStaffRepository orders) : OrderService(settings, orders)
{
    /// <summary>
    /// Serves OrderService with orders read straight from OrderStaffRepository.GetOrderById,
    /// whatever type argument is asked for.
    /// </summary>
    protected override OrderStaff GetOrderById<TOrderStaff>(int id) => OrderStaffRepository.GetOrderById(id);
}

/// <summary>
/// An options monitor over one fixed object. CurrentValue and Get return that same instance for any
/// name, and OnChange registers nothing and returns null. Changes a test makes to the object are
/// seen at once, and the AppConfig test relies on getting the same instance back.
/// </summary>
public class FixedOptionsMonitor<T>(T value) : IOptionsMonitor<T>
{
    public T CurrentValue => value;
    public T Get(string name) => value;
    public IDisposable OnChange(Action<T, string> listener) => null;
}
