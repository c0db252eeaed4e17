/*
 * Turns payment checks into API result objects. GetCustomerPaymentOpportunity forwards to
 * CustomerService, choosing the product type from the take-away flag. It then copies the outcome's
 * code, message and details into an ApiResultWrapper. HasPayCapabilityAsync finds the current
 * user's staff record through the user accessor and the staff repository. It asks the payment
 * opportunity service to split the sum against the balance period, and answers OK or BadRequest.
 */
using System.Net;
using telmeRex.API.Shared.Enums;
using telmeRex.API.Shared.Models;
using telmeRex.API.Shared.Models.Payments;
using telmeRex.HttpWrappers.Interfaces;
using telmeRex.MSSQL.Interfaces;
using telmeRex.Services;
using telmeRex.Services.Contracts;
using telmeRex.Utils;

namespace telmeRex.HttpWrappers;

public class ApiCoreWrapper(
    CustomerService customerService,
    IPaymentOpportunityService paymentOpportunityService,
    IStaffRepository staffRepository,
    IUserAccessor userAccessor) : IApiCoreWrapper
{
    private readonly CustomerService _customerService = customerService;
    private readonly IPaymentOpportunityService _paymentOpportunityService = paymentOpportunityService;
    private readonly IStaffRepository _staffRepository = staffRepository;
    private readonly IUserAccessor _userAccessor = userAccessor;

    public async Task<ApiResultWrapper<PaymentOpportunityModel>> GetCustomerPaymentOpportunity(Guid orderId,
        decimal sum, Guid restaurantId, bool isTakeAway, DateTime? orderDate = null)
    {
        // A false isTakeAway maps to Delivery; this method offers no third product type.
        var result = await _customerService.GetCustomerPaymentOpportunity(sum, restaurantId,
            isTakeAway ? CateringPointProductType.TakeAway : CateringPointProductType.Delivery, null, orderDate);

        // result.Value is dereferenced to read Message, so a null Value would throw here.
        return new ApiResultWrapper<PaymentOpportunityModel>
        {
            ExtendedCode = result.Code.ToString(),
            Message = result.Value.Message,
            Details = result.Value
        };
    }

    public async Task<ApiResult> HasPayCapabilityAsync(decimal sum)
    {
        var newUserId = _userAccessor.GetUserGuid();
        // The staff record is loaded with include set to true. When no staff matches the user's
        // GUID, this throws instead of returning a result.
        var staff = await _staffRepository.GetStaffByNewUserIdAsync(newUserId, true)
            ?? throw new UserNullParameterException($"No staff with userId {newUserId}", "1");

        var decomposition = _paymentOpportunityService.DecompositionForSumByBalancePeriod(staff, DateTime.UtcNow, sum);
        // Both conditions must hold to refuse. Take a sum of 500 with ExceedingLimit set: a
        // StartedBalanceCompensation of 600 passes, while 400 is refused.
        if (decomposition.ExceedingLimit && decomposition.StartedBalanceCompensation < sum)
        {
            // Message tells the user, in Russian, that the account lacks funds.
            return new ApiResult
            {
                Status = HttpStatusCode.BadRequest,
                Code = ((int)ResultCode.ExceedingLimit).ToString(),
                Message = "На вашем счёте недостаточно средств."
            };
        }

        return new ApiResult { Status = HttpStatusCode.OK, Code = ((int)ResultCode.Success).ToString() };
    }
}
