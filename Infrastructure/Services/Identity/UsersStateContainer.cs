/*
 * Maps connection IDs to user names in a thread-safe dictionary and raises OnChange after every
 * add, update or remove.
 */
using System;
using System.Collections.Concurrent;
using Telridor.VelteVio.Application.Common.Interfaces.Identity;


namespace Telridor.VelteVio.Infrastructure.Services.Identity
{
    public class UsersStateContainer : IUsersStateContainer
    {
        public ConcurrentDictionary<string, string> UsersByConnectionId { get; } = new ConcurrentDictionary<string, string>();

        public event Action? OnChange;

        /// <summary>
        /// A null name is stored as an empty string, and an existing entry for the ID is
        /// overwritten.
        /// </summary>
        public void AddOrUpdate(string connectionId, string? name)
        {
            UsersByConnectionId.AddOrUpdate(connectionId,
                                            name is not null ? name : string.Empty,
                                            (key, oldValue) => name is not null ? name : string.Empty);
            NotifyStateChanged();
        }

        public void Remove(string connectionId)
        {
            // Removing an unknown ID does nothing, but OnChange is still raised.
            UsersByConnectionId.TryRemove(connectionId, out _);
            NotifyStateChanged();
        }

        private void NotifyStateChanged()
        {
            // Handlers run synchronously on the calling thread.
            OnChange?.Invoke();
        }
    }
}
