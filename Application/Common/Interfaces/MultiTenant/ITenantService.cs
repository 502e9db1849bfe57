/*
 * Lists tenants as DTOs, for instance for tenant pickers.
 */
using Telridor.VelteVio.Application.Features.Tenants.DTOs;

namespace Telridor.VelteVio.Application.Common.Interfaces.MultiTenant;

public interface ITenantService
{
    Task<List<TenantDto>> GetTenantsAsync();
}
