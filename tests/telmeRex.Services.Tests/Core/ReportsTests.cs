/*
 * Tests the report queries over one seeded payment, with an optional linked order, plus extra
 * charges and refunds. The tests cover the delivery order report, spending, charges, totals, the
 * operation list with its types and signs, operation details, and the order status shown for each
 * case. AddPaymentAsync creates a fresh user and point for every test, so each report is expected
 * to see only that user's rows.
 */
using telmeRex.MSSQL.Models;
using telmeRex.Services.Models.Customer;
using telmeRex.Services.Models.Reports.Operations;
using telmeRex.Services.Models.Transactions;
using telmeRex.Utils;
using Xunit;

namespace telmeRex.Services.Tests.Core;

public class ReportsTests(CoreFixture fixture) : IClassFixture<CoreFixture>
{
    /// <summary>
    /// Seeds a user with a phone, a point with a legal entity, and a payment a minute old of 300,
    /// split into 200 compensation and 100 purse. When a callback is given, it also adds a Delivery
    /// order for that payment with one Pie dish, due an hour later.
    /// </summary>
    private async Task<(User User, Transaction Payment)> AddPaymentAsync(Action<OrderStaff> order = null)
    {
        var user = await fixture.AddUserAsync(s => s.Phone = "+79001234567");
        var point = await fixture.AddPointAsync("Report cafe", p => p.LegalEntity = "OOO Report");
        var now = DateTime.UtcNow.AddMinutes(-1);
        var payment = await fixture.AddAsync(new Transaction
        {
            StaffId = user.StaffId!.Value, CateringPointId = point.Id, Sum = 300, CompensationSum = 200, PurseSum = 100, DateTimeUtc = now, DateCreatedUtc = now
        });
        if (order != null)
        {
            var newOrder = new OrderStaff
            {
                StaffId = user.StaffId.Value, TransactionId = payment.Id, CateringPointId = point.Id, CreatedUtc = now, OrderTimeUtc = now.AddHours(1),
                TypeId = (int)DicOrderType.Values.Delivery, Dishes = [new OrderStaffDish { Name = "Pie", Count = 1, Price = 300 }]
            };
            // The callback runs before AddAsync, so whatever it changes is what gets saved.
            order(newOrder);
            await fixture.AddAsync(newOrder);
        }

        return (user, payment);
    }

    [Fact]
    public async Task Reports()
    {
        var (user, payment) = await AddPaymentAsync(o => o.OrderType = OrderDeliveryType.JoinDelivery);
        var other = await fixture.AddUserAsync();
        // The charge is two minutes old, older than the payment, and its 500 + 100 shows up as a
        // single 600 Charge operation listed after the payment.
        await fixture.AddAsync(new Charge { StaffId = user.StaffId!.Value, CompensationSum = 500, OrganizationLimitSum = 100, DateTimeUtc = DateTime.UtcNow.AddMinutes(-2) });
        using var core = fixture.Compose();

        var delivery = core.Reports.GetDeliveryOrderReport(user.Name, "A", payment.CateringPointId.ToString(), DateTime.UtcNow.AddDays(-1), DateTime.UtcNow);
        var spending = core.Reports.GetSpendingReport(user.Name);
        var charge = Assert.Single(core.Reports.GetChargesReport(user.Name));
        var total = await core.Reports.GetTotalOperations(user.Name, new TotalOperationsFilter { From = DateTime.Today });
        var operations = await core.Reports.SelectOperationsAsync(user.Name, new CustomerOperationFilter());
        var details = await core.Reports.FindOperationDetails(user.Name, (int)payment.Id);

        var order = Assert.Single(delivery.Orders);
        // The report shows the restaurant name as "name (legal entity)".
        Assert.Equal(("Report cafe (OOO Report)", "+79001234567", "Pie"), (order.RestaurantName, order.UserPhone, Assert.Single(order.Items).Name));
        Assert.Equal((300m, 200m, 100m, "Report cafe"), (spending.TotalSum, spending.TotalCompensationSpentSum, spending.TotalPersonalLimitSpentSum, Assert.Single(spending.Items).RestaurantName));
        Assert.Equal((500m, 100m), (charge.CompensationChargedSum, charge.OrganizationLimitChargedSum));
        // BankCardSum matches the 100 purse part of the payment. The total counts 2 operations,
        // the payment and the charge.
        Assert.Equal((300m, 200m, 100m, 2), (total.Sum, total.CompensationSum, total.BankCardSum, total.OperationsTotalCount));
        Assert.Equal([(OperationType.Payment, 300m), (OperationType.Charge, 600m)], operations.Items.Select(o => (o.Type, o.Sum)));
        Assert.Equal(OrderDeliveryType.JoinDelivery, operations.Items[0].OrderDelivery.DeliveryType);
        Assert.Equal(("OOO Report", "Pie", 100m), (details.Restaurant.LegalEntity, Assert.Single(details.OrderDelivery.Items).Name, details.PaymentDetails.PurseSum));
        // Another user asking for this payment's details is refused with AccessDeniedException.
        await Assert.ThrowsAsync<AccessDeniedException>(() => core.Reports.FindOperationDetails(other.Name, (int)payment.Id));
    }

