/*
 * Tests user administration. A bUnit render of the Users page fills and saves a new user, and the
 * saved data is read back from the identity service. HTTP requests check that only admins can open
 * the page. Direct RoleManager and subscription-service calls cover per-tenant role-name
 * uniqueness and when saving relinks a plan.
 */
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Hosting;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Telridor.VelteVio.Application.Common.Interfaces.Identity;
using Telridor.VelteVio.Application.Common.Interfaces.MultiTenant;
using Telridor.VelteVio.Application.Common.Security;
using Telridor.VelteVio.Application.Features.Identity.DTOs;
using Telridor.VelteVio.Application.Features.Tenants.DTOs;
using Telridor.VelteVio.Domain.Common.Enums;
using Telridor.VelteVio.Domain.Entities;
using Telridor.VelteVio.Domain.Identity;
using Telridor.VelteVio.Infrastructure.Persistence;
using Telridor.VelteVio.Server.UI.Components.Autocompletes;
using Telridor.VelteVio.Server.UI.Pages.Identity.Users;
using Telridor.VelteVio.Server.UI.Pages.Identity.Users.Components;

namespace Telridor.VelteVio.Tests;

[Collection("app")]
public class UsersTests(AppFixture app)
{
    [Fact]
    public async Task Admin_saves_a_new_user_on_the_users_page_and_reads_it_back()
    {
        using var scope = app.Services.CreateScope();
        await using var ui = AppFixture.NewUi(scope.ServiceProvider);
        // The page gets the RoleManager from the same app scope that the rest of the test uses.
        ui.Services.AddScoped(_ => scope.ServiceProvider.GetRequiredService<RoleManager<ApplicationRole>>());
        // Popover-based MudBlazor parts such as autocompletes need a rendered MudPopoverProvider
        // to appear in.
        ui.Render<MudPopoverProvider>();
        var page = ui.Render<Users>(p => p.AddCascadingValue(new UserProfile { UserName = "administrator" }));

        page.FindAll("button").First(b => b.TextContent.Trim() == "New").Click();
        // Fields are set directly on the form's bound Model instead of typing into inputs.
        var model = page.FindComponent<UserForm>().Instance.Model;
        model.UserName = "created";
        model.Email = "created@example.test";
        model.IsUseWhatsApp = true;
        var tenant = (await scope.ServiceProvider.GetRequiredService<ITenantService>().GetTenantsAsync()).First();
        // ValueChanged is invoked through page.InvokeAsync so it runs on the renderer's
        // dispatcher, as a user selection would.
        await page.InvokeAsync(() => page.FindComponent<MultiTenantAutocomplete<TenantDto>>().Instance.ValueChanged.InvokeAsync(tenant));
        await page.InvokeAsync(() => page.FindComponents<MudCheckBox<bool>>().First(c => c.Instance.Label == "Basic").Instance.ValueChanged.InvokeAsync(true));
        model.RecycleBinSettings!.EnableRecycleBin = true;
        // A 400x200 PNG is uploaded; the stored picture is later expected to be a 128x128 PNG.
        using (var photo = new Image<Rgba32>(400, 200))
        using (var png = new MemoryStream())
        {
            await photo.SaveAsPngAsync(png);
            page.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(png.ToArray(), "me.png"));
        }
        // Upload handling is asynchronous, so the test waits up to 10 seconds for the data URL to
        // be set.
        page.WaitForState(() => model.ProfilePictureDataUrl != null, TimeSpan.FromSeconds(10));
        await page.InvokeAsync(() => page.FindComponent<MudTabs>().Instance.ActivatePanel(1));
        // The button is identified by a fragment of its icon's path data, because it has no text.
        page.FindComponents<MudIconButton>().First(b => b.Instance.Icon!.Contains("M9,4c-4.42")).Find("button").Click();
        await page.InvokeAsync(() => page.FindComponent<MudToggleGroup<SubscriptionType>>().Instance.ValueChanged.InvokeAsync(SubscriptionType.Monthly));
        page.FindAll("button").First(b => b.TextContent.Trim() == "Save").Click();
        // The form disappearing is the signal that the save finished.
        page.WaitForState(() => !page.HasComponent<UserForm>(), TimeSpan.FromSeconds(10));

