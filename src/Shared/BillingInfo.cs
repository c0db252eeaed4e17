/*
 * Billing settings: multi-compensation and card-binding flags, one optional compensation time
 * window, and an array of TimeSlot windows with optional bounds.
 */
namespace telmeRex.API.Shared.Models.Payments;

public class BillingInfo
{
    public bool IsMultiCompensation { get; set; }
    public bool IsAllowToBindCard { get; set; }
    public TimeSpan? CompensationTimeFrom { get; set; }
    public TimeSpan? CompensationTimeTo { get; set; }
    public TimeSlot[] MultiCompensation { get; set; }
}

public record TimeSlot(TimeSpan? From, TimeSpan? To);
