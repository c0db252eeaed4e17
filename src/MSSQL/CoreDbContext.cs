/*
 * Defines the Entity Framework context for the core tables on PostgreSQL. A module initializer
 * turns on Npgsql's legacy timestamp switch when the assembly loads, so every context sees it. The
 * context exposes one DbSet per table. OnModelCreating adds only what convention cannot infer:
 * keys set by code, composite keys, and one-to-one or one-sided relationships.
 */
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using telmeRex.MSSQL.Models;
using telmeRex.MSSQL.Models.NewCompensation;

namespace telmeRex.MSSQL;

internal static class NpgsqlTimestamps
{
    // The core keeps SQL Server's datetime (no time zone); the switch is process-wide, so it is set before any context.
    [ModuleInitializer]
    internal static void UseLegacyBehavior()
    {
        AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
    }
}

public class CoreDbContext : DbContext
{
    public CoreDbContext(DbContextOptions<CoreDbContext> options) : base(options)
    {
    }

    public DbSet<Staff> Staff { get; set; }
    public DbSet<Client> Clients { get; set; }
    public DbSet<City> Cities { get; set; }
    public DbSet<ClientAccount> ClientAccounts { get; set; }
    public DbSet<ClientGroup> ClientGroups { get; set; }
    public DbSet<DeliveryAddress> DeliveryAddresses { get; set; }
    public DbSet<AllowedCateringPointClient> AllowedCateringPointClients { get; set; }
    public DbSet<CateringPoint> CateringPoints { get; set; }
    public DbSet<User> Users { get; set; }
    public DbSet<Role> Roles { get; set; }
    public DbSet<User_Role> UserRoles { get; set; }
    public DbSet<UserPushToken> UserPushTokens { get; set; }
    public DbSet<Card> Cards { get; set; }
    public DbSet<BindingCard> BindingCards { get; set; }
    public DbSet<CardMask> CardMasks { get; set; }
    public DbSet<UncommitedTransaction> UncommitedTransactions { get; set; }
    public DbSet<Transaction> Transactions { get; set; }
    public DbSet<AlfaOrder> AlfaOrders { get; set; }
    public DbSet<AlfaOrder_Bundle> AlfaOrderBundles { get; set; }
    public DbSet<AlfaBundle> AlfaBundles { get; set; }
    public DbSet<AlfaBundle_CartItem> AlfaBundleCartItems { get; set; }
    public DbSet<AlfaCartItem> AlfaCartItems { get; set; }
    public DbSet<Vacation> Vacations { get; set; }
    public DbSet<DayOffCalendar> DayOffCalendar { get; set; }
    public DbSet<DicNotification> DicNotifications { get; set; }
    public DbSet<EmailNotification> EmailNotifications { get; set; }
    public DbSet<EmailNotificationAttachment> EmailNotificationAttachments { get; set; }
    public DbSet<OrderStaff> OrderStaff { get; set; }
    public DbSet<CompensationRule> CompensationRules { get; set; }
    public DbSet<Charge> Charges { get; set; }
    public DbSet<DicOrderStaffStatus> DicOrderStaffStatuses { get; set; }
    public DbSet<DicOrderType> DicOrderTypes { get; set; }
    public DbSet<DicCateringPointType> DicCateringPointTypes { get; set; }
    public DbSet<DicSpecialOfferType> DicSpecialOfferTypes { get; set; }
    public DbSet<Cuisine> Cuisines { get; set; }
    public DbSet<CateringPoint_Product> CateringPointProducts { get; set; }
    public DbSet<CateringPointRating> CateringPointRatings { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The database never generates the ids of Card, DicNotification, DicOrderStaffStatus and
        // DicOrderType, so code must set them before insert. Leaving the default 0 would store 0,
        // and a second such row would clash on the key.
        modelBuilder.Entity<Card>().Property(c => c.Id).ValueGeneratedNever();
        modelBuilder.Entity<DicNotification>().Property(n => n.Id).ValueGeneratedNever();
        // User_Role and CompensationRule_CateringPoint are join rows keyed by their id pair, so
        // each pair can appear only once. CompensationRule_CateringPoint has no Id property, so EF
        // Core could not build the model without this key.
        modelBuilder.Entity<User_Role>().HasKey(ur => new { ur.UserId, ur.RoleId });
        modelBuilder.Entity<CompensationRule_CateringPoint>().HasKey(rc => new { rc.CompensationRuleId, rc.CateringPointId });
        // Calling WithOne() with no argument means AlfaOrder_Bundle has no navigation back to the
        // order. The foreign key AlfaOrderId sits on the bundle row, which makes the bundle the
        // dependent side.
        modelBuilder.Entity<AlfaOrder>().HasOne(o => o.AlfaOrder_Bundle).WithOne().HasForeignKey<AlfaOrder_Bundle>(b => b.AlfaOrderId);
        modelBuilder.Entity<Staff>().HasMany(s => s.Users).WithOne(u => u.Staff).HasForeignKey(u => u.StaffId);
        modelBuilder.Entity<DicOrderStaffStatus>().Property(d => d.Id).ValueGeneratedNever();
        modelBuilder.Entity<DicOrderType>().Property(d => d.Id).ValueGeneratedNever();
        // This is the same one-to-one shape: the take-away row holds CateringPointId and has no
        // navigation back to the catering point.
        modelBuilder.Entity<CateringPoint>().HasOne(cp => cp.CateringPoint_TakeAway).WithOne().HasForeignKey<CateringPoint_TakeAway>(t => t.CateringPointId);
        // BindingCard has a StaffId but no Staff navigation, so this relationship can only be
        // declared from the Staff side.
        modelBuilder.Entity<Staff>().HasMany(s => s.BindingCards).WithOne().HasForeignKey(bc => bc.StaffId);
    }
}
