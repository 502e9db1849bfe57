/*
 * Checks the DropBox client path against the outside-servers app started by AppFixture, whose
 * access tokens last 60 seconds. The first test connects and reads a token, and the second checks
 * the failed results for a rejected refresh token and for an address with nothing listening.
 */
using Microsoft.Extensions.DependencyInjection;
using Telridor.VelteVio.Infrastructure.Services.DropBox;
using Telridor.VelteVio.Infrastructure.Services.DropBox.Interfaces;

namespace Telridor.VelteVio.Tests;

[Collection("app")]
public class DropBoxTests(AppFixture app)
{
    [Fact]
    public async Task Connect_then_a_token_near_expiry_is_refreshed_to_a_new_one()
    {
        var dropbox = app.Services.GetRequiredService<DropboxClientWrapper>();
        var apiClient = app.Services.GetRequiredService<IApiClient>();

        // This expects no earlier test in the shared fixture to have connected.
        var before = (await dropbox.IsAuthenticated(), await dropbox.GetAccessTokenAsync());
        var authorize = await apiClient.GetAuthorizationUrlAsync();
        var connected = await dropbox.ConnectAsync();
        var token = await dropbox.GetAccessTokenAsync();

        Assert.Equal((false, ""), before);
        Assert.StartsWith(app.OutsideServersUrl, authorize.AuthorizationUrl);
        Assert.True(connected.Success);
        Assert.True(await dropbox.IsAuthenticated());
        Assert.NotEmpty(token);
        // The stand-in's tokens last 60 seconds, within the 5 minutes that call for a refresh.
        Assert.NotEqual(connected.AccessToken, token);
        Assert.Equal(token, (await apiClient.GetTokenStatusAsync()).AccessToken);
    }

    [Fact]
    public async Task A_wrong_refresh_token_or_an_unreachable_service_gives_a_failed_result()
    {
        var wrong = await app.Services.GetRequiredService<IApiClient>().RefreshTokenAsync("wrong");
        // Nothing normally listens on loopback port 1. The refused connection should come back as
        // a failed result, not an exception.
        var unreachable = await new ApiClient("http://127.0.0.1:1").AutoConnectAsync();

        // The error and message are the exact values of the invalid_grant result from
        // TokenIssuer.Refresh.
        Assert.Equal((false, "invalid_grant", "The refresh token is not valid."), (wrong.Success, wrong.Error, wrong.Message));
        Assert.Equal((false, "Failed to auto-connect"), (unreachable.Success, unreachable.Error));
    }
}
