/*
 * Builds a one-line delivery address by appending the entrance, floor and apartment parts that are
 * present after the base address.
 */
using System.Text;

namespace telmeRex.Services.OperationsReport;

public static class DeliveryAddressTextBuilder
{
    /// <summary>
    /// Null parts are skipped. For example, ("Main St 5", 2, null, 14) gives "Main St 5, подъезд:
    /// 2, офис/кв: 14".
    /// </summary>
    public static string Build(string address, byte? entrance, short? floor, short? apartment)
    {
        var sb = new StringBuilder();

        sb.Append(address);
        if (entrance != null)
        {
            sb.Append($", подъезд: {entrance}");
        }

        if (floor != null)
        {
            sb.Append($", этаж: {floor}");
        }

        if (apartment != null)
        {
            sb.Append($", офис/кв: {apartment}");
        }

        return sb.ToString();
    }
}
