/*
 * Drives the identity pages over HTTP with a fixture browser. It covers setting a password through
 * the mailed reset link, two-factor sign-in with a mailed code, and lockout after wrong passwords.
 * AppFixture.PostFormAsync posts a named form to a page and returns the response and body, while
 * mails come from the fixture's SMTP capture.
 */
using System.Text.RegularExpressions;
using Telridor.VelteVio.Domain.Common.Enums;

namespace Telridor.VelteVio.Tests;

[Collection("app")]
public class SignInPagesTests(AppFixture app)
{
    [Fact]
    public async Task A_user_without_a_password_sets_one_through_the_mailed_link_and_signs_in()
    {
        // A null password creates the account with no password set, so it can only get one through
        // the reset flow.
        await app.CreateUserAsync("forgetful", SubscriptionType.Monthly, password: null);
        var browser = app.Browser();

        var (_, answer) = await AppFixture.PostFormAsync(browser, "/pages/authentication/forgot-password", "forgot-password",
            new() { ["Input.Email"] = "forgetful@example.test" });
        // An unknown address gets the same answer text, so the page does not reveal whether an
        // account exists.
        var (_, unknownAnswer) = await AppFixture.PostFormAsync(browser, "/pages/authentication/forgot-password", "forgot-password",
            new() { ["Input.Email"] = "unknown@example.test" });
        var mail = await app.Smtp.WaitForAsync("forgetful@example.test");
        // Takes the first URL containing "reset-password" up to the next whitespace. Keeping only
        // the path and query drops the mailed host while keeping the reset token for the test
        // server.
        var link = new Uri(Regex.Match(mail.Text, @"http\S+reset-password\S+").Value).PathAndQuery;
        var (_, reset) = await AppFixture.PostFormAsync(browser, link, "reset-password",
            new() { ["Input.Password"] = "N3w-secret", ["Input.ConfirmPassword"] = "N3w-secret" });
        var (signedIn, _) = await AppFixture.SignInAsync(browser, "forgetful", "N3w-secret");

        Assert.Contains("a link to reset its password has been sent", answer);
        Assert.Contains("a link to reset its password has been sent", unknownAnswer);
        Assert.Contains("Your password has been reset", reset);
        // A successful sign-in answers with the enhanced-navigation redirect header instead of a
        // page.
        Assert.True(signedIn.Headers.Contains("blazor-enhanced-nav-redirect-location"));
    }

    [Fact]
    public async Task A_user_with_two_factor_on_signs_in_with_the_mailed_code()
    {
        await app.CreateUserAsync("twofactor", configure: u => u.TwoFactorEnabled = true);
        var browser = app.Browser();

        var (challenge, _) = await AppFixture.SignInAsync(browser, "twofactor", "Passw0rd!");
        var code = Regex.Match((await app.Smtp.WaitForAsync("twofactor@example.test")).Text, @"code is (\d+)").Groups[1].Value;
        // Posts the code to the challenge URL that the first sign-in redirected to, keeping its
        // query string.
        var (signedIn, _) = await AppFixture.PostFormAsync(browser, challenge.Headers.Location!.PathAndQuery, "login-with-2fa",
            new() { ["Input.TwoFactorCode"] = code });

        Assert.StartsWith("/pages/authentication/loginwith2fa", challenge.Headers.Location.PathAndQuery);
        Assert.Equal("/", signedIn.Headers.Location!.PathAndQuery);
        Assert.Contains("Storage Usage", await browser.GetStringAsync("/"));
    }

    [Fact]
    public async Task Five_wrong_passwords_lead_to_the_lockout_page()
    {
        await app.CreateUserAsync("guesser");
        var browser = app.Browser();

        HttpResponseMessage last = null!;
        // Five failed attempts; only the last response is checked, and it must redirect to the
        // lockout page.
        for (var i = 0; i < 5; i++)
        {
            (last, _) = await AppFixture.SignInAsync(browser, "guesser", "Wrong-1234");
        }

        Assert.Equal("/pages/authentication/lockout", last.Headers.Location!.PathAndQuery);
        Assert.Contains("locked out", await browser.GetStringAsync(last.Headers.Location));
    }
}
