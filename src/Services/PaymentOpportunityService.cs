/*
 * Decides whether a staff member can pay a sum at a moment. The decomposition works in the staff
 * member's local time: it reads the current limits, sums spending in the charge period, checks the
 * day-off calendar and the AlfaRepository debt, and splits the sum into a covered part and a
 * surcharge with restriction flags. GetPaymentOpportunity reduces that to one
 * PaymentOpportunityType, and GetPaymentOpportunityMessage maps the type to text.
 */
using telmeRex.MSSQL;
using telmeRex.MSSQL.Interfaces;
using telmeRex.MSSQL.Models;
using telmeRex.MSSQL.Partial;
using telmeRex.MSSQL.Repositories;
using telmeRex.Services.Contracts;
using telmeRex.Services.Models.Payments;
using telmeRex.Shared.Enums;
using telmeRex.Utils;

namespace telmeRex.Services;

public class PaymentOpportunityService(
    IStaffRepository staffRepository,
    TransactionRepository transactionRepository,
    AlfaRepository alfaRepository,
    IDayOffCalendarRepository dayOffCalendarRepository) : IPaymentOpportunityService
{
    private readonly IStaffRepository _staffRepository = staffRepository;
    private readonly TransactionRepository _transactionRepository = transactionRepository;
    private readonly AlfaRepository _alfaRepository = alfaRepository;
    private readonly IDayOffCalendarRepository _dayOffCalendarRepository = dayOffCalendarRepository;

    /// <summary>
    /// Uses the defaults of the _2 variant, so restaurant and product count as allowed.
    /// </summary>
    public SumDecompositionExtraData DecompositionForSumByBalancePeriod(Staff staff, DateTime sumCheckDateTimeUtc, decimal sumTotal)
    {
        return DecompositionForSumByBalancePeriod_2(staff, sumCheckDateTimeUtc, sumTotal);
    }

    public SumDecompositionExtraData DecompositionForSumByBalancePeriod_2(
        Staff staff,
        DateTime sumCheckDateTimeUtc,
        decimal sumTotal,
        bool isRestaurantAllowed = true,
        bool isAllowProduct = true)
    {
        var staffNow = staff.ToLocal(sumCheckDateTimeUtc);
        _staffRepository.GetCurrentLimitSums(staff, out var compensationLimit, out var balanceLimit, out var privateLimit, out var organisationalLimit);
        // The day, week from Monday, or month containing local now; its bounds reach the
        // repository through ToUniversalTime.
        var period = CalculatedPeriod.GetPeriodByRuleWithTimeUtc(staffNow, staff.ChargeRuleEnum);
        var spentSum = _transactionRepository.GetTransactionsSumsInPeriod(
            staff.Id,
            period.Start.ToUniversalTime(),
            period.End.ToUniversalTime(),
            out var compensationSpentSum,
            out var accumulatedCompensationSpentSum,
            out var totalSpentSum,
            out var privateSpentSum);

        var isDayOff = _dayOffCalendarRepository.IsDayOff(staffNow);
        // Compensation spent includes the part paid from accumulated compensation, which is
        // removed here and charged against the accumulated amount instead. For example, limit 300
        // with 120 spent, 20 of it accumulated, leaves 300 - 100 = 200. On a day off without
        // CompensationOnWeekends nothing is available.
        var availableCompensation = isDayOff && !staff.CompensationOnWeekends ? 0
            : Math.Max(compensationLimit - (compensationSpentSum - accumulatedCompensationSpentSum), 0);
        var availableAccumulatedCompensation = Math.Max(staff.AccumulatedCompensationSum - accumulatedCompensationSpentSum, 0);
        // A null privateLimit makes the comparison false, giving 0, as does IsFizikBlocked.
        var availableByPrivateLimit = !staff.IsFizikBlocked && privateLimit > privateSpentSum ? privateLimit.Value - privateSpentSum : 0;
        var hasBindingCard = staff.BindingStaffCard != null;
        var isFizik = staff.IsFizik && !staff.IsFizikBlocked;

        var compensation = availableCompensation + availableAccumulatedCompensation;
        // && binds tighter than ||. Balance is the compensation when the staff member is fizik
        // with a bound card, or when balanceLimit is no more than compensation can give; otherwise
        // it is balanceLimit minus all period spending, floored at 0. In the example, accumulated
        // 50 with 20 spent adds 30, so compensation is 230, and a balanceLimit of 200 keeps
        // balance at 230.
        var balance = isFizik && hasBindingCard || balanceLimit <= compensationLimit + staff.AccumulatedCompensationSum
            ? compensation
            : Math.Max(balanceLimit - spentSum, 0);
        if (organisationalLimit.HasValue)
        {
            // Counts only non-private spending: limit 500 with 400 spent, 150 of it private, caps
            // balance at 250.
            balance = Math.Min(balance, Math.Max(organisationalLimit.Value - (totalSpentSum - privateSpentSum), 0));
        }

        var nowTime = staffNow.TimeOfDay;
        var restrictionCompensation = staff.CompensationTimeStart != null && staff.CompensationTimeEnd != null
            && (nowTime < staff.CompensationTimeStart || nowTime > staff.CompensationTimeEnd);
        var minutes = staffNow.Hour * 60 + staffNow.Minute;
        // Minutes since midnight. The rule is active when either bound is positive, bounds are
        // inclusive, and outside them the whole balance is zeroed.
        var restrictionMaxBalance = (staff.TimeLimitFrom > 0 || staff.TimeLimitTo > 0)
            && (minutes < staff.TimeLimitFrom || minutes > staff.TimeLimitTo);
        if (restrictionMaxBalance)
        {
            balance = 0;
        }

        // Any one failed condition turns the whole sum into surcharge.
        var startedBalanceCompensation = isRestaurantAllowed && isAllowProduct && !restrictionCompensation ? balance : 0;
        var surcharge = sumTotal > startedBalanceCompensation ? sumTotal - startedBalanceCompensation : 0;
        var debt = _alfaRepository.GetDebtOrdersSum(staff.Id, out _, out _, AlfaSettings.SecondsDebitProceed);

        // Debt blocks only from AlfaSettings.MinAlfaOrderAmountKop / 100 up. Without a bound card
        // and fizik status, any surcharge exceeds the limit; with both, it may reach
        // availableByPrivateLimit.
        return new SumDecompositionExtraData
        {
            Date = sumCheckDateTimeUtc,
            Sum = sumTotal,
            Surcharge = surcharge,
            StartedBalance = balance,
            StartedBalanceCompensation = startedBalanceCompensation,
            HaveCurrentBindingCard = hasBindingCard,
            StaffAllowToBeFizik = isFizik,
            HaveAlfaDebt = debt >= AlfaSettings.MinAlfaOrderAmountKop / 100m,
            ExceedingLimit = surcharge > (hasBindingCard && isFizik ? availableByPrivateLimit : 0),
            RestrictionCompensation = restrictionCompensation,
            RestrictionMaxBalance = restrictionMaxBalance
        };
    }

    /// <summary>
    /// localDate goes through staff.ToUtc. Checks run in order, debt first, then either time
    /// restriction, then the limit, so debt is reported even inside a restricted time.
    /// </summary>
    public PaymentOpportunityType GetPaymentOpportunity(Staff staff, DateTime localDate, decimal sum)
    {
        var decomposition = DecompositionForSumByBalancePeriod(staff, staff.ToUtc(localDate), sum);
        if (decomposition.HaveAlfaDebt)
        {
            return PaymentOpportunityType.HasDebt;
        }

        if (decomposition.RestrictionCompensation || decomposition.RestrictionMaxBalance)
        {
            return PaymentOpportunityType.TimeRestriction;
        }

        return decomposition.ExceedingLimit ? PaymentOpportunityType.NotEnoughBalance : PaymentOpportunityType.Success;
    }

    /// <summary>
    /// A Russian user-facing text per failure; Success or an unknown value gives null.
    /// </summary>
    public static string GetPaymentOpportunityMessage(PaymentOpportunityType paymentOpportunity)
    {
        return paymentOpportunity switch
        {
            PaymentOpportunityType.HasDebt => "Для оплаты необходимо погасить задолженность",
            PaymentOpportunityType.TimeRestriction => "Оплата по DRALEFEN в это время недоступна",
            PaymentOpportunityType.NotEnoughBalance => "Недостаточно средств для оплаты",
            _ => null
        };
    }
}
