/*
 * Lists a user's transactions page by page and records payments made by staff members.
 * GetTransactionsList reads one page from TransactionRepository, parses each row's JSON order
 * items and inverts the sign of every sum. Pay and Pay_V3 both check that the creating user
 * exists, then resolve the paying staff through GetStaffToPay, either by card or by user. They
 * then call SavePayment or SavePayment_V3, which check the payment opportunity and save a
 * TransactionBase. The older path reports opportunity and save failures as anonymous objects
 * carrying codes 400 or 500, while the V3 path throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Authentication;
using System.Threading.Tasks;
using telmeRex.API.Shared.Models.Payments;
using telmeRex.MSSQL.Models;
using telmeRex.MSSQL.Repositories;
using telmeRex.Services.Models;
using telmeRex.Services.Models.Transactions;
using telmeRex.Utils;
using Newtonsoft.Json;
using telmeRex.Services.Models.Payments;
using telmeRex.Shared.Enums;

namespace telmeRex.Services;

/// <summary>
/// Primary-constructor parameters are copied into readonly fields, and the settings go to the base
/// Service, which exposes ServiceSettings.WebsiteDomain for logo paths.
/// </summary>
public class TransactionService(
    IServiceSettings serviceSettings,
    TransactionRepository transactionRepository,
    UserRepository userRepository,
    PaymentOpportunityService paymentOpportunityService,
    StaffRepository staffRepository,
    TransactionBaseRepository transactionBaseRepository,
    CustomerService customerService)
    : Service(serviceSettings)
{
    private readonly TransactionRepository _transactionRepository = transactionRepository;
    private readonly TransactionBaseRepository _transactionBaseRepository = transactionBaseRepository;
    private readonly CustomerService _customerService = customerService;
    private readonly UserRepository _userRepository = userRepository;
    private readonly PaymentOpportunityService _paymentOpportunityService = paymentOpportunityService;
    private readonly StaffRepository _staffRepository = staffRepository;

    /// <summary>
    /// Total comes from the repository's out count and covers all matching rows, not just this
    /// page. Items is a LINQ Select, so the projection and its JSON parsing run only when Items is
    /// enumerated.
    /// </summary>
    public TransactionsListModel GetTransactionsList(string userName, int page = 1, int limit = 50, int? type = null)
    {
        var staffTransactions = _transactionRepository.GetTransactionsForStaff(userName, page, limit, type, out var resultsCount);

        return new TransactionsListModel
        {
            Total = resultsCount,
            Page = page,
            Items = staffTransactions.Select(t =>
            {
                // A null or empty OrderItems gives null. Otherwise it must be a JSON array of
                // objects with the keys OrderItemName, OrderItemCount and OrderItemPrice, and a
                // missing key throws. Prices are parsed with the en-US culture, so "12.50" reads
                // as 12.50 whatever the server culture.
                var orderItems = string.IsNullOrEmpty(t.OrderItems)
                    ? null
                    : JsonConvert
                        .DeserializeObject<List<Dictionary<string, string>>>(t.OrderItems)
                        .Select(s => new OrderStaffItemModel
                        {
                            Name = s["OrderItemName"],
                            Count = Convert.ToInt32(s["OrderItemCount"]),
                            Price = Convert.ToDecimal(s["OrderItemPrice"], new CultureInfo("en-US"))
                        })
                        .ToList();

                // Both dates are marked Utc before formatting, so the zzz offset comes out as
                // +00:00. Every sum is negated, so a stored 150 is returned as -150 and a stored
                // -150 as 150.
                return new TransactionModel
                {
                    Id = t.Id,
                    DateTimeUtc = DateTime.SpecifyKind(t.DateTimeUtc, DateTimeKind.Utc).ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
                    DateCreatedUtc = DateTime.SpecifyKind(t.DateCreatedUtc, DateTimeKind.Utc).ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
                    Type = t.Type,
                    CateringPointId = t.CateringPointId,
                    CateringPointName = t.CateringPointName,
                    CateringPointAddress = t.CateringPointAddress,
                    CateringPointLogo = LogoPathBuilder.LogoPath(t.CateringPointLogo, ServiceSettings.WebsiteDomain),
                    Sum = -t.Sum,
                    CompensationSum = -t.CompensationSum,
                    SurchargeSum = -t.SurchargeSum,
                    PurseSum = -t.PurseSum,
                    IsPurseSumPaid = t.IsPurseSumPaid,
                    OrderItems = orderItems
                };
            })
        };
    }

    /// <summary>
    /// A static list of type codes paired with fixed display labels, returned as a non-generic
    /// IList in the order written.
    /// </summary>
    public static IList GetTransactionTypes()
    {
        return new List<KeyValuePair<byte, string>>
        {
            new((byte)TransactionType.Menu, "Меню"),
            new((byte)TransactionType.Vending, "Вендинг"),
            new((byte)TransactionType.DeliveryFromRestaurant, "Доставка из ресторана"),
            new((byte)TransactionType.SelfService, "Линия раздачи"),
            new((byte)TransactionType.QrPayment, "QR-оплата"),
            new((byte)TransactionType.OnlinePayment, "Оплата на терминале"),
            new((byte)TransactionType.Delivery, "Самовывоз"),
            new((byte)TransactionType.DeliveryWithPhone, "Доставка по телефону"),
            new((byte)TransactionType.TelmeRexApp, "draleFen онЛайн"),
            new((byte)TransactionType.DeliveryOld, "Доставка"),
            new((byte)TransactionType.DeliveryOldPayment, "Оплата доставки"),
            new((byte)TransactionType.DoubleMargin, "Бизнес ланч")
        };
    }

    /// <summary>
    /// The return value is either a PaymentResult or an anonymous object with code and message.
    /// Missing users and staff still surface as exceptions, because those checks run before
    /// SavePayment's try block.
    /// </summary>
    public object Pay(string userName, PaymentModel model)
    {
        var createdByUser = _userRepository.GetUserByName(userName);
        if (createdByUser == null || createdByUser.IsDeleted)
            throw new AuthenticationException("User creator was not found");

        var staff = GetStaffToPay(model, userName, out var cardId);
        // Pay_V3 makes no such check, so multi-compensation staff can only pay through it.
        if (staff.IsMultiCompensation)
            throw new AccessDeniedException("User with new MultiCompensation cannot use this method API", null);

        return SavePayment(createdByUser,
            model.CateringPointId, model.Sum, staff, model.Type,
            model.DeviceId, model.DeviceTransactionId, cardId,
            model.ExternalId, model.ExternalDeviceId);
    }

    /// <summary>
    /// Follows the same lookups as Pay but skips the multi-compensation check. A rejected payment
    /// opportunity arrives as a thrown exception rather than an error object.
    /// </summary>
    public async Task<PaymentResult> Pay_V3(string userName, PaymentModel model)
    {
        var createdByUser = _userRepository.GetUserByName(userName);
        if (createdByUser == null || createdByUser.IsDeleted)
            throw new AuthenticationException("User creator was not found");

        var staff = GetStaffToPay(model, userName, out var cardId);

        return await SavePayment_V3(createdByUser,
            model.CateringPointId, model.Sum, staff, model.Type,
            model.DeviceId, model.DeviceTransactionId, cardId,
            model.ExternalId, model.ExternalDeviceId);
    }

    /// <summary>
    /// cardId is set only in the card branch. SavePayment_V3 later uses a null cardId to choose the
    /// QrPayment product type.
    /// </summary>
    private Staff GetStaffToPay(PaymentModel model, string userName, out long? cardId)
    {
        cardId = null;
        Staff staff;

        if (string.IsNullOrEmpty(model.CardId))
        {
            // When no UserId is given, the creator named by userName is also the staff member who
            // pays.
            var user = model.UserId == null ? _userRepository.GetUserByName(userName) : _userRepository.GetUserById(model.UserId.Value);
            if (user?.Staff == null || user.Staff.IsDeleted)
                throw new AuthenticationException("Staff User was not found");

            staff = user.Staff;
        }
        else
        {
            // A CardId that TryParseHex cannot read yields null and is rejected. The parsed
            // numeric CardId is then used both for the lookup and as the stored cardId.
            var extendedCard = ExtendedCard.TryParseHex(model.CardId);
            if (extendedCard == null)
                throw new ResultNullParameterException("Card number is not correct", null);

            staff = _staffRepository.GetStaffByCardId(extendedCard.CardId);
            if (staff == null || staff.IsDeleted)
                throw new AuthenticationException("Staff was not found");
            cardId = extendedCard.CardId;
        }

        return staff;
    }

    /// <summary>
    /// The try block turns any exception, including one thrown by the repository save, into a code
    /// 500 object. A refused opportunity returns code 400 with the message built by
    /// GetPaymentOpportunityMessage.
    /// </summary>
    private object SavePayment(User createdByUser, int cateringPointId, decimal sum, Staff staff, byte type,
        int? deviceId, int? deviceTransactionId, long? cardId = null, string externalId = null, string externalDeviceId = null)
    {
        try
        {
            var dateUtc = DateTime.UtcNow;

            // The opportunity check receives the server's local time, while the transaction itself
            // stores the UTC instant.
            var paymentOpportunity = _paymentOpportunityService.GetPaymentOpportunity(staff, dateUtc.ToLocalTime(), sum);
            var errorMessage = PaymentOpportunityService.GetPaymentOpportunityMessage(paymentOpportunity);

            if (paymentOpportunity != PaymentOpportunityType.Success)
            {
                return new { code = 400, message = errorMessage };
            }

            // A null deviceId is stored as an empty string. DateTimeUtc and DateCreatedUtc hold
            // the same instant.
            var transaction = new TransactionBase
            {
                DeviceId = deviceId?.ToString() ?? string.Empty,
                DeviceTransactionId = deviceTransactionId,
                CateringPointId = cateringPointId,
                DateTimeUtc = dateUtc,
                StaffId = staff.Id,
                CardId = cardId,
                Sum = sum,
                DateCreatedUtc = dateUtc,
                Type = type,
                CreatedBy = createdByUser.Id,
                ExternalId = externalId,
                ExternalDeviceId = externalDeviceId
            };

            _transactionBaseRepository.Save(transaction);

            // TransactionId is read from the entity after Save. The dates use the same format as
            // the transaction list.
            return new PaymentResult
            {
                TransactionId = transaction.Id,
                DateTimeUtc = transaction.DateTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
                DateCreatedUtc = transaction.DateCreatedUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
                Sum = transaction.Sum,
                Message = "Успешно"
            };
        }
        catch (Exception)
        {
            return new
            {
                code = 500,
                message = "Произошла неожиданная ошибка. Попробуйте провести оплату позже или обратитесь в поддержку"
            };
        }
    }

    /// <summary>
    /// No try block here, so lookup, validation and save errors reach the caller. Besides a
    /// card-based check, it differs from SavePayment in using CustomerService with a catering point
    /// and a product type.
    /// </summary>
    private async Task<PaymentResult> SavePayment_V3(User createdByUser, int cateringPointId, decimal sum, Staff staff, byte type,
        int? deviceId, int? deviceTransactionId, long? cardId = null, string externalId = null, string externalDeviceId = null)
    {
        var dateUtc = DateTime.UtcNow;
        // For example, a cardId of 12345 selects Food, while a payment made without a card selects
        // QrPayment.
        var productType = cardId == null ? CateringPointProductType.QrPayment : CateringPointProductType.Food;

        var checkPaymentOpportunityResult = await _customerService.GetPaymentOpportunity(staff, sum, cateringPointId, productType);
        // Any nonzero Code counts as a refusal. Its message and the code as a string are carried
        // in the exception.
        if (checkPaymentOpportunityResult.Code != 0)
        {
            throw new ValidationParameterException(checkPaymentOpportunityResult.Value.Message, checkPaymentOpportunityResult.Code.ToString());
        }

        var transaction = new TransactionBase
        {
            DeviceId = deviceId?.ToString() ?? string.Empty,
            DeviceTransactionId = deviceTransactionId,
            CateringPointId = cateringPointId,
            DateTimeUtc = dateUtc,
            StaffId = staff.Id,
            CardId = cardId,
            Sum = sum,
            DateCreatedUtc = dateUtc,
            Type = type,
            CreatedBy = createdByUser.Id,
            ExternalId = externalId,
            ExternalDeviceId = externalDeviceId
        };

        _transactionBaseRepository.Save(transaction);

        return new PaymentResult
        {
            TransactionId = transaction.Id,
            DateTimeUtc = transaction.DateTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
            DateCreatedUtc = transaction.DateCreatedUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
            Sum = transaction.Sum,
            Message = "Успешно"
        };
    }
}
