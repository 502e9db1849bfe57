/*
 * Reads a single optional name field from JSON into Name.
 */
using System.Text.Json.Serialization;

namespace Telridor.VelteVio.Server.UI.Models;
public class PackageType
{
    [JsonPropertyName("name")]
    public string? Name{ get; set; }
}
