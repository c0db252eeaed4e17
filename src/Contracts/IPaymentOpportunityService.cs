/*
 * Declares two ways to split a staff member's sum total, checked at a UTC time, into a
 * SumDecompositionExtraData result by balance period.
 */
using telmeRex.MSSQL.Models;
using telmeRex.Services.Models.Payments;

namespace telmeRex.Services.Contracts;

public interface IPaymentOpportunityService
{
    SumDecompositionExtraData DecompositionForSumByBalancePeriod(
        Staff staff,
        DateTime sumCheckDateTimeUtc,
        decimal sumTotal);

    /// <summary>
    /// This variant adds restaurant and product permission flags, both true when omitted.
    /// </summary>
    SumDecompositionExtraData DecompositionForSumByBalancePeriod_2(
        Staff staff,
        DateTime sumCheckDateTimeUtc,
        decimal sumTotal,
        bool isRestaurantAllowed = true,
        bool isAllowProduct = true);
}
