/*
 * Declares the payment-check wrapper: one call returns a customer's payment opportunity for an
 * order sum, the other whether the current user can pay a sum.
 */
using telmeRex.API.Shared.Models;
using telmeRex.API.Shared.Models.Payments;

namespace telmeRex.HttpWrappers.Interfaces;

public interface IApiCoreWrapper
{
    Task<ApiResultWrapper<PaymentOpportunityModel>> GetCustomerPaymentOpportunity(Guid orderId, decimal sum,
        Guid restaurantId, bool isTakeAway, DateTime? orderDate = null);

    Task<ApiResult> HasPayCapabilityAsync(decimal sum);
}
