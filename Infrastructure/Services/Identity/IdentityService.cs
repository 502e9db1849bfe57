/*
 * Reads users as ApplicationUserDto and saves them back with their roles, settings and
 * subscription link. Reads start from the Users query; single-user reads go through ToDto, which
 * adds roles, subscription type, creator and modifier summaries and notification settings, each by
 * its own query. SaveUserAsync writes the user through the user manager, then replaces role rows,
 * upserts the settings row, saves, and last links the subscription through
 * LinkSubscriptionService. The settings TaskName set here is what TaskTriggerService looks up by
 * task name.
 */
using AutoMapper;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Telridor.VelteVio.Application.Common.Interfaces.Identity;
using Telridor.VelteVio.Application.Features.Identity.DTOs;
using Telridor.VelteVio.Domain.Common.Enums;
using Telridor.VelteVio.Domain.Entities;
using Telridor.VelteVio.Domain.Identity;
using Telridor.VelteVio.Infrastructure.Persistence;

namespace Telridor.VelteVio.Infrastructure.Services.Identity;

/// <summary>
/// Reads run synchronously inside their tasks, since NotificationServices waits on them with
/// .Result.
/// </summary>
public class IdentityService : IIdentityService
{
    private readonly ApplicationDbContext _context;
    private readonly UserManager<ApplicationUser> _userManager;
    private readonly IMapper _mapper;
    private readonly ILinkSubscriptionService _linkSubscriptionService;
    private readonly ISubscriptionService _subscriptionService;

    public IdentityService(ApplicationDbContext context, UserManager<ApplicationUser> userManager, IMapper mapper,
        ILinkSubscriptionService linkSubscriptionService, ISubscriptionService subscriptionService)
    {
        _context = context;
        _userManager = userManager;
        _mapper = mapper;
        _linkSubscriptionService = linkSubscriptionService;
        _subscriptionService = subscriptionService;
    }

    /// <summary>
    /// Tenant and Superior are loaded with each user so the mapper can fill them; AsNoTracking
    /// keeps read results out of the change tracker.
    /// </summary>
    private IQueryable<ApplicationUser> Users =>
        _context.Users.AsNoTracking().Include(x => x.Tenant).Include(x => x.Superior);

    public Task<List<ApplicationUserDto>> GetUsersSettings() =>
        Task.FromResult(_context.Users.AsNoTracking().ToList().Select(_mapper.Map<ApplicationUserDto>).ToList());

    public Task<ApplicationUserDto?> GetApplicationUserDto(string? userName, CancellationToken cancellation) =>
        Task.FromResult(string.IsNullOrEmpty(userName) ? null : ToDto(Users.FirstOrDefault(x => x.UserName == userName)));

    public Task<ApplicationUserDto?> GetApplicationUserDtoById(string userId, CancellationToken cancellation = default) =>
        Task.FromResult(ToDto(Users.FirstOrDefault(x => x.Id == userId)));

    public Task<List<ApplicationUserDto>> GetUsersAsync(string? tenantId = null) =>
        Task.FromResult(Users.Where(x => tenantId == null || x.TenantId == tenantId).OrderBy(x => x.UserName).ToList()
            .Select(_mapper.Map<ApplicationUserDto>).ToList());

    private ApplicationUserDto? ToDto(ApplicationUser? user)
    {
        if (user == null)
        {
            return null;
        }
        var dto = _mapper.Map<ApplicationUserDto>(user);
        // Role names come from joining the user's role rows to Roles, e.g. two role rows give two
        // names.
        dto.AssignedRoles = (from userRole in _context.UserRoles
                             join role in _context.Roles on userRole.RoleId equals role.Id
                             where userRole.UserId == user.Id
                             select role.Name!).ToArray();
        var link = _linkSubscriptionService.GetLinkSubscriptionByUserIdAsync(user.Id);
        // At most one subscription type, as a one-element array, or null when the user has no
        // link.
        dto.AssignedSubscriptions = link == null ? null : [link.Subscription.Type.ToString()];
        dto.CreatedByUser = Brief(user.CreatedBy);
        dto.LastModifiedByUser = Brief(user.LastModifiedBy);
        // The settings row is attached to the dto and its notification fields are copied to the
        // dto's flat properties; without a row those keep their mapped values.
        var settings = dto.UserSettings = _context.UserSettings.AsNoTracking().FirstOrDefault(x => x.UserId == user.Id);
        if (settings != null)
        {
            dto.UploudingFilesNotifications = settings.UploudingFilesNotifications;
            dto.DownloadingFilesNotifications = settings.DownloadingFilesNotifications;
            dto.DeleteFilesNotifications = settings.DeleteFilesNotifications;
            dto.EncryptFilesNotifications = settings.EncryptFilesNotifications;
            dto.DecryptFilesNotifications = settings.DecryptFilesNotifications;
            dto.FilesComparationsNotifications = settings.FilesComparationsNotifications;
            dto.LateUploadNotifications = settings.LateUploadNotifications;
            dto.SendAlertAfterTimePeriodHour = settings.SendAlertAfterTimePeriodHour;
        }
        return dto;
    }

