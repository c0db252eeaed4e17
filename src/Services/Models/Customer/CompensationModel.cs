/*
 * Builds the view of one compensation rule at a local time: its window as hh:mm strings, its sum,
 * the amount spent and the amount remaining.
 */
using telmeRex.MSSQL.Models.NewCompensation;

namespace telmeRex.Services.Models.Customer;

public class CompensationModel
{
    public string TimeFrom { get; set; }
    public string TimeTo { get; set; }
    public decimal Sum { get; set; }
    public decimal SpentSum { get; set; }
    public decimal AvailableSum { get; set; }
    public bool IsActiveNow { get; set; }

    public CompensationModel(CompensationRule rule, decimal compensatedSum, DateTime localDate)
    {
        TimeFrom = rule.TimeFrom?.ToString(@"hh\:mm");
        TimeTo = rule.TimeTo?.ToString(@"hh\:mm");
        Sum = rule.Sum;
        SpentSum = compensatedSum;
        // The remaining amount is clamped at zero. For a Sum of 500, spending 650 gives 0 and
        // spending 200 gives 300.
        AvailableSum = rule.Sum > compensatedSum ? rule.Sum - compensatedSum : 0;
        // Both ends are inclusive. If either rule time is null, the lifted comparison is false, so
        // IsActiveNow is false.
        IsActiveNow = rule.TimeFrom <= localDate.TimeOfDay && localDate.TimeOfDay <= rule.TimeTo;
    }
}
