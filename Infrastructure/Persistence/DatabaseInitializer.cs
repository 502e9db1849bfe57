/*
 * Builds the database and seeds it on first start. Without migrations it creates the schema, and
 * an existing tenant means the seed already ran. Saves come in order: tenant and plans, then roles
 * through RoleManager, then the administrator through UserManager, then role link and settings.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Telridor.VelteVio.Domain.Common.Enums;
using Telridor.VelteVio.Domain.Entities;
using Telridor.VelteVio.Domain.Identity;

namespace Telridor.VelteVio.Infrastructure.Persistence;

public static class DatabaseInitializer
{
    /// <summary>
    /// Creates the database and seeds it once: a tenant, roles Admin and Basic, one plan per
    /// SubscriptionType and the user "administrator" (no plan: Login lets that name in without one).
    /// </summary>
    public static async Task InitializeDatabaseAsync(this IServiceProvider services)
    {
        // The context is scoped, so a scope is made here and disposed when the method returns.
        using var scope = services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        // Creates the schema from the model if the database is missing; an existing database is
        // left as is.
        await context.Database.EnsureCreatedAsync();
        if (await context.Tenants.AnyAsync())
        {
            return;
        }

        var tenant = new Tenant { Name = "Main" };
        context.Tenants.Add(tenant);
        // SubscriptionType has eight values, so eight plans are added.
        foreach (var type in Enum.GetValues<SubscriptionType>())
        {
            context.Subscriptions.Add(new Subscription { Type = type, DurationDays = DurationDays(type) });
        }
        // Tenant and plans are saved before any role or user refers to them.
        await context.SaveChangesAsync();

        var roleManager = scope.ServiceProvider.GetRequiredService<RoleManager<ApplicationRole>>();
        // The roles carry the tenant's Id, so the per-tenant unique name index applies to them.
        await roleManager.CreateAsync(new ApplicationRole("Admin") { TenantId = tenant.Id });
        await roleManager.CreateAsync(new ApplicationRole("Basic") { TenantId = tenant.Id });

        var userManager = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
        // By this point tenant, plans and roles are already saved.
        var password = scope.ServiceProvider.GetRequiredService<IConfiguration>()["AdministratorPassword"]
                       ?? throw new InvalidOperationException("The AdministratorPassword setting is missing.");
        var administrator = new ApplicationUser
        {
            UserName = "administrator", Email = "administrator@localhost", DisplayName = "Administrator",
            Provider = "Local", TenantId = tenant.Id, IsActive = true, EmailConfirmed = true, Created = DateTime.Now
        };
        // UserManager hashes the password and runs Identity's password rules; a rejected password
        // gives errors rather than an exception.
        var result = await userManager.CreateAsync(administrator, password);
        if (!result.Succeeded)
        {
            // Joins every error description with spaces into one message.
            throw new InvalidOperationException(string.Join(" ", result.Errors.Select(e => e.Description)));
        }
        // The link row is added by role id, since looking a role up by name alone can match one
        // role per tenant.
        context.UserRoles.Add(new IdentityUserRole<string>
        {
            UserId = administrator.Id,
            RoleId = context.Roles.Single(r => r.Name == "Admin" && r.TenantId == tenant.Id).Id
        });
        // All notification switches start false and the alert delay at 0.
        context.UserSettings.Add(new UserSettings { UserId = administrator.Id, TaskName = administrator.UserName });
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Lifetime, Unlimited and Kube_Agent fall to the default arm and get int.MaxValue days, e.g.
    /// Annual gives 365 and Lifetime 2147483647.
    /// </summary>
    private static int DurationDays(SubscriptionType type) => type switch
    {
        SubscriptionType.FreeTrial => 14,
        SubscriptionType.Trial => 14,
        SubscriptionType.Monthly => 30,
        SubscriptionType.Semi_Annual => 180,
        SubscriptionType.Annual => 365,
        _ => int.MaxValue
    };
}