    private ApplicationUserDto? Brief(string? userId) =>
        userId == null ? null : _context.Users.AsNoTracking().Where(x => x.Id == userId)
            .Select(x => new ApplicationUserDto { Id = x.Id, UserName = x.UserName!, DisplayName = x.DisplayName })
            .FirstOrDefault();

    public async Task<IEnumerable<string>> SaveUserAsync(ApplicationUserDto dto, string? byUserName)
    {
        // Id of the user doing the save, stored as CreatedBy and LastModifiedBy; null when
        // byUserName matches nobody.
        var byUserId = _context.Users.Where(x => x.UserName == byUserName).Select(x => x.Id).FirstOrDefault();
        var user = await _userManager.FindByIdAsync(dto.Id);
        var isNew = user == null;
        // A new user keeps the id given in the dto and gets Created and CreatedBy only on this
        // path.
        user ??= new ApplicationUser { Id = dto.Id, Created = DateTime.Now, CreatedBy = byUserId };
        user.UserName = dto.UserName;
        user.Email = dto.Email;
        user.PhoneNumber = dto.PhoneNumber;
        user.DisplayName = dto.DisplayName;
        user.Provider = dto.Provider;
        // A Tenant object in the dto wins over the bare TenantId.
        user.TenantId = dto.Tenant?.Id ?? dto.TenantId;
        // Only dto.Superior sets the superior, so a null Superior clears it.
        user.SuperiorId = dto.Superior?.Id;
        user.TimeZoneId = dto.TimeZoneId;
        user.LanguageCode = dto.LanguageCode;
        user.IsActive = dto.IsActive;
        user.UserDirectory = dto.UserDirectory;
        user.StorageQuota = dto.StorageQuota;
        user.EncryptionKey = dto.EncryptionKey;
        user.ProfilePictureDataUrl = dto.ProfilePictureDataUrl;
        user.IsUseWhatsApp = dto.IsUseWhatsApp;
        user.WhatsAppNumbers = dto.WhatsAppNumbers;
        user.IsUseTelegram = dto.IsUseTelegram;
        user.TelegramNumbers = dto.TelegramNumbers;
        user.IsUseEmails = dto.IsUseEmails;
        user.Emails = dto.Emails;
        user.RecycleBinSettings = dto.RecycleBinSettings;
        user.OrganizationSettings = dto.OrganizationSettings;
        user.StorageOptimizationSettings = dto.StorageOptimizationSettings;
        user.LastModified = DateTime.Now;
        user.LastModifiedBy = byUserId;
        // On failure the errors are returned and nothing below runs, so roles, settings and
        // subscription stay as they were.
        var result = isNew ? await _userManager.CreateAsync(user) : await _userManager.UpdateAsync(user);
        if (!result.Succeeded)
        {
            return result.Errors.Select(e => e.Description);
        }

        // Roles are matched by name within the user's tenant, since names repeat across tenants.
        var assignedRoles = dto.AssignedRoles ?? [];
        // All current role rows are removed first, so the result equals the dto's list; names with
        // no role in the user's tenant are dropped without error.
        _context.UserRoles.RemoveRange(_context.UserRoles.Where(x => x.UserId == user.Id));
        foreach (var roleId in _context.Roles.Where(r => r.TenantId == user.TenantId && assignedRoles.Contains(r.Name!)).Select(r => r.Id).ToList())
        {
            _context.UserRoles.Add(new IdentityUserRole<string> { UserId = user.Id, RoleId = roleId });
        }

        var settings = _context.UserSettings.FirstOrDefault(x => x.UserId == user.Id);
        if (settings == null)
        {
            settings = new UserSettings { UserId = user.Id };
            _context.UserSettings.Add(settings);
        }
        // TaskName is filled with the user name only when empty, so a later rename keeps the first
        // name as task name.
        settings.TaskName = string.IsNullOrEmpty(settings.TaskName) ? user.UserName : settings.TaskName;
        settings.UploudingFilesNotifications = dto.UploudingFilesNotifications;
        settings.DownloadingFilesNotifications = dto.DownloadingFilesNotifications;
        settings.DeleteFilesNotifications = dto.DeleteFilesNotifications;
        settings.EncryptFilesNotifications = dto.EncryptFilesNotifications;
        settings.DecryptFilesNotifications = dto.DecryptFilesNotifications;
        settings.FilesComparationsNotifications = dto.FilesComparationsNotifications;
        settings.LateUploadNotifications = dto.LateUploadNotifications;
        settings.SendAlertAfterTimePeriodHour = dto.SendAlertAfterTimePeriodHour;
        // One save commits the role changes and the settings together.
        await _context.SaveChangesAsync();

        // The first assigned subscription name is parsed; a missing or unknown name falls back to
        // the enum's default value.
        var type = Enum.TryParse<SubscriptionType>(dto.AssignedSubscriptions?.FirstOrDefault(), out var selected) ? selected : default;
        // LinkSubscriptionAsync keeps the link date unless the plan changes or
        // IsRenewalSubscription is set.
        await _linkSubscriptionService.LinkSubscriptionAsync(user.Id, _subscriptionService.GetSubscriptionIdAsync(type), dto.IsRenewalSubscription);
        return [];
    }
}
