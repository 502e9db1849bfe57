/*
 * Maps the member and online counts from a Discord invite JSON response onto two integer
 * properties.
 */
using System.Text.Json.Serialization;

namespace Telridor.VelteVio.Server.UI.Models;

public class DiscordInvite
{
    [JsonPropertyName("approximate_member_count")]
    public int ApproximateMemberCount { get; set; } // これはメンバーの総数

    [JsonPropertyName("approximate_presence_count")]
    public int ApproximatePresenceCount { get; set; } // これはオンラインメンバーの数
}
