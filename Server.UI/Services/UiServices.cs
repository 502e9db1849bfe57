namespace Telridor.VelteVio.Server.UI.Services;

/// <summary>
/// Injected by the pages for their dialogs; they call none of its members yet.
/// </summary>
public class DialogServiceHelper
{
}

/// <summary>
/// Holds the signed-in user's profile for the circuit.
/// </summary>
public class UserProfileStateService
{
    private readonly IIdentityService _identityService;

    public UserProfileStateService(IIdentityService identityService)
    {
        _identityService = identityService;
    }

    public UserProfile? UserProfile { get; private set; }

    public async Task InitializeAsync(string userName)
    {
        var user = await _identityService.GetApplicationUserDto(userName, CancellationToken.None);
        UserProfile = user == null ? null : new UserProfile
        {
            UserId = user.Id,
            UserName = user.UserName,
            UserDirectory = user.UserDirectory,
            StorageQuota = user.StorageQuota,
            EncryptionKey = user.EncryptionKey,
            AssignedSubscriptions = user.AssignedSubscriptions,
            LocalTimeOffset = string.IsNullOrEmpty(user.TimeZoneId) ? null
                : TimeZoneInfo.FindSystemTimeZoneById(user.TimeZoneId).GetUtcOffset(DateTime.UtcNow)
        };
    }
}

/// <summary>
/// Redirects from a static server page; navigation there ends the page's processing.
/// </summary>
public class IdentityRedirectManager
{
    private readonly NavigationManager _navigationManager;

    public IdentityRedirectManager(NavigationManager navigationManager)
    {
        _navigationManager = navigationManager;
    }

    public void RedirectTo(string? uri) => _navigationManager.NavigateTo(uri ?? "");

    public void RedirectTo(string uri, Dictionary<string, object?> queryParameters) =>
        RedirectTo(_navigationManager.GetUriWithQueryParameters(_navigationManager.ToAbsoluteUri(uri).GetLeftPart(UriPartial.Path), queryParameters));
}
