/*
 * Code-behind for a user edit form that loads a tenant's roles and the available subscriptions as
 * check items, edits an ApplicationUserDto in place, and hands it to the parent on submit.
 * OnInitializedAsync resolves the RoleManager first, because GetRoles queries it, then builds the
 * role and subscription lists and fills any null settings objects on the model with defaults.
 * Changing the tenant rebuilds the role list, and a photo upload crops the image and stores the
 * returned URL on the model. Submit validates the MudForm, copies the checked roles and the
 * selected subscription back into the model, and raises OnFormSubmit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using AutoMapper;
using Blazicons;
using Telridor.VelteVio.Application.Common.Extensions;
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Application.Common.Interfaces.Identity;
using Telridor.VelteVio.Application.Common.Interfaces.MediatorWrapper;
using Telridor.VelteVio.Application.Common.Interfaces.MultiTenant;
using Telridor.VelteVio.Application.Common.Models;
using Telridor.VelteVio.Application.Common.Security;
using Telridor.VelteVio.Application.Features.Identity.DTOs;
using Telridor.VelteVio.Application.Features.Tenants.DTOs;
using Telridor.VelteVio.Domain.Common.Enums;
using Telridor.VelteVio.Domain.Entities;
using Telridor.VelteVio.Domain.Identity;
using Telridor.VelteVio.Infrastructure.Constants;
using Telridor.VelteVio.Server.UI.Components.Autocompletes;
using Telridor.VelteVio.Server.UI.Components.Shared.Layout;
using Telridor.VelteVio.Server.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using MudBlazor;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Processing;
using ResizeMode = SixLabors.ImageSharp.Processing.ResizeMode;

namespace Telridor.VelteVio.Server.UI.Pages.Identity.Users.Components;

[Layout(typeof(AppLayout))]
public partial class UserForm
{
    /// <summary>
    /// Null until OnInitializedAsync assigns it; GetRoles dereferences it, so any role loading must
    /// come after that assignment.
    /// </summary>
    private RoleManager<ApplicationRole>? RoleManager;

    /// <summary>
    /// Holds one of two CSS class names, chosen from the renewal check made for an assigned
    /// subscription in GetSubscriptions.
    /// </summary>
    private string SelectedClass = string.Empty;
    /// <summary>
    /// Set from LinkSubscriptionsService in GetSubscriptions; when several subscriptions are
    /// assigned, the last one processed decides the value.
    /// </summary>
    private bool IsRenewalSubscription;
    /// <summary>
    /// Becomes true once any assigned subscription is found; nothing in this class sets it back to
    /// false.
    /// </summary>
    private bool IsUserSubscription;

    /// <summary>
    /// Rebuilt by every GetRoles call; the UI toggles Value and Submit collects the keys of checked
    /// items.
    /// </summary>
    private List<CheckItem> Roles { get; set; } = new();
    /// <summary>
    /// Keys are subscription type names produced by ToString on the type.
    /// </summary>
    private List<CheckItem> Subscriptions { get; set; } = new();
    /// <summary>
    /// GetSubscriptions only appends rows here and never clears the list, so each call adds one row
    /// per subscription.
    /// </summary>
    public List<SubscriptionLink> SubscriptionLinks { get; set; } = new();


    /// <summary>
    /// Pairs a display key with a checked flag; used for both roles and subscriptions.
    /// </summary>
    public class CheckItem
    {
        public bool Value { get; set; }
        public string Key { get; set; } = string.Empty;
    }

    /// <summary>
    /// One display row per subscription, with Description attributes supplying column labels.
    /// </summary>
    public class SubscriptionLink
    {
        [Description("Subscription Id")]
        public string Id { get; set; } = default!;

        [Description("Subscription Type")]
        public SubscriptionType Type { get; set; }

        [Description("Description")]
        public string Description { get; set; } = default!;

        [Description("Duration Days")]
        public int DurationDays { get; set; }

        [Description("Linked Date")]
        public DateTime LinkedDate { get; set; }

        [Description("Renewal Date")]
        public DateTime? RenewalDate { get; set; }

        [Description("Is Active")]
        public bool IsActive { get; set; }

        [Description("Is Active To User")]
        public bool IsActiveToUser { get; set; }

        /// <summary>
        /// Duration minus whole days since linking for assigned subscriptions, otherwise 0.
        /// </summary>
        [Description("Remaining Days")]
        public int RemainingDays { get; set; }

    }
    [Inject]
    private IStringLocalizer<Users> L { get; set; } = default!;

    [Parameter]
    public UserProfile UserProfile { get; set; } = default!;

    [Inject]
    private ILinkSubscriptionService LinkSubscriptionsService { get; set; } = default!;

    [Inject]
    private ISubscriptionService SubscriptionsService { get; set; } = default!;

    [Inject]
    private ITenantService TenantsService { get; set; } = default!;

    [Inject]
    private IUploadService UploadService { get; set; } = default!;

    /// <summary>
    /// Edited in place: defaults are filled in at initialization, and Submit overwrites its role
    /// and subscription assignments.
    /// </summary>
    [EditorRequired]
    [Parameter]
    public ApplicationUserDto Model { get; set; } = default!;


    [Inject]
    private IValidationService Validator { get; set; } = default!;



    /// <summary>
    /// Invoked with the same Model instance, and only after the form validates.
    /// </summary>
    [Parameter, EditorRequired]
    public EventCallback<ApplicationUserDto> OnFormSubmit { get; set; }

    [Inject]
    private DialogServiceHelper DialogServiceHelper { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private IMapper Mapper { get; set; } = default!;

    [Inject]
    private IScopedMediator Mediator { get; set; } = default!;

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Inject]
    private IAuthorizationService AuthService { get; set; } = default!;

    [Inject]
    private IConfiguration Config { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = default!;

    [Inject]
    private IApplicationSettings ApplicationSettings { get; set; } = default!;

    /// <summary>
    /// Starts at the enum's default value and becomes the type of the last assigned subscription
    /// found; Submit sends it as the only assignment.
    /// </summary>
    private SubscriptionType SelectedSubscription { get; set; }

    /// <summary>
    /// Assigned by the component reference in markup; Submit does nothing while it is null.
    /// </summary>
    private MudForm _form = default!;
    protected override async Task OnInitializedAsync()
    {
        RoleManager = ScopedServices.GetRequiredService<RoleManager<ApplicationRole>>();
        await GetRoles(Model.TenantId);

        await GetSubscriptions();

        // Null settings objects get defaults here so that fields bound to them have an object to
        // read and write.
        if (Model.RecycleBinSettings == null)
        {
            Model.RecycleBinSettings = new RecycleBinSettings
            {
                EnableRecycleBin = false,
                AutoClean = false,
                CleanOlderThanDays = 30
            };
        }

        if (Model.OrganizationSettings == null)
        {
            Model.OrganizationSettings = new OrganizationSettings
            {
                EnableAutoOrganization = false,
                OrganizationType = ""
            };
        }

        if (Model.StorageOptimizationSettings == null)
        {
            Model.StorageOptimizationSettings = new StorageOptimizationSettings
            {
                EnableOptimization = false,
                KeepDailyBackup = false,
                KeepWeeklyBackup = false,
                KeepMonthlyBackup = false,
                KeepYearlyBackup = false
            };
        }
        // Seeds user settings from the model's flat notification fields, with a fresh GUID id and
        // the user's id as owner.
        if (Model.UserSettings == null)
        {
            Model.UserSettings = new UserSettings
            {
                Id = Guid.NewGuid().ToString(),
                DecryptFilesNotifications = Model.DecryptFilesNotifications,
                DeleteFilesNotifications = Model.DeleteFilesNotifications,
                DownloadingFilesNotifications = Model.DownloadingFilesNotifications,
                EncryptFilesNotifications = Model.EncryptFilesNotifications,
                FilesComparationsNotifications = Model.FilesComparationsNotifications,
                LateUploadNotifications = Model.LateUploadNotifications,
                SendAlertAfterTimePeriodHour = Model.SendAlertAfterTimePeriodHour,
                UploudingFilesNotifications = Model.UploudingFilesNotifications,
                UserId = Model.Id
            };
        }
    }


    /// <summary>
    /// Filters on Model.TenantId; both callers pass that same value, so the parameter and the model
    /// agree.
    /// </summary>
    private async Task GetRoles(string tenantId)
    {
        Roles = new List<CheckItem>();
        var roles = await RoleManager.Roles
                                .Where(x => x.TenantId == Model.TenantId)
                                .Select(x => x.Name)
                                .ToListAsync();

        foreach (var role in roles)
        {
            // Exact name match against the model's assigned roles; a null assignment list leaves
            // every role unchecked.
            if (Model.AssignedRoles != null && Model.AssignedRoles.Contains(role))
            {
                Roles.Add(new CheckItem
                {
                    Key = role!,
                    Value = true
                });
            }
            else
            {
                Roles.Add(new CheckItem
                {
                    Key = role!,
                    Value = false
                });
            }
        }

    }


    /// <summary>
    /// Builds one check item and one link row per subscription in the service's data source, in
    /// data source order.
    /// </summary>
    private async Task GetSubscriptions()
    {
        Subscriptions = new List<CheckItem>();


        var subscriptions = SubscriptionsService.DataSource;
        foreach (var sub in subscriptions)
        {
            if (Model.AssignedSubscriptions != null)
            {
                // Compares the subscription type name with the model's assigned subscription
                // strings.
                if (Model.AssignedSubscriptions.Contains(sub.Type.ToString()).Equals(true))
                {
                    IsUserSubscription = true;
                    // The renewal check depends only on the user id, so every assigned
                    // subscription gets the same IsActive value.
                    var active = IsRenewalSubscription = await LinkSubscriptionsService.CheckIfSubscriptionIsRenewed(Model.Id);
                    // A 30-day subscription linked 12.7 days ago gives 12 elapsed days and 18
                    // remaining; with no link date the elapsed count is 0 and the full duration
                    // remains, and past the duration the result goes negative.
                    var remainingDays = sub.DurationDays - GetElapsedDays(LinkSubscriptionsService.GetLinkSubscriptionDateAsync(Model.Id, sub.Id));
                    SelectedClass = IsRenewalSubscription ? "custom-gradient" : "custom-striped";
                    Subscriptions.Add(new CheckItem { Key = sub.Type.ToString()!, Value = true });
                    SelectedSubscription = sub.Type.Value;

                    SubscriptionLinks.Add(new SubscriptionLink
                    {
                        Id = sub.Id!,
                        DurationDays = sub.DurationDays,
                        Type = sub.Type.Value,
                        Description = sub.Type.Value.GetDescription().ToString(),
                        RemainingDays = remainingDays,
                        IsActive = active,
                        IsActiveToUser = true,
                        LinkedDate = DateTime.Now
                    });
                }
                else
                {
                    // Subscriptions that are not assigned are listed unchecked and inactive, with
                    // zero remaining days.
                    Subscriptions.Add(new CheckItem { Key = sub.Type.ToString()!, Value = false });
                    SubscriptionLinks.Add(new SubscriptionLink
                    {
                        Id = sub.Id!,
                        DurationDays = sub.DurationDays,
                        Type = sub.Type.Value,
                        Description = sub.Type.Value.GetDescription(),
                        RemainingDays = 0,
                        IsActive = false,
                        IsActiveToUser = false,
                        LinkedDate = DateTime.Now
                    });
                }
            }
            else
            {
                // With no assignment list at all, every subscription is shown unchecked and
                // inactive.
                Subscriptions.Add(new CheckItem { Key = sub.Type.ToString()!, Value = false });
                SubscriptionLinks.Add(new SubscriptionLink
                {
                    Id = sub.Id!,
                    DurationDays = sub.DurationDays,
                    Type = sub.Type.Value,
                    Description = sub.Type.Value.GetDescription(),
                    RemainingDays = 0,
                    IsActive = false,
                    IsActiveToUser = false,
                    LinkedDate = DateTime.Now
                });
            }
        }
    }


    /// <summary>
    /// A null selection clears the tenant id and tenant; roles are then reloaded, and checked
    /// states are reset from Model.AssignedRoles rather than kept from the previous tenant.
    /// </summary>
    private async Task TenantChanged(TenantDto? x)
    {
        Model.TenantId = x?.Id;
        Model.Tenant = x;

        await GetRoles(Model.TenantId);
    }

    /// <summary>
    /// Whole days elapsed from the given date until now, truncated toward zero: 2.9 days gives 2.
    /// </summary>
    private int GetElapsedDays(DateTime? linkeddate)
    {
        if (!linkeddate.HasValue)
        {
            return 0;
        }

        var elapsedTime = DateTime.Now - linkeddate;
        var elapsedDays = elapsedTime.Value.TotalDays;

        return (int)elapsedDays;
    }
    /// <summary>
    /// Fills 32 bytes from a cryptographic random generator and stores them base64url encoded
    /// without padding, which gives 43 characters.
    /// </summary>
    private void GenerateEncryptionKey()
    {
        var key = new byte[32];
        using (var rng = new RNGCryptoServiceProvider())
        {
            rng.GetBytes(key);
        }
        Model.EncryptionKey = WebEncoders.Base64UrlEncode(key);
    }



    /// <summary>
    /// Maps each subscription type to a fixed length in days; Lifetime uses int.MaxValue, and any
    /// other value throws ArgumentOutOfRangeException.
    /// </summary>
    private int GetDurationDays(SubscriptionType type)
    {
        return type switch
        {
            SubscriptionType.Trial => 14,
            SubscriptionType.Monthly => 30,
            SubscriptionType.Semi_Annual => 180,
            SubscriptionType.Annual => 365,
            SubscriptionType.Lifetime => int.MaxValue,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
    }

    /// <summary>
    /// Reading stops with an exception if the file exceeds GlobalVariable.MaxAllowedSize; the
    /// browser stream is first copied into memory so the synchronous Image.Load can read it.
    /// </summary>
    private async Task UploadPhoto(IBrowserFile file)
    {
        await using var imgStream = file.OpenReadStream(GlobalVariable.MaxAllowedSize);
        var outStream = new MemoryStream();
        await imgStream.CopyToAsync(outStream);
        // Rewinds the copied stream so the image load starts at the first byte.
        outStream.Position = 0;

        using (MemoryStream inStream = new MemoryStream())
        {
            using (Image image = Image.Load(outStream))
            {
                // Crop mode scales the image to cover 128 by 128 and trims the overflow: a 400 by
                // 200 image becomes 256 by 128, and its sides are cut down to 128.
                image.Mutate(i => i.Resize(new ResizeOptions
                {
                    Mode = ResizeMode.Crop,
                    Size = new SixLabors.ImageSharp.Size(128, 128)
                }));
                image.Save(inStream, PngFormat.Instance);

                // Appending the current tick count gives each upload by the same user a distinct
                // PNG file name.
                var uploadRequest = new UploadRequest($"{Model.Id}_{DateTime.Now.Ticks}.png", UploadType.ProfileIcon, inStream.ToArray(), false, "", "");
                var imageUrl = await UploadService.UploadAsync(uploadRequest);
                // Only the model's URL changes here; the new picture is kept only if the form is
                // later submitted.
                Model.ProfilePictureDataUrl = imageUrl;
                Snackbar.Add(ConstantString.UploadSuccess, Severity.Info);
            }
        }
    }



    public async Task Submit()
    {
        if (_form is not null)
        {
            await _form.Validate();
            if (_form.IsValid)
            {
                // Replaces the assigned roles with the keys of the checked role items, dropping
                // any that were unchecked.
                Model.AssignedRoles = Roles.Where(x => x.Value)
                    .Select(x => x.Key)
                    .ToArray();
                // Replaces all subscription assignments with the single selected type, so only one
                // subscription is ever sent.
                Model.AssignedSubscriptions = new string[] { SelectedSubscription.ToString() };

                await OnFormSubmit.InvokeAsync(Model);
            }
        }
    }


}
