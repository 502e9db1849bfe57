/*
 * Tests several app-wide services resolved from the shared fixture. Two tracker services are
 * checked for resolving as proxy types and for how they group sessions, by user for the
 * online-user tracker and by page for the page-session tracker. Further tests cover picklist
 * ordering and its change event, finding a plan id by type, and the connection-name container. Two
 * read-only form fields are rendered with bUnit.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Application.Common.Interfaces.Identity;
using Telridor.VelteVio.Domain.Common.Enums;
using Telridor.VelteVio.Domain.Entities;
using Telridor.VelteVio.Server.UI.Components.Forms;
using Telridor.VelteVio.Server.UI.Services.Fusion;
using Telridor.VelteVio.Server.UI.Services.Fusion.ActualLabProxies;

namespace Telridor.VelteVio.Tests;

/// <summary>
/// Joining the "app" collection makes xUnit hand every class in it the same AppFixture and run them
/// one at a time, so singleton state and database rows left by earlier tests are still present.
/// </summary>
[Collection("app")]
public class FusionAndSmallServicesTests(AppFixture app)
{
    [Fact]
    public async Task Online_users_go_through_the_generated_proxy_one_entry_per_user()
    {
        var tracker = app.Services.GetRequiredService<IOnlineUserTracker>();

        await tracker.Add("s1", new UserInfo("u1", "ann", "Ann", ""));
        // A second session for the same user id "u1"; the final assertion expects a single entry
        // for it, so the tracker groups sessions by user rather than listing each session.
        await tracker.Add("s2", new UserInfo("u1", "ann", "Ann", ""));
        await tracker.Add("s3", new UserInfo("u2", "bob", "Bob", ""));
        // Update is keyed by user id, and the expected entry carries the new display name "Ann B"
        // and picture "/p.png".
        await tracker.Update("u1", "ann", "Ann B", "/p.png");
        // s3 was bob's only session, so removing it leaves u1 as the only online user.
        await tracker.Remove("s3");

        Assert.IsType<OnlineUserTrackerProxy>(tracker);
        Assert.Equal([new UserInfo("u1", "ann", "Ann B", "/p.png")], await tracker.GetOnlineUsers());
    }

    [Fact]
    public async Task Page_sessions_go_through_the_generated_proxy()
    {
        var tracker = app.Services.GetRequiredService<IUserSessionTracker>();

        await tracker.AddUserSession("Dashboard", "ann");
        await tracker.AddUserSession("Dashboard", "bob");
        await tracker.AddUserSession("Users", "ann");
        // This removes the only session on "Users", and the Single assertion below expects that
        // page to disappear rather than stay with no names.
        await tracker.RemoveUserSession("Users", "ann");

        Assert.IsType<UserSessionTrackerProxy>(tracker);
        var page = Assert.Single(await tracker.GetUserSessions());
        Assert.Equal("Dashboard", page.Item1);
        // Sorting first keeps the check independent of the order in which the tracker stores
        // names.
        Assert.Equal(["ann", "bob"], page.Item2.Order());
    }

    [Fact]
    public async Task Picklists_are_ordered_by_name_then_value_and_refresh_raises_on_change()
    {
        var picklists = app.Services.GetRequiredService<IPicklistService>();
        await app.InScopeAsync(sp =>
        {
            var context = sp.GetRequiredService<IApplicationDbContext>();
            // Rows are inserted out of order; the expected "A1", "A2", "B1" shows sorting by Name
            // and then by Value.
            context.PicklistSets.AddRange(new PicklistSet { Name = "B", Value = "1" }, new PicklistSet { Name = "A", Value = "2" }, new PicklistSet { Name = "A", Value = "1" });
            return context.SaveChangesAsync();
        });
        var changed = false;
        picklists.OnChange += () => { changed = true; return Task.CompletedTask; };

        // Refresh is not awaited, so the assertions rely on it reloading and raising OnChange
        // before it returns.
        picklists.Refresh();

        Assert.True(changed);
        Assert.Equal(["A1", "A2", "B1"], picklists.DataSource.Select(x => x.Name + x.Value));
    }

    [Fact]
    public void A_plan_id_is_found_by_its_type()
    {
        var subscriptions = app.Services.GetRequiredService<ISubscriptionService>();

        // The call is not awaited and its result is compared directly with the Id values in
        // DataSource.
        var id = subscriptions.GetSubscriptionIdAsync(SubscriptionType.Annual);

        Assert.Equal(SubscriptionType.Annual, subscriptions.DataSource.Single(x => x.Id == id).Type);
    }

    [Fact]
    public void Connections_keep_an_empty_name_until_known_and_every_change_is_announced()
    {
        var users = app.Services.GetRequiredService<IUsersStateContainer>();
        var changes = 0;
        users.OnChange += () => changes++;

        // A null name is stored as the empty string, and the add and the remove each raise
        // OnChange once, giving 2.
        users.AddOrUpdate("c1", null);
        var unnamed = users.UsersByConnectionId["c1"];
        users.Remove("c1");

        Assert.Equal(("", 2, false), (unnamed, changes, users.UsersByConnectionId.ContainsKey("c1")));
    }

    [Fact]
    public async Task Read_only_fields_render_label_and_value_or_a_read_only_checked_box()
    {
        using var scope = app.Services.CreateScope();
        await using var ui = AppFixture.NewUi(scope.ServiceProvider);

        var wide = ui.Render<ReadOnlyFieldX12>(p => p.Add(x => x.Label, "Quota").Add(x => x.Value, 5));
        var half = ui.Render<ReadOnlyFieldX6>(p => p.Add(x => x.Label, "Name").Add(x => x.Value, "ann"));
        var boxes = new IRenderedComponent<IComponent>[]
        {
            ui.Render<ReadOnlyFieldX12>(p => p.Add(x => x.Label, "On").Add(x => x.Value, true).Add(x => x.CheckBox, true)),
            ui.Render<ReadOnlyFieldX6>(p => p.Add(x => x.Label, "On").Add(x => x.Value, "true").Add(x => x.CheckBox, true))
        };

        // Without CheckBox, the label and the value's text each render in their own p element, so
        // 5 appears as "5".
        Assert.Equal(["Quota", "5"], wide.FindAll("p").Select(x => x.TextContent));
        Assert.Equal(["Name", "ann"], half.FindAll("p").Select(x => x.TextContent));
        foreach (var box in boxes)
        {
            var checkBox = box.FindComponent<MudCheckBox<bool>>().Instance;
            Assert.True(checkBox.Value && checkBox.ReadOnly);
        }
    }
}
