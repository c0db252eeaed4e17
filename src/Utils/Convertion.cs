/*
 * Formats a sum in ru-RU with grouping, up to two decimals without trailing zeros, then a space
 * and the currency.
 */
using System.Globalization;

namespace telmeRex.Utils;

public static class Convertion
{
    private static readonly CultureInfo _culture = CultureInfo.GetCultureInfo("ru-RU");

    public static string DecimalToSumString(decimal sum, string currency)
    {
        return sum.ToString("#,0.##", _culture) + " " + currency;
    }
}
