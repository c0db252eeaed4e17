using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using telmeRex.Models.Promo.Common;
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

    public static DbContextOptions<RestaurantDbContext> CreateOptions(string connectionString)
    {
        return new DbContextOptionsBuilder<RestaurantDbContext>()
            .UseNpgsql(connectionString, o => o.UseNetTopologySuite())
            .Options;
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.HasPostgresExtension("postgis");
        modelBuilder.Entity<AllowedRestaurant>().HasKey(x => new { x.OrganisationId, x.RestaurantId });
        modelBuilder.Entity<ManagerRestaurant>().HasKey(x => new { x.ManagerId, x.RestaurantId });
        modelBuilder.Entity<Zone>().Property(x => x.Coordinates).HasColumnType("geometry(Polygon, 4326)");
        modelBuilder.Entity<Promo>().Property(x => x.TypeData).HasColumnType("jsonb").HasConversion(
            v => JsonSerializer.Serialize(v, (JsonSerializerOptions)null), v => JsonSerializer.Deserialize<PromoTypeData>(v, (JsonSerializerOptions)null));
        modelBuilder.Entity<Promo>().Property(x => x.ConditionData).HasColumnType("jsonb").HasConversion(
            v => JsonSerializer.Serialize(v, (JsonSerializerOptions)null), v => JsonSerializer.Deserialize<PromoConditionData>(v, (JsonSerializerOptions)null));
    }
}
