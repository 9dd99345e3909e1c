/*
 * Serializes with System.Text.Json by the runtime type, so properties of derived classes are
 * written too.
 */
using System.Text.Json;

namespace Shared.Domain.Extensions;

public static class ObjectExtensions
{
    public static string ToJson(this object obj)
    {
        return JsonSerializer.Serialize(obj, obj.GetType());
    }
}
