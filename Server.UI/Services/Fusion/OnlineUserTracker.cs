/*
 * Fusion compute services that track who is online and who is on which page, held in process
 * memory. Each mutating method changes a concurrent dictionary and then invalidates the cached
 * result of its matching compute method, so Fusion recomputes it for whatever depends on it.
 */
using System.Collections.Concurrent;
using ActualLab.Fusion;

namespace Telridor.VelteVio.Server.UI.Services.Fusion;

public record UserInfo(string Id, string UserName, string DisplayName, string ProfilePictureDataUrl);

public interface IOnlineUserTracker : IComputeService
{
    Task Add(string sessionId, UserInfo userInfo, CancellationToken cancellationToken = default);
    Task Remove(string sessionId, CancellationToken cancellationToken = default);
    Task Update(string userId, string userName, string displayName, string profilePictureDataUrl, CancellationToken cancellationToken = default);
    /// <summary>
    /// Marked as a compute method so Fusion caches its result and tracks dependents.
    /// </summary>
    [ComputeMethod] Task<UserInfo[]> GetOnlineUsers(CancellationToken cancellationToken = default);
}

/// <summary>
/// Who is online: one entry per session; each change invalidates GetOnlineUsers.
/// </summary>
public class OnlineUserTracker : IOnlineUserTracker
{
    /// <summary>
    /// Keyed by session id, so one user with two sessions has two entries.
    /// </summary>
    private readonly ConcurrentDictionary<string, UserInfo> _sessions = new();

    public Task Add(string sessionId, UserInfo userInfo, CancellationToken cancellationToken = default)
    {
        // Adding the same session again replaces its info.
        _sessions[sessionId] = userInfo;
        Invalidate();
        return Task.CompletedTask;
    }

    public Task Remove(string sessionId, CancellationToken cancellationToken = default)
    {
        _sessions.TryRemove(sessionId, out _);
        Invalidate();
        return Task.CompletedTask;
    }

    public Task Update(string userId, string userName, string displayName, string profilePictureDataUrl, CancellationToken cancellationToken = default)
    {
        // Every session of the user is updated; a ConcurrentDictionary allows writes while its
        // entries are enumerated.
        foreach (var (sessionId, user) in _sessions.Where(x => x.Value.Id == userId))
        {
            _sessions[sessionId] = user with { UserName = userName, DisplayName = displayName, ProfilePictureDataUrl = profilePictureDataUrl };
        }
        Invalidate();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Each user once, however many sessions they have.
    /// </summary>
    [ComputeMethod]
    public virtual Task<UserInfo[]> GetOnlineUsers(CancellationToken cancellationToken = default) =>
        Task.FromResult(_sessions.Values.DistinctBy(x => x.Id).ToArray());

    private void Invalidate()
    {
        using (Invalidation.Begin())
        {
            // Inside Invalidation.Begin the call invalidates the cached result for these arguments
            // instead of computing it.
            _ = GetOnlineUsers();
        }
    }
}

public interface IUserSessionTracker : IComputeService
{
    Task AddUserSession(string pageComponent, string userName, CancellationToken cancellationToken = default);
    Task RemoveUserSession(string pageComponent, string userName, CancellationToken cancellationToken = default);
    [ComputeMethod] Task<(string, string[])[]> GetUserSessions(CancellationToken cancellationToken = default);
}

/// <summary>
/// Which users are on which page component; each change invalidates GetUserSessions.
/// </summary>
public class UserSessionTracker : IUserSessionTracker
{
    /// <summary>
    /// Page component to a set of user names; only the inner keys are read, not the byte values.
    /// </summary>
    private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, byte>> _pages = new();

    public Task AddUserSession(string pageComponent, string userName, CancellationToken cancellationToken = default)
    {
        _pages.GetOrAdd(pageComponent, _ => new())[userName] = 0;
        Invalidate();
        return Task.CompletedTask;
    }

    public Task RemoveUserSession(string pageComponent, string userName, CancellationToken cancellationToken = default)
    {
        // A page is dropped once its last user leaves.
        if (_pages.TryGetValue(pageComponent, out var users) && users.TryRemove(userName, out _) && users.IsEmpty)
        {
            _pages.TryRemove(pageComponent, out _);
        }
        Invalidate();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Virtual so the Fusion proxy can intercept it; returns one tuple per page with that page's
    /// user names.
    /// </summary>
    [ComputeMethod]
    public virtual Task<(string, string[])[]> GetUserSessions(CancellationToken cancellationToken = default) =>
        Task.FromResult(_pages.Select(x => (x.Key, x.Value.Keys.ToArray())).ToArray());

    private void Invalidate()
    {
        using (Invalidation.Begin())
        {
            _ = GetUserSessions();
        }
    }
}
