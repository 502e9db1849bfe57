/*
 * Holds per-user settings entities: notification switches with an alert delay, the last run of a
 * user's task, tenants, and recycle-bin, organization and storage settings. The persistence model
 * stores the last three inside the user row. Their [Description] texts are UI labels.
 */
using System.ComponentModel;

namespace Telridor.VelteVio.Domain.Entities;

public class UserSettings
{
    /// <summary>
    /// GUID key set on creation; the initializer leaves it to this default.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string UserId { get; set; } = default!;
    /// <summary>
    /// The initializer stores the user name here.
    /// </summary>
    public string TaskName { get; set; } = default!;
    /// <summary>
    /// These switches and the hour count default to false and 0, so a seeded user starts with no
    /// alerts.
    /// </summary>
    public bool UploudingFilesNotifications { get; set; }
    public bool DownloadingFilesNotifications { get; set; }
    public bool DeleteFilesNotifications { get; set; }
    public bool EncryptFilesNotifications { get; set; }
    public bool DecryptFilesNotifications { get; set; }
    public bool FilesComparationsNotifications { get; set; }
    public bool LateUploadNotifications { get; set; }
    /// <summary>
    /// Delay in hours that the late-upload alert is sent after.
    /// </summary>
    public int SendAlertAfterTimePeriodHour { get; set; }
}

/// <summary>
/// The last run of a user's upload task; the late-upload deadline counts from it.
/// </summary>
public class TaskTrigger
{
    /// <summary>
    /// Int key numbered by the database, unlike the GUID keys nearby.
    /// </summary>
    public int Id { get; set; }
    public string UserId { get; set; } = default!;
    public string TaskName { get; set; } = default!;
    /// <summary>
    /// The run time the late-upload deadline counts from.
    /// </summary>
    public DateTime LastRunTime { get; set; }
}

public class Tenant
{
    /// <summary>
    /// GUID key set on creation, so a new tenant's Id is known before saving.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; } = default!;
}

public class RecycleBinSettings
{
    /// <summary>
    /// Owned by ApplicationUser, so these values sit in the user's row and have no key.
    /// </summary>
    [Description("Enable recycle bin")] public bool EnableRecycleBin { get; set; }
    [Description("Auto clean")] public bool AutoClean { get; set; }
    /// <summary>
    /// A day count; the recycle bin is cleaned of files older than it.
    /// </summary>
    [Description("Clean older than days")] public int CleanOlderThanDays { get; set; }
}

public class OrganizationSettings
{
    [Description("Enable auto organization")] public bool EnableAutoOrganization { get; set; }
    /// <summary>
    /// Starts as "" rather than null.
    /// </summary>
    [Description("Organization type")] public string OrganizationType { get; set; } = "";
}

public class StorageOptimizationSettings
{
    /// <summary>
    /// These flags say which backups are kept.
    /// </summary>
    [Description("Enable optimization")] public bool EnableOptimization { get; set; }
    [Description("Keep daily backup")] public bool KeepDailyBackup { get; set; }
    [Description("Keep weekly backup")] public bool KeepWeeklyBackup { get; set; }
    [Description("Keep monthly backup")] public bool KeepMonthlyBackup { get; set; }
    [Description("Keep yearly backup")] public bool KeepYearlyBackup { get; set; }
}
