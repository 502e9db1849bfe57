/*
 * Maps only the stargazers_count field of a GitHub repository JSON response.
 */
using System.Text.Json.Serialization;

namespace Telridor.VelteVio.Server.UI.Models;

public class GitHubRepository
{
    [JsonPropertyName("stargazers_count")]
    public int StargazersCount { get; set; }
}
