/*
 * Implements the serializer interface by passing each call to System.Text.Json with one shared
 * options object, so string and UTF-8 byte forms write and read the same JSON shape.
 */
using Telridor.VelteVio.Application.Common.Interfaces.Serialization;
using System.Text.Json;

namespace Telridor.VelteVio.Infrastructure.Services.Serialization;

/// <summary>
/// Uses <see cref="JsonSerializer"/> to provide serialization logic for both string and byte arrays.
/// </summary>
internal sealed class SystemTextJsonSerializer : ISerializer
{
    public string Serialize<T>(T value) where T : class =>
        JsonSerializer.Serialize(value, DefaultJsonSerializerOptions.Options);

    /// <summary>
    /// Returns null when the JSON text is the literal null.
    /// </summary>
    public T? Deserialize<T>(string value) where T : class =>
        JsonSerializer.Deserialize<T>(value, DefaultJsonSerializerOptions.Options);

    public byte[] SerializeBytes<T>(T value) where T : class =>
        JsonSerializer.SerializeToUtf8Bytes(value, DefaultJsonSerializerOptions.Options);

    /// <summary>
    /// Reads UTF-8 JSON bytes, such as the output of SerializeBytes.
    /// </summary>
    public T? DeserializeBytes<T>(byte[] value) where T : class =>
        JsonSerializer.Deserialize<T>(value, DefaultJsonSerializerOptions.Options);
}
