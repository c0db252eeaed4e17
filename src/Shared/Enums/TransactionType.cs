/*
 * Byte codes for transaction kinds, the same width as the byte Type fields of PaymentModel and
 * TransactionModel.
 */
namespace telmeRex.Shared.Enums;

public enum TransactionType : byte
{
    Payment = 0,
    Menu = 1,
    Vending = 2,
    DeliveryFromRestaurant = 3,
    SelfService = 4,
    QrPayment = 5,
    OnlinePayment = 6,
    Delivery = 7,
    DeliveryWithPhone = 8,
    TelmeRexApp = 9,
    DeliveryOld = 10,
    DeliveryOldPayment = 11,
    DoubleMargin = 12,
    GetPrepaidOrder = 13,
    GetPaidOrderFromFridge = 14
}
