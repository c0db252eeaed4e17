/*
 * Tests the customer-facing rules of the composed core: the payment-opportunity branches, period
 * spending and balance, bank card expiry, refusals when binding a Telmerex card, and the
 * restaurant allow-list check. Each test seeds its own catering points, users and related rows
 * through the class-shared CoreFixture, then builds the services with fixture.Compose() and
 * disposes them at the end of the test. The InlineData strings or flags choose which staff, client
 * and extra rows get seeded. Because the fixture database is shared by every test in the class,
 * each test creates its own user and points rather than relying on rows seeded elsewhere.
 */
using telmeRex.MSSQL.Models;
using telmeRex.MSSQL.Models.NewCompensation;
using telmeRex.Shared.Enums;
using telmeRex.Utils;
using Xunit;

namespace telmeRex.Services.Tests.Core;

public class CoreRuleTests(CoreFixture fixture) : IClassFixture<CoreFixture>
{
    /// <summary>
    /// The code column is the expected result.Code. The message column is a fragment the refusal
    /// message must contain. A null message marks success, where the assertion expects the first
    /// 500 of the sum to be compensation and the rest to go to the purse.
    /// </summary>
    [Theory]
    [InlineData("debt without card", 800, 1, "привязать банковскую карту")]
    [InlineData("no delivery product", 300, 2, "в связи с настройками")]
    [InlineData("restaurant not allowed", 300, 4, "запрещена работодателем")]
    [InlineData("restaurant not allowed, multi-compensation", 300, 4, "доступна с")]
    [InlineData("time limit", 300, 5, "ограничения на траты")]
    [InlineData("exceeding the limit", 800, 3, "недостаточно средств")]
    [InlineData("success", 300, 0, null)]
    [InlineData("success, rest to the bank card", 800, 0, null)]
    public async Task GetPaymentOpportunity_Branches(string scenario, decimal sum, int code, string message)
    {
        var point = await fixture.AddAsync(new CateringPoint { Name = "Cafe", NewId = Guid.NewGuid() });
        var other = await fixture.AddAsync(new CateringPoint { Name = "Other", NewId = Guid.NewGuid() });
        // The same minute range is used for the staff time limit and for the multi-compensation
        // rule window. The "time limit" scenario expects code 5, and the multi-compensation
        // scenario expects code 4 with a message naming when the product is "available from".
        var (from, to) = CoreFixture.MinutesExcludingNow();
        var user = await fixture.AddUserAsync(s =>
        {
            // IsFizik is turned on for "debt without card" and for "success, rest to the bank
            // card", both with a FizikLimit of 1000. The other scenarios leave it off.
            s.IsFizik = scenario.StartsWith("debt") || scenario.Contains("bank card");
            s.FizikLimit = 1000;
            s.IsMultiCompensation = scenario.Contains("multi");
            (s.TimeLimitFrom, s.TimeLimitTo) = scenario == "time limit" ? (from, to) : (0, 0);
            // Only the bank-card success scenario gets a bound card. The debt scenario has none,
            // and its expected message asks the user to bind a bank card.
            s.BindingCards = scenario.Contains("bank card") ? [new BindingCard { PAN = "4111********1111", Expiration = "203012" }] : [];
        }, c =>
        {
            c.IsDeliveryAllow = scenario != "no delivery product";
            // For "restaurant not allowed" the allow-list names only the other point for Delivery,
            // so the point being paid at is missing from it. Every other scenario gets an empty
            // list, which AllowedRestaurant_ListedOrNoList shows counts as allowed.
            c.AllowedCateringPointClients = scenario == "restaurant not allowed"
                ? [new AllowedCateringPointClient { CateringPointId = other.Id, ProductId = (short)CateringPointProductType.Delivery }]
                : [];
        });
        if (scenario.StartsWith("debt"))
        {
            // An hour-old AlfaOrder of 15000 kopecks gives this staff an outstanding debt.
            // DebtAndOrderTests shows that an unpaid order of this size is reported as a debt of
            // 150.
            await fixture.AddAsync(new AlfaOrder { StaffId = user.StaffId!.Value, AmountKop = 15000, CreatedUtc = DateTime.UtcNow.AddHours(-1) });
        }
        if (scenario.Contains("multi"))
        {
            // A rule for product 1 worth 500, valid since yesterday, whose daily window is the
            // same minute range used above.
            await fixture.AddAsync(new CompensationRule { StaffId = user.StaffId!.Value, ProductId = 1, Sum = 500, TimeFrom = TimeSpan.FromMinutes(from), TimeTo = TimeSpan.FromMinutes(to), DateFromUtc = DateTime.UtcNow.AddDays(-1) });
        }
        using var core = fixture.Compose();

        var result = await core.Customers.GetPaymentOpportunity(user.Name, 0, sum, point.Id, CateringPointProductType.Delivery, null, null);

        Assert.Equal(code, result.Code);
        if (message == null)
        {
            Assert.Null(result.Value.Message);
            // Worked example: a sum of 300 expects (300, 0), and a sum of 800 expects (500, 300).
            Assert.Equal((Math.Min(sum, 500m), sum - Math.Min(sum, 500m)), (result.Value.CompensationSum, result.Value.PurseSum));
        }
        else
        {
            Assert.Contains(message, result.Value.Message);
        }
    }

