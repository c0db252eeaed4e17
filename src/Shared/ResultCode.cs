/*
 * Codes that Result<T>.SetResult casts to int; Success is 0.
 */
namespace telmeRex.API.Shared.Enums;

public enum ResultCode
{
    Success = 0,
    NoActiveCard = 1,
    HasNoDeliveryProduct = 2,
    ExceedingLimit = 3,
    NotAllowedRestaurants = 4,
    TamingCompensation = 5
}
