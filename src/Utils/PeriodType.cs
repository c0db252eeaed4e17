/*
 * Day or Month, picking the range in CalculatedPeriod.GetPeriodByType.
 */
namespace telmeRex.Utils.EnumExtensions;

public enum PeriodType
{
    Day = 0,
    Month = 1
}
