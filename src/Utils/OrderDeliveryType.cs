/*
 * Order delivery kinds with 0 as NotSet, and special offer kinds numbered from 1.
 */
namespace telmeRex.Utils;

public enum OrderDeliveryType
{
    NotSet = 0,
    Delivery = 1,
    JoinDelivery = 2,
    PickUp = 3,
    MultiDelivery = 4,
    Preorder = 5
}

public enum SpecialOfferType
{
    Menu = 1,
    Gift = 2,
    Punch = 3,
    Rating = 4
}
