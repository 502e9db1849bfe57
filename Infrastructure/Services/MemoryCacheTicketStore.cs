/*
 * Stores authentication tickets in the in-process memory cache under a random GUID key that the
 * cookie carries; StoreAsync writes through RenewAsync, and RetrieveAsync and RemoveAsync look the
 * key up.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.Extensions.Caching.Memory;

namespace Telridor.VelteVio.Infrastructure.Services;

/// <summary>
/// Keeps cookie tickets on the server; the cookie holds only the key.
/// </summary>
public class MemoryCacheTicketStore : ITicketStore
{
    private readonly IMemoryCache _cache;

    public MemoryCacheTicketStore(IMemoryCache cache)
    {
        _cache = cache;
    }

    public async Task<string> StoreAsync(AuthenticationTicket ticket)
    {
        var key = Guid.NewGuid().ToString();
        await RenewAsync(key, ticket);
        return key;
    }

    public Task RenewAsync(string key, AuthenticationTicket ticket)
    {
        var options = new MemoryCacheEntryOptions();
        // The entry expires with the ticket; a ticket without ExpiresUtc stays until removed or
        // evicted.
        if (ticket.Properties.ExpiresUtc is { } expires)
        {
            options.SetAbsoluteExpiration(expires);
        }
        _cache.Set(key, ticket, options);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Null for an unknown or expired key, and after a restart, since the cache lives only in this
    /// process.
    /// </summary>
    public Task<AuthenticationTicket?> RetrieveAsync(string key) => Task.FromResult(_cache.Get<AuthenticationTicket>(key));

    public Task RemoveAsync(string key)
    {
        _cache.Remove(key);
        return Task.CompletedTask;
    }
}