    [Theory]
    [InlineData(ChargeRule.Daily)]
    [InlineData(ChargeRule.Weekly)]
    [InlineData(ChargeRule.Monthly)]
    public async Task Period_CountsOnlyTheCurrentPeriodsTransactions(ChargeRule rule)
    {
        var today = DateTime.Today;
        // The weekly period starts on Monday, because ((DayOfWeek + 6) % 7) counts the days since
        // Monday. Sunday (0) steps back 6 days and Wednesday (3) steps back 2. The monthly period
        // starts on the 1st, and daily starts today at local midnight.
        var start = rule switch
        {
            ChargeRule.Weekly => today.AddDays(-(((int)today.DayOfWeek + 6) % 7)),
            ChargeRule.Monthly => today.AddDays(1 - today.Day),
            _ => today
        };
        // The end is one period after the start: 1 day, 7 days or 1 calendar month.
        var end = rule switch { ChargeRule.Weekly => start.AddDays(7), ChargeRule.Monthly => start.AddMonths(1), _ => start.AddDays(1) };
        var user = await fixture.AddUserAsync(s => s.ChargeRuleId = (int)rule);
        var startUtc = start.ToUniversalTime();
        // This transaction lies exactly on the period start and must be counted.
        await fixture.AddAsync(new Transaction { StaffId = user.StaffId!.Value, Sum = 10, CompensationSum = 10, DateTimeUtc = startUtc, DateCreatedUtc = startUtc });
        // This transaction is one second before the start and must be left out. It has the same
        // DateCreatedUtc as the first one, so only DateTimeUtc separates the two.
        await fixture.AddAsync(new Transaction { StaffId = user.StaffId.Value, Sum = 100, CompensationSum = 100, DateTimeUtc = startUtc.AddSeconds(-1), DateCreatedUtc = startUtc });
        using var core = fixture.Compose();

        var account = await core.Customers.GetV3Async(user.Name);

        // Period bounds come back as strings, so they are compared in this round-trip format that
        // includes fractional seconds and the offset.
        const string format = "yyyy-MM-ddTHH:mm:ss.fffffffzzz";
        // Only the 10 counts as spent, so 500 - 10 leaves a balance of 490.
        Assert.Equal((10m, 490m), (account.SpentSum, account.ActualBalance));
        Assert.Equal((startUtc.ToString(format), end.ToUniversalTime().ToString(format)), (account.PeriodStartUtc, account.PeriodEndUtc));
    }

