/*
 * Serves a customer's account, balance, profile and payment-check data by finding the Staff or
 * User record and combining repository reads of limits, transactions, cards, vacations, the
 * day-off calendar and debt orders into response models. Balance and limit figures are worked out
 * for the staff member's current charge period, which CalculatedPeriod derives from the
 * ChargeRule. Older methods take that period from server time, while GetV3Async and the payment
 * checks use staff.ToLocal. Payment checks resolve the staff member, work out allowed restaurants
 * and a sum decomposition, then run a fixed series of gates and return the first that applies.
 * Write methods change tracked entities and then persist them with one _unitOfWork commit.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.Globalization;
using Microsoft.Extensions.Options;
using telmeRex.MSSQL;
using telmeRex.MSSQL.Models;
using telmeRex.MSSQL.Models.NewCompensation;
using telmeRex.MSSQL.Partial;
using telmeRex.Services.Contracts;
using telmeRex.Services.Models;
using telmeRex.Utils;
using CalculatedPeriod = telmeRex.Utils.CalculatedPeriod;
using NDateTime = telmeRex.Utils.NDateTime;
using telmeRex.Services.Models.Customer;
using telmeRex.MSSQL.Repositories;
using FileInfo = telmeRex.Services.Models.FileInfo;
using MultiCompensation = telmeRex.API.Shared.Models.Payments.MultiCompensation;
using TimeSlot = telmeRex.API.Shared.Models.Payments.TimeSlot;
using telmeRex.API.Shared.Models.Payments;
using telmeRex.API.Shared.Auth;
using telmeRex.MSSQL.Dtos;
using telmeRex.MSSQL.Dtos.Restaurants;
using telmeRex.MSSQL.Interfaces;
using telmeRex.API.Shared.Enums;
using telmeRex.Services.Models.Payments;
using telmeRex.Shared.Enums;

namespace telmeRex.Services
{
    /// <summary>
    /// Keeps no per-request state: each public method loads its own Staff or User. The only fields
    /// are the injected dependencies and the ImageSettings value read once in the constructor.
    /// </summary>
    public class CustomerService : Service, ICustomerService
    {
        /// <summary>
        /// Persists changes made to tracked entities in SaveProfile, SaveBilling,
        /// UpdateAvatarAsync, DeleteAvatarAsync and CancelOrderAsync; the read methods here never
        /// call it.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        private readonly IPaymentOpportunityService _paymentOpportunityService;
        private readonly IStaffRepository _staffRepository;
        private readonly TransactionRepository _transactionRepository;
        private readonly CardsRepository _cardsRepository;
        private readonly UserRepository _userRepository;
        private readonly IDayOffCalendarRepository _dayOffCalendarRepository;
        private readonly AlfaRepository _alfaRepository;
        private readonly EmailNotificationRepository _emailNotificationRepository;
        /// <summary>
        /// Supplies the caller's identity (int id or Guid) for methods that take no user name, such
        /// as RateNewPersonalArea, GetCustomerCompensationInfoAsync and CancelOrderAsync.
        /// </summary>
        private readonly IUserAccessor _userAccessor;
        private readonly IStorageService _storageService;
        /// <summary>
        /// Read through CurrentValue on every GetAppConfig call, so callers get the currently bound
        /// configuration rather than a value fixed at construction.
        /// </summary>
        private readonly IOptionsMonitor<CustomerAppConfig> _customerAppConfig;
        private readonly OrderStaffRepository _orderStaffRepository;
        private readonly IUserPushTokenRepository _userPushTokenRepository;
        private readonly ICateringPointCoreRepository _cateringPointCoreRepository;
        /// <summary>
        /// Path is handed to _storageService as the location of avatar files, and UrlPath is
        /// prepended to the stored file name to build the avatar URL returned to clients.
        /// </summary>
        private readonly ImageSettings _settings;

        public CustomerService(
            IServiceSettings serviceSettings,
            IPaymentOpportunityService paymentOpportunityService,
            IUnitOfWork unitOfWork,
            IStaffRepository staffRepository,
            TransactionRepository transactionRepository,
            CardsRepository cardsRepository,
            UserRepository userRepository,
            IDayOffCalendarRepository dayOffCalendarRepository,
            AlfaRepository alfaRepository,
            IUserAccessor userAccessor,
            EmailNotificationRepository emailNotificationRepository,
            IStorageService storageService,
            IOptions<ImageSettings> settings,
            IOptionsMonitor<CustomerAppConfig> customerAppConfig,
            OrderStaffRepository orderStaffRepository,
            IUserPushTokenRepository userPushTokenRepository,
            ICateringPointCoreRepository cateringPointCoreRepository)
            : base(serviceSettings)
        {
            _unitOfWork = unitOfWork;
            _paymentOpportunityService = paymentOpportunityService;
            _staffRepository = staffRepository;
            _transactionRepository = transactionRepository;
            _cardsRepository = cardsRepository;
            _userRepository = userRepository;
            _dayOffCalendarRepository = dayOffCalendarRepository;
            _alfaRepository = alfaRepository;
            _userAccessor = userAccessor;
            _emailNotificationRepository = emailNotificationRepository;
            _storageService = storageService;
            // settings.Value is read once here, so later changes to ImageSettings are not seen by
            // this instance, unlike _customerAppConfig.
            _settings = settings.Value;
            _customerAppConfig = customerAppConfig;
            _orderStaffRepository = orderStaffRepository;
            _userPushTokenRepository = userPushTokenRepository;
            _cateringPointCoreRepository = cateringPointCoreRepository;
        }

        /// <summary>
        /// Builds the older account model. The limit comes from GetCurrentLimit at the current UTC
        /// time, the actual balance from GetCurrentBalance, and the spent, compensation and purse
        /// sums from the transactions of the active charge period. Throws
        /// UserNullParameterException when no staff matches the user name.
        /// </summary>
        public CustomerAccountModel Get(string userName)
        {
            var staff = _staffRepository.GetStaffByUserName(userName, true);
            if (staff == null)
            {
                throw new UserNullParameterException("User was not found");
            }

            // The same currentLimit is returned both as CurrentLimit and as PeriodBalance.
            decimal currentLimit = _staffRepository.GetCurrentLimit(staff, DateTime.UtcNow);
            var currentBalance = GetCurrentBalance(staff.Id);
            // The period is computed from the server's DateTime.Now, not the staff member's local
            // time, and is converted to UTC for the transaction query and the returned strings.
            var activePeriod = CalculatedPeriod.GetPeriodByRuleWithTimeUtc(DateTime.Now, (ChargeRule)staff.ChargeRuleId);
            var transactions = _transactionRepository.GetTransactionsInPeriod(staff.Id, activePeriod.Start.ToUniversalTime(),
                activePeriod.End.ToUniversalTime());
            // A null transaction list gives zero for all three sums, so a period without
            // transactions reports the full Compensation as ActualCompensationSum.
            var spentSum = transactions?.Sum(t => t.Sum) ?? 0m;
            var compensationSum = transactions?.Sum(t => t.CompensationSum) ?? 0m;
            decimal purseSum = transactions?.Sum(t => t.PurseSum) ?? 0m;
            var card = _cardsRepository.GetActiveCard(staff.Id);

            // Only the first non-deleted binding card is used. Without one, BankCard,
            // ActualLimitSum and LimitSum are null and cardExpired stays false.
            var bindingCard = staff.BindingCards.FirstOrDefault(bc => !bc.IsDeleted);
            bool cardExpired = false;

            if (bindingCard != null)
            {
                var visaRegex = new Regex(@"^4.*$");
                var masterCardRegex = new Regex(@"^5[1-5].*$");
                // The expiry check only runs for a PAN that matches neither pattern (first digit
                // 4, or first two digits 51 to 55); a matching PAN always gives false. Expiration
                // is parsed as yyyyMM and the card counts as expired once the first day of the
                // next month has passed in UTC: for month 03 the cutoff is 1 April of that year.
                cardExpired =
                    !(visaRegex.IsMatch(bindingCard.PAN) || masterCardRegex.IsMatch(bindingCard.PAN))
                        ? DateTime.ParseExact(bindingCard.Expiration, "yyyyMM", CultureInfo.InvariantCulture).AddMonths(1) < DateTime.UtcNow
                        : false;
            }

            // The vacation lookup uses the server's local date, so it can differ by a day from the
            // staff member's own calendar near midnight.
            var vacation = _staffRepository.GetCurrentVacation(staff.Id, DateTime.Now.Date);
            // Only the debt total is used; the returned orders and the second out value are
            // discarded. AlfaSettings.SecondsDebitProceed is passed through to the repository
            // unchanged.
            _alfaRepository.GetDebtOrders(staff.Id, out decimal debtSum, out _, AlfaSettings.SecondsDebitProceed);

            // PeriodEndUtc is null for accumulated compensation, which has no end.
            // ActualCompensationSum is Compensation minus what was compensated this period, for
            // example 500 - 120 = 380. Weekend compensation is reported as allowed when either the
            // flag is set or an accumulated sum is positive, and LimitScheme is 1 only when
            // IsNewFizikLimit is true.
            return new CustomerAccountModel
            {
                Username = userName,
                CurrentLimit = currentLimit,
                CardId = card?.Id,
                ActualBalance = currentBalance.Sum,
                ActualDateUtc = currentBalance.ActualityDateUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
                PeriodBalance = currentLimit,
                PeriodStartUtc = activePeriod.Start.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
                PeriodEndUtc = staff.IsCompensationAccumulated ? null : activePeriod.End.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
                PeriodType = staff.ChargeRuleId,
                CompensationSum = staff.Compensation,
                MaxBalanceSum = staff.MaxBalance,
                ActualCompensationSum = staff.Compensation - compensationSum,
                ActualLimitSum = bindingCard != null ? staff.FizikLimit - purseSum : null,
                DailyCompensation = staff.DailyCompensation,
                CompensationType = staff.CompensationType,
                WorkDays = staff.WorkDaysCount,
                CompensationResetType = staff.Client.AccumulatedCompensationRule,
                AccumulatedCompensationSum = staff.AccumulatedCompensationSum,
                IsCompensationAccumulated = staff.IsCompensationAccumulated,
                SpentSum = spentSum,
                CompensationOnWeekendsAllowed = staff.CompensationOnWeekends || staff.AccumulatedCompensationSum > 0,
                CompensationTimeLimitFrom = staff.CompensationTimeStart?.ToString(@"hh\:mm"),
                CompensationTimeLimitTo = staff.CompensationTimeEnd?.ToString(@"hh\:mm"),
                BankCard = bindingCard?.PAN,
                LimitScheme = staff.IsNewFizikLimit == true ? 1 : 0,
                LimitSum = bindingCard != null ? staff.FizikLimit : null,
                IsAllowedToBindCard = staff.AllowToBindCard,
                BankCardHasExpired = cardExpired,
                DebtSum = debtSum,
                VacationDateStart = vacation?.DateFrom.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
                VacationDateEnd = vacation?.DateTo.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz")
            };
        }

        /// <summary>
        /// Newer account model that derives the available balance from split limits and split spent
        /// sums instead of the card mask logic used by Get. It also adds multi-compensation slots,
        /// organisational limit and max-balance time window fields. Throws
        /// UserNullParameterException when no staff matches.
        /// </summary>
        public async Task<CustomerAccountModel> GetV3Async(string userName)
        {
            var staff = _staffRepository.GetStaffByUserName(userName, true);
            if (staff == null)
            {
                throw new UserNullParameterException("User was not found");
            }

            // The overall limit is returned directly and split into out values. privateLimit and
            // organisationalLimit may be null, and every comparison with a null limit below
            // evaluates to false, so that part then yields zero.
            decimal currentLimit = _staffRepository.GetCurrentLimitSums(
                staff,
                out decimal compensationLimit,
                out decimal balanceLimit,
                out decimal? privateLimit,
                out decimal? organisationalLimit);

            // Рассчитать начало и конец периода
            var activePeriod = CalculatedPeriod.GetPeriodByRuleWithTimeUtc(staff.ToLocal(DateTime.UtcNow), (ChargeRule)staff.ChargeRuleId);
            // Besides the returned spent sum, the out values give the compensated part, the part
            // taken from accumulated compensation, the total and the privately paid part for the
            // same period.
            decimal spentSum = _transactionRepository.GetTransactionsSumsInPeriod(
                staff.Id,
                activePeriod.Start.ToUniversalTime(),
                activePeriod.End.ToUniversalTime(),
                out decimal compensationSpentSum,
                out decimal accumulatedCompensationSpentSum,
                out decimal totalSpentSum,
                out decimal privateSpentSum);

            // Spending from accumulated compensation is removed before comparing, and the result
            // never goes below zero. Example: limit 500, compensated 300 of which 100 came from
            // the accumulated sum, gives 500 - (300 - 100) = 300.
            decimal availableCompensation = compensationLimit >= compensationSpentSum - accumulatedCompensationSpentSum
                ? compensationLimit - (compensationSpentSum - accumulatedCompensationSpentSum)
                : 0;
            // Remaining accumulated compensation, floored at zero: accumulated 250 with 100
            // already spent gives 150.
            decimal availableAccumulatedCompensation = staff.AccumulatedCompensationSum >= accumulatedCompensationSpentSum
                ? staff.AccumulatedCompensationSum - accumulatedCompensationSpentSum
                : 0;
            // A blocked private card or a null or used-up private limit gives 0; otherwise the
            // rest of the limit, for example 1000 - 400 = 600.
            decimal? availableByPrivateLimit = !staff.IsFizikBlocked && privateLimit > privateSpentSum
                ? privateLimit - privateSpentSum
                : 0;
            // Organisational spending is total minus private spending. Example: limit 1000, total
            // 700, private 200 gives 1000 - 500 = 500; a null limit gives 0.
            decimal? availableByOrganisationalLimit = organisationalLimit > totalSpentSum - privateSpentSum
                ? organisationalLimit - (totalSpentSum - privateSpentSum)
                : 0;
            decimal availableBalance;
            // The private-card formula applies only when all three hold: the staff member is
            // marked IsFizik, has a FizikLimit value and has a bound staff card.
            bool isFlagFizik = staff.IsFizik
                && staff.FizikLimit.HasValue
                && staff.BindingStaffCard != null;
            if (isFlagFizik)
            {
                // Example: private 600 + compensation 300 + accumulated 150 = 1050.
                availableBalance = availableByPrivateLimit.GetValueOrDefault() + availableCompensation + availableAccumulatedCompensation;
            }
            else
            {
                // A balance limit larger than compensation plus the accumulated sum is treated as
                // a balance scheme and spent from directly: with balanceLimit 2000, compensation
                // 500, accumulated 100 and spent 300 the result is 1700. Otherwise the
                // compensation parts are summed.
                availableBalance = balanceLimit > compensationLimit + staff.AccumulatedCompensationSum
                    ? balanceLimit - spentSum
                    : availableCompensation + availableAccumulatedCompensation;
            }

            var card = _cardsRepository.GetActiveCard(staff.Id);
            var bindingCard = staff.BindingCards.FirstOrDefault(bc => !bc.IsDeleted);
            bool cardExpired = false;

            if (bindingCard != null)
            {
                var visaRegex = new Regex(@"^4.*$");
                var masterCardRegex = new Regex(@"^5[1-5].*$");
                // Same expiry rule as in Get: only a PAN matching neither pattern can be reported
                // as expired.
                cardExpired =
                    !(visaRegex.IsMatch(bindingCard.PAN) || masterCardRegex.IsMatch(bindingCard.PAN))
                        ? DateTime.ParseExact(bindingCard.Expiration, "yyyyMM", CultureInfo.InvariantCulture).AddMonths(1) < DateTime.UtcNow
                        : false;
            }

            decimal configMaxBalance = staff.MaxBalance;
            decimal? configDailyCompensation = staff.DailyCompensation;
            // Unlike Get, the vacation lookup uses the staff member's local time.
            var vacation = _staffRepository.GetCurrentVacation(staff.Id, staff.ToLocal(DateTime.UtcNow));
            _alfaRepository.GetDebtOrders(staff.Id, out decimal debtSum, out _, AlfaSettings.SecondsDebitProceed);

            string? maxBalanceTimeLimitFrom = null;
            string? maxBalanceTimeLimitTo = null;
            // TimeLimitFrom and TimeLimitTo are minutes after midnight. From is shown when
            // positive, or when it is 0 and To is set: From 0 with To 1080 gives 00:00 and 18:00,
            // From 540 gives 09:00, and both 0 leave both values null.
            if (staff.TimeLimitFrom > 0 || (staff.TimeLimitFrom == 0 && staff.TimeLimitTo > 0))
            {
                var from = TimeSpan.FromMinutes(staff.TimeLimitFrom);
                maxBalanceTimeLimitFrom = from.ToString(@"hh\:mm");
            }

            if (staff.TimeLimitTo > 0)
            {
                var to = TimeSpan.FromMinutes(staff.TimeLimitTo);
                maxBalanceTimeLimitTo = to.ToString(@"hh\:mm");
            }

            // Новые компенсации
            var checkDate = staff.ToLocal(DateTime.UtcNow);
            // The day-off check uses the staff member's local date.
            var isDayOff = _dayOffCalendarRepository.IsDayOff(checkDate);
            CompensationModel[] multiCompensation;
            // Compensation slots are loaded only for multi-compensation staff on a working day, or
            // on a day off when weekend compensation is allowed; otherwise an empty array is
            // returned so clients never get null.
            if (staff.IsMultiCompensation && (!isDayOff || staff.CompensationOnWeekends))
            {
                multiCompensation = await GetMultiCompensationAsync(staff.Id, checkDate);
            }
            else
            {
                multiCompensation = Array.Empty<CompensationModel>();
            }

            // CardId is formatted through ExtendedCard.GetCardIdFullNumber, and ActualDateUtc is
            // the current time, not a mask time as in Get. ActualCompensationSum combines both
            // available compensation parts.
            return new CustomerAccountModel
            {
                Username = userName,
                CurrentLimit = currentLimit,
                CardId = card?.Id == null ? null : ExtendedCard.GetCardIdFullNumber(card.Id),
                ActualBalance = availableBalance,
                ActualDateUtc = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
                PeriodBalance = currentLimit,
                PeriodStartUtc = activePeriod.Start.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
                PeriodEndUtc = staff.IsCompensationAccumulated ? null : activePeriod.End.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
                PeriodType = staff.ChargeRuleId,
                CompensationSum = staff.Compensation,
                MaxBalanceSum = configMaxBalance,
                ActualCompensationSum = availableCompensation + availableAccumulatedCompensation,
                ActualLimitSum = availableByPrivateLimit,
                DailyCompensation = configDailyCompensation,
                CompensationType = staff.CompensationType,
                WorkDays = staff.WorkDaysCount,
                CompensationResetType = staff.Client.AccumulatedCompensationRule,
                AccumulatedCompensationSum = availableAccumulatedCompensation,
                IsCompensationAccumulated = staff.IsCompensationAccumulated,
                SpentSum = spentSum,
                CompensationOnWeekendsAllowed = staff.CompensationOnWeekends || staff.AccumulatedCompensationSum > 0,
                CompensationTimeLimitFrom = staff.CompensationTimeStart?.ToString(@"hh\:mm"),
                CompensationTimeLimitTo = staff.CompensationTimeEnd?.ToString(@"hh\:mm"),
                BankCard = bindingCard?.PAN,
                LimitScheme = staff.IsNewFizikLimit == true ? 1 : 0,
                LimitSum = privateLimit,
                IsAllowedToBindCard = staff.AllowToBindCard,
                BankCardHasExpired = cardExpired,
                DebtSum = debtSum,
                VacationDateStart = vacation?.DateFrom.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
                VacationDateEnd = vacation?.DateTo.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
                OrganisationLimit = availableByOrganisationalLimit,
                MaxBalanceOnWeekendsAllowed = staff.СhargeOnWeekends,
                MaxBalanceTimeLimitFrom = maxBalanceTimeLimitFrom,
                MaxBalanceTimeLimitTo = maxBalanceTimeLimitTo,
                IsMultiCompensation = staff.IsMultiCompensation,
                MultiCompensation = multiCompensation,
                IsFizikBlocked = staff.IsFizikBlocked
            };
        }

        /// <summary>
        /// Returns the compensation time window and, for multi-compensation staff, the time slots
        /// that apply to one restaurant and product. The staff member is found from the caller's
        /// Guid, and the restaurant's Guid is mapped to its older int id before the rules are
        /// filtered.
        /// </summary>
        public async Task<BillingInfo> GetCustomerCompensationInfoAsync(
            Guid newRestaurantId,
            telmeRex.Utils.CateringPointProductType productId)
        {
            var staff = await _staffRepository.GetStaffByNewUserIdAsync(_userAccessor.GetUserGuid(), true);
            if (staff == null)
            {
                throw new UserNullParameterException("User was not found");
            }

            TimeSpan? compensationTimeFrom = null;
            TimeSpan? compensationTimeTo = null;
            // Same minute-based window rule as GetV3Async, kept as TimeSpan values: 540 gives
            // 09:00:00.
            if (staff.TimeLimitFrom > 0 || (staff.TimeLimitFrom == 0 && staff.TimeLimitTo > 0))
            {
                compensationTimeFrom = TimeSpan.FromMinutes(staff.TimeLimitFrom);
            }

            if (staff.TimeLimitTo > 0)
            {
                compensationTimeTo = TimeSpan.FromMinutes(staff.TimeLimitTo);
            }

            // Staff without multi-compensation get the window and an empty slot list, with no
            // restaurant or rule lookups.
            if (!staff.IsMultiCompensation)
            {
                return new BillingInfo
                {
                    IsMultiCompensation = staff.IsMultiCompensation,
                    IsAllowToBindCard = staff.AllowToBindCard,
                    CompensationTimeFrom = compensationTimeFrom,
                    CompensationTimeTo = compensationTimeTo,
                    MultiCompensation = []
                };
            }

            var restaurantId = await _cateringPointCoreRepository.GetOldIdAsync(newRestaurantId);

            // Rules are taken as of the current UTC time with the repository flag set to true, the
            // same call GetAllowedRestaurantData makes for payment checks.
            var rules = await _staffRepository.GetCompensationRulesAsync(staff.Id, DateTime.UtcNow, true);
            var periods = new CompensationPeriodsWithRestaurants(rules, productId);

            // A null result from GetTimePeriods is turned into an empty list so the mapping below
            // always yields an array.
            var timeSlots = periods.GetTimePeriods(restaurantId) ?? [];

            return new BillingInfo
            {
                IsMultiCompensation = staff.IsMultiCompensation,
                IsAllowToBindCard = staff.AllowToBindCard,
                CompensationTimeFrom = compensationTimeFrom,
                CompensationTimeTo = compensationTimeTo,
                MultiCompensation = timeSlots
                .Select(x => new TimeSlot(GetTimeSpan(x.From), GetTimeSpan(x.To)))
                .ToArray()
            };
        }

        /// <summary>
        /// Wraps TimeSpan.TryParse: "08:30" gives 08:30:00, while null or unparsable text gives
        /// null instead of throwing.
        /// </summary>
        private static TimeSpan? GetTimeSpan(string? time)
        {
            if (TimeSpan.TryParse(time, out var result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds one CompensationModel per compensation rule valid at the given local time,
        /// pairing each rule with the sum already compensated in its time window on that day.
        /// Returns an empty array when there are no rules.
        /// </summary>
        private async Task<CompensationModel[]> GetMultiCompensationAsync(int staffId, DateTime localDate)
        {
            // localDate.ToUniversalTime follows the value's DateTimeKind, so an Unspecified or
            // Local value is converted using the server's time zone.
            var rules = await _staffRepository.GetCompensationRulesAsync(staffId, localDate.ToUniversalTime());
            if (!rules.Any())
            {
                return [];
            }

            var result = new List<CompensationModel>(rules.Count);

            foreach (var rule in rules)
            {
                // Only rules with both TimeFrom and TimeTo are queried; a rule missing either gets
                // 0 compensated without a database call. Queries run one after another, one per
                // rule.
                decimal compensation = rule.TimeFrom != null && rule.TimeTo != null
                    ? await GetTransactionCompensatedSumAsync(staffId, localDate, rule.TimeFrom.Value, rule.TimeTo.Value)
                    : default;

                result.Add(new CompensationModel(rule, compensation, localDate));
            }

            return result.ToArray();
        }

        /// <summary>
        /// Loads the profile by user name and throws UserNullParameterException when the user or
        /// its Staff is missing.
        /// </summary>
        public ProfileModel GetProfile(string userName)
        {
            User user = _userRepository.GetUserByName(userName);
            if (user?.Staff == null)
            {
                throw new UserNullParameterException("User was not found");
            }

            return GetProfileModel(userName, user);
        }

        /// <summary>
        /// Maps a User and its Staff to ProfileModel; expects user.Staff to be non-null, which both
        /// callers check first.
        /// </summary>
        private ProfileModel GetProfileModel(string userName, User user)
        {
            Staff staff = user.Staff;

            // Each flag is true when the staff member's client id appears in the matching
            // configured list of ServiceSettings.ClientRestrictionSettings.
            bool isDalromex = ServiceSettings.ClientRestrictionSettings.DalromexClientIds.Contains(staff.ClientId);
            bool isCyleno = ServiceSettings.ClientRestrictionSettings.CylenoClientIds.Contains(staff.ClientId);
            bool isVk = ServiceSettings.ClientRestrictionSettings.VkClientIds.Contains(staff.ClientId);

            // CurrentRole is always "CH". Roles come from the first user linked to the staff
            // record, or an empty list when there is none. Avatar is the stored file name prefixed
            // with UrlPath, or null when no avatar is stored.
            return new ProfileModel
            {
                Username = userName,
                FirstName = staff.FirstName,
                SecondName = staff.SecondName,
                ThirdName = staff.ThirdName,
                OfficeAddress = staff.Client.FactAddress,
                HomeAddress = staff.HomeAddress,
                Phone = staff.Phone,
                Email = staff.Email,
                CurrentRole = "CH",
                Roles = staff.Users.FirstOrDefault()?.User_Role?.Select(ur => ur.RoleId) ?? new List<string>(),
                IsDalromexStaff = isDalromex,
                IsCylenoStaff = isCyleno,
                IsVkStaff = isVk, 
                HasSeenOnBoarding = user.HasSeenOnBoarding,
                IsUserAgreementAccepted = user.IsUserAgreementAccepted,
                IsNewUser = user.IsNewUser,
                HasSeenMobileOnBoarding = user.HasSeenMobileOnBoarding,
                Avatar = string.IsNullOrWhiteSpace(user.Avatar) ? null : _settings.UrlPath + user.Avatar,
                CityName = staff.CityName,
                LogEnable = user.LogEnable,
                CityOffice = staff.Client.City.Name
            };
        }

        /// <summary>
        /// Saves the editable profile fields and the user's agreement and onboarding flags, commits
        /// once, then rebuilds the model from the same in-memory user so the response shows the
        /// saved values.
        /// </summary>
        public ProfileModel SaveProfile(string userName, ProfileModel model)
        {
            User user = _userRepository.GetUserByName(userName);
            if (user?.Staff == null)
            {
                throw new UserNullParameterException("User was not found");
            }
            // user.Id is passed as the editor and DateTime.UtcNow as the change time. The model's
            // name fields and role data are not written here.
            _staffRepository.SaveBase(
                user.Staff,
                model.HomeAddress,
                model.Phone,
                model.Email,
                user.Id,
                DateTime.UtcNow,
                model.CityName);
            _userRepository.SaveUserActivity(user, model.IsUserAgreementAccepted, model.HasSeenOnBoarding,model.HasSeenMobileOnBoarding, model.IsNewUser);
            // Both the staff changes and the user activity flags are persisted by this single
            // commit.
            _unitOfWork.Commit();
            return GetProfileModel(userName, user);
        }

        /// <summary>
        /// Sets the staff member's private card limit, queues a notification about the new limit
        /// and returns the refreshed account model from Get. Throws when no staff matches the user
        /// name.
        /// </summary>
        public CustomerAccountModel SaveBilling(string userName, BillingModel model)
        {
            Staff staff = _staffRepository.GetStaffByUserName(userName, true);
            if (staff == null)
            {
                throw new UserNullParameterException("User was not found");
            }

            // The first non-deleted user is recorded as UpdatedBy; with none, the method returns
            // null and changes nothing.
            User prevUser = staff.Users.FirstOrDefault(u => !u.IsDeleted);

            if (prevUser == null)
            {
                return null;
            }

            // The limit is capped at 15000: a requested 20000 is stored as 15000, while 8000 is
            // stored as is.
            staff.FizikLimit = model.BankCardLimit > 15000 ? 15000 : model.BankCardLimit;
            staff.IsNewFizikLimit = true;
            staff.UpdatedBy = prevUser.Id;
            staff.DateUpdatedUtc = DateTime.UtcNow;
            // The notification is queued before the commit below, after the limit fields have been
            // set, so its text uses the new limit.
            AddFizikChangedLimitNotification(staff);

            _unitOfWork.Commit();

            // Get reloads the staff member from the repository, so the returned model reflects the
            // committed values.
            return Get(userName);
        }

        /// <summary>
        /// Fills template 57 with the customer's name, a fixed header, the new limit formatted as a
        /// sum and the text of the charge period, then adds it for the customer's email with the
        /// template's subject.
        /// </summary>
        private void AddFizikChangedLimitNotification(Staff customer)
        {
            DicNotification notification = _emailNotificationRepository.GetNotificationTemplate(57);
            var body = new StringBuilder(_emailNotificationRepository.GetMessageBody(57));
            body.Replace("@CustomerName", customer.FullName);
            body.Replace("@Header", "Личный лимит");
            // A null FizikLimit is formatted as 0.
            body.Replace("@Sum", Convertion.DecimalToSumString(customer.FizikLimit.GetValueOrDefault(), "Р"));
            var period = CalculatedPeriod.GetChargeRuleText((ChargeRule)customer.ChargeRuleId);
            body.Replace("@Period", period);

            _emailNotificationRepository.AddNotification(57, customer.Email, body.ToString(), notification.SubjectText, ServiceSettings.WebsiteDomain, customer, null, null, null, null, null, null, null);
        }

        /// <summary>
        /// Maps the client's product switches to AvailableProductsModel. Returns null when the
        /// user, its staff or the client is missing.
        /// </summary>
        public AvailableProductsModel GetAvailableProducts(string userName)
        {
            var user = _userRepository.GetUserByName(userName);
            var client = user?.Staff?.Client;
            if (client == null)
            {
                return null;
            }
            // Join delivery also requires the client id to be in JoinDeliveryClientIds, unless
            // that list is null, which means no restriction. Bank card payment is allowed when
            // either the client allows it or the staff member may bind a card.
            return new AvailableProductsModel
            {
                IsDeliveryAllowed = client.IsDeliveryAllow,
                IsJoinDeliveryAllowed = client.AllowJoinDelivery
                    && (ServiceSettings.ClientRestrictionSettings.JoinDeliveryClientIds == null || ServiceSettings.ClientRestrictionSettings.JoinDeliveryClientIds.Contains(client.Id)),
                IsDeliveryWithoutDeviceAllowed = client.DeliveryWithoutDeviceAllowed,
                IsSnackBarAllowed = client.IsSnackBarAllow,
                IsLineCookAllowed = client.IsLineCookAllow,
                IsRationDeliveryAllowed = client.IsRationDeliveryAllow,
                IsPersonalCabinetsAllowed = client.IsPersonalCabinetsAllow,
                IsQRPaymentAllowed = client.IsQRPaymentAllow,
                IsCardTelmeRexAllowed = client.IsCardTelmeRexAllow,
                IsVendingAllowed = client.IsVendingAllow,
                IsTakeAwayAllowed = client.IsTakeAwayAllow,
                IsBankCardAllowed = client.IsFizikAllow == true || user.Staff?.AllowToBindCard == true
            };
        }

        /// <summary>
        /// Returns the card-based balance for the older endpoints, never negative. An unknown staff
        /// id gives a default CardBalance.
        /// </summary>
        private CardBalance GetCurrentBalance(int staffId)
        {
            var staff = _staffRepository.GetStaffInclude(staffId);
            var balance = new CardBalance();

            if (staff == null)
            {
                return balance;
            }

            if (balance.ActualityDateUtc != new DateTime())
            {
                return balance;
            }

            // Only the first client account is considered.
            var clientAccount = staff.Client.ClientAccounts.FirstOrDefault();

            // When the client has no account, every null comparison is false and the negated
            // clause is true, so the balance is still computed normally.
            if ((clientAccount?.Balance >= clientAccount?.ClientGroup.MinBalance) ||
               !(clientAccount?.Balance < clientAccount?.ClientGroup.MinBalance &&
               clientAccount?.NegativeBalanceDate != null &&
               clientAccount?.NegativeBalanceDate.Value.AddDays(clientAccount?.ClientGroup.DebtDaysCount ?? 0 ) > DateTime.Now))
            {
                balance = GetCurrentBalanceByStaffId(staff.Id, DateTime.UtcNow);

                // A negative computed balance is reported as 0.
                if (balance.Sum < 0)
                {
                    balance.Sum = 0;
                }
            }
            else
            {
                // When the condition fails, the balance is reported as 0 with the current time as
                // its actuality date.
                balance = new CardBalance
                {
                    Sum = 0,
                    ActualityDateUtc = DateTime.UtcNow
                };
            }
            return balance;
        }

        /// <summary>
        /// Computes the available balance at dateUtc as the current limit minus spending in the
        /// active period. When the latest card mask matches the staff member's max balance, the
        /// result is adjusted for offline transactions and capped by what the mask recorded. Throws
        /// ArgumentNullException when the staff id is unknown.
        /// </summary>
        private CardBalance GetCurrentBalanceByStaffId(int staffId, DateTime dateUtc)
        {
            var staff = _staffRepository.GetStaff(staffId);
            if (staff == null)
            {
                throw new ArgumentNullException();
            }

            decimal currentLimit = _staffRepository.GetCurrentLimit(staff, dateUtc);
            // The period is derived from dateUtc converted to the server's local time.
            var activePeriod = CalculatedPeriod.GetPeriodByRuleWithTimeUtc(dateUtc.ToLocalTime(), staff.ChargeRuleEnum);
            var actualizedMask = _cardsRepository.GetMasksAfterNewPeriodOrBalanceChange(staff, activePeriod.Start.ToUniversalTime());
            decimal spentSum = _transactionRepository.GetTransactionSumInPeriod(staff.Id,
                activePeriod.Start.ToUniversalTime(), activePeriod.End.ToUniversalTime());

            // On a day off, for daily charging without weekend compensation, only the surcharge
            // sum counts as spent, so the limit stays available.
            if (staff.ChargeRuleEnum == ChargeRule.Daily && _dayOffCalendarRepository.IsDayOff(dateUtc.ToLocalTime()) && !staff.CompensationOnWeekends)
            {
                spentSum = _transactionRepository.GetTransactionSurchargeSumInPeriod(staff.Id,
                activePeriod.Start.ToUniversalTime(), activePeriod.End.ToUniversalTime());
            }

            // Example: limit 500 and spent 120 give 380.
            decimal availableBalance = currentLimit - spentSum;

            // The mask is used only when its MaxBalanceKop divided by 100 equals MaxBalance, for
            // example 150000 and 1500.00.
            if (actualizedMask != null && (decimal)actualizedMask.MaxBalanceKop / 100 == staff.MaxBalance)
            {
                // Offline transactions are subtracted in addition to the period spending.
                var offlineTransactionsSum = _transactionRepository.GetOfflineTransactionSum(staff, dateUtc);
                availableBalance = currentLimit - spentSum - offlineTransactionsSum;

                // For a transaction after the period start that is not yet filled, the balance is
                // the mask sum minus the transaction sum, capped by availableBalance. Example:
                // SumKop 50000 gives 500, minus a 200 transaction gives 300; with availableBalance
                // 250 the result is 250.
                if (actualizedMask.Transaction != null &&
                    activePeriod.Start.ToUniversalTime() < actualizedMask.Transaction.DateTimeUtc &&
                    !actualizedMask.Transaction.IsFilled)
                {
                    var differenceSum = (decimal)actualizedMask.SumKop / 100 - actualizedMask.Transaction.Sum;
                    return new CardBalance
                    {
                        Sum = differenceSum > availableBalance ? availableBalance : differenceSum,
                        ActualityDateUtc = DateTime.SpecifyKind(actualizedMask.DateTimeUtc, DateTimeKind.Utc)
                    };
                }
                // An uncommitted transaction after the period start, with an Error code other than
                // 5 or 1, makes the mask sum the balance, again capped by availableBalance. The
                // actuality date is the mask time, marked as UTC.
                if (actualizedMask.UncommitedTransaction != null &&
                    actualizedMask.UncommitedTransaction.Error != 5 &&
                    actualizedMask.UncommitedTransaction.Error != 1 &&
                    activePeriod.Start.ToUniversalTime() < actualizedMask.UncommitedTransaction.DateTimeUtc)
                {
                    var balance = (decimal)actualizedMask.SumKop / 100;
                    return new CardBalance
                    {
                        Sum = balance > availableBalance ? availableBalance : balance,
                        ActualityDateUtc = DateTime.SpecifyKind(actualizedMask.DateTimeUtc, DateTimeKind.Utc)
                    };
                }
            }

            // Without a usable mask, the computed balance is returned with the current time.
            return new CardBalance
            {
                Sum = availableBalance,
                ActualityDateUtc = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Returns the client's fixed delivery addresses for join delivery. Throws for a blank user
        /// name or when no staff matches.
        /// </summary>
        public IEnumerable<AddressModel> GetClientAllowedJoinDeliveryAddresses(string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                throw new ArgumentNullException(nameof(userName));
            }

            var staff = _staffRepository.GetStaffByUserName(userName, true);
            if (staff == null)
            {
                throw new ArgumentException("No staff for user <" + userName + ">", nameof(userName));
            }

            // A null IsJoinDeliveryAddressesFixed is treated as not fixed, so the method returns
            // an empty list.
            bool isNotFixedAdresses = !staff.Client.IsJoinDeliveryAddressesFixed ?? true;
            if (isNotFixedAdresses)
            {
                return Enumerable.Empty<AddressModel>();
            }

            // Only non-deleted addresses of the Delivery product type are returned, with missing
            // coordinates mapped to 0. If the client's DeliveryAddresses collection is null, the
            // ?. makes the method return null rather than an empty list.
            return staff.Client.DeliveryAddresses?
            .Where(da => da.ProductType == (int)telmeRex.Utils.CateringPointProductType.Delivery && !da.IsDeleted)
            .Select(da => new AddressModel
            {
                Latitude = da.Lat.GetValueOrDefault(),
                Longitude = da.Lng.GetValueOrDefault(),
                Address = da.Address,
            })
            .ToList();
        }

        /// <summary>
        /// Stores a phone number for the user's staff record. The second argument of each exception
        /// is a code: "0" for no user, "1" for no staff, "2" for deleted staff. No commit is made
        /// in this method; storing is left to SavePhone.
        /// </summary>
        public void SavePhoneForUserStaff(string phone, string userName)
        {
            var user = _userRepository.GetUserByName(userName);
            if (user == null)
            {
                throw new UserNullParameterException("No user found", "0");
            }
            var staff = _staffRepository.GetStaffByUserName(userName, true);
            if (staff == null)
            {
                throw new StaffNullParameterException("No staff found", "1");
            }
            if (staff.IsDeleted)
            {
                throw new StaffNullParameterException("Staff was deleted", "2");
            }

            _staffRepository.SavePhone(staff.Id, phone, user.Id);
        }

        /// <summary>
        /// Lists the staff member's vacations that intersect the current charge period, taken from
        /// server time, as date-only strings. The Select is deferred, so the mapping runs when the
        /// caller enumerates Vacations.
        /// </summary>
        public VacationDaysModel GetVacationDaysModel(string username)
        {
            var staff = _staffRepository.GetStaffByUserName(username, true);
            if (staff == null)
            {
                throw new UserNullParameterException("User was not found");
            }
            var period = CalculatedPeriod.GetPeriodByRuleWithTimeUtc(DateTime.Now, staff.ChargeRuleEnum);

            var vacations = _staffRepository.GetIntersectedVacationRecords(staff.Id, period.Start, period.End).Select(v => new PeriodModel
            {
                From = v.DateFrom.ToString("yyyy-MM-dd"),
                To = v.DateTo.ToString("yyyy-MM-dd")
            });

            return new VacationDaysModel
            {
                Vacations = vacations
            };
        }

        /// <summary>
        /// Checks a restaurant against the client's allowed list for the Undefined product, using
        /// the default of CheckAllowedCateringPointClients. A blank user name or a restaurant id of
        /// 0 throws ArgumentNullException.
        /// </summary>
        public bool CheckAllowedRestaurant(int restaurantId, string userName)
        {
            if (string.IsNullOrWhiteSpace(userName))
            {
                throw new ArgumentNullException(nameof(userName));
            }
            if (restaurantId == 0)
            {
                throw new ArgumentNullException(nameof(restaurantId));
            }

            var staff = _staffRepository.GetStaffByUserName(userName, true);

            return CheckAllowedCateringPointClients(restaurantId, staff);
        }

        /// <summary>
        /// Exposes only the GetCurrentBalance result: its sum and its actuality time formatted with
        /// offset.
        /// </summary>
        public BalanceModel GetBalance(string userName)
        {
            Staff staff = _staffRepository.GetStaffByUserName(userName, true);
            if (staff == null)
            {
                throw new UserNullParameterException("User was not found");
            }

            var currentBalance = GetCurrentBalance(staff.Id);

            return new BalanceModel
            {
                ActualBalance = currentBalance.Sum,
                ActualDateUtc = currentBalance.ActualityDateUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz")
            };
        }

        /// <summary>
        /// Returns the product codes from staff.GetProducts; the _V3 method below differs only by
        /// calling GetProducts_V3.
        /// </summary>
        public IEnumerable<short> GetAvailableProductsShortList(string userName)
        {
            var staff = _staffRepository.GetStaffByUserName(userName, true);
            if (staff == null)
            {
                throw new UserNullParameterException("User was not found");
            }
            return staff.GetProducts();
        }

        public IEnumerable<short> GetAvailableProductsShortList_V3(string userName)
        {
            var staff = _staffRepository.GetStaffByUserName(userName, true);
            if (staff == null)
            {
                throw new UserNullParameterException("User was not found");
            }
            return staff.GetProducts_V3();
        }

        /// <summary>
        /// A subset of Get without balance, card, vacation or debt data, built with the same limit,
        /// period and compensation rules.
        /// </summary>
        public BillingSettingsModel GetBillingSettings(string userName)
        {
            var staff = _staffRepository.GetStaffByUserName(userName, true);
            if (staff == null)
            {
                throw new UserNullParameterException("User was not found");
            }

            decimal currentLimit = _staffRepository.GetCurrentLimit(staff, DateTime.UtcNow);
            var activePeriod = CalculatedPeriod.GetPeriodByRuleWithTimeUtc(DateTime.Now, (ChargeRule)staff.ChargeRuleId);
            var card = _cardsRepository.GetActiveCard(staff.Id);

            return new BillingSettingsModel
            {
                CurrentLimit = currentLimit,
                CardId = card?.Id,
                PeriodBalance = currentLimit,
                PeriodStartUtc = activePeriod.Start.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
                PeriodEndUtc = staff.IsCompensationAccumulated ? null :
                activePeriod.End.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"),
                PeriodType = staff.ChargeRuleId,
                CompensationSum = staff.Compensation,
                CompensationType = staff.CompensationType,
                WorkDays = staff.WorkDaysCount,
                CompensationResetType = staff.Client.AccumulatedCompensationRule,
                AccumulatedCompensationSum = staff.AccumulatedCompensationSum,
                IsCompensationAccumulated = staff.IsCompensationAccumulated,
                CompensationOnWeekendsAllowed = staff.CompensationOnWeekends || staff.AccumulatedCompensationSum > 0,
                CompensationTimeLimitFrom = staff.CompensationTimeStart?.ToString(@"hh\:mm"),
                CompensationTimeLimitTo = staff.CompensationTimeEnd?.ToString(@"hh\:mm"),
                IsAllowedToBindCard = staff.AllowToBindCard
            };
        }

        /// <summary>
        /// Returns the bound card, its limit setting and the orders currently counted as debt.
        /// </summary>
        public BankSettingsModel GetBankSettings(string userName)
        {
            var staff = _staffRepository.GetStaffByUserName(userName, true);
            if (staff == null)
            {
                throw new UserNullParameterException("User was not found");
            }

            var bindingCard = staff.BindingCards.FirstOrDefault(bc => !bc.IsDeleted);
            string cardPan = bindingCard?.PAN;

            // Each debt order is followed through its bundle and cart items to the transactions; a
            // missing link at any step gives no entries and null transactions are dropped. The
            // chain is deferred and runs when DebtOrders is enumerated.
            var debtOrders = _alfaRepository.GetDebtOrders(staff.Id, out decimal debtSum, out _, AlfaSettings.SecondsDebitProceed)
                .SelectMany(ao => ao.AlfaOrder_Bundle?.AlfaBundle?.AlfaBundle_CartItem?.Select(ci => ci.AlfaCartItem?.Transaction) ?? [])
                .Where(t => t != null)
                .Select(t =>
                {
                    return new DebtOrder
                    {
                        Sum = t.PurseSum,
                        Date = t.DateCreatedUtc.ToLocalTime().ToString("O"),
                        RestaurantName = t.CateringPoint.Name
                    };
                });

            return new BankSettingsModel
            {
                BankCard = cardPan,
                LimitScheme = staff.IsNewFizikLimit != false ? 1 : 0,
                LimitSum = cardPan != null ? staff.FizikLimit : null,
                DebtOrders = debtOrders
            };
        }

        /// <summary>
        /// Sums spent transactions for the charge period taken from server time.
        /// </summary>
        public decimal GetSpentSum(string userName)
        {
            var staff = _staffRepository.GetStaffByUserName(userName, true);
            if (staff == null)
            {
                throw new UserNullParameterException("User was not found");
            }

            var period = CalculatedPeriod.GetPeriodByRuleWithTimeUtc(DateTime.Now, (ChargeRule)staff.ChargeRuleId);

            return _transactionRepository.GetSpentTransactionsSum(staff.Id, period.Start.ToUniversalTime(),
                period.End.ToUniversalTime());
        }

        /// <summary>
        /// Lists every non-deleted allowed-restaurant link of the client, whatever its ProductId;
        /// the result is deferred.
        /// </summary>
        public IEnumerable<AllowedRestaurant> GetAllowedRestaurants(string userName)
        {
            var staff = _staffRepository.GetStaffByUserName(userName, true);
            if (staff == null)
            {
                throw new UserNullParameterException("User was not found");
            }

            return staff.Client.AllowedCateringPointClients.Where(cp => !cp.DeletedUtc.HasValue).Select(cp =>
                    new AllowedRestaurant
                    {
                        Id = cp.CateringPoint.Id,
                        RestaurantName = cp.CateringPoint.Name,
                        RestaurantAddress = cp.CateringPoint.Address
                    });
        }

        /// <summary>
        /// Throws when the user is missing or has a blank name, so callers always get a non-empty
        /// string.
        /// </summary>
        public string GetUserNameByUserId(int userId)
        {
            string userName = _userRepository.GetUserById(userId)?.Name;
            if (string.IsNullOrWhiteSpace(userName))
            {
                throw new UserNullParameterException($"No user for userId <{userId}>");
            }
            return userName;
        }

        /// <summary>
        /// The rating is stored for the caller taken from _userAccessor, not for a passed-in user.
        /// </summary>
        public void RateNewPersonalArea(sbyte rating)
        {
            int userId = _userAccessor.GetUserId();
            _userRepository.SaveNewPersonalAreaRating(rating, userId);
        }

        /// <summary>
        /// Splits a sum at a given UTC time into compensation and surcharge, for staff found by
        /// user id or by card id. Multi-compensation staff are rejected with AccessDeniedException.
        /// </summary>
        public object DecompositionUserSum(string sumDateTimeUtc, decimal sum, int? userId, string cardId)
        {
            Staff staff = null;
            if (userId != null)
            {
                staff = _staffRepository.GetStaffByUserId((int)userId, true);
            }
            else
            {
                // An unparsable cardId leaves staff null, which throws with the card id in the
                // message.
                var fullCard = ExtendedCard.TryParseHex(cardId);
                if (fullCard != null)
                {
                    staff = _staffRepository.GetStaffByCardId(fullCard.CardId);
                }

                if (staff == null)
                {
                    throw new UserNullParameterException("User was not found by cardId " + cardId);
                }
            }

            if (staff == null)
            {
                throw new UserNullParameterException("User was not found");
            }

            if (staff.IsMultiCompensation)
            {
                throw new AccessDeniedException("User with new MultiCompensation cannot use this method API");
            }

            // The time must match yyyy-MM-ddTHH:mm:ssZ exactly; RoundtripKind keeps the Z as a UTC
            // value, and any other form throws FormatException.
            var sumDateTimeUtcDt = DateTime.ParseExact(sumDateTimeUtc, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind);
            var sumDecompositionExData = _paymentOpportunityService.DecompositionForSumByBalancePeriod(staff, sumDateTimeUtcDt, sum);

            // Compensation is derived as Sum minus Surcharge: a sum of 800 with surcharge 300
            // gives compensation 500.
            return new
            {
                DateTimeUtc = sumDecompositionExData.Date.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"),
                Sum = sumDecompositionExData.Sum,
                Surcharge = sumDecompositionExData.Surcharge,
                Compensation = sumDecompositionExData.Sum - sumDecompositionExData.Surcharge
            };
        }

        /// <summary>
        /// Returns the debt total, or 0 when it is below the minimum order amount.
        /// </summary>
        public decimal GetDebtOrdersSum(string userName)
        {
            var staff = _staffRepository.GetStaffByUserName(userName, true);
            if (staff == null)
            {
                throw new UserNullParameterException("User was not found");
            }

            var debt = _alfaRepository.GetDebtOrdersSum(staff.Id, out _, out _, AlfaSettings.SecondsDebitProceed);

            // MinAlfaOrderAmountKop divided by 100 gives the threshold in the unit of debt: with a
            // threshold of 1.00, a debt of 0.50 is reported as 0.
            return debt < AlfaSettings.MinAlfaOrderAmountKop / 100m 
                ? 0 
                : debt;
        }

        /// <summary>
        /// Resolves the staff member from one of several identifiers and runs the shared payment
        /// check. The second exception argument is a code: "2" when a parsed card id has no staff,
        /// "1" when no staff was found otherwise.
        /// </summary>
        public async Task<Result<PaymentOpportunityModel>> GetPaymentOpportunity(
            string userName,
            int staffId,
            decimal sum,
            int restaurantId,
            telmeRex.Utils.CateringPointProductType productId,
            int? userId,
            string cardId,
            DateTime? dateTimeUtc = default)
        {
            Staff staff = null;

            // Precedence: userId first, then a non-empty cardId, then the user name with staffId
            // as fallback. An unparsable cardId leaves staff null and ends in the code "1" error.
            if (userId != null)
            {
                staff = _staffRepository.GetStaffByUserId(userId.Value, true);
            }
            else if (!string.IsNullOrEmpty(cardId))
            {
                var fullCard = ExtendedCard.TryParseHex(cardId);
                if (fullCard != null)
                {
                    staff = _staffRepository.GetStaffByCardId(fullCard.CardId)
                        ?? throw new UserNullParameterException("No staff with cardId " + cardId, "2");
                }
            }
            else
            {
                staff = _staffRepository.GetStaffByUserName(userName, true)
                    ?? _staffRepository.GetStaff(staffId);
            }

            if (staff == null)
            {
                throw new UserNullParameterException($"No staff with id {staffId}", "1");
            }

            return await GetPaymentOpportunity(staff, sum, restaurantId, productId, dateTimeUtc);
        }


        /// <summary>
        /// Version for clients using Guid ids: the caller's Guid is used when userId is null, and
        /// the restaurant Guid is mapped to its int id before the shared check.
        /// </summary>
        public async Task<Result<PaymentOpportunityModel>> GetCustomerPaymentOpportunity(
            decimal sum,
            Guid restaurantId,
            telmeRex.Utils.CateringPointProductType productId,
            Guid? userId,
            DateTime? dateTimeUtc = default)
        {
            var newUserId = userId ?? _userAccessor.GetUserGuid();

            var staff = await _staffRepository.GetStaffByNewUserIdAsync(newUserId, true)
                    ?? throw new UserNullParameterException($"No staff with userId {newUserId}", "1");


            var oldRestaurantId = await _cateringPointCoreRepository.GetOldIdAsync(restaurantId);

            return await GetPaymentOpportunity(staff, sum, oldRestaurantId, productId, dateTimeUtc);
        }

        /// <summary>
        /// Decides whether sum can be paid from the staff member's balance at a restaurant, and
        /// returns a result code, the part of the sum covered by balance and a message. Checks run
        /// in a fixed order and the first that applies returns: debt without a card, product not
        /// available, restaurant or time slot not allowed, time restriction, insufficient funds.
        /// resultCode stays 0 in a refusal when the staff member can still pay by bank card and the
        /// limit is not exceeded.
        /// </summary>
        public async Task<Result<PaymentOpportunityModel>> GetPaymentOpportunity(
            Staff staff,
            decimal sum,
            int restaurantId,
            telmeRex.Utils.CateringPointProductType productId,
            DateTime? dateTimeUtc = default)
        {
            var nowUtc = DateTime.UtcNow;
            int resultCode = 0;

            // A restaurant id of 0 is rejected before any lookup.
            if (restaurantId == 0)
            {
                throw new ArgumentNullException(nameof(restaurantId));
            }

            // BreakfastTakeAway is checked as BreakfastDelivery, so staff with the breakfast
            // delivery product may also pay for breakfast takeaway.
            var hasRestaurantOnDelivery = staff
           .GetProducts()
           .Contains(
               productId == telmeRex.Utils.CateringPointProductType.BreakfastTakeAway
                   ? (short)telmeRex.Utils.CateringPointProductType.BreakfastDelivery
                   : (short)productId);
            // This swap happens after the product check, so the combined product type still has to
            // be in the staff member's products, but the restaurant lists below are filtered by
            // Undefined.
            if (productId == telmeRex.Utils.CateringPointProductType.DeliveryAndVendingAndTakeAway)
            {
                productId = telmeRex.Utils.CateringPointProductType.Undefined;
            }

            // Without an explicit time, the check uses a moment 15 seconds ahead of the current
            // UTC time.
            var checkDateTimeUtc = dateTimeUtc ?? NDateTime.UtcNow.AddSeconds(15);

            var customerAllowedRestaurant = await GetAllowedRestaurantData(restaurantId, staff, checkDateTimeUtc, productId);

            // The decomposition result supplies the flags used by the gates below: card binding,
            // private payment, debt, exceeded limit, time restrictions and the starting balances.
            var decompositionExtraData = _paymentOpportunityService.DecompositionForSumByBalancePeriod_2(
                staff,
                checkDateTimeUtc,
                sum,
                customerAllowedRestaurant.IsAllowedRestaurant,
                hasRestaurantOnDelivery);

            bool haveCurrentBindingCard = decompositionExtraData.HaveCurrentBindingCard;
            bool isFizik = decompositionExtraData.StaffAllowToBeFizik;
            decimal isNotfizikNotAllowedSum = default;
            var isAllowedRestaurant = customerAllowedRestaurant.IsAllowedRestaurant;

            //Сотруднику нужно списать долг, но он не привязал карту
            if (decompositionExtraData.HaveAlfaDebt && !haveCurrentBindingCard && isFizik && decompositionExtraData.StartedBalanceCompensation < sum)
            {
                // This gate applies only when the balance compensation cannot cover the whole sum.
                return Result<PaymentOpportunityModel>.SetResult(
                    ResultCode.NoActiveCard,
                    new PaymentOpportunityModel(
                        sum: sum,
                        actualBalance: 0,
                        isNotfizikNotAllowedSum: isNotfizikNotAllowedSum,
                        paymentOpportunityDate: nowUtc,
                        isPersonalCardHolder: haveCurrentBindingCard,
                        isFizik: isFizik,
                        haveDebt: decompositionExtraData.HaveAlfaDebt,
                        noBalanceMessage: "Для списания задолженности необходимо привязать банковскую карту"));
            }

            // When the product is not available, the whole sum is marked as not payable from
            // balance; the error code is set only without a bound card or when the limit is
            // exceeded.
            if (!hasRestaurantOnDelivery)
            {
                if (!haveCurrentBindingCard || decompositionExtraData.ExceedingLimit)
                {
                    resultCode = (int)ResultCode.HasNoDeliveryProduct;
                }

                // isNotfizikNotAllowedSum carries the part of the sum that must be paid another
                // way; in each refusal below it is the whole sum.
                isNotfizikNotAllowedSum = sum;
                var noDeliveryMessage = haveCurrentBindingCard || isFizik ? "Оплата по DRALEFEN не доступна в связи с настройками, установленными вашим работодателем. Но вы можете оплатить счет с банковской карты." :
                "Оплата по DRALEFEN не доступна в связи с настройками, установленными вашим работодателем.";

                return Result<PaymentOpportunityModel>.SetResult(resultCode,
                    new PaymentOpportunityModel(
                        sum: sum,
                        actualBalance: 0,
                        isNotfizikNotAllowedSum: isNotfizikNotAllowedSum,
                        paymentOpportunityDate: nowUtc,
                        isPersonalCardHolder: haveCurrentBindingCard,
                        isFizik: isFizik,
                        haveDebt: decompositionExtraData.HaveAlfaDebt,
                        noBalanceMessage: noDeliveryMessage));
            }

            // For multi-compensation staff, "not allowed" also covers a restaurant that is allowed
            // but outside the current time slot, as worked out in GetAllowedRestaurantData.
            if (staff.IsMultiCompensation && !isAllowedRestaurant)
            {
                if (decompositionExtraData.ExceedingLimit)
                {
                    resultCode = (int)ResultCode.NotAllowedRestaurants;
                }

                isNotfizikNotAllowedSum = sum;
                bool hasBindingCard = haveCurrentBindingCard || isFizik;
                // The slot-specific message is used when periods were loaded; otherwise a general
                // deny message is used, worded by whether card payment is possible.
                string reason = customerAllowedRestaurant.Periods?.GetMessageByNow(staff.СhargeOnWeekends, restaurantId, hasBindingCard)
                    ?? CompensationPeriods.GetCompensationDenyMessage(hasBindingCard);

                return Result<PaymentOpportunityModel>.SetResult(resultCode,
                    new PaymentOpportunityModel(
                        sum: sum,
                        actualBalance: 0,
                        isNotfizikNotAllowedSum: isNotfizikNotAllowedSum,
                        paymentOpportunityDate: nowUtc,
                        isPersonalCardHolder: haveCurrentBindingCard,
                        isFizik: isFizik,
                        haveDebt: decompositionExtraData.HaveAlfaDebt,
                        noBalanceMessage: reason));
            }

            if (!staff.IsMultiCompensation && !isAllowedRestaurant)
            {
                // && binds tighter than ||, so the code is set when the staff member has neither a
                // card nor private payment, or when the limit is exceeded.
                if (!haveCurrentBindingCard && !isFizik || decompositionExtraData.ExceedingLimit)
                {
                    resultCode = (int)ResultCode.NotAllowedRestaurants;
                }

                isNotfizikNotAllowedSum = sum;
                var noRestaurantCauseByEmployerMessage = haveCurrentBindingCard || isFizik ? "Оплата по DRALEFEN в этом заведении запрещена работодателем. Но вы можете оплатить счет с банковской карты." :
                "Оплата по DRALEFEN в этом заведении запрещена работодателем.";

                return Result<PaymentOpportunityModel>.SetResult(resultCode,
                    new PaymentOpportunityModel(
                        sum: sum,
                        actualBalance: 0,
                        isNotfizikNotAllowedSum: isNotfizikNotAllowedSum,
                        paymentOpportunityDate: nowUtc,
                        isPersonalCardHolder: haveCurrentBindingCard,
                        isFizik: isFizik,
                        haveDebt: decompositionExtraData.HaveAlfaDebt,
                        noBalanceMessage: noRestaurantCauseByEmployerMessage));
            }

            // With a card or private payment the balance covers at most the starting compensation
            // and the rest goes to the card: sum 800 with starting compensation 500 gives 500 from
            // balance and 300 by card. Without either, the whole sum is reported as covered by
            // balance.
            decimal blockedBalanceComp = 0;

            if (haveCurrentBindingCard || isFizik)
            {
                blockedBalanceComp = sum > decompositionExtraData.StartedBalanceCompensation
                    ? decompositionExtraData.StartedBalanceCompensation
                    : sum;
                isNotfizikNotAllowedSum = sum - blockedBalanceComp;
            }
            else
            {
                blockedBalanceComp = sum;
            }

            #region Restrictions of the time
            // Time restrictions apply only to staff without multi-compensation; multi-compensation
            // time slots were already checked with the restaurant.
            if (!staff.IsMultiCompensation && HasTimeLimit(staff, haveCurrentBindingCard, nowUtc,
                decompositionExtraData.RestrictionCompensation,
                decompositionExtraData.RestrictionMaxBalance,
                decompositionExtraData.StartedBalanceCompensation,
                decompositionExtraData.StartedBalance,
                out var timeFrom, out var timeEnd))
            {
                if (decompositionExtraData.ExceedingLimit)
                {
                    resultCode = (int)ResultCode.TamingCompensation;
                }

                var sb = new StringBuilder($"Оплата по DRALEFEN сейчас не доступна, поскольку работодатель " +
                    $"установил ограничения на траты с {timeFrom} до {timeEnd}");
                // The working-days note is added only when neither weekend compensation nor an
                // accumulated sum lets compensation apply on days off.
                if (!staff.CompensationOnWeekends && staff.AccumulatedCompensationSum <= 0)
                {
                    sb.Append(" по рабочим дням");
                }

                sb.Append('.');
                if (isFizik)
                {
                    sb.Append(" Но вы можете оплатить счет с банковской карты.");
                }

                return Result<PaymentOpportunityModel>.SetResult(resultCode,
                    new PaymentOpportunityModel(
                            sum: sum,
                            actualBalance: blockedBalanceComp,
                            isNotfizikNotAllowedSum: isNotfizikNotAllowedSum,
                            paymentOpportunityDate: nowUtc,
                            isPersonalCardHolder: haveCurrentBindingCard,
                            isFizik: isFizik,
                            haveDebt: decompositionExtraData.HaveAlfaDebt,
                            noBalanceMessage: sb.ToString()));
            }
            #endregion Restrictions of the time

            // Insufficient funds means the limit is exceeded and the starting compensation is
            // below the sum; this always returns ExceedingLimit, whatever the card state.
            if (decompositionExtraData.ExceedingLimit && decompositionExtraData.StartedBalanceCompensation < sum)
            {
                var noBalanceMessage = staff.AllowToBindCard ? "На вашем счёте недостаточно средств. Но вы можете доплатить с банковской карты."
                    : "На вашем счёте недостаточно средств.";

                return Result<PaymentOpportunityModel>.SetResult(ResultCode.ExceedingLimit,
                    new PaymentOpportunityModel(
                            sum: sum,
                            actualBalance: blockedBalanceComp,
                            isNotfizikNotAllowedSum: isNotfizikNotAllowedSum,
                            paymentOpportunityDate: nowUtc,
                            isPersonalCardHolder: haveCurrentBindingCard,
                            isFizik: isFizik,
                            haveDebt: decompositionExtraData.HaveAlfaDebt,
                            noBalanceMessage: noBalanceMessage));
            }

            // Success: resultCode is still 0 and there is no message.
            return Result<PaymentOpportunityModel>.SetResult(resultCode,
                new PaymentOpportunityModel(
                        sum: sum,
                        actualBalance: blockedBalanceComp,
                        isNotfizikNotAllowedSum: isNotfizikNotAllowedSum,
                        paymentOpportunityDate: nowUtc,
                        isPersonalCardHolder: haveCurrentBindingCard,
                        isFizik: isFizik,
                        haveDebt: decompositionExtraData.HaveAlfaDebt,
                        noBalanceMessage: null));
        }

        /// <summary>
        /// Stores a new avatar under a name made of the content hash plus the original extension,
        /// deletes the previous file when its name differs, commits and returns the public URL.
        /// </summary>
        public async Task<string> UpdateAvatarAsync(string userName, AvatarModel model)
        {
            var user = _userRepository.GetUserByName(userName);
            if (user?.Staff == null)
            {
                throw new UserNullParameterException("User was not found");
            }

            // The upload stream is opened once for hashing and again for saving, so identical
            // content always gets the same file name.
            var fileName = await _storageService.GetHashAsync(model.File.OpenReadStream()) + _storageService.GetExtension(model.File.FileName);
            // Re-uploading the same image keeps the existing file name, so it is not deleted
            // before being saved again.
            if (!string.IsNullOrWhiteSpace(user.Avatar) &&
                fileName != user.Avatar)
            {
                _storageService.DeleteFile(_settings.Path, user.Avatar);
            }

            await _storageService.SaveFileAsync(model.File.OpenReadStream(), _settings.Path, fileName);

            user.Avatar = fileName;

            await _unitOfWork.CommitAsync();
            return _settings.UrlPath + user.Avatar;

        }

        /// <summary>
        /// Removes the stored file and clears the avatar; does nothing when no avatar is set.
        /// Throws when the user or its staff is missing.
        /// </summary>
        public async Task DeleteAvatarAsync(string userName)
        {
            var user = _userRepository.GetUserByName(userName);
            if (user?.Staff == null)
            {
                throw new UserNullParameterException("User was not found");
            }

            if (string.IsNullOrWhiteSpace(user.Avatar))
            {
                return;
            }

            _storageService.DeleteFile(_settings.Path, user.Avatar);
            user.Avatar = null;

            await _unitOfWork.CommitAsync();
        }

        /// <summary>
        /// A restaurant is allowed when the client has no non-deleted links for this product, or
        /// when one of them points to the restaurant. With no links every restaurant passes, and
        /// links for other products are ignored.
        /// </summary>
        public bool CheckAllowedCateringPointClients(int restaurantId, Staff staff, telmeRex.Utils.CateringPointProductType productId = telmeRex.Utils.CateringPointProductType.Undefined)
        {

            var clientsCateringPoints = staff.Client.AllowedCateringPointClients
                  .Where(acp => acp.DeletedUtc == null && acp.ProductId == (short)productId)
                  .ToList();

            return !clientsCateringPoints.Any() ||
                                clientsCateringPoints.Any(ac => ac.CateringPointId == restaurantId);
        }

        /// <summary>
        /// Applies the same allowed-list rule as CheckAllowedCateringPointClients. For
        /// multi-compensation staff at an allowed restaurant it also loads the compensation periods
        /// and checks the staff member's local time and day-off status.
        /// </summary>
        private async Task<AllowRestaurantData> GetAllowedRestaurantData(int restaurantId, Staff staff, DateTime checkDateTimeUtc, telmeRex.Utils.CateringPointProductType productId = telmeRex.Utils.CateringPointProductType.Undefined)
        {
            var clientsCateringPoints = staff.Client.AllowedCateringPointClients
                             .Where(acp => acp.DeletedUtc == null && acp.ProductId == (short)productId)
                             .ToList();

            var allowedRestaurant = !clientsCateringPoints.Any() ||
                                clientsCateringPoints.Any(ac => ac.CateringPointId == restaurantId);

            // Staff without multi-compensation, or a restaurant already refused, return without
            // periods, so callers fall back to the general deny message.
            if (!(allowedRestaurant && staff.IsMultiCompensation))
            {
                return new AllowRestaurantData(allowedRestaurant);
            }

            var compensationPeriods = new CompensationPeriodsWithRestaurants(
                await _staffRepository.GetCompensationRulesAsync(staff.Id, checkDateTimeUtc, true), productId);

            var staffNow = staff.ToLocal(checkDateTimeUtc);
            var isDayOff = _dayOffCalendarRepository.IsDayOff(staffNow);

            // The periods are returned with the result so GetPaymentOpportunity can build a
            // slot-specific refusal message.
            return new AllowRestaurantData(
                compensationPeriods.IsAllowByNow(restaurantId, isDayOff, staffNow, staff.СhargeOnWeekends),
                compensationPeriods);
        }

        /// <summary>
        /// Decides whether a time window blocks balance payment at nowUtc in the staff member's
        /// local time, and returns the window to show in the message. Example: at 20:30 local time
        /// with a compensation window of 12:00 to 16:00, a bound card and 0 compensation left, it
        /// returns true with 12:00 and 16:00.
        /// </summary>
        private bool HasTimeLimit(Staff staff,
            bool hasBindingCard,
            DateTime nowUtc,
            bool restrictedCompensation,
            bool restrictedMaxBalance,
            decimal compensation,
            decimal balance,
            out TimeOnly timeFrom, out TimeOnly timeEnd)
        {
            var staffNow = staff.ToLocal(nowUtc);
            // Seconds are dropped, so times are compared by minute; now holds the same time as
            // minutes after midnight, for example 20:30 gives 1230.
            var nowDuration = new TimeSpan(staffNow.Hour, staffNow.Minute, 0);
            var now = staffNow.Hour * 60 + staffNow.Minute;
            // The compensation window counts only when the decomposition flagged it and both ends
            // are set.
            var hasTimeCompensationRestrictions = restrictedCompensation && staff.CompensationTimeStart != null && staff.CompensationTimeEnd != null;
            if (hasTimeCompensationRestrictions)
            {
                if (staff.CompensationTimeStart!.Value > nowDuration || staff.CompensationTimeEnd!.Value < nowDuration)
                {
                    // Outside the compensation window, payment is blocked only when a card or
                    // accumulated sum exists and no compensation is left.
                    if ((hasBindingCard || staff.AccumulatedCompensationSum > 0) && compensation == 0)
                    {
                        timeFrom = new TimeOnly(staff.CompensationTimeStart!.Value.Hours, staff.CompensationTimeStart!.Value.Minutes);
                        timeEnd = new TimeOnly(staff.CompensationTimeEnd!.Value.Hours, staff.CompensationTimeEnd!.Value.Minutes);
                        return true;
                    }
                }
            }

            // The max-balance window counts when flagged and either of its ends is set.
            var hasTimeLimitRestriction = restrictedMaxBalance && (staff.TimeLimitFrom > 0 || staff.TimeLimitTo > 0);
            // Without a card and with zero balance, being outside the compensation window while a
            // max-balance window exists also blocks payment; the compensation window is reported.
            if (hasTimeCompensationRestrictions &&
                (staff.CompensationTimeStart!.Value > nowDuration || staff.CompensationTimeEnd!.Value < nowDuration) &&
                hasTimeLimitRestriction &&
                !hasBindingCard && balance == 0)
            {
                timeFrom = new TimeOnly(staff.CompensationTimeStart!.Value.Hours, staff.CompensationTimeStart!.Value.Minutes);
                timeEnd = new TimeOnly(staff.CompensationTimeEnd!.Value.Hours, staff.CompensationTimeEnd!.Value.Minutes);
                return true;
            }

            // Defaults to the max-balance window; AddMinutes on default(TimeOnly) turns 540 into
            // 09:00 and 0 into 00:00.
            timeFrom = default(TimeOnly).AddMinutes(staff.TimeLimitFrom);
            timeEnd = default(TimeOnly).AddMinutes(staff.TimeLimitTo);
            if (hasTimeLimitRestriction)
            {
                // Outside the max-balance window without a card, payment is blocked only when the
                // balance is zero: with a 09:00 to 18:00 window, 1230 is outside.
                if ((staff.TimeLimitFrom > now || staff.TimeLimitTo < now) && !hasBindingCard)
                {
                    return balance == 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Binds a card to the user's staff record. Each exception's second argument is a code: "1"
        /// missing staff, "2" product not allowed, "3" a card already active; the validation
        /// exceptions use "1" for a bad number and "2" for a card owned by another staff member.
        /// </summary>
        public async Task BindTelmerexCardAsync(string cardId, string userName)
        {
            var user = await _userRepository.GetUserByNameAsync(userName) ??
                throw new UserNullParameterException("User was not found");

            var staff = user.Staff ??
                throw new UserNullParameterException("Staff not found", "1");

            if (!staff.Client.IsCardTelmeRexAllow)
            {
                throw new AccessDeniedException("The product “Telmerex cards” is not available", "2");
            }

            if (await _cardsRepository.HasActiveCard(staff.Id))
            {
                throw new AccessDeniedException("The staff already has a binded card", "3");
            }

            // The number must parse in the full card format; its CardId is then used for lookup
            // and binding.
            var longCardId = ExtendedCard.TryParseFullFormat(cardId)?.CardId
                ?? throw new ValidationParameterException("The card number is entered incorrectly", "1");

            var newCard = await _cardsRepository.GetCardAsync(longCardId, false);
            // A card that is unknown, deleted, or has no staff passes this check; newCard may be
            // null when passed to UpdateCardAsync, together with longCardId.
            if (newCard?.StaffId != null && !newCard.IsDeleted)
            {
                throw new ValidationParameterException("This card has already been activated by another staff. Please enter another card number", "2");
            }

            await _cardsRepository.UpdateCardAsync(newCard, user, longCardId);
        }

        public CustomerAppConfig GetAppConfig()
        {
            return _customerAppConfig.CurrentValue;
        }

        /// <summary>
        /// Cancels an order by soft-deleting it and setting the Cancel status. Missing, deleted and
        /// join-delivery orders are all reported as not found, and an order belonging to another
        /// staff member gives AccessDeniedException.
        /// </summary>
        public async Task<bool> CancelOrderAsync(string userName, int orderId)
        {
            var order = await _orderStaffRepository.GetOrderByIdAsync(orderId);

            if (order == null || order.IsDeleted || order.OrderType == OrderDeliveryType.JoinDelivery)
            {
                throw new ResultNullParameterException("Order not found");
            }

            var staff = _staffRepository.GetStaffByUserName(userName, true);
            if (staff == null || staff.Id != order.StaffId)
            {
                throw new AccessDeniedException("Access denied");
            }

            // Orders already committed to the restaurant, or with any status above 0, cannot be
            // cancelled; the codes "1" and "2" tell these cases apart.
            if (order.CommittedUtc.HasValue)
            {
                throw new ValidationParameterException("Order has already been sent to the restaurant", "1");
            }

            if (order.StatusId > 0)
            {
                throw new ValidationParameterException("Order is not in valid status", "2");
            }

            order.UpdatedUtc = DateTime.UtcNow;
            order.IsDeleted = true;
            // The status change is recorded with the caller id from _userAccessor, not the staff
            // member named in userName.
            order.SetStatus(_userAccessor.GetUserId(), OrderStatus.Cancel);

            // Returns true only when the commit reports at least one affected row.
            return await _unitOfWork.CommitAsync() > 0;
        }

        /// <summary>
        /// Sums purse payments in the charge period taken from server time; throws
        /// StaffNullParameterException with code "1" when no staff matches.
        /// </summary>
        public async Task<decimal> GetTransactionPurseSumInPeriodAsync(string userName)
        {
            var staff = _staffRepository.GetStaffByUserName(userName, true) ??
                throw new StaffNullParameterException($"Staff for user {userName} not found", "1");

            var period = CalculatedPeriod.GetPeriodByRuleWithTimeUtc(DateTime.Now, (ChargeRule)staff.ChargeRuleId);
            return await _transactionRepository.GetTransactionPurseSumInPeriodAsync(staff.Id, period.Start.ToUniversalTime(), period.End.ToUniversalTime());
        }

        /// <summary>
        /// Saves the FCM token for the user's device and returns the id of the stored record.
        /// </summary>
        public async Task<long> SaveUserPushTokenAsync(string userName, UserPushTokenCreateModel model)
        {
            var user = await GetUser(userName);
            var result = await _userPushTokenRepository.SaveTokenAsync(user.Id, model.FCMToken, model.DeviceId, model.DeviceInfo);
            return result.Id;
        }

        public async Task DeleteUserPushTokenAsync(string userName, string fcmToken)
        {
            var user = await GetUser(userName);
            await _userPushTokenRepository.DeleteTokenAsync(user.Id, fcmToken);
        }

        public async Task<IEnumerable<UserPushTokenDto>> GetUserPushTokensAsync(string userName)
        {
            var user = await GetUser(userName);
            return await _userPushTokenRepository.GetTokensAsync(user.Id);
        }

        /// <summary>
        /// Shared lookup for the push-token methods, so each throws UserNullParameterException for
        /// an unknown user name.
        /// </summary>
        private async Task<User> GetUser(string userName)
        {
            var user = await _userRepository.GetUserByNameAsync(userName);
            if (user == null)
            {
                throw new UserNullParameterException("User was not found");
            }
            return user;
        }

        /// <summary>
        /// Sums compensated transactions between two times of day on the date of localDate.
        /// Example: a window of 12:00 to 15:00 becomes that date at 12:00 and 15:00, converted to
        /// UTC.
        /// </summary>
        private async Task<decimal> GetTransactionCompensatedSumAsync(
            int staffId,
            DateTime localDate,
            TimeSpan timeFrom,
            TimeSpan timeTo)
        {
            // Only the date part of localDate is kept before adding the time of day;
            // ToUniversalTime then converts by the value's DateTimeKind, using the server's time
            // zone for Unspecified or Local values.
            var startDate = (localDate.Date + timeFrom).ToUniversalTime();
            var endDate = (localDate.Date + timeTo).ToUniversalTime();

            return await _transactionRepository.GetTransactionCompensatedSumAsync(
                staffId,
                startDate,
                endDate);
        }
    }
}
