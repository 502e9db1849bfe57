/*
 * Defines the Identity user and role types, extended with tenant, superior, storage, encryption,
 * messaging and audit fields. The persistence context maps the three settings objects as owned
 * values in the user row. Superior refers to another user of the same table. Roles carry TenantId
 * so role names can repeat across tenants.
 */
using Microsoft.AspNetCore.Identity;
using Telridor.VelteVio.Domain.Entities;

namespace Telridor.VelteVio.Domain.Identity;

/// <summary>
/// IdentityUser supplies the string Id, UserName, Email, password hash and other sign-in fields.
/// </summary>
public class ApplicationUser : IdentityUser
{
    public string? DisplayName { get; set; }
    public string? Provider { get; set; }
    /// <summary>
    /// Foreign key to Tenant; the context wires it to Tenant.
    /// </summary>
    public string? TenantId { get; set; }
    public Tenant? Tenant { get; set; }
    public string? SuperiorId { get; set; }
    /// <summary>
    /// Self-reference; deleting a superior sets SuperiorId to null on those below.
    /// </summary>
    public ApplicationUser? Superior { get; set; }
    public string? ProfilePictureDataUrl { get; set; }
    public bool IsActive { get; set; }
    public string? LanguageCode { get; set; }
    public string? TimeZoneId { get; set; }
    public string? UserDirectory { get; set; }
    public long? StorageQuota { get; set; }
    public string? EncryptionKey { get; set; }
    public bool IsUseWhatsApp { get; set; }
    /// <summary>
    /// Read together with IsUseWhatsApp; the DTO labels it "WhatsApp Numbers".
    /// </summary>
    public string? WhatsAppNumbers { get; set; }
    public bool IsUseTelegram { get; set; }
    public string? TelegramNumbers { get; set; }
    public bool IsUseEmails { get; set; }
    public string? Emails { get; set; }
    /// <summary>
    /// Owned values, so null means that settings group was never saved.
    /// </summary>
    public RecycleBinSettings? RecycleBinSettings { get; set; }
    public OrganizationSettings? OrganizationSettings { get; set; }
    public StorageOptimizationSettings? StorageOptimizationSettings { get; set; }
    public DateTime? Created { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime? LastModified { get; set; }
    public string? LastModifiedBy { get; set; }
}

public class ApplicationRole : IdentityRole
{
    /// <summary>
    /// Parameterless constructor for EF Core and Identity.
    /// </summary>
    public ApplicationRole() { }
    /// <summary>
    /// Keeps the name through IdentityRole's constructor.
    /// </summary>
    public ApplicationRole(string roleName) : base(roleName) { }
    /// <summary>
    /// Part of the unique (name, tenant) index, so "Admin" can exist once per tenant.
    /// </summary>
    public string? TenantId { get; set; }
}
