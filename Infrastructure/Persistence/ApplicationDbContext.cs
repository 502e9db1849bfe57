/*
 * Maps the Identity tables and the application's entity sets to one EF Core model. It adds the
 * model rules the entities need: owned settings in the user row, the superior and tenant links,
 * tenant-scoped role names, one plan link per user, and a document's creator link.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Domain.Entities;
using Telridor.VelteVio.Domain.Identity;

namespace Telridor.VelteVio.Infrastructure.Persistence;

public class ApplicationDbContext : IdentityDbContext<ApplicationUser, ApplicationRole, string>, IApplicationDbContext
{
    public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
    {
    }

    /// <summary>
    /// Each access calls Set&lt;T&gt;(), so no field is kept per set.
    /// </summary>
    public DbSet<Subscription> Subscriptions => Set<Subscription>();
    public DbSet<LinkSubscription> LinkSubscriptions => Set<LinkSubscription>();
    public DbSet<PicklistSet> PicklistSets => Set<PicklistSet>();
    public DbSet<Document> Documents => Set<Document>();
    public DbSet<WhatsAppMessage> WhatsAppMessages => Set<WhatsAppMessage>();
    public DbSet<UserSettings> UserSettings => Set<UserSettings>();
    public DbSet<TaskTrigger> TaskTriggers => Set<TaskTrigger>();
    public DbSet<Tenant> Tenants => Set<Tenant>();

    protected override void OnModelCreating(ModelBuilder builder)
    {
        // Must run first: the Identity base builds its tables and indexes here, and the role index
        // is reshaped below.
        base.OnModelCreating(builder);
        builder.Entity<ApplicationUser>(b =>
        {
            // Owned types sit in the user table, so they load with the user and have no own key.
            b.OwnsOne(x => x.RecycleBinSettings);
            b.OwnsOne(x => x.OrganizationSettings);
            b.OwnsOne(x => x.StorageOptimizationSettings);
            // Each user has at most one superior, and one superior may lead many users.
            b.HasOne(x => x.Superior).WithMany().HasForeignKey(x => x.SuperiorId).OnDelete(DeleteBehavior.SetNull);
            b.HasOne(x => x.Tenant).WithMany().HasForeignKey(x => x.TenantId);
        });
        // Role names are unique per tenant, not globally.
        builder.Entity<ApplicationRole>(b =>
        {
            // The base model makes RoleNameIndex unique; turning that off allows "Admin" in tenant
            // A and tenant B.
            b.HasIndex(r => r.NormalizedName).HasDatabaseName("RoleNameIndex").IsUnique(false);
            // Still rejects a second "Admin" within one tenant.
            b.HasIndex(r => new { r.NormalizedName, r.TenantId }).IsUnique();
        });
        // A second link row for the same user fails when saved.
        builder.Entity<LinkSubscription>().HasIndex(x => x.UserId).IsUnique();
        // CreatedBy holds the creating user's Id.
        builder.Entity<Document>().HasOne(x => x.CreatedByUser).WithMany().HasForeignKey(x => x.CreatedBy);
    }
}
