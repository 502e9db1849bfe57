/*
 * Autocomplete inputs whose options load once per component and are filtered locally.
 * ListAutocomplete installs a search function that calls the subclass's LoadAsync on the first
 * search, then filters the cached list; subclasses supply tenants, a tenant's users, system time
 * zone ids or configured cultures.
 */
using Microsoft.Extensions.Configuration;
using Telridor.VelteVio.Application.Common.Interfaces.MultiTenant;
using Telridor.VelteVio.Application.Features.Identity.DTOs;
using Telridor.VelteVio.Application.Features.Tenants.DTOs;

namespace Telridor.VelteVio.Server.UI.Components.Autocompletes;

/// <summary>
/// An autocomplete over a fixed list loaded once, filtered by the typed text.
/// </summary>
public abstract class ListAutocomplete<TItem> : MudAutocomplete<TItem>
{
    private List<TItem>? _items;

    protected abstract Task<IEnumerable<TItem>> LoadAsync();

    protected override void OnInitialized()
    {
        SearchFunc = async (text, _) =>
        {
            // Loaded on the first search only, so parameters such as TenantId changed later do not
            // reload the list.
            _items ??= (await LoadAsync()).ToList();
            return string.IsNullOrWhiteSpace(text)
                ? _items
                : _items.Where(x => (ToStringFunc?.Invoke(x) ?? x?.ToString() ?? "").Contains(text, StringComparison.OrdinalIgnoreCase));
        };
        base.OnInitialized();
    }
}

public class MultiTenantAutocomplete<TItem> : ListAutocomplete<TItem> where TItem : TenantDto
{
    [Inject] private ITenantService TenantService { get; set; } = default!;

    /// <summary>
    /// OfType keeps only results that are actually TItem.
    /// </summary>
    protected override async Task<IEnumerable<TItem>> LoadAsync() => (await TenantService.GetTenantsAsync()).OfType<TItem>();
}

/// <summary>
/// The tenant's users other than the one being edited.
/// </summary>
public class PickSuperiorIdAutocomplete<TItem> : ListAutocomplete<TItem> where TItem : ApplicationUserDto
{
    [Inject] private IIdentityService IdentityService { get; set; } = default!;
    [Parameter] public string? OwnerName { get; set; }
    [Parameter] public string? TenantId { get; set; }

    protected override void OnInitialized()
    {
        // Set before base.OnInitialized so matching uses the user name.
        ToStringFunc = x => x?.UserName ?? string.Empty;
        base.OnInitialized();
    }

    protected override async Task<IEnumerable<TItem>> LoadAsync() =>
        (await IdentityService.GetUsersAsync(TenantId)).Where(x => x.UserName != OwnerName).OfType<TItem>();
}

public class TimeZoneAutocomplete<TItem> : ListAutocomplete<TItem> where TItem : class
{
    protected override Task<IEnumerable<TItem>> LoadAsync() =>
        Task.FromResult(TimeZoneInfo.GetSystemTimeZones().Select(x => x.Id).OfType<TItem>());
}

/// <summary>
/// The cultures in the "SupportedCultures" setting, the list request localization uses.
/// </summary>
public class LanguageAutocomplete<TItem> : ListAutocomplete<TItem> where TItem : class
{
    [Inject] private IConfiguration Configuration { get; set; } = default!;

    protected override Task<IEnumerable<TItem>> LoadAsync() =>
        Task.FromResult((Configuration.GetSection("SupportedCultures").Get<string[]>() ?? []).OfType<TItem>());
}
