/*
 * Maps the restaurant domain to PostgreSQL with PostGIS enabled, covering brands, restaurants,
 * schedules, allow lists, managers, zones, promos, menus, dishes and orders. Repositories query
 * through these sets. CreateOptions builds the matching Npgsql configuration with NetTopologySuite
 * so geometry properties can be mapped. OnModelCreating adds the composite keys, spatial column
 * types and JSON columns that conventions would not infer.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using telmeRex.PostgreSQL.Restaurant.Models;

namespace telmeRex.PostgreSQL.Restaurant;

public class RestaurantDbContext(DbContextOptions<RestaurantDbContext> options) : DbContext(options)
{
    public DbSet<Brand> Brands => Set<Brand>();
    public DbSet<Models.Restaurant> Restaurants => Set<Models.Restaurant>();
    public DbSet<RestaurantSchedule> RestaurantSchedules => Set<RestaurantSchedule>();
    public DbSet<RestaurantImage> RestaurantImages => Set<RestaurantImage>();
    public DbSet<AllowedRestaurant> AllowedRestaurants => Set<AllowedRestaurant>();
    public DbSet<Manager> Managers => Set<Manager>();
    public DbSet<ManagerRestaurant> ManagerRestaurants => Set<ManagerRestaurant>();
    public DbSet<Zone> Zones => Set<Zone>();
    public DbSet<Promo> Promos => Set<Promo>();
    public DbSet<PromoSchedule> PromoSchedules => Set<PromoSchedule>();
    public DbSet<CustomerDeliveryAddress> CustomerDeliveryAddresses => Set<CustomerDeliveryAddress>();
    public DbSet<Menu> Menus => Set<Menu>();
    public DbSet<Category> Categories => Set<Category>();
    public DbSet<Dish> Dishes => Set<Dish>();
    public DbSet<DishCategory> DishCategories => Set<DishCategory>();
    public DbSet<DishParam> DishParams => Set<DishParam>();
    public DbSet<DishAddition> DishAdditions => Set<DishAddition>();
    public DbSet<Order> Orders => Set<Order>();
    public DbSet<OrderPosition> OrderPositions => Set<OrderPosition>();
    public DbSet<OrderRating> OrderRatings => Set<OrderRating>();

    public static DbContextOptions<RestaurantDbContext> CreateOptions(string connectionString)
    {
        // UseNetTopologySuite is needed for the Polygon and Point properties; without it those
        // geometry types cannot be mapped.
        return new DbContextOptionsBuilder<RestaurantDbContext>()
            .UseNpgsql(connectionString, o => o.UseNetTopologySuite())
            .Options;
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.HasPostgresExtension("postgis");
        // These composite keys make each organisation–restaurant pair and each manager–restaurant
        // pair unique. CreateAllowedRestaurantsAsync relies on this when it skips pairs that
        // already exist.
        modelBuilder.Entity<AllowedRestaurant>().HasKey(x => new { x.OrganisationId, x.RestaurantId });
        modelBuilder.Entity<ManagerRestaurant>().HasKey(x => new { x.ManagerId, x.RestaurantId });
        // SRID 4326 here must match the SRID set on geometries that are written or compared, as in
        // zone creation and the zone lookup.
        modelBuilder.Entity<Zone>().Property(x => x.Coordinates).HasColumnType("geometry(Polygon, 4326)");
        modelBuilder.Entity<Order>().Property(x => x.Coordinates).HasColumnType("geometry(Point, 4326)");
        // TakeAwaySettings is an owned type, stored with its restaurant rather than as a separate
        // entity.
        modelBuilder.Entity<Models.Restaurant>().OwnsOne(x => x.TakeAwaySettings);
        AsJson(modelBuilder.Entity<Promo>().Property(x => x.TypeData));
        AsJson(modelBuilder.Entity<Promo>().Property(x => x.ConditionData));
        AsJson(modelBuilder.Entity<Category>().Property(x => x.Schedule));
        modelBuilder.Entity<DishCategory>().HasKey(x => new { x.DishId, x.CategoryId });
        // Dish additions link dish to dish: ParentDish lists them through Additions, and Dish has
        // no back-reference. The key allows each dish only once per parent.
        modelBuilder.Entity<DishAddition>().HasKey(x => new { x.ParentDishId, x.DishId });
        modelBuilder.Entity<DishAddition>().HasOne(x => x.ParentDish).WithMany(x => x.Additions).HasForeignKey(x => x.ParentDishId);
        modelBuilder.Entity<DishAddition>().HasOne(x => x.Dish).WithMany().HasForeignKey(x => x.DishId);
    }

    private static void AsJson<T>(PropertyBuilder<T> property)
    {
        // Values are stored as jsonb using System.Text.Json with default options. The explicit
        // null options argument is needed because expression trees cannot use optional parameters,
        // and the cast picks the options overload.
        property.HasColumnType("jsonb").HasConversion(
            x => JsonSerializer.Serialize(x, (JsonSerializerOptions)null),
            x => JsonSerializer.Deserialize<T>(x, (JsonSerializerOptions)null));
    }
}
