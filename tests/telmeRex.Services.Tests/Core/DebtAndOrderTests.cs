/*
 * Checks that debt repayment charges every outstanding AlfaOrder through the bank stub and leaves
 * as debt only what the stub did not mark paid. It also checks that orders can be looked up by
 * their own id or by their ClosedOrderId. Orders are seeded through the shared fixture before the
 * services are composed, and the bank stub is configured afterwards.
 */
using telmeRex.MSSQL.Models;
using Xunit;

namespace telmeRex.Services.Tests.Core;

public class DebtAndOrderTests(CoreFixture fixture) : IClassFixture<CoreFixture>
{
    /// <summary>
    /// The orders are 15000 and 5000 kopecks. The second is always marked paid, and the first only
    /// when bankPaysFirst. The remaining debt is therefore 0, or 150 for the unpaid 15000 kopecks.
    /// </summary>
    [Theory]
    [InlineData(true, 0)]
    [InlineData(false, 150)]
    public async Task Debt_repayment_leaves_what_the_bank_says_unpaid(bool bankPaysFirst, decimal debtLeft)
    {
        var user = await fixture.AddUserAsync(s => s.BindingCards = [new BindingCard { PAN = "4111********1111", Expiration = "203012" }]);
        var orders = new List<AlfaOrder>();
        foreach (var amount in new[] { 15000L, 5000L })
        {
            orders.Add(await fixture.AddAsync(new AlfaOrder { StaffId = user.StaffId!.Value, AmountKop = amount, CreatedUtc = DateTime.UtcNow.AddHours(-1) }));
        }

        using var core = fixture.Compose();
        core.Bank.SetPaid(orders[1].Id);
        if (bankPaysFirst)
        {
            core.Bank.SetPaid(orders[0].Id);
        }

        // Before repayment, GetBankSettings is expected to list no debt orders, even though both
        // orders already exist.
        Assert.Empty(core.Customers.GetBankSettings(user.Name).DebtOrders);
        core.Debts.RepayDebt(user.StaffId!.Value);

        // Both orders are charged in creation order with the masked card bound above, whether or
        // not the bank reports them paid.
        Assert.Equal([(orders[0].Id, 15000L, "4111********1111"), (orders[1].Id, 5000L, "4111********1111")], core.Bank.Charges);
        Assert.Equal(debtLeft, core.Customers.GetDebtOrdersSum(user.Name));
    }

    [Fact]
    public async Task Order_look_up()
    {
        var user = await fixture.AddUserAsync();
        var closedOrderId = Guid.NewGuid();
        var order = await fixture.AddAsync(new OrderStaff { StaffId = user.StaffId!.Value, Dishes = [new OrderStaffDish { Name = "Tea", Count = 1, Price = 90 }] });
        var closed = await fixture.AddAsync(new OrderStaff { StaffId = user.StaffId.Value, ClosedOrderId = closedOrderId });
        using var core = fixture.Compose();
        IOrderService orders = core.Orders;

        // Looked up by the order's own id, the order returns its single Tea dish.
        Assert.Equal("Tea", Assert.Single(orders.GetOrderById(order.Id.ToString()).Dishes).Name);
        // A closed order is found by its ClosedOrderId, and a string that matches no order returns
        // null.
        Assert.Equal(closed.Id, orders.GetOrderById(closedOrderId.ToString()).Id);
        Assert.Null(orders.GetOrderById("no-such-order"));
    }
}
