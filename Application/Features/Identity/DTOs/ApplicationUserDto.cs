/*
 * Carries a user between UI and services: identity fields, tenant, superior, plan, storage,
 * messaging channels, notification flags and audit data. Each [Description] is a UI label, read
 * through GetMemberDescription. [Required] and [EmailAddress] drive form validation. Mapping from
 * ApplicationUser fills only fields with matching names. The notification flags and UserSettings
 * come from elsewhere, since the entity has no such members.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Telridor.VelteVio.Application.Features.Tenants.DTOs;
using Telridor.VelteVio.Domain.Common.Enums;
using Telridor.VelteVio.Domain.Entities;

namespace Telridor.VelteVio.Application.Features.Identity.DTOs;

public class ApplicationUserDto
{
    /// <summary>
    /// A new DTO already has a fresh GUID, so a new-user form has an id before saving; mapping from
    /// an entity overwrites it.
    /// </summary>
    [Description("Id")] public string Id { get; set; } = Guid.NewGuid().ToString();
    [Required, Description("User Name")] public string UserName { get; set; } = string.Empty;
    [Description("Display Name")] public string? DisplayName { get; set; }
    /// <summary>
    /// Defaults to "Local", so a form left untouched counts as a local account.
    /// </summary>
    [Required, Description("Provider")] public string? Provider { get; set; } = "Local";
    [Description("Tenant Id")] public string? TenantId { get; set; }
    /// <summary>
    /// Required is on the Tenant object, not TenantId, so a form is invalid until a tenant is
    /// picked.
    /// </summary>
    [Required, Description("Tenant")] public TenantDto? Tenant { get; set; }
    [Description("Superior Id")] public string? SuperiorId { get; set; }
    [Description("Superior")] public ApplicationUserDto? Superior { get; set; }
    /// <summary>
    /// Must be present and in email form; PhoneNumber has no such check.
    /// </summary>
    [Required, EmailAddress, Description("Email")] public string? Email { get; set; }
    [Description("Phone Number")] public string? PhoneNumber { get; set; }
    [Description("Profile Photo")] public string? ProfilePictureDataUrl { get; set; }
    [Description("Is Active")] public bool IsActive { get; set; }
    [Description("Language")] public string? LanguageCode { get; set; }
    [Description("Time Zone")] public string? TimeZoneId { get; set; }
    [Description("Assigned Roles")] public string[]? AssignedRoles { get; set; }
    /// <summary>
    /// Same string-array form as UserProfile.AssignedSubscriptions.
    /// </summary>
    [Description("Assigned Subscriptions")] public string[]? AssignedSubscriptions { get; set; }
    [Description("Renew Subscription")] public bool IsRenewalSubscription { get; set; }
    [Description("User Directory")] public string? UserDirectory { get; set; }
    /// <summary>
    /// The label says GB; UserProfile carries the same long value.
    /// </summary>
    [Description("Storage Quota (GB)")] public long? StorageQuota { get; set; }
    /// <summary>
    /// Same value a user's files are encrypted with through IEncryptionService.
    /// </summary>
    [Description("Encryption Key")] public string? EncryptionKey { get; set; }
    [Description("Use WhatsApp")] public bool IsUseWhatsApp { get; set; }
    /// <summary>
    /// The entity has the same field and on/off switch, so mapping copies both.
    /// </summary>
    [Description("WhatsApp Numbers")] public string? WhatsAppNumbers { get; set; }
    [Description("Use Telegram")] public bool IsUseTelegram { get; set; }
    [Description("Telegram Chat Ids")] public string? TelegramNumbers { get; set; }
    [Description("Use Emails")] public bool IsUseEmails { get; set; }
    [Description("Emails")] public string? Emails { get; set; }
    /// <summary>
    /// This field and the six below match UserSettings by name, spelling included; ApplicationUser
    /// has none of them, so entity mapping leaves them false.
    /// </summary>
    [Description("Uploading Files Notifications")] public bool UploudingFilesNotifications { get; set; }
    [Description("Downloading Files Notifications")] public bool DownloadingFilesNotifications { get; set; }
    [Description("Delete Files Notifications")] public bool DeleteFilesNotifications { get; set; }
    [Description("Encrypt Files Notifications")] public bool EncryptFilesNotifications { get; set; }
    [Description("Decrypt Files Notifications")] public bool DecryptFilesNotifications { get; set; }
    [Description("Files Comparations Notifications")] public bool FilesComparationsNotifications { get; set; }
    [Description("Late Upload Notifications")] public bool LateUploadNotifications { get; set; }
    /// <summary>
    /// Entity mapping leaves it 0.
    /// </summary>
    [Description("Send Alert After (Hours)")] public int SendAlertAfterTimePeriodHour { get; set; }
    /// <summary>
    /// ApplicationUser has no such member, so entity mapping leaves this null.
    /// </summary>
    public UserSettings? UserSettings { get; set; }
    /// <summary>
    /// The entity's owned settings objects are copied by name when mapped.
    /// </summary>
    public RecycleBinSettings? RecycleBinSettings { get; set; }
    public OrganizationSettings? OrganizationSettings { get; set; }
    public StorageOptimizationSettings? StorageOptimizationSettings { get; set; }
    [Description("Created")] public DateTime? Created { get; set; }
    [Description("Created By")] public string? CreatedBy { get; set; }
    /// <summary>
    /// ApplicationUser has only CreatedBy, so mapping leaves this null.
    /// </summary>
    public ApplicationUserDto? CreatedByUser { get; set; }
    [Description("Last Modified")] public DateTime? LastModified { get; set; }
    [Description("Last Modified By")] public string? LastModifiedBy { get; set; }
    public ApplicationUserDto? LastModifiedByUser { get; set; }
}

/// <summary>
/// Mapped from Subscription by name; Type is nullable, so an unset DTO has no plan type.
/// </summary>
public class SubscriptionDto
{
    public string? Id { get; set; }
    public SubscriptionType? Type { get; set; }
    public int DurationDays { get; set; }
}
