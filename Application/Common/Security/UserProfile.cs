/*
 * Holds per-user storage, encryption, plan and time-offset data carried about the signed-in user.
 */
namespace Telridor.VelteVio.Application.Common.Security;

public class UserProfile
{
    public string UserId { get; set; } = default!;
    public string UserName { get; set; } = default!;
    public string? UserDirectory { get; set; }
    public long? StorageQuota { get; set; }
    public string? EncryptionKey { get; set; }
    public string[]? AssignedSubscriptions { get; set; }
    /// <summary>
    /// Has the form ToLocalTime takes; null there falls back to the server's local time.
    /// </summary>
    public TimeSpan? LocalTimeOffset { get; set; }
}
