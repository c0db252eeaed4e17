/*
 * Parses card ids from hex or from a decimal number ending in a Luhn check digit, and computes
 * that digit.
 */
using System.Globalization;

namespace telmeRex.Utils;

public class ExtendedCard
{
    public long CardId { get; }

    private ExtendedCard(long cardId)
    {
        CardId = cardId;
    }

    /// <summary>
    /// Hex digits only, with no 0x prefix or spaces; results of 0 or below give null, e.g. sixteen
    /// F's parse to -1.
    /// </summary>
    public static ExtendedCard TryParseHex(string cardId)
    {
        return long.TryParse(cardId, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var id) && id > 0
            ? new ExtendedCard(id)
            : null;
    }

    /// <summary>
    /// Spaces and dashes are removed; the last digit must equal the rest's check digit, and
    /// overlong numbers fail to parse.
    /// </summary>
    public static ExtendedCard TryParseFullFormat(string fullNumber)
    {
        var digits = fullNumber?.Replace(" ", "").Replace("-", "");
        if (string.IsNullOrEmpty(digits) || digits.Length < 2 || !long.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out var number))
        {
            return null;
        }

        var id = number / 10;
        return id > 0 && GetCardIdFullNumber(id) == number ? new ExtendedCard(id) : null;
    }

    /// <summary>
    /// Luhn: from the id's rightmost digit, every other digit is doubled, minus 9 past 9;
    /// 7992739871 sums to 67, giving check digit 3 and 79927398713.
    /// </summary>
    public static long GetCardIdFullNumber(long cardId)
    {
        var sum = 0;
        var digits = cardId.ToString(CultureInfo.InvariantCulture);
        for (var i = 0; i < digits.Length; i++)
        {
            var d = digits[digits.Length - 1 - i] - '0';
            if (i % 2 == 0)
            {
                d = d * 2 > 9 ? d * 2 - 9 : d * 2;
            }
            sum += d;
        }

        return cardId * 10 + (10 - sum % 10) % 10;
    }
}
