/*
 * Keeps an in-memory list of subscription DTOs, ordered by type and loaded through FusionCache
 * from the database context under one shared key. Initialize fills the list; Refresh evicts that
 * key, reloads, then raises OnChange. The type lookup caches each matching entity under its own
 * key.
 */
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Application.Common.Interfaces.Identity;
using Telridor.VelteVio.Application.Features.Identity.DTOs;
using Telridor.VelteVio.Domain.Common.Enums;
using Telridor.VelteVio.Domain.Entities;
using ZiggyCreatures.Caching.Fusion;
using Microsoft.EntityFrameworkCore;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.Extensions.DependencyInjection;

namespace Telridor.VelteVio.Infrastructure.Services.Identity;

public class SubscriptionService : ISubscriptionService
{
    private readonly IApplicationDbContext _context;
    private readonly IFusionCache _fusionCache;
    public List<SubscriptionDto> DataSource { get; private set; } = [];
    private readonly IMapper _mapper;


    public SubscriptionService(IFusionCache fusionCache, IServiceScopeFactory scopeFactory, IMapper mapper)
    {
        // The context is resolved from a scope created here, so this service keeps one context for
        // its whole lifetime.
        var scope = scopeFactory.CreateScope();
        _context = scope.ServiceProvider.GetRequiredService<IApplicationDbContext>();
        _fusionCache = fusionCache;
        _mapper = mapper;
    }


    public event Func<Task>? OnChange;

    public void Initialize()
    {
        // If the cache returns null, DataSource falls back to an empty list.
        DataSource = _fusionCache.GetOrSet<List<SubscriptionDto>>("all-SubscriptionsCacheKey", _ =>
            {
                return _context.Subscriptions
                    .OrderBy(x => x.Type)
                    .ProjectTo<SubscriptionDto>(_mapper.ConfigurationProvider)
                    .ToList();
            }) ??
            [];
    }


    public void Refresh()
    {
        // Removing the key first makes GetOrSet rerun the query instead of returning the stored
        // list.
        _fusionCache.Remove("all-SubscriptionsCacheKey");
        DataSource = _fusionCache.GetOrSet<List<SubscriptionDto>>("all-SubscriptionsCacheKey", _ =>
            {
                return _context.Subscriptions
                    .OrderBy(x => x.Type)
                    .ProjectTo<SubscriptionDto>(_mapper.ConfigurationProvider)
                    .ToList();
            }) ??
            [];
        // The returned task is not awaited.
        OnChange?.Invoke();
    }

    public string GetSubscriptionIdAsync(SubscriptionType SubscriptionType, CancellationToken cancellation = default)
    {
        // Each type gets its own key, such as the prefix followed by the enum name;
        // SingleOrDefault throws if several rows share a type, and no match yields an empty
        // string.
        var key = $"GetSubscriptionId-byType:{SubscriptionType}";
        return _fusionCache
                   .GetOrSet<Subscription>(
                       key, _ => _context.Subscriptions.SingleOrDefault(u => u.Type == SubscriptionType))?.Id ??
               string.Empty;
    }
}
