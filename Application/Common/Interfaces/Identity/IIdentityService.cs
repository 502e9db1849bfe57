using Telridor.VelteVio.Application.Features.Identity.DTOs;
using Telridor.VelteVio.Domain.Common.Enums;
using Telridor.VelteVio.Domain.Entities;

namespace Telridor.VelteVio.Application.Common.Interfaces.Identity;

public interface IIdentityService
{
    Task<List<ApplicationUserDto>> GetUsersSettings();
    Task<ApplicationUserDto?> GetApplicationUserDto(string? userName, CancellationToken cancellation);
    Task<ApplicationUserDto?> GetApplicationUserDtoById(string userId, CancellationToken cancellation = default);
    Task<List<ApplicationUserDto>> GetUsersAsync(string? tenantId = null);
    /// <summary>
    /// Saves every field the user form edits; a new user is created without a password.
    /// </summary>
    Task<IEnumerable<string>> SaveUserAsync(ApplicationUserDto dto, string? byUserName);
}

public interface IUsersStateContainer
{
    System.Collections.Concurrent.ConcurrentDictionary<string, string> UsersByConnectionId { get; }
    event Action? OnChange;
    void AddOrUpdate(string connectionId, string? name);
    void Remove(string connectionId);
}

public interface ISubscriptionService
{
    List<SubscriptionDto> DataSource { get; }
    event Func<Task>? OnChange;
    void Initialize();
    void Refresh();
    string GetSubscriptionIdAsync(SubscriptionType SubscriptionType, CancellationToken cancellation = default);
}

public interface ILinkSubscriptionService
{
    LinkSubscription? GetLinkSubscriptionByUserIdAsync(string userId);
    DateTime? GetLinkSubscriptionDateAsync(string userId, string subscriptionId);
    Task<bool> CheckIfSubscriptionIsRenewed(string userId);
    /// <summary>
    /// Links the plan with LinkedDate now when the plan changes or renew is set; else the link stays.
    /// </summary>
    Task LinkSubscriptionAsync(string userId, string subscriptionId, bool renew);
}
