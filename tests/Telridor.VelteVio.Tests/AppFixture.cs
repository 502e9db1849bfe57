/*
 * Starts the program in-process through WebApplicationFactory, with its database file, web root
 * and FTP folder all under one temporary Root directory. The Telegram, Twilio and DropBox API URLs
 * point at an OutsideServersApp on a loopback port, and mail goes to an in-process SmtpListener.
 * Every class in the "app" collection shares one fixture, so users, messages and mails written by
 * one test stay visible to the others. Helpers sign in through the real login form, create users
 * with a plan and settings, run work inside DI scopes, and read back outgoing messages.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Bunit;
using MudBlazor.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Telridor.VelteVio.Domain.Common.Enums;
using Telridor.VelteVio.Domain.Entities;
using Telridor.VelteVio.Domain.Identity;
using Telridor.VelteVio.Infrastructure.Persistence;
using Telridor.VelteVio.Stubs.OutsideServers;

namespace Telridor.VelteVio.Tests;

/// <summary>
/// xUnit creates one AppFixture for all classes marked [Collection("app")] and disposes it after
/// they finish. Tests in one collection do not run in parallel.
/// </summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture>;

/// <summary>
/// The program, started in-process on a temporary database and FTP folder, with the outside-server
/// stand-in and an SMTP listener on loopback.
/// </summary>
public sealed class AppFixture : WebApplicationFactory<Program>
{
    public const string AdminPassword = "Admin@123456";
    public string Root { get; } = Directory.CreateTempSubdirectory("veltevio-").FullName;
    public string FtpFolder => Path.Combine(Root, "ftp");
    public SmtpListener Smtp { get; } = new();
    public WebApplication OutsideServers { get; }
    public string OutsideServersUrl { get; }

    public AppFixture()
    {
        // Port 0 makes the OS pick a free port. The 60-second token lifetime is what DropBoxTests
        // relies on to trigger a refresh.
        OutsideServers = OutsideServersApp.Build(["--urls", "http://127.0.0.1:0", "--DropBox:AccessTokenLifetimeSeconds", "60"]);
        // The constructor cannot await, so it blocks here. The servers must be running before
        // ConfigureWebHost reads OutsideServersUrl, which happens later, when Services or a client
        // is first used.
        OutsideServers.StartAsync().GetAwaiter().GetResult();
        // Urls holds the bound address with the real port only after StartAsync.
        OutsideServersUrl = OutsideServers.Urls.First();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseWebRoot(Directory.CreateDirectory(Path.Combine(Root, "wwwroot")).FullName);
        builder.UseSetting("ConnectionStrings:DefaultConnection", $"Data Source={Path.Combine(Root, "test.db")}");
        builder.UseSetting("FTPStorageDirectory", FtpFolder);
        builder.UseSetting("AdministratorPassword", AdminPassword);
        // A value of 0 turns StorageJobRunner off, so the jobs run only when a test calls
        // RunOnceAsync.
        builder.UseSetting("StorageJobs:IntervalMinutes", "0");
        // The port is already known here because SmtpListener starts listening in its constructor.
        builder.UseSetting("Smtp:Port", Smtp.Port.ToString());
        builder.UseSetting("Telegram:ApiUrl", OutsideServersUrl);
        builder.UseSetting("TwilioSettings:ApiUrl", OutsideServersUrl);
        builder.UseSetting("DropBox:ApiUrl", OutsideServersUrl);
    }

    /// <summary>
    /// With redirects off, tests can assert on 302 responses and their Location header. The client
    /// still keeps cookies, so a sign-in lasts across requests made on it.
    /// </summary>
    public HttpClient Browser() => CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    /// <summary>
    /// Gets the page's form, then posts it with its antiforgery token and handler name.
    /// </summary>
    public static async Task<(HttpResponseMessage Response, string Body)> PostFormAsync(HttpClient client, string url, string handler, Dictionary<string, string> fields)
    {
        // This GET also stores the antiforgery cookie in the client, and the posted token must
        // pair with that cookie.
        var page = await client.GetStringAsync(url);
        // This writes into the caller's dictionary.
        fields["_handler"] = handler;
        fields["__RequestVerificationToken"] = Regex.Match(page, "name=\"__RequestVerificationToken\" value=\"([^\"]+)\"").Groups[1].Value;
        var response = await client.PostAsync(url, new FormUrlEncodedContent(fields));
        return (response, await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// The query is appended to the login path as given, so it must begin with '?'.
    /// </summary>
    public static Task<(HttpResponseMessage Response, string Body)> SignInAsync(HttpClient client, string userName, string password, string query = "") =>
        PostFormAsync(client, "/pages/authentication/login" + query, "login",
            new() { ["Input.UserName"] = userName, ["Input.Password"] = password, ["Input.RememberMe"] = "false" });

    /// <summary>
    /// A bUnit context with MudBlazor and, behind it, the program's own registrations of the scope.
    /// </summary>
    public static BunitContext NewUi(IServiceProvider scoped)
    {
        var ui = new BunitContext();
        // Loose mode makes JS calls that have no setup return defaults instead of throwing.
        ui.JSInterop.Mode = JSRuntimeMode.Loose;
        ui.Services.AddMudServices();
        // Services that bUnit lacks are resolved from the given scope, so the caller must keep
        // that scope alive while the context is in use.
        ui.Services.AddFallbackServiceProvider(scoped);
        return ui;
    }

    public async Task InScopeAsync(Func<IServiceProvider, Task> work)
    {
        // The scope is disposed once work completes, so scoped services such as the DbContext must
        // not be kept past the callback.
        using var scope = Services.CreateScope();
        await work(scope.ServiceProvider);
    }

    public async Task<T> InScopeAsync<T>(Func<IServiceProvider, Task<T>> work)
    {
        using var scope = Services.CreateScope();
        return await work(scope.ServiceProvider);
    }

    /// <summary>
    /// A user of the seeded tenant, linked to the plan when one is given, daysAgo days back.
    /// </summary>
    public Task<ApplicationUser> CreateUserAsync(string userName, SubscriptionType? plan = SubscriptionType.Monthly, int daysAgo = 0,
        bool active = true, string? password = "Passw0rd!", Action<ApplicationUser>? configure = null,
        Action<UserSettings>? settings = null) => InScopeAsync(async sp =>
    {
        // First() needs seeding to have created at least one tenant, and otherwise throws.
        var context = sp.GetRequiredService<ApplicationDbContext>();
        var user = new ApplicationUser
        {
            UserName = userName, Email = $"{userName}@example.test", IsActive = active, EmailConfirmed = true,
            TenantId = context.Tenants.First().Id
        };
        configure?.Invoke(user);
        var userManager = sp.GetRequiredService<UserManager<ApplicationUser>>();
        // A null password creates the user with no password.
        var result = password == null ? await userManager.CreateAsync(user) : await userManager.CreateAsync(user, password);
        // Identity error descriptions, such as a password-policy failure, become the assertion
        // message.
        Assert.True(result.Succeeded, string.Join(" ", result.Errors.Select(e => e.Description)));
        if (plan != null)
        {
            // Single throws unless exactly one subscription has that type. With daysAgo 30,
            // LinkedDate is the local time 30 days ago.
            context.LinkSubscriptions.Add(new LinkSubscription
            {
                UserId = user.Id, SubscriptionId = context.Subscriptions.Single(s => s.Type == plan).Id,
                LinkedDate = DateTime.Now.AddDays(-daysAgo)
            });
        }
        // TaskName defaults to the user name, and the settings callback can override it before
        // saving.
        var userSettings = new UserSettings { UserId = user.Id, TaskName = userName };
        settings?.Invoke(userSettings);
        context.UserSettings.Add(userSettings);
        // UserManager has already stored the user, so this save stores only the link and the
        // settings.
        await context.SaveChangesAsync();
        return user;
    });

    /// <summary>
    /// Returns every message ever sent to that recipient, including messages from earlier tests, so
    /// each test should use a recipient of its own.
    /// </summary>
    public async Task<RecordedMessage[]> OutsideMessagesAsync(string to) =>
        (await new HttpClient().GetFromJsonAsync<RecordedMessage[]>($"{OutsideServersUrl}/messages"))!.Where(m => m.To == to).ToArray();

    public override async ValueTask DisposeAsync()
    {
        // The host is disposed before the outside servers and the SMTP listener, and the folder is
        // deleted last.
        await base.DisposeAsync();
        await OutsideServers.DisposeAsync();
        Smtp.Dispose();
        Directory.Delete(Root, recursive: true);
    }
}

/// <summary>
/// A minimal SMTP server that keeps each message's recipient and decoded text.
/// </summary>
public sealed class SmtpListener : IDisposable
{
    /// <summary>
    /// Port 0 lets the OS choose, and Port reads the chosen port from LocalEndpoint after Start.
    /// </summary>
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    public ConcurrentQueue<(string To, string Text)> Messages { get; } = new();
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public SmtpListener()
    {
        _listener.Start();
        // Runs as a background loop that is not awaited.
        _ = AcceptAsync();
    }

    private async Task AcceptAsync()
    {
        while (true)
        {
            TcpClient client;
            // Stop makes the pending accept throw, and that exception ends this loop.
            try { client = await _listener.AcceptTcpClientAsync(); } catch { return; }
            // Each connection is handled concurrently, without being awaited.
            _ = HandleAsync(client);
        }
    }

    private async Task HandleAsync(TcpClient client)
    {
        using var _ = client;
        var stream = client.GetStream();
        var reader = new StreamReader(stream);
        var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
        await writer.WriteLineAsync("220 localhost");
        // Holds the last RCPT TO of the session, so with several recipients only the last one is
        // recorded. It is not reset after DATA.
        var to = "";
        while (await reader.ReadLineAsync() is { } line)
        {
            var command = line.ToUpperInvariant();
            if (command.StartsWith("RCPT TO:")) to = line[8..].Trim(' ', '<', '>');
            if (command == "QUIT") { await writer.WriteLineAsync("221 bye"); return; }
            // EHLO, MAIL FROM, RCPT TO and any other command get a bare 250, so the client is
            // offered no extensions.
            if (command != "DATA") { await writer.WriteLineAsync("250 OK"); continue; }
            await writer.WriteLineAsync("354 go on");
            var data = new StringBuilder();
            // A lone "." ends the data. A line that starts with ".." loses one dot, which undoes
            // SMTP dot-stuffing.
            while (await reader.ReadLineAsync() is { } dataLine && dataLine != ".")
            {
                data.Append(dataLine.StartsWith("..") ? dataLine[1..] : dataLine).Append("\r\n");
            }
            Messages.Enqueue((to, Decode(data.ToString())));
            await writer.WriteLineAsync("250 OK");
        }
    }

    private static string Decode(string data)
    {
        // Headers and body are split at the first blank line.
        var split = data.IndexOf("\r\n\r\n", StringComparison.Ordinal);
        var headers = data[..split];
        var body = data[(split + 4)..];
        // The match looks for the word anywhere in the header block, not only in one named header.
        if (headers.Contains("base64", StringComparison.OrdinalIgnoreCase))
        {
            // Line breaks are removed first, because base64 bodies are wrapped across lines.
            return Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(body.Split('\r', '\n'))));
        }
        if (!headers.Contains("quoted-printable", StringComparison.OrdinalIgnoreCase))
        {
            return body;
        }
        var bytes = new List<byte>();
        // Soft line breaks ("=" at the end of a line) are joined first. Then "=C3=A9" becomes the
        // bytes C3 A9, which decode as UTF-8 to "é".
        body = body.Replace("=\r\n", "");
        for (var i = 0; i < body.Length; i++)
        {
            if (body[i] == '=' && i + 2 < body.Length) { bytes.Add(Convert.ToByte(body.Substring(i + 1, 2), 16)); i += 2; }
            else bytes.Add((byte)body[i]);
        }
        return Encoding.UTF8.GetString(bytes.ToArray());
    }

    /// <summary>
    /// Polls every 100 ms up to 100 times, about 10 seconds, then throws. A default tuple has a
    /// null To, which means no match yet.
    /// </summary>
    public async Task<(string To, string Text)> WaitForAsync(string to)
    {
        for (var i = 0; i < 100; i++)
        {
            var found = Messages.FirstOrDefault(m => m.To == to);
            if (found.To != null) return found;
            await Task.Delay(100);
        }
        throw new TimeoutException($"No mail reached {to}.");
    }

    public void Dispose() => _listener.Stop();
}
