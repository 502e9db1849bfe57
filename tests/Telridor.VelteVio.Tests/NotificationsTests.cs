/*
 * Tests notification delivery for the shared app fixture. Users are created with WhatsApp,
 * Telegram or mail switched on and with notification settings enabled. Events are then triggered:
 * file cataloguing, direct WhatsApp sends, the late-upload check, backup size comparison and
 * per-file actions. Outgoing Telegram and Twilio messages are read back with
 * app.OutsideMessagesAsync by recipient, mail through app.Smtp, and queued WhatsApp rows from the
 * database.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Application.Common.Models;
using Telridor.VelteVio.Domain.Entities;
using Telridor.VelteVio.Domain.Identity;

namespace Telridor.VelteVio.Tests;

[Collection("app")]
public class NotificationsTests(AppFixture app)
{
    /// <summary>
    /// Writes a zero-filled file of the given size under uploads/&lt;user name&gt;/ and registers
    /// it through IFilesService.UpdateFileAsync in a fresh scope. That registration is what the
    /// upload and size-comparison tests expect to trigger notifications. The relative path is
    /// returned in the form the service stores.
    /// </summary>
    private async Task<string> CatalogueAsync(ApplicationUser user, string name, int size)
    {
        var relative = $"uploads/{user.UserName}/{name}";
        Directory.CreateDirectory(Path.Combine(app.FtpFolder, "uploads", user.UserName!));
        await File.WriteAllBytesAsync(Path.Combine(app.FtpFolder, relative), new byte[size]);
        await app.InScopeAsync(sp => sp.GetRequiredService<IFilesService>().UpdateFileAsync(name, relative, user.Id));
        return relative;
    }

    [Fact]
    public async Task A_catalogued_file_brings_the_upload_message_to_whatsapp_telegram_and_mail()
    {
        var user = await app.CreateUserAsync("notified", configure: u =>
        {
            (u.IsUseWhatsApp, u.WhatsAppNumbers) = (true, "+20 100 000 0001, 123");
            (u.IsUseTelegram, u.TelegramNumbers) = (true, "5551");
            (u.IsUseEmails, u.Emails) = (true, "notified@mail.test");
        }, settings: s => s.UploudingFilesNotifications = true);

        await CatalogueAsync(user, "nightly.bak", 100);

        // The query filters on the file name because rows from other tests stay in the shared
        // database.
        var queued = await app.InScopeAsync(sp => sp.GetRequiredService<IApplicationDbContext>().WhatsAppMessages
            .Where(m => m.Message.Contains("nightly.bak")).ToListAsync());
        Assert.Equal(["201000000001"], queued.Select(m => m.Number));
        // Queued rows start as "pending". The Twilio test below restores queue mode (IsUseWsQr
        // "true") as the fixture's setting.
        Assert.Equal("pending", queued[0].Status);
        Assert.Contains("nightly.bak", Assert.Single(await app.OutsideMessagesAsync("5551")).Body);
        Assert.Contains("nightly.bak", (await app.Smtp.WaitForAsync("notified@mail.test")).Text);
    }

    [Fact]
    public async Task A_queued_row_that_fails_to_save_does_not_fail_the_next_number()
    {
        await app.InScopeAsync(async sp =>
        {
            var context = (DbContext)sp.GetRequiredService<IApplicationDbContext>();
            // This SQLite trigger aborts only the insert for ...05, so the first of the two
            // numbers fails to save while the second is still attempted.
            await context.Database.ExecuteSqlRawAsync("CREATE TRIGGER refuse BEFORE INSERT ON WhatsAppMessages WHEN NEW.Number = '201000000005' BEGIN SELECT RAISE(ABORT, 'refused'); END");
            try
            {
                await sp.GetRequiredService<IWhatsAppService>().SendWhatsAppMessageAsync("201000000005, 201000000006", "queued after a failure");
            }
            finally
            {
                // Dropping the trigger in finally keeps later tests in the shared database from
                // being refused, even if the send throws.
                await context.Database.ExecuteSqlRawAsync("DROP TRIGGER refuse");
            }
        });

        var queued = await app.InScopeAsync(sp => sp.GetRequiredService<IApplicationDbContext>().WhatsAppMessages
            .Where(m => m.Message == "queued after a failure").Select(m => m.Number).ToListAsync());
        // Only ...06 exists, showing that the failed save of ...05 did not stop the loop.
        Assert.Equal(["201000000006"], queued);
    }

    [Fact]
    public async Task Without_the_queue_each_number_reaches_twilio()
    {
        // The settings object is mutated in place so the scoped WhatsApp service sees Twilio mode;
        // finally restores queue mode for the other tests that share the fixture.
        var settings = app.Services.GetRequiredService<TwilioSettings>();
        (settings.IsUseWsQr, settings.IsUseTwilio) = ("false", "true");
        try
        {
            await app.InScopeAsync(sp => sp.GetRequiredService<IWhatsAppService>().SendWhatsAppMessageAsync("201000000003, 201000000004", "hello twilio"));
        }
        finally
        {
            (settings.IsUseWsQr, settings.IsUseTwilio) = ("true", "false");
        }

        // Twilio recipients are addressed with the "whatsapp:" prefix, and each number gets
        // exactly one message.
        Assert.Equal("hello twilio", Assert.Single(await app.OutsideMessagesAsync("whatsapp:201000000003")).Body);
        Assert.Equal("hello twilio", Assert.Single(await app.OutsideMessagesAsync("whatsapp:201000000004")).Body);
    }

    [Fact]
    public async Task Late_upload_alerts_only_a_user_whose_deadline_has_passed_and_one_failing_user_stops_no_other()
    {
        // Each tuple gives name, Telegram chat, minutes since the last run, and alert threshold in
        // hours. "late" ran 120 minutes ago against a 1-hour threshold, so it is due; "ontime" ran
        // 10 minutes ago against 1 hour, so it is not. For "farlate", 100,000,000 hours is over
        // 11,000 years, beyond what a DateTime can reach from now, and no outcome is asserted for
        // its chat.
        foreach (var (name, chat, ranAgo, hours) in new[] { ("farlate", "6660", 120, 100_000_000), ("late", "6661", 120, 1), ("ontime", "6662", 10, 1) })
        {
            var user = await app.CreateUserAsync(name, configure: u => (u.IsUseTelegram, u.TelegramNumbers) = (true, chat),
                settings: s => (s.LateUploadNotifications, s.SendAlertAfterTimePeriodHour) = (true, hours));
            await app.InScopeAsync(sp =>
            {
                var context = sp.GetRequiredService<IApplicationDbContext>();
                context.TaskTriggers.Add(new TaskTrigger { UserId = user.Id, TaskName = name, LastRunTime = DateTime.Now.AddMinutes(-ranAgo) });
                return context.SaveChangesAsync();
            });
        }

        // One call checks every user, and "late" must still be alerted whatever happens with
        // "farlate".
        await app.InScopeAsync(sp => sp.GetRequiredService<INotificationServices>().LateUploadNotificationsAsync());

        Assert.Single(await app.OutsideMessagesAsync("6661"));
        Assert.Empty(await app.OutsideMessagesAsync("6662"));
    }

    [Theory]
    [InlineData("shrinking", "7771", 1000, 500, 1)]
    [InlineData("growing", "7772", 500, 1000, 0)]
    public async Task A_smaller_newest_backup_brings_the_size_warning(string name, string chat, int first, int second, int warnings)
    {
        var user = await app.CreateUserAsync(name, configure: u => (u.IsUseTelegram, u.TelegramNumbers) = (true, chat),
            settings: s => s.FilesComparationsNotifications = true);

        await CatalogueAsync(user, "one.bak", first);
        await CatalogueAsync(user, "two.bak", second);

        Assert.Equal(warnings, (await app.OutsideMessagesAsync(chat)).Count(m => m.Body.Contains("two.bak")));
    }

    [Fact]
    public async Task Download_delete_encrypt_and_decrypt_notify_the_signed_in_user()
    {
        var user = await app.CreateUserAsync("fileuser", configure: u => (u.IsUseTelegram, u.TelegramNumbers) = (true, "8881"),
            settings: s => s.DownloadingFilesNotifications = s.DeleteFilesNotifications = s.EncryptFilesNotifications = s.DecryptFilesNotifications = true);
        var relative = await CatalogueAsync(user, "file.bak", 10);
        var path = Path.Combine(app.FtpFolder, relative);

        await app.InScopeAsync(async sp =>
        {
            // The Name claim "fileuser" sets the signed-in user that these four notification calls
            // look up in the request context.
            sp.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext
            {
                User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, "fileuser")], "test"))
            };
            var notifications = sp.GetRequiredService<INotificationServices>();
            await notifications.DownloadingFilesNotificationsAsync(path);
            // The delete call is given the relative path, while the other three get the full path
            // on disk.
            await notifications.DeleteFilesNotificationsAsync(relative);
            await notifications.EncryptFilesNotificationsAsync(path);
            await notifications.DecryptFilesNotificationsAsync(path);
        });

        // Four messages to chat 8881, one per action.
        Assert.Equal(4, (await app.OutsideMessagesAsync("8881")).Length);
    }
}
