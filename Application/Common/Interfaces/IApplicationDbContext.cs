/*
 * Describes the data store the application layer works against: one entity set per domain table
 * and a save call. The persistence context implements it, so handlers see the same scoped
 * instance.
 */
using Microsoft.EntityFrameworkCore;
using Telridor.VelteVio.Domain.Entities;

namespace Telridor.VelteVio.Application.Common.Interfaces;

public interface IApplicationDbContext
{
    /// <summary>
    /// Plan catalogue; the initializer seeds one row per SubscriptionType value.
    /// </summary>
    DbSet<Subscription> Subscriptions { get; }
    /// <summary>
    /// At most one row per user, as a unique index on UserId enforces.
    /// </summary>
    DbSet<LinkSubscription> LinkSubscriptions { get; }
    DbSet<PicklistSet> PicklistSets { get; }
    DbSet<Document> Documents { get; }
    DbSet<WhatsAppMessage> WhatsAppMessages { get; }
    DbSet<UserSettings> UserSettings { get; }
    DbSet<TaskTrigger> TaskTriggers { get; }
    DbSet<Tenant> Tenants { get; }
    /// <summary>
    /// Writes pending changes of every set in one call and returns the count of affected rows.
    /// </summary>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
