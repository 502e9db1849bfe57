/*
 * Wires the infrastructure layer into dependency injection. It sets the FTP folder, registers the
 * SQLite context, Identity with tenant-aware role checks, cookie ticket storage and caches, then
 * binds settings. It can point Twilio at another address and registers every service
 * implementation with its lifetime. Call it once at start: it sets static state in GlobalVariable
 * and TwilioClient, so a second call replaces both. Configuration keys read: FTPStorageDirectory,
 * DefaultConnection, ApplicationSettings, TwilioSettings and DropBox:ApiUrl.
 */
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Application.Common.Interfaces.Identity;
using Telridor.VelteVio.Application.Common.Interfaces.MediatorWrapper;
using Telridor.VelteVio.Application.Common.Interfaces.MultiTenant;
using Telridor.VelteVio.Application.Common.Interfaces.Serialization;
using Telridor.VelteVio.Application.Common.Models;
using Telridor.VelteVio.Domain.Identity;
using Telridor.VelteVio.Infrastructure.Constants;
using Telridor.VelteVio.Infrastructure.Persistence;
using Telridor.VelteVio.Infrastructure.Services;
using Telridor.VelteVio.Infrastructure.Services.DropBox;
using Telridor.VelteVio.Infrastructure.Services.DropBox.Interfaces;
using Telridor.VelteVio.Infrastructure.Services.Identity;
using Telridor.VelteVio.Infrastructure.Services.MultiTenant;
using Telridor.VelteVio.Infrastructure.Services.Serialization;
using Twilio;
using Twilio.Clients;
using ZiggyCreatures.Caching.Fusion;

namespace Telridor.VelteVio.Infrastructure;

public static class DependencyInjection
{
    public static IServiceCollection AddInfrastructure(this IServiceCollection services, IConfiguration configuration)
    {
        // Static and set at registration, so code that reads it earlier sees ""; a missing setting
        // leaves it "".
        GlobalVariable.FTPStorageDirectory = configuration["FTPStorageDirectory"] ?? string.Empty;
        // The connection string comes from ConnectionStrings:DefaultConnection.
        services.AddDbContext<ApplicationDbContext>(o => o.UseSqlite(configuration.GetConnectionString("DefaultConnection")));
        // Forwards to the registered context, so both types resolve to one instance within a scope
        // and share tracked changes.
        services.AddScoped<IApplicationDbContext>(sp => sp.GetRequiredService<ApplicationDbContext>());
        services.AddIdentity<ApplicationUser, ApplicationRole>()
            .AddEntityFrameworkStores<ApplicationDbContext>()
            .AddDefaultTokenProviders();
        // RoleManager runs every registered role validator, and Identity's default one rejects a
        // name any role already has; removing it lets names repeat across tenants.
        services.RemoveAll<IRoleValidator<ApplicationRole>>();
        services.AddScoped<IRoleValidator<ApplicationRole>, MultiTenantRoleValidator>();
        services.AddMemoryCache();
        // A singleton, so stored tickets last for the app's life in the memory cache registered
        // above.
        services.AddSingleton<ITicketStore, MemoryCacheTicketStore>();
        // Post-configure runs after the app's own cookie settings, so its values are applied last.
        services.AddSingleton<IPostConfigureOptions<CookieAuthenticationOptions>, ConfigureCookieAuthenticationOptions>();
        services.AddFusionCache();
        services.AddHttpContextAccessor();

        // A missing section gives an empty ApplicationSettings, so the company name can be null.
        services.AddSingleton<IApplicationSettings>(configuration.GetSection("ApplicationSettings").Get<ApplicationSettings>() ?? new ApplicationSettings());
        var twilioSettings = configuration.GetSection("TwilioSettings").Get<TwilioSettings>() ?? new TwilioSettings();
        // Registered as the concrete type, so consumers take TwilioSettings directly rather than
        // IOptions.
        services.AddSingleton(twilioSettings);
        // With no ApiUrl the global Twilio client is left untouched.
        if (!string.IsNullOrEmpty(twilioSettings.ApiUrl))
        {
            // Init first: Init drops the REST client when the credentials change.
            TwilioClient.Init(twilioSettings.AccountSid, twilioSettings.AuthToken);
            // Every Twilio request then passes through RedirectHandler.
            TwilioClient.SetRestClient(new TwilioRestClient(twilioSettings.AccountSid, twilioSettings.AuthToken,
                httpClient: new Twilio.Http.SystemNetHttpClient(new HttpClient(new RedirectHandler(new Uri(twilioSettings.ApiUrl))))));
        }

        // Singletons share one DataSource and one OnChange event with every user.
        services.AddSingleton<ISubscriptionService, SubscriptionService>();
        services.AddSingleton<IPicklistService, PicklistService>();
        services.AddSingleton<IUsersStateContainer, UsersStateContainer>();
        services.AddSingleton<ISerializer, SystemTextJsonSerializer>();
        services.AddSingleton<IDateTime, DateTimeService>();
        services.AddSingleton<IValidationService, ValidationService>();
        // A singleton that publishes through a new scope, so handlers do not depend on the
        // caller's scope.
        services.AddSingleton<IScopedMediator, ScopedMediator>();
        // Scoped, so each request or circuit gets its own current user.
        services.AddScoped<ICurrentUserService, CurrentUserService>();
        services.AddScoped<ILinkSubscriptionService, LinkSubscriptionService>();
        services.AddScoped<IIdentityService, IdentityService>();
        services.AddScoped<IUserSettingsService, UserSettingsService>();
        services.AddScoped<ITaskTriggerService, TaskTriggerService>();
        services.AddScoped<IFilesService, FilesService>();
        services.AddScoped<ITenantService, TenantService>();
        services.AddScoped<IUploadService, UploadService>();
        services.AddScoped<IMailService, MailService>();
        // Typed client: each instance gets an HttpClient from the factory and is transient by
        // default.
        services.AddHttpClient<ITelegramService, TelegramService>();
        services.AddScoped<IWhatsAppService, WhatsAppService>();
        // Transient, so each resolve gets a fresh instance.
        services.AddTransient<INotificationServices, NotificationServices>();
        services.AddScoped<IEncryptionService, EncryptionService>();
        services.AddScoped<IFileOrganizerService, FileOrganizerService>();
        services.AddScoped<IRecycleBinService, RecycleBinService>();
        services.AddScoped<IStorageOptimizerService, StorageOptimizerService>();

        var dropBoxApiUrl = configuration["DropBox:ApiUrl"];
        // An empty or missing DropBox:ApiUrl uses ApiClient's default constructor.
        services.AddSingleton<IApiClient>(string.IsNullOrEmpty(dropBoxApiUrl) ? new ApiClient() : new ApiClient(dropBoxApiUrl));
        services.AddSingleton<TokenManager>();
        services.AddSingleton<DropboxClientWrapper>();
        return services;
    }

    /// <summary>
    /// Sends Twilio's requests to the configured address instead of Twilio's own host.
    /// </summary>
    private sealed class RedirectHandler(Uri target) : DelegatingHandler(new HttpClientHandler())
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.RequestUri = new Uri(target, request.RequestUri!.PathAndQuery);
            return base.SendAsync(request, cancellationToken);
        }
    }
}