    [Fact]
    public async Task Card_is_not_expired_before_the_end_of_its_expiry_month()
    {
        // The card expires next month (yyyyMM), so both Get and GetV3Async must report it as not
        // expired.
        var expiration = DateTime.UtcNow.AddMonths(1).ToString("yyyyMM");
        var user = await fixture.AddUserAsync(s => s.BindingCards = [new BindingCard { PAN = "2200********0001", Expiration = expiration }]);
        using var core = fixture.Compose();

        Assert.Equal((false, false), (core.Customers.Get(user.Name).BankCardHasExpired, (await core.Customers.GetV3Async(user.Name)).BankCardHasExpired));
    }

    [Theory]
    [InlineData("no staff", typeof(UserNullParameterException), "1")]
    [InlineData("product off", typeof(AccessDeniedException), "2")]
    [InlineData("already has a card", typeof(AccessDeniedException), "3")]
    [InlineData("wrong number", typeof(ValidationParameterException), "1")]
    [InlineData("card of another staff", typeof(ValidationParameterException), "2")]
    public async Task BindTelmerexCard_RefusalCodes(string scenario, Type exception, string code)
    {
        // A random id in a seven-digit range lowers the chance of clashing with cards that other
        // tests add to the shared database.
        var cardId = Random.Shared.NextInt64(1_000_000, 9_000_000);
        // GetCardIdFullNumber turns the id into the full card number that the user would enter.
        var number = ExtendedCard.GetCardIdFullNumber(cardId).ToString();
        // The "no staff" user is added directly, without a staff record, so the expected exception
        // is UserNullParameterException with code 1.
        var user = scenario == "no staff"
            ? await fixture.AddAsync(new User { Name = "user-" + Guid.NewGuid().ToString("N") })
            : await fixture.AddUserAsync(client: c => c.IsCardTelmeRexAllow = scenario != "product off");
        if (scenario == "already has a card")
        {
            // The existing card uses cardId + 1, so the staff already owns a card other than the
            // one being bound.
            await fixture.AddAsync(new Card { Id = cardId + 1, StaffId = user.StaffId });
        }
        if (scenario == "card of another staff")
        {
            var owner = await fixture.AddUserAsync();
            // Here the very card being bound already belongs to a different staff member.
            await fixture.AddAsync(new Card { Id = cardId, StaffId = owner.StaffId });
        }
        if (scenario == "wrong number")
        {
            // Adds one to the last digit modulo 10 (…7 becomes …8, …9 becomes …0), so the number
            // no longer matches the card id.
            number = number[..^1] + (char)('0' + (number[^1] - '0' + 1) % 10);
        }
        using var core = fixture.Compose();

        // The cast requires every expected exception type to derive from ParameterException, whose
        // Code is compared as a string.
        var error = (ParameterException)await Assert.ThrowsAsync(exception, () => core.Customers.BindTelmerexCardAsync(number, user.Name));

        Assert.Equal(code, error.Code);
    }

    /// <summary>
    /// A null flag means an empty allow-list, which is allowed. True lists point 7, which is
    /// allowed. False lists only point 8, so point 7 is refused. Both lists also hold a deleted
    /// Delivery entry for point 9.
    /// </summary>
    [Theory]
    [InlineData(null, true)]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public void AllowedRestaurant_ListedOrNoList(bool? listsThisRestaurant, bool allowed)
    {
        var client = new Client();
        if (listsThisRestaurant != null)
        {
            client.AllowedCateringPointClients.Add(new AllowedCateringPointClient { CateringPointId = listsThisRestaurant.Value ? 7 : 8, ProductId = (short)CateringPointProductType.Delivery });
            client.AllowedCateringPointClients.Add(new AllowedCateringPointClient { CateringPointId = 9, ProductId = (short)CateringPointProductType.Delivery, DeletedUtc = DateTime.UtcNow });
        }
        using var core = fixture.Compose();

        Assert.Equal(allowed, core.Customers.CheckAllowedCateringPointClients(7, new Staff { Client = client }, CateringPointProductType.Delivery));
        // All entries are for Delivery, so TakeAway at point 7 is expected to pass whatever the
        // list holds.
        Assert.True(core.Customers.CheckAllowedCateringPointClients(7, new Staff { Client = client }, CateringPointProductType.TakeAway));
    }
}