    [Fact]
    public async Task Operation_types_shown()
    {
        var (user, payment) = await AddPaymentAsync();
        var staffId = user.StaffId!.Value;
        var now = DateTime.UtcNow;
        // A child transaction of -40 under the payment is shown as a Cancel of 40, and the parent
        // payment then gets the Canceled status.
        await fixture.AddAsync(new Transaction { StaffId = staffId, ParentTransactionId = payment.Id, Sum = -40, DateTimeUtc = now, DateCreatedUtc = now });
        await fixture.AddAsync(new Charge { StaffId = staffId, CompensationSum = 500, DateTimeUtc = now.AddMinutes(-3) });
        await fixture.AddAsync(new Charge { StaffId = staffId, CompensationSum = -70, DateTimeUtc = now.AddMinutes(-4) });
        using var core = fixture.Compose();

        var operations = (await core.Reports.SelectOperationsAsync(user.Name, new CustomerOperationFilter())).Items;

        // The expected order is newest first: the cancel (now), the payment (-1 min), the charge
        // (-3 min), then the negative charge (-4 min), which is shown as Debiting with its minus
        // sign kept.
        Assert.Equal(
            [(OperationType.Cancel, 40m, (OrderStatus?)null), (OperationType.Payment, 300m, OrderStatus.Canceled), (OperationType.Charge, 500m, null), (OperationType.Debiting, -70m, null)],
            operations.Select(o => (o.Type, o.Sum, o.OrderStatus)));
    }

    /// <summary>
    /// The rows are status id, order type, order time relative to now in minutes, and the expected
    /// status. Status 0 Delivery due in an hour is OrderAccepted. Status 1 Preorder already due is
    /// Complete. Status 1 Delivery an hour past due is null. Status 3 is Canceled. Status 0 Inhouse
    /// is null.
    /// </summary>
    [Theory]
    [InlineData(0, DicOrderType.Values.Delivery, 60, OrderStatus.OrderAccepted)]
    [InlineData(1, DicOrderType.Values.Preorder, -10, OrderStatus.Complete)]
    [InlineData(1, DicOrderType.Values.Delivery, -60, null)]
    [InlineData(3, DicOrderType.Values.Inhouse, 60, OrderStatus.Canceled)]
    [InlineData(0, DicOrderType.Values.Inhouse, 60, null)]
    public async Task Order_status_in_reports(int statusId, DicOrderType.Values type, int minutesFromNow, OrderStatus? expected)
    {
        var (user, payment) = await AddPaymentAsync(o => (o.StatusId, o.TypeId, o.OrderTimeUtc) = (statusId, (int)type, DateTime.UtcNow.AddMinutes(minutesFromNow)));
        using var core = fixture.Compose();

        var details = await core.Reports.FindOperationDetails(user.Name, (int)payment.Id);
        var item = Assert.Single((await core.Reports.SelectOperationsAsync(user.Name, new CustomerOperationFilter())).Items);

        // Details and the operation list must agree on the status.
        Assert.Equal((expected, expected), (details.OrderStatus, item.OrderStatus));
    }
}
