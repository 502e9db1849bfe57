/*
 * Tests sign-in and the dashboard over HTTP. It covers the administrator's per-extension upload
 * statistics, quota and plan-day charts, culture and ReturnUrl handling on redirect, and the login
 * refusals for inactive, expired or missing plans. It also checks where a plan's validity ends.
 */
using Microsoft.Extensions.DependencyInjection;
using Telridor.VelteVio.Application.Common.Interfaces.Identity;
using Telridor.VelteVio.Domain.Common.Enums;

namespace Telridor.VelteVio.Tests;

[Collection("app")]
public class StartAndSignInTests(AppFixture app)
{
    [Fact]
    public async Task Administrator_signs_in_and_sees_the_per_extension_stats_of_the_upload_folder()
    {
        // Files are placed in a subfolder and at the top level, and the extension case is mixed.
        // Two .BAK files of 2048 + 1024 = 3072 bytes should give count 2 and 3KB; c.zip gives
        // count 1.
        var folder = Path.Combine(app.FtpFolder, "uploads", "administrator", "2026");
        Directory.CreateDirectory(folder);
        await File.WriteAllBytesAsync(Path.Combine(folder, "a.bak"), new byte[2048]);
        await File.WriteAllBytesAsync(Path.Combine(folder, "b.BAK"), new byte[1024]);
        await File.WriteAllBytesAsync(Path.Combine(app.FtpFolder, "uploads", "administrator", "c.zip"), new byte[10]);
        var browser = app.Browser();

        var (response, _) = await AppFixture.SignInAsync(browser, "administrator", AppFixture.AdminPassword);
        // The administrator's sign-in redirect gets "culture=en-US" added.
        Assert.Equal("/?culture=en-US", response.Headers.GetValues("blazor-enhanced-nav-redirect-location").Single());

        var dashboard = await browser.GetStringAsync("/?culture=en-US");
        // Matches lazily across markup: the .BAK label, then count 2 in an h5, then size 3KB in an
        // h6.
        Assert.Matches(@"\.BAK\s*</span>[\s\S]*?>2</h5>[\s\S]*?>3KB</h6>", dashboard);
        Assert.Matches(@"\.ZIP\s*</span>[\s\S]*?>1</h5>", dashboard);
        Assert.Contains("Storage Usage", dashboard);

        // The ReturnUrl decodes to "/identity/users?tab=1"; the expected redirect is absolute and
        // appends "&culture=en-US" to the existing query.
        var (withQuery, _) = await AppFixture.SignInAsync(app.Browser(), "administrator", AppFixture.AdminPassword, "?ReturnUrl=%2Fidentity%2Fusers%3Ftab%3D1");
        Assert.Equal("http://localhost/identity/users?tab=1&culture=en-US", withQuery.Headers.GetValues("blazor-enhanced-nav-redirect-location").Single());
    }

    [Fact]
    public async Task The_dashboard_charts_the_quota_and_the_used_and_remaining_days_of_the_plan()
    {
        // A quota of 1 shows as "Free Space(1GB)". A Monthly plan started 10 days ago shows 10
        // used days and 20 remaining, a 30-day total.
        await app.CreateUserAsync("planned", SubscriptionType.Monthly, daysAgo: 10, configure: u => u.StorageQuota = 1);
        var browser = app.Browser();
        await AppFixture.SignInAsync(browser, "planned", "Passw0rd!");

        var dashboard = await browser.GetStringAsync("/");

        Assert.Contains("Free Space(1GB)", dashboard);
        Assert.Contains("Used Days(10)", dashboard);
        Assert.Contains("Remaining Days(20)", dashboard);
    }

    [Theory]
    [InlineData("nobody", null, "Error: Invalid login attempt.")]
    [InlineData("inactive", "active:false", "Error: Your account is inactive. Please contact support.")]
    [InlineData("trialover", "FreeTrial:14", "Error: Your free trial Subscription is expaired. Please contact support to get subscription.")]
    [InlineData("monthover", "Monthly:30", "Error: Your account Subscription is expaired. Please contact support to renew subscription.")]
    [InlineData("noplan", "none", "Error: Your are not Subscription. Please contact Administrator to get subscription.")]
    public async Task Login_refuses_users_without_a_valid_plan(string userName, string? setup, string expected)
    {
        if (setup != null)
        {
            var parts = setup.Split(':');
            // Examples: "FreeTrial:14" gives a FreeTrial plan started 14 days ago; "active:false"
            // gives a Monthly plan, 0 days ago, inactive. A first part that neither parses as a
            // plan nor is "active" gives no plan and 0 days. A null setup creates no user at all.
            SubscriptionType? plan = Enum.TryParse<SubscriptionType>(parts[0], out var type) ? type : parts[0] == "active" ? SubscriptionType.Monthly : null;
            await app.CreateUserAsync(userName, plan, plan == null || parts[0] == "active" ? 0 : int.Parse(parts[1]), active: parts[0] != "active");
        }

        var (response, body) = await AppFixture.SignInAsync(app.Browser(), userName, "Passw0rd!");

        // A missing redirect header means the login page was rendered again with its error.
        Assert.False(response.Headers.Contains("blazor-enhanced-nav-redirect-location"));
        Assert.Contains(expected, body);
    }

    [Fact]
    public async Task A_plan_is_valid_on_its_last_day_and_not_the_day_after()
    {
        // A Monthly plan started 29 days ago must still count as renewed, and one started 30 days
        // ago must not.
        var lastDay = await app.CreateUserAsync("lastday", SubscriptionType.Monthly, daysAgo: 29);
        var dayAfter = await app.CreateUserAsync("dayafter", SubscriptionType.Monthly, daysAgo: 30);

        var results = await app.InScopeAsync(async sp =>
        {
            var links = sp.GetRequiredService<ILinkSubscriptionService>();
            return (await links.CheckIfSubscriptionIsRenewed(lastDay.Id), await links.CheckIfSubscriptionIsRenewed(dayAfter.Id));
        });

        Assert.Equal((true, false), results);
    }
}
