/*
 * Computes date ranges: charge periods per ChargeRule, day or month report periods, and charge
 * rule wording.
 */
using telmeRex.Shared.Enums;
using telmeRex.Utils.EnumExtensions;

namespace telmeRex.Utils;

public class CalculatedPeriod
{
    public DateTime Start { get; }
    public DateTime End { get; }

    private CalculatedPeriod(DateTime start, DateTime end)
    {
        Start = start;
        End = end;
    }

    /// <summary>
    /// Local kind is set so ToUniversalTime applies later. Ends are exclusive: next day, next
    /// Monday, or day 1 of the next month; day 15 steps back 14 days to day 1.
    /// </summary>
    public static CalculatedPeriod GetPeriodByRuleWithTimeUtc(DateTime localDateTime, ChargeRule rule)
    {
        var day = DateTime.SpecifyKind(localDateTime.Date, DateTimeKind.Local);
        return rule switch
        {
            ChargeRule.Weekly => Week(day),
            ChargeRule.Monthly => new CalculatedPeriod(day.AddDays(1 - day.Day), day.AddDays(1 - day.Day).AddMonths(1)),
            _ => new CalculatedPeriod(day, day.AddDays(1))
        };
    }

    /// <summary>
    /// Ends are inclusive here: a Day period ends on its start date, and a Month period on the
    /// month's last day.
    /// </summary>
    public static CalculatedPeriod GetPeriodByType(DateTime date, PeriodType type)
    {
        var start = type == PeriodType.Month ? date.Date.AddDays(1 - date.Day) : date.Date;
        return new CalculatedPeriod(start, type == PeriodType.Month ? start.AddMonths(1).AddDays(-1) : start);
    }

    /// <summary>
    /// Steps back to Monday: Sunday (0) gives (0 + 6) % 7 = 6 days, Monday 0, Wednesday 2.
    /// </summary>
    private static CalculatedPeriod Week(DateTime day)
    {
        var start = day.AddDays(-(((int)day.DayOfWeek + 6) % 7));
        return new CalculatedPeriod(start, start.AddDays(7));
    }

    public static string GetChargeRuleText(ChargeRule rule)
    {
        return rule switch
        {
            ChargeRule.Weekly => "в неделю",
            ChargeRule.Monthly => "в месяц",
            _ => "в день"
        };
    }
}
