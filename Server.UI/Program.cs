/*
 * Builds and runs the Blazor Server host: configuration adjustments, service registration, then
 * database setup and service initialization before the request pipeline starts.
 */
using Telridor.VelteVio.Application;
using Telridor.VelteVio.Infrastructure;
using Telridor.VelteVio.Infrastructure.Persistence;
using Telridor.VelteVio.Server.UI.Components;
using Telridor.VelteVio.Server.UI.Pages.Identity.Authentication;
using Telridor.VelteVio.Server.UI.Services.Fusion;
using Telridor.VelteVio.Server.UI.Storage.Jobs;
using MudBlazor.Services;

var builder = WebApplication.CreateBuilder(args);
// Serves the packages' static files (MudBlazor, blazor.web.js) when run from the build output in any environment.
builder.WebHost.UseStaticWebAssets();
// A relative storage folder lies under the content root.
builder.Configuration["FTPStorageDirectory"] = Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["FTPStorageDirectory"] ?? "FtpStorage");

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddMudServices();
builder.Services.AddLocalization();
// Without the setting only en-US is used; the first culture listed becomes the default.
var cultures = builder.Configuration.GetSection("SupportedCultures").Get<string[]>() ?? ["en-US"];
builder.Services.Configure<RequestLocalizationOptions>(o =>
    o.SetDefaultCulture(cultures[0]).AddSupportedCultures(cultures).AddSupportedUICultures(cultures));
builder.Services.AddApplication().AddInfrastructure(builder.Configuration);
builder.Services.ConfigureApplicationCookie(o =>
{
    // Unauthenticated requests go to the login page, denied ones to the home page.
    o.LoginPath = Login.PageUrl;
    o.AccessDeniedPath = "/";
});
// This policy requires only a signed-in user.
builder.Services.AddAuthorization(o => o.AddPolicy("Permissions.Dashboards.View", p => p.RequireAuthenticatedUser()));
builder.Services.AddCascadingAuthenticationState();
builder.Services.AddScoped<DialogServiceHelper>();
builder.Services.AddScoped<UserProfileStateService>();
builder.Services.AddScoped<IdentityRedirectManager>();
// Registered through Fusion so their compute-method results are cached and invalidated.
builder.Services.AddFusion()
    .AddService<IOnlineUserTracker, OnlineUserTracker>()
    .AddService<IUserSessionTracker, UserSessionTracker>();
builder.Services.AddHostedService<StorageJobRunner>();

var app = builder.Build();
// Runs before the Initialize calls and before app.Run, so they and the first request meet a ready
// database.
await app.Services.InitializeDatabaseAsync();
app.Services.GetRequiredService<ISubscriptionService>().Initialize();
app.Services.GetRequiredService<IPicklistService>().Initialize();

app.UseRequestLocalization();
app.UseStaticFiles();
// Authentication must come before authorization, which reads the user it sets.
app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();

public partial class Program
{
}