        var saved = await app.InScopeAsync(sp => sp.GetRequiredService<IIdentityService>().GetApplicationUserDto("created", default));
        Assert.Equal(["Basic"], saved!.AssignedRoles);
        Assert.Equal(["Monthly"], saved.AssignedSubscriptions);
        Assert.True(saved.IsUseWhatsApp);
        Assert.True(saved.RecycleBinSettings!.EnableRecycleBin);
        // With no task name set on the form, the saved user's TaskName is its user name.
        Assert.Equal("created", saved.UserSettings!.TaskName);
        Assert.Contains("created", page.Markup);
        Assert.Equal(43, saved.EncryptionKey!.Length);
        // TrimStart removes the leading slash so Path.Combine does not treat the stored URL as
        // rooted and drop WebRootPath.
        var stored = Path.Combine(app.Services.GetRequiredService<IWebHostEnvironment>().WebRootPath, saved.ProfilePictureDataUrl!.TrimStart('/'));
        var info = Image.Identify(stored);
        Assert.Equal((128, 128, "PNG"), (info.Width, info.Height, Image.DetectFormat(stored).Name));

        // Opens the created user's row through its first button. The superior search with empty
        // text must list the administrator but not the user itself.
        page.FindAll("tr").First(r => r.TextContent.Contains("created@example.test")).QuerySelector("button")!.Click();
        var superiors = await page.InvokeAsync(() => page.FindComponent<PickSuperiorIdAutocomplete<ApplicationUserDto>>().Instance.SearchFunc!("", default));
        // Filtering to these two names keeps users from other tests in the shared database out of
        // the comparison.
        Assert.Equal(["administrator"], superiors.Select(u => u.UserName).Where(n => n is "administrator" or "created"));
    }

    [Fact]
    public async Task Users_page_opens_for_admins_only()
    {
        await app.CreateUserAsync("basicuser");
        var admin = app.Browser();
        await AppFixture.SignInAsync(admin, "administrator", AppFixture.AdminPassword);
        var basic = app.Browser();
        await AppFixture.SignInAsync(basic, "basicuser", "Passw0rd!");

        Assert.Contains("administrator@localhost", await admin.GetStringAsync("/identity/users"));
        var refused = await basic.GetAsync("/identity/users");
        Assert.StartsWith("/?ReturnUrl", refused.Headers.Location!.PathAndQuery);
    }

    [Fact]
    public async Task Role_names_are_unique_per_tenant()
    {
        var results = await app.InScopeAsync(async sp =>
        {
            var context = sp.GetRequiredService<ApplicationDbContext>();
            var other = new Tenant { Name = "Other" };
            context.Tenants.Add(other);
            await context.SaveChangesAsync();
            var roles = sp.GetRequiredService<RoleManager<ApplicationRole>>();
            var mainTenant = context.Tenants.First(t => t.Name == "Main").Id;
            // An "Admin" role in the new tenant succeeds, while a second "Admin" in Main fails, so
            // names are unique only within a tenant.
            var otherTenant = await roles.CreateAsync(new ApplicationRole("Admin") { TenantId = other.Id });
            var sameTenant = await roles.CreateAsync(new ApplicationRole("Admin") { TenantId = mainTenant });
            var own = context.Roles.First(r => r.Name == "Basic");
            // Updating a role with its own normalized name must not clash with itself.
            own.NormalizedName = "BASIC";
            var keepsName = await roles.UpdateAsync(own);
            return (otherTenant.Succeeded, sameTenant.Succeeded, keepsName.Succeeded);
        });

        Assert.Equal((true, false, true), results);
    }

    [Theory]
    [InlineData(SubscriptionType.Annual, false, true)]
    [InlineData(SubscriptionType.Monthly, true, true)]
    [InlineData(SubscriptionType.Monthly, false, false)]
    public async Task Saving_links_the_plan_anew_only_when_it_changes_or_is_renewed(SubscriptionType plan, bool renew, bool linkedNow)
    {
        // The plan and the renew flag go into the user name so each theory case gets its own user
        // with a Monthly plan started 10 days ago.
        var user = await app.CreateUserAsync($"link{plan}{renew}", SubscriptionType.Monthly, daysAgo: 10);

        var link = await app.InScopeAsync(async sp =>
        {
            var links = sp.GetRequiredService<ILinkSubscriptionService>();
            await links.LinkSubscriptionAsync(user.Id, sp.GetRequiredService<ISubscriptionService>().GetSubscriptionIdAsync(plan), renew);
            return links.GetLinkSubscriptionByUserIdAsync(user.Id)!;
        });

        Assert.Equal(plan, link.Subscription.Type);
        // A LinkedDate within the last minute means a new link. Switching to Annual or renewing
        // Monthly gives one, while saving Monthly unchanged keeps the date from 10 days ago.
        Assert.Equal(linkedNow, link.LinkedDate > DateTime.Now.AddMinutes(-1));
    }
}
