/*
 * Charge periods; CalculatedPeriod treats any value except Weekly and Monthly as a day.
 */
namespace telmeRex.Shared.Enums;

public enum ChargeRule
{
    Daily = 0,
    Weekly = 1,
    Monthly = 2
}
