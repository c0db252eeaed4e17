/*
 * Gives the text of an enum value's Description attribute, or its ToString name when the field has
 * none or is not found.
 */
using System.ComponentModel;
using System.Reflection;

namespace telmeRex.Shared.Enums;

public static class EnumExtensions
{
    public static string GetEnumDescription(this Enum value)
    {
        var field = value.GetType().GetField(value.ToString());
        return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }
}
