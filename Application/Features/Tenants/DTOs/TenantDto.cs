/*
 * Tenant as shown in UI lists, mapped from Tenant.
 */
namespace Telridor.VelteVio.Application.Features.Tenants.DTOs;

public class TenantDto
{
    public string Id { get; set; } = default!;
    public string? Name { get; set; }
    /// <summary>
    /// A tenant without a name shows as its Id.
    /// </summary>
    public override string ToString() => Name ?? Id;
}
