/*
 * Declares a serializer for strings and UTF-8 bytes, plus the shared System.Text.Json options it
 * can use.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Telridor.VelteVio.Application.Common.Interfaces.Serialization;

public interface ISerializer
{
    string Serialize<T>(T value) where T : class;
    T? Deserialize<T>(string value) where T : class;
    byte[] SerializeBytes<T>(T value) where T : class;
    T? DeserializeBytes<T>(byte[] value) where T : class;
}

public static class DefaultJsonSerializerOptions
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading; nulls are skipped, and enums
    /// are written by name, e.g. SubscriptionType.Monthly as "Monthly".
    /// </summary>
    public static JsonSerializerOptions Options { get; } = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() }
    };
}
