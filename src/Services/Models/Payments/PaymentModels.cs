/*
 * Input and output of a payment. The request names the card as a string, an optional user, the
 * catering point, the sum, a byte type and optional device or external ids. The result returns a
 * long transaction id, UTC times as strings, the sum and a message.
 */
namespace telmeRex.Services.Models.Payments;

public class PaymentModel
{
    public string CardId { get; set; }
    public int? UserId { get; set; }
    public int CateringPointId { get; set; }
    public decimal Sum { get; set; }
    public byte Type { get; set; }
    public int? DeviceId { get; set; }
    public int? DeviceTransactionId { get; set; }
    public string ExternalId { get; set; }
    public string ExternalDeviceId { get; set; }
}

public class PaymentResult
{
    public long TransactionId { get; set; }
    public string DateTimeUtc { get; set; }
    public string DateCreatedUtc { get; set; }
    public decimal Sum { get; set; }
    public string Message { get; set; }
}
