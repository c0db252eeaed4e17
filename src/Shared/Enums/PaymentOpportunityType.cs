/*
 * Results of GetPaymentOpportunity, which checks them in the order HasDebt, TimeRestriction,
 * NotEnoughBalance.
 */
namespace telmeRex.Shared.Enums;

public enum PaymentOpportunityType
{
    Success = 0,
    HasDebt = 1,
    TimeRestriction = 2,
    NotEnoughBalance = 3
}
