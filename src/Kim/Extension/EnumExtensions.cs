/*
 * Returns an enum value's Description attribute text, or its ToString() text when there is none.
 */
using System.ComponentModel;
using System.Reflection;

namespace Kim.Extension;

public static class EnumExtensions
{
    public static string GetDescription(this Enum value)
    {
        // Combined flags or undefined values match no field, so GetField yields null and
        // ToString() is returned.
        var field = value.GetType().GetField(value.ToString());
        return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }
}
