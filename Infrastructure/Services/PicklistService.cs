/*
 * Loads all picklist sets, ordered by Name then Value and projected to PicklistSetDto, into
 * DataSource through one shared FusionCache entry. Initialize fills DataSource from the cache and
 * queries the database only on a cache miss. Refresh evicts the entry, reloads it and then raises
 * OnChange.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Application.Features.PicklistSets.DTOs;
using Microsoft.Extensions.DependencyInjection;
using ZiggyCreatures.Caching.Fusion;

namespace Telridor.VelteVio.Infrastructure.Services;

public class PicklistService : IPicklistService, IDisposable
{
    private readonly IApplicationDbContext _context;
    private readonly IServiceScope _scope;
    private readonly IFusionCache _fusionCache;
    private readonly IMapper _mapper;


    public List<PicklistSetDto> DataSource { get; private set; } = new();

    public PicklistService(IFusionCache fusionCache, IServiceScopeFactory scopeFactory, IMapper mapper)
    {
        // The context comes from a scope created in the constructor, so every load by this
        // instance reuses that one context. Dispose releases the scope.
        _scope = scopeFactory.CreateScope();
        _context = _scope.ServiceProvider.GetRequiredService<IApplicationDbContext>();
        _fusionCache = fusionCache;
        _mapper = mapper;

    }

    public void Initialize()
    {
        // On a cache hit no query runs, so DataSource can hold a list cached earlier under the
        // same key. A null result becomes an empty list.
        DataSource = _fusionCache.GetOrSet("all-PicklistSetcachekey", _ =>
        {
            return _context.PicklistSets.OrderBy(x => x.Name).ThenBy(x => x.Value).ProjectTo<PicklistSetDto>(_mapper.ConfigurationProvider
            ).ToList();
        }) ?? new();
    }
    public void Refresh()
    {
        // Removing the entry first makes the factory run, so the reloaded list comes from the
        // current database rows.
        _fusionCache.Remove("all-PicklistSetcachekey");
        DataSource = _fusionCache.GetOrSet("all-PicklistSetcachekey", _ =>
        {
            return _context.PicklistSets.OrderBy(x => x.Name).ThenBy(x => x.Value).ProjectTo<PicklistSetDto>(_mapper.ConfigurationProvider
            ).ToList();
        }) ?? new();
        // Handlers are raised only after DataSource has been replaced, so they read the new list.
        OnChange?.Invoke();
    }
    public event Func<Task> OnChange = default!;

    public void Dispose() => _scope.Dispose();
}
