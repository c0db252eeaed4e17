/*
 * Parses money written with a comma decimal, space grouping and an optional ₽ symbol, after
 * trimming; null or unparsable text gives null, and "1 234,50" gives 1234.50.
 */
using System.Globalization;

namespace telmeRex.Utils;

public static class StringExtensions
{
    private static readonly NumberFormatInfo CommaFormat = new()
    {
        NumberDecimalSeparator = ",",
        NumberGroupSeparator = " ",
        CurrencyDecimalSeparator = ",",
        CurrencyGroupSeparator = " ",
        CurrencySymbol = "₽"
    };

    public static decimal? ParseCurrency(this string value)
    {
        return decimal.TryParse(value?.Trim(), NumberStyles.Currency, CommaFormat, out var result) ? result : null;
    }
}
