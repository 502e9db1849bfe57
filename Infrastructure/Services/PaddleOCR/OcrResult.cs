/*
 * Holds an OCR reply: a result code, a message and data as three nested lists of untyped JSON
 * values.
 */
using System.Text.Json.Serialization;

namespace Telridor.VelteVio.Infrastructure.Services.PaddleOCR;


class OcrResult
{
    [JsonPropertyName("resultcode")]
    public string ResultCode { get; set; }

    [JsonPropertyName("message")]
    public string Message { get; set; }

    [JsonPropertyName("data")]
    public List<List<List<object>>> Data { get; set; }
}
