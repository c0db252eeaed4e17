namespace telmeRex.API.Shared.Enums;

public enum ResultCode
{
    Success = 0,
    NoActiveCard = 1,
    HasNoDeliveryProduct = 2,
    NotAllowedRestaurants = 3,
    TamingCompensation = 4,
    ExceedingLimit = 5
}
