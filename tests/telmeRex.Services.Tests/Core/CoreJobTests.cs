/*
 * Runs the core customer, partner and order services, as Core wires them, against the fixture's
 * PostgreSQL database. Each test seeds its own rows, then composes a fresh Core. IClassFixture
 * gives the whole class one CoreFixture, so the database keeps rows from other tests. Each test
 * therefore works only with users it created and queries by their ids or unique names. Results are
 * checked both through service calls and by reading rows back in a new context.
 */
using DocumentFormat.OpenXml.Packaging;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using telmeRex.MSSQL.Models;
using telmeRex.MSSQL.Models.NewCompensation;
using telmeRex.Services.Models;
using telmeRex.Utils;
using Xunit;

namespace telmeRex.Services.Tests.Core;

public class CoreJobTests(CoreFixture fixture) : IClassFixture<CoreFixture>
{
    [Fact]
    public async Task Account()
    {
        var user = await fixture.AddUserAsync(s => s.BindingCards = [new BindingCard { PAN = "4111********1111", Expiration = "203012" }]);
        var point = await fixture.AddAsync(new CateringPoint { Name = "Cafe", NewId = Guid.NewGuid() });
        var now = DateTime.UtcNow;
        // With the default limit of 500, this 200 compensation spend leaves a balance of 300.
        // Together with the 150 purse spend below, it makes SpentSum 350.
        await fixture.AddAsync(new Transaction { StaffId = user.StaffId!.Value, CateringPointId = point.Id, Sum = 200, CompensationSum = 200, DateTimeUtc = now, DateCreatedUtc = now });
        // Paid from the purse and tied to the AlfaOrder through bundle, cart item and transaction.
        // That link gives DebtSum 150 and the single debt order, named after the Cafe point.
        var debt = new Transaction { StaffId = user.StaffId.Value, CateringPointId = point.Id, Sum = 150, PurseSum = 150, DateTimeUtc = now, DateCreatedUtc = now };
        await fixture.AddAsync(new AlfaOrder
        {
            StaffId = user.StaffId.Value, AmountKop = 15000, CreatedUtc = now.AddHours(-1),
            AlfaOrder_Bundle = new AlfaOrder_Bundle { AlfaBundle = new AlfaBundle { AlfaBundle_CartItem = [new AlfaBundle_CartItem { AlfaCartItem = new AlfaCartItem { Transaction = debt } }] } }
        });
        // A vacation starting today, which comes back as a yyyy-MM-dd From date.
        await fixture.AddAsync(new Vacation { StaffId = user.StaffId.Value, DateFrom = DateTime.Today, DateTo = DateTime.Today.AddDays(3) });
        using var core = fixture.Compose();

        var account = core.Customers.Get(user.Name);
        var v3 = await core.Customers.GetV3Async(user.Name);

        Assert.Equal((300m, 350m, 150m), (account.ActualCompensationSum, account.SpentSum, account.DebtSum));
        Assert.Equal((300m, "4111********1111"), (v3.ActualBalance, v3.BankCard));
        Assert.Equal(300m, core.Customers.GetBalance(user.Name).ActualBalance);
        // CurrentLimit is the staff Compensation default, 500.
        Assert.Equal(500m, core.Customers.GetBillingSettings(user.Name).CurrentLimit);
        Assert.Equal("Cafe", Assert.Single(core.Customers.GetBankSettings(user.Name).DebtOrders).RestaurantName);
        Assert.Equal(350m, core.Customers.GetSpentSum(user.Name));
        Assert.Equal(150m, core.Customers.GetDebtOrdersSum(user.Name));
        Assert.Equal(150m, await core.Customers.GetTransactionPurseSumInPeriodAsync(user.Name));
        Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), Assert.Single(core.Customers.GetVacationDaysModel(user.Name).Vacations).From);
        Assert.Throws<UserNullParameterException>(() => core.Customers.Get("nobody"));
    }

    [Fact]
    public async Task Profile()
    {
        var user = await fixture.AddUserAsync();
        using var core = fixture.Compose();
        // RateNewPersonalArea takes no user name, so the user must be signed in first.
        core.SignIn(user);

        var profile = core.Customers.GetProfile(user.Name);
        profile.Phone = "+70000000001";
        profile.HasSeenOnBoarding = true;
        var saved = core.Customers.SaveProfile(user.Name, profile);
        // This call overwrites the phone set through SaveProfile, so +70000000002 is what gets
        // stored.
        core.Customers.SavePhoneForUserStaff("+70000000002", user.Name);
        core.Customers.RateNewPersonalArea(5);

        Assert.Equal(("Petrov", "Moscow", "CH"), (profile.SecondName, profile.CityOffice, Assert.Single(profile.Roles)));
        Assert.True(saved.HasSeenOnBoarding);
        Assert.Equal(user.Name, core.Customers.GetUserNameByUserId(user.Id));
        await using var check = fixture.NewContext();
        var stored = await check.Users.Include(u => u.Staff).SingleAsync(u => u.Id == user.Id);
        Assert.Equal(("+70000000002", (short?)5, true), (stored.Staff.Phone, stored.NewPersonalAreaRating, stored.HasSeenOnBoarding));
        // An unknown user name gives UserNullParameterException with code "0".
        Assert.Equal("0", Assert.Throws<UserNullParameterException>(() => core.Customers.SavePhoneForUserStaff("1", "nobody")).Code);
    }

    [Fact]
    public async Task Avatar()
    {
        var user = await fixture.AddUserAsync();
        using var core = fixture.Compose();
        // The bytes are the ASCII text avatar, so the saved name and content can be checked
        // exactly.
        var bytes = "avatar"u8.ToArray();
        var file = new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", "me.png");

        var url = await core.Customers.UpdateAvatarAsync(user.Name, new AvatarModel { File = file });
        var name = Path.GetFileName(url);
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(fixture.AvatarPath, name)));
        // The file name is the lowercase hex MD5 of the content plus the uploaded file's
        // extension, and the URL ends with it.
        Assert.Equal(Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(bytes)) + ".png", name);
        // Writes a longer file first, then saves shorter content over it. The read-back must equal
        // the new bytes exactly, so SaveFileAsync must leave no tail of the old file.
        await File.WriteAllTextAsync(Path.Combine(fixture.AvatarPath, "old.png"), "a longer old picture");
        await new StorageService().SaveFileAsync(new MemoryStream(bytes), fixture.AvatarPath, "old.png");
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(fixture.AvatarPath, "old.png")));

        // Deleting removes the file from the folder and clears the user's Avatar column.
        await core.Customers.DeleteAvatarAsync(user.Name);
        Assert.False(File.Exists(Path.Combine(fixture.AvatarPath, name)));
        await using var check = fixture.NewContext();
        Assert.Null((await check.Users.SingleAsync(u => u.Id == user.Id)).Avatar);
    }

    /// <summary>
    /// Asking for 20000 stores a FizikLimit of 15000; asking for 9000 stores 9000. The assertion
    /// compares with null unless LimitScheme is 1, so saving must also switch the scheme to 1.
    /// </summary>
    [Theory]
    [InlineData(20000, 15000)]
    [InlineData(9000, 9000)]
    public async Task PrivateLimit_CappedAt15000_AndNotificationQueued(decimal asked, decimal expected)
    {
        var user = await fixture.AddUserAsync();
        using var core = fixture.Compose();

        var account = core.Customers.SaveBilling(user.Name, new BillingModel { BankCardLimit = asked });

        Assert.Equal(expected, account.LimitScheme == 1 ? core.Context.Staff.Single(s => s.Id == user.StaffId).FizikLimit : null);
        // Notification 57, seeded by the fixture, must be queued for the staff email with its
        // subject. Its body must hold the limit as DecimalToSumString formats it with the "Р"
        // sign.
        var mail = await fixture.NewContext().EmailNotifications.SingleAsync(n => n.StaffId == user.StaffId && n.DicNotificationId == 57);
        Assert.Equal(("ivan@client.test", "Лимит изменён"), (mail.Email, mail.Subject));
        Assert.Contains(Convertion.DecimalToSumString(expected, "Р"), mail.Body);
    }

    [Fact]
    public async Task ProductsAndAllowedRestaurants()
    {
        var point = await fixture.AddAsync(new CateringPoint { Name = "Allowed", Address = "Street 1", NewId = Guid.NewGuid() });
        var user = await fixture.AddUserAsync(client: c =>
        {
            c.AllowJoinDelivery = true;
            c.IsJoinDeliveryAddressesFixed = true;
            c.AllowedCateringPointClients = [new AllowedCateringPointClient { CateringPointId = point.Id }];
            // Two join-delivery addresses, one of them deleted, so only Gate 2 may come back.
            c.DeliveryAddresses = [new DeliveryAddress { ProductType = 1, Address = "Gate 2", Lat = 55.7, Lng = 37.6 }, new DeliveryAddress { ProductType = 1, Address = "Old", IsDeleted = true }];
        });
        using var core = fixture.Compose();

        var products = core.Customers.GetAvailableProducts(user.Name);
        // Delivery is on through the client default, join delivery through AllowJoinDelivery, and
        // vending was never enabled.
        Assert.Equal((true, true, false), (products.IsDeliveryAllowed, products.IsJoinDeliveryAllowed, products.IsVendingAllowed));
        // For the same user, the short list leaves JoinDelivery out while its V3 form includes it.
        Assert.DoesNotContain((short)CateringPointProductType.JoinDelivery, core.Customers.GetAvailableProductsShortList(user.Name));
        Assert.Contains((short)CateringPointProductType.JoinDelivery, core.Customers.GetAvailableProductsShortList_V3(user.Name));
        Assert.Equal("Street 1", Assert.Single(core.Customers.GetAllowedRestaurants(user.Name)).RestaurantAddress);
        Assert.True(core.Customers.CheckAllowedRestaurant(point.Id, user.Name));
        Assert.Equal("Gate 2", Assert.Single(core.Customers.GetClientAllowedJoinDeliveryAddresses(user.Name)).Address);
        // Point id 0 is rejected with ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => core.Customers.CheckAllowedRestaurant(0, user.Name));
    }

    [Fact]
    public async Task PaymentOpportunity()
    {
        var point = await fixture.AddAsync(new CateringPoint { Name = "Cafe", NewId = Guid.NewGuid() });
        var user = await fixture.AddUserAsync();
        // The card id is passed later as the hex text of its value, "ABCDEF".
        var card = await fixture.AddAsync(new Card { Id = 0xABCDEF, StaffId = user.StaffId });
        // The rule's window excludes the current time, yet GetCustomerCompensationInfoAsync still
        // lists the rule with that From time.
        var (from, to) = CoreFixture.MinutesExcludingNow();
        var multi = await fixture.AddUserAsync(s => s.IsMultiCompensation = true);
        await fixture.AddAsync(new CompensationRule { StaffId = multi.StaffId!.Value, ProductId = 1, Sum = 300, TimeFrom = TimeSpan.FromMinutes(from), TimeTo = TimeSpan.FromMinutes(to), DateFromUtc = DateTime.UtcNow.AddDays(-1) });
        using var core = fixture.Compose();
        var delivery = CateringPointProductType.Delivery;

        // The same 300 order at the same point is looked up four ways: by user name, by int user
        // id, by card number and, after SignIn, by the point's Guid. Each must allow 300
        // compensation with code 0.
        var byName = await core.Customers.GetPaymentOpportunity(user.Name, 0, 300, point.Id, delivery, null, null);
        var byUserId = await core.Customers.GetPaymentOpportunity(null, 0, 300, point.Id, delivery, user.Id, null);
        var byCard = await core.Customers.GetPaymentOpportunity(null, 0, 300, point.Id, delivery, null, card.Id.ToString("X"));
        core.SignIn(user);
        var byGuid = await core.Customers.GetCustomerPaymentOpportunity(300, point.NewId, delivery, null);
        core.SignIn(multi);
        var info = await core.Customers.GetCustomerCompensationInfoAsync(point.NewId, delivery);

        Assert.All(new[] { byName, byUserId, byCard, byGuid }, r => Assert.Equal((0, 300m), (r.Code, r.Value.CompensationSum)));
        Assert.Equal(TimeSpan.FromMinutes(from), Assert.Single(info.MultiCompensation).From);
        // An unknown user name throws rather than returning a code.
        await Assert.ThrowsAsync<UserNullParameterException>(() => core.Customers.GetPaymentOpportunity("nobody", -1, 1, point.Id, delivery, null, null));
    }

    [Fact]
    public async Task DecompositionUserSum()
    {
        var user = await fixture.AddUserAsync();
        using var core = fixture.Compose();

        // An 800 sum against the default 500 compensation splits into 500 compensation and 300
        // surcharge. The result's values are read through reflection, by property name.
        var result = core.Customers.DecompositionUserSum(DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"), 800, user.Id, null);

        decimal Read(string name) => (decimal)result.GetType().GetProperty(name)!.GetValue(result)!;
        Assert.Equal((800m, 300m, 500m), (Read("Sum"), Read("Surcharge"), Read("Compensation")));
    }

    [Fact]
    public async Task BindTelmerexCard()
    {
        var user = await fixture.AddUserAsync(client: c => c.IsCardTelmeRexAllow = true);
        using var core = fixture.Compose();
        var cardId = 7_000_123L;

        // Binding takes the full card number as text but stores the Card row under the short id
        // 7000123. GetV3Async reports the full number again.
        await core.Customers.BindTelmerexCardAsync(ExtendedCard.GetCardIdFullNumber(cardId).ToString(), user.Name);

        await using var check = fixture.NewContext();
        Assert.Equal(user.StaffId, (await check.Cards.SingleAsync(c => c.Id == cardId)).StaffId);
        Assert.Equal(ExtendedCard.GetCardIdFullNumber(cardId), (await core.Customers.GetV3Async(user.Name)).CardId);
    }

    [Fact]
    public void AppConfig()
    {
        using var core = fixture.Compose();

        // FixedOptionsMonitor hands back the fixture's own object, so the service must return that
        // very instance.
        Assert.Same(fixture.AppConfig, core.Customers.GetAppConfig());
    }

    [Fact]
    public async Task CancelOrder()
    {
        var user = await fixture.AddUserAsync();
        var order = await fixture.AddAsync(new OrderStaff { StaffId = user.StaffId!.Value, OrderType = OrderDeliveryType.Delivery });
        // A committed order, which cancelling must refuse.
        var sent = await fixture.AddAsync(new OrderStaff { StaffId = user.StaffId.Value, CommittedUtc = DateTime.UtcNow });
        using var core = fixture.Compose();
        core.SignIn(user);

        // Cancelling the uncommitted order marks it deleted, sets status 2 and records the
        // signed-in user's id as UpdatedBy.
        Assert.True(await core.Customers.CancelOrderAsync(user.Name, order.Id));
        var stored = await fixture.NewContext().OrderStaff.SingleAsync(o => o.Id == order.Id);
        Assert.Equal((true, 2, user.Id), (stored.IsDeleted, stored.StatusId, stored.UpdatedBy));
        // The committed order gives ValidationParameterException with code "1". Cancelling the
        // first order again gives ResultNullParameterException, since it is already deleted.
        Assert.Equal("1", (await Assert.ThrowsAsync<ValidationParameterException>(() => core.Customers.CancelOrderAsync(user.Name, sent.Id))).Code);
        await Assert.ThrowsAsync<ResultNullParameterException>(() => core.Customers.CancelOrderAsync(user.Name, order.Id));
    }

    [Fact]
    public async Task PushTokens()
    {
        var user = await fixture.AddUserAsync();
        using var core = fixture.Compose();

        // Saves two tokens on two devices. Deleting by token value t2 leaves only the first, with
        // the id returned when it was saved.
        var id = await core.Customers.SaveUserPushTokenAsync(user.Name, new() { FCMToken = "t1", DeviceId = "d1", DeviceInfo = "phone" });
        await core.Customers.SaveUserPushTokenAsync(user.Name, new() { FCMToken = "t2", DeviceId = "d2" });
        await core.Customers.DeleteUserPushTokenAsync(user.Name, "t2");

        var token = Assert.Single(await core.Customers.GetUserPushTokensAsync(user.Name));
        Assert.Equal((id, "t1", "phone"), (token.Id, token.FCMToken, token.DeviceInfo));
    }

    [Fact]
    public async Task Partners()
    {
        using var core = fixture.Compose();
        // A random suffix makes the legal name unique, so the emails from this test can be picked
        // out by subject in the shared database.
        var legalName = "OOO Vkusno " + Guid.NewGuid().ToString("N")[..6];

        await core.Partners.CallMeBackAsync(new CallMeBackPartnersModel { Name = legalName, Email = "a@b.test", Phone = "+7 900" });
        await core.Partners.JoinAsync(new JoinPartnersModel
        {
            LegalName = legalName, Inn = "7701234567", HeadName = "Sidorov", BankName = "Bank", WithNds = true, NdsRate = 20, Email = "boss@vkusno.test",
            RestaurantName = "Vkusno", Address = "Tverskaya 1", Site = "https://vkusno.test", Comment = "Lunches", ContactName = "Olga",
            ContactPosition = "Manager", Phone = "+7 900 000-00-00", Kpp = "770101001", Ogrn = "1027700000000", LegalAddress = "Moscow, Tverskaya 1",
            HeadPosition = "Director", Bik = "044525225", CorrespondentAccount = "30101810400000000225", SettlementAccount = "40702810900000000001"
        });

        // Ordered by Id: the call-me-back mail comes first and holds the phone, and the join mail
        // comes second with one Word attachment.
        var mails = await fixture.NewContext().EmailNotifications.Include(n => n.Attachments).Where(n => n.Subject.EndsWith(legalName)).OrderBy(n => n.Id).ToListAsync();
        Assert.Equal(2, mails.Count);
        Assert.All(mails, m => Assert.Equal("partners@telmerex.test", m.Email));
        Assert.Contains("+7 900", mails[0].Body);
        var attachment = Assert.Single(mails[1].Attachments);
        using var doc = WordprocessingDocument.Open(new MemoryStream(attachment.Content), false);
        var text = doc.MainDocumentPart!.Document!.Body!.InnerText;
        Assert.Contains($"Наименование: {legalName}", text);
        Assert.Contains("ИНН: 7701234567", text);
        Assert.Contains("Ставка НДС: 20%", text);
        Assert.Contains("40702810900000000001", text);
        // The Word text may contain @ only within the email address that was given.
        Assert.DoesNotContain("@", text.Replace("boss@vkusno.test", ""));
    }
}
