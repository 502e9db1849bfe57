/*
 * Keeps a subscription link row per user, holding the plan and when it was linked, and tells
 * whether the link is still within the plan's duration. LinkSubscriptionAsync adds a row only when
 * the user has none, so each user it handles has one; the other methods read it without tracking.
 */
using Microsoft.EntityFrameworkCore;
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Application.Common.Interfaces.Identity;
using Telridor.VelteVio.Domain.Entities;

namespace Telridor.VelteVio.Infrastructure.Services.Identity;

public class LinkSubscriptionService : ILinkSubscriptionService
{
    private readonly IApplicationDbContext _context;

    public LinkSubscriptionService(IApplicationDbContext context)
    {
        _context = context;
    }

    public LinkSubscription? GetLinkSubscriptionByUserIdAsync(string userId) =>
        _context.LinkSubscriptions.AsNoTracking().Include(x => x.Subscription).FirstOrDefault(x => x.UserId == userId);

    public DateTime? GetLinkSubscriptionDateAsync(string userId, string subscriptionId) =>
        _context.LinkSubscriptions.AsNoTracking()
            .Where(x => x.UserId == userId && x.SubscriptionId == subscriptionId)
            .Select(x => (DateTime?)x.LinkedDate).FirstOrDefault();

    /// <summary>
    /// True while the whole days since LinkedDate (local time, truncated) are fewer than the plan's
    /// DurationDays; false without a link.
    /// </summary>
    public Task<bool> CheckIfSubscriptionIsRenewed(string userId)
    {
        var link = GetLinkSubscriptionByUserIdAsync(userId);
        // Example: linked 29 days 23 hours ago on a 30-day plan, TotalDays 29.96 truncates to 29,
        // so true; at 30 full days, false.
        return Task.FromResult(link != null && (int)(DateTime.Now - link.LinkedDate).TotalDays < link.Subscription.DurationDays);
    }

    public async Task LinkSubscriptionAsync(string userId, string subscriptionId, bool renew)
    {
        var link = await _context.LinkSubscriptions.FirstOrDefaultAsync(x => x.UserId == userId);
        if (link == null)
        {
            _context.LinkSubscriptions.Add(new LinkSubscription { UserId = userId, SubscriptionId = subscriptionId, LinkedDate = DateTime.Now });
        }
        else if (link.SubscriptionId != subscriptionId || renew)
        {
            // A plan change or renew restarts the period by resetting LinkedDate; the same plan
            // without renew leaves the row untouched.
            link.SubscriptionId = subscriptionId;
            link.LinkedDate = DateTime.Now;
        }
        await _context.SaveChangesAsync();
    }
}
