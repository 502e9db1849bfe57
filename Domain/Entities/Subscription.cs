/*
 * Defines a plan and its link to a user. LinkedDate plus DurationDays bounds the plan, and the
 * initializer seeds the day counts.
 */
using Telridor.VelteVio.Domain.Common.Enums;

namespace Telridor.VelteVio.Domain.Entities;

public class Subscription
{
    /// <summary>
    /// GUID string key made on creation, so Id is set before saving.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public SubscriptionType Type { get; set; }
    public int DurationDays { get; set; }
}

/// <summary>
/// A user's one linked plan; LinkedDate starts the plan's days.
/// </summary>
public class LinkSubscription
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string UserId { get; set; } = default!;
    public string SubscriptionId { get; set; } = default!;
    public Subscription Subscription { get; set; } = default!;
    /// <summary>
    /// Written when a plan is linked or renewed.
    /// </summary>
    public DateTime LinkedDate { get; set; }
}
