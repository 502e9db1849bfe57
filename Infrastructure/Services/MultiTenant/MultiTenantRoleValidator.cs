/*
 * Enforces role-name uniqueness per tenant: a role fails validation when another role with the
 * same name and the same TenantId already exists, so two tenants may each hold a role of that
 * name. The lookup queries the roles set of the injected database context directly and does not
 * use the role manager passed in.
 */
using Telridor.VelteVio.Domain.Identity;
using Telridor.VelteVio.Infrastructure.Persistence;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace Telridor.VelteVio.Infrastructure.Services.MultiTenant;

internal class MultiTenantRoleValidator : RoleValidator<ApplicationRole>
{
    private readonly ApplicationDbContext _context;

    public MultiTenantRoleValidator(
        ApplicationDbContext context)
        : base(null)
    {
        _context = context;
    }

    public override async Task<IdentityResult> ValidateAsync(RoleManager<ApplicationRole> manager, ApplicationRole role)
    {
        var errors = new List<IdentityError>();

        // Check for duplicate role names within the same tenant
        var existingRole = await _context.Roles
            .FirstOrDefaultAsync(r => r.Name == role.Name && r.TenantId == role.TenantId);

        // A match with the same Id is the role being checked itself, so renaming or re-saving a
        // role under its own name passes. Two different roles named "Admin" in tenant 7 fail.
        if (existingRole != null && existingRole.Id != role.Id)
        {
            errors.Add(new IdentityError
            {
                Code = "DuplicateRoleName",
                Description = $"Role name '{role.Name}' already exists in the tenant."
            });
        }

        if (errors.Count > 0)
        {
            return IdentityResult.Failed(errors.ToArray());
        }

        return IdentityResult.Success;
    }
}
