/*
 * Checks the transaction service against a database seeded through CoreFixture: listing and
 * filtering a user's transactions, paying for oneself and for another user through both Pay and
 * Pay_V3, and the ways a payment is refused. Each test seeds its rows first, then calls
 * fixture.Compose, and reads results through the composed core or through a fresh context from
 * fixture.NewContext. The two entry points refuse differently: Pay returns a result carrying code
 * 400 or throws, while Pay_V3 throws ValidationParameterException.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using telmeRex.MSSQL.Models;
using telmeRex.Services.Models.Payments;
using telmeRex.Shared.Enums;
using telmeRex.Utils;
using Xunit;

namespace telmeRex.Services.Tests.Core;

public class TransactionTests(CoreFixture fixture) : IClassFixture<CoreFixture>
{
    [Fact]
    public async Task Transactions()
    {
        var user = await fixture.AddUserAsync();
        var point = await fixture.AddPointAsync("Cafe", p => p.LogoId = 5);
        var now = DateTime.UtcNow;
        // A menu transaction of 300, fully covered by compensation at the seeded point; the order
        // below is tied to it through its Id.
        var menu = await fixture.AddAsync(new Transaction
        {
            StaffId = user.StaffId!.Value, CateringPointId = point.Id, Sum = 300, CompensationSum = 300, Type = (byte)TransactionType.Menu,
            DateTimeUtc = now, DateCreatedUtc = now
        });
        await fixture.AddAsync(new OrderStaff { StaffId = user.StaffId.Value, TransactionId = menu.Id, Dishes = [new OrderStaffDish { Name = "Soup", Count = 2, Price = 150.5m }] });
        // A second transaction of another type with no catering point, so the unfiltered list has
        // two items and the Menu filter has one.
        await fixture.AddAsync(new Transaction { StaffId = user.StaffId.Value, Sum = 50, Type = (byte)TransactionType.Vending, DateTimeUtc = now, DateCreatedUtc = now });
        using var core = fixture.Compose();

        var all = core.Transactions.GetTransactionsList(user.Name);
        var item = Assert.Single(core.Transactions.GetTransactionsList(user.Name, type: (int)TransactionType.Menu).Items);

        Assert.Equal(2, all.Total);
        // The list is expected to report the stored 300 as -300 in both sums, to take the point's
        // name, and to build the logo link from LogoId 5.
        Assert.Equal((-300m, -300m, "Cafe", "https://telmerex.test/Image/Logo?id=5"), (item.Sum, item.CompensationSum, item.CateringPointName, item.CateringPointLogo));
        var dish = Assert.Single(item.OrderItems);
        Assert.Equal(("Soup", 2, 150.5m), (dish.Name, dish.Count, dish.Price));
        Assert.Equal(12, TransactionService.GetTransactionTypes().Count);
    }

    [Fact]
    public async Task Payments()
    {
        var user = await fixture.AddUserAsync(client: c => c.IsQRPaymentAllow = true);
        // The tuple assignment sets four staff properties at once: compensation 300, the fizik
        // flag, a limit of 3000 and one bound card.
        var fizik = await fixture.AddUserAsync(s => (s.Compensation, s.IsFizik, s.FizikLimit, s.BindingCards) = (300, true, 3000, [new BindingCard { PAN = "4111" }]));
        var point = await fixture.AddPointAsync("Pay cafe");
        using var core = fixture.Compose();
        PaymentModel Payment(decimal sum, int? userId = null) => new() { CateringPointId = point.Id, Sum = sum, Type = (byte)TransactionType.Menu, UserId = userId };

        var paid = Assert.IsType<PaymentResult>(core.Transactions.Pay(user.Name, Payment(150)));
        var paidV3 = await core.Transactions.Pay_V3(user.Name, Payment(250));
        // Paying 400 for the fizik user through UserId stores the transaction under that user's
        // staff, as the last assertion checks.
        var forFizik = Assert.IsType<PaymentResult>(core.Transactions.Pay(user.Name, Payment(400, fizik.Id)));

        // After the payer's own payments of 150 and 250, the payer's balance is expected to be
        // 100.
        Assert.Equal(100m, core.Customers.GetBalance(user.Name).ActualBalance);
        // A further 200, more than the 100 left, makes Pay return a result whose text holds code
        // 400, while Pay_V3 throws.
        Assert.Contains("code = 400", core.Transactions.Pay(user.Name, Payment(200)).ToString());
        await Assert.ThrowsAsync<ValidationParameterException>(() => core.Transactions.Pay_V3(user.Name, Payment(200)));
        var stored = await fixture.NewContext().Transactions.Where(t => t.StaffId == user.StaffId || t.StaffId == fizik.StaffId).OrderBy(t => t.Id).ToListAsync();
        // The payer's own payments are fully compensated, but the 400 paid for the fizik user
        // splits into 300, that user's Compensation, and 100 from the purse.
        Assert.Equal([(paid.TransactionId, 150m, 150m, 0m), (paidV3.TransactionId, 250m, 250m, 0m), (forFizik.TransactionId, 400m, 300m, 100m)],
            stored.Select(t => (t.Id, t.Sum, t.CompensationSum, t.PurseSum)));
        Assert.Equal(fizik.StaffId, stored[2].StaffId);
    }

    [Fact]
    public async Task Pay_is_refused_for_multi_compensation()
    {
        var user = await fixture.AddUserAsync(s => s.IsMultiCompensation = true);
        using var core = fixture.Compose();

        // Here Pay is expected to throw, rather than return a code-400 result as it does in the
        // other refusals.
        Assert.Throws<AccessDeniedException>(() => core.Transactions.Pay(user.Name, new PaymentModel { CateringPointId = 1, Sum = 10 }));
    }

    [Theory]
    [InlineData("debt", "Для оплаты необходимо погасить задолженность")]
    [InlineData("time", "Оплата по DRALEFEN в это время недоступна")]
    [InlineData("limit", "Недостаточно средств для оплаты")]
    public async Task Pay_is_refused_when_the_opportunity_says_no(string reason, string message)
    {
        // Only the time case gets a window from MinutesExcludingNow, which keeps the current
        // minute outside it; the other cases set both limits to 0.
        var (from, to) = CoreFixture.MinutesExcludingNow();
        var user = await fixture.AddUserAsync(s => (s.TimeLimitFrom, s.TimeLimitTo) = reason == "time" ? (from, to) : (0, 0));
        if (reason == "debt")
        {
            // The debt case leaves an order of 5000 in AmountKop, dated an hour ago.
            await fixture.AddAsync(new AlfaOrder { StaffId = user.StaffId!.Value, AmountKop = 5000, CreatedUtc = DateTime.UtcNow.AddHours(-1) });
        }

        var point = await fixture.AddPointAsync("Refusing cafe");
        // Only the limit case asks for 800; the other cases pay 100.
        var model = new PaymentModel { CateringPointId = point.Id, Sum = reason == "limit" ? 800 : 100 };
        using var core = fixture.Compose();

        var refused = core.Transactions.Pay(user.Name, model);
        var v3 = await Assert.ThrowsAsync<ValidationParameterException>(() => core.Transactions.Pay_V3(user.Name, model));

        // Pay's result must serialize to exactly this JSON, so both its property names and their
        // order matter.
        Assert.Equal($"{{\"code\":400,\"message\":\"{message}\"}}", JsonConvert.SerializeObject(refused));
        Assert.NotEqual("0", v3.Code);
        // Neither entry point may leave a transaction for the user.
        Assert.False(await fixture.NewContext().Transactions.AnyAsync(t => t.StaffId == user.StaffId));
    }
}
