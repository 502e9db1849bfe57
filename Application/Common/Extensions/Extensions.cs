using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Telridor.VelteVio.Application.Common.Extensions;

public static class DescriptionExtensions
{
    /// <summary>
    /// The enum value's [Description], or its name.
    /// </summary>
    public static string GetDescription(this Enum value) =>
        value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description
        ?? value.ToString();

    /// <summary>
    /// The member's [Description], or its name: Model.GetMemberDescription(x => x.Email).
    /// </summary>
    public static string GetMemberDescription<T, TProperty>(this T source, Expression<Func<T, TProperty>> member)
    {
        var body = member.Body is UnaryExpression unary ? unary.Operand : member.Body;
        var info = ((MemberExpression)body).Member;
        return info.GetCustomAttribute<DescriptionAttribute>()?.Description ?? info.Name;
    }
}

public static class DateTimeExtensions
{
    /// <summary>
    /// The time at the user's UTC offset (the server's local time without one), formatted; "" for null.
    /// </summary>
    public static string ToLocalTime(this DateTime? value, TimeSpan? offset, string format)
    {
        if (value is null) return "";
        var time = offset is null ? value.Value : value.Value.ToUniversalTime().Add(offset.Value);
        return time.ToString(format);
    }
}
