/*
 * Tests the storage jobs against real files under the fixture's FTP folder. It covers the hosted
 * job runner's date-based organizing and cataloguing, the flat organizer's folder naming,
 * recycle-bin aging, and the optimizer keeping one backup per day. Each user's behaviour comes
 * from settings objects set when the user is created.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Domain.Entities;
using Telridor.VelteVio.Server.UI.Storage.Jobs;

namespace Telridor.VelteVio.Tests;

[Collection("app")]
public class StorageJobsTests(AppFixture app)
{
    /// <summary>
    /// Writes a zero-filled file into uploads/&lt;user name&gt;/ and returns its full path, without
    /// cataloguing it.
    /// </summary>
    private async Task<string> DropFileAsync(string userName, string name, int size = 100)
    {
        var folder = Path.Combine(app.FtpFolder, "uploads", userName);
        Directory.CreateDirectory(folder);
        await File.WriteAllBytesAsync(Path.Combine(folder, name), new byte[size]);
        return Path.Combine(folder, name);
    }

    [Fact]
    public async Task The_job_runner_organizes_files_by_date_and_catalogues_them_and_leaves_switched_off_users_alone()
    {
        var user = await app.CreateUserAsync("sorter", configure: u => u.OrganizationSettings = new() { EnableAutoOrganization = true });
        await app.CreateUserAsync("unsorted", configure: u => u.OrganizationSettings = new() { EnableAutoOrganization = false });
        var created = File.GetCreationTime(await DropFileAsync("sorter", "db.bak"));
        var untouched = await DropFileAsync("unsorted", "db.bak");

        // Runs the registered StorageJobRunner once directly instead of waiting for its schedule,
        // picking it out of all hosted services.
        await app.Services.GetServices<IHostedService>().OfType<StorageJobRunner>().Single().RunOnceAsync();

        // Expected layout: yyyy/MM/Week-N/yyyy-MM-dd, based on the file's creation time. N = (day
        // - 1) / 7 + 1, so days 1 to 7 give Week-1 and day 15 gives 14 / 7 + 1 = 3.
        var url = string.Join('/', "uploads", "sorter", created.ToString("yyyy/MM", CultureInfo.InvariantCulture),
            $"Week-{(created.Day - 1) / 7 + 1}", created.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "db.bak");
        Assert.True(File.Exists(Path.Combine(app.FtpFolder, url)));
        Assert.True(File.Exists(untouched));
        // SingleAsync also asserts that the run catalogued exactly one document for this user.
        var document = await app.InScopeAsync(sp => sp.GetRequiredService<IApplicationDbContext>().Documents.SingleAsync(d => d.CreatedBy == user.Id));
        Assert.Equal((url, "db.bak"), (document.URL, document.Title));
    }

    [Fact]
    public async Task The_flat_organize_moves_a_file_into_its_month_folder_and_the_first_of_two_keywords_chooses()
    {
        // "Daily, Monthly" is expected to produce a yyyy-MM-dd folder, so the first keyword wins;
        // "Monthly" alone gives yyyy-MM.
        await app.CreateUserAsync("twokeys", configure: u => u.OrganizationSettings = new() { EnableAutoOrganization = true, OrganizationType = "Daily, Monthly" });
        await app.CreateUserAsync("monthly", configure: u => u.OrganizationSettings = new() { EnableAutoOrganization = true, OrganizationType = "Monthly" });
        var twoKeysCreated = File.GetCreationTime(await DropFileAsync("twokeys", "b.zip"));
        var created = File.GetCreationTime(await DropFileAsync("monthly", "a.zip"));

        await app.InScopeAsync(sp => sp.GetRequiredService<IFileOrganizerService>().OrganizeFilesAsync());

        Assert.True(File.Exists(Path.Combine(app.FtpFolder, "uploads", "twokeys", twoKeysCreated.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "b.zip")));
        Assert.True(File.Exists(Path.Combine(app.FtpFolder, "uploads", "monthly", created.ToString("yyyy-MM", CultureInfo.InvariantCulture), "a.zip")));
    }

    [Fact]
    public async Task A_file_moved_to_the_recycle_bin_is_cleaned_once_older_than_the_setting()
    {
        var user = await app.CreateUserAsync("recycler", configure: u => u.RecycleBinSettings = new() { EnableRecycleBin = true, AutoClean = true, CleanOlderThanDays = 5 });
        var old = await DropFileAsync("recycler", "old.bak");
        var fresh = await DropFileAsync("recycler", "fresh.bak");
        // The bin lives at RecycleBin/<user name>/RecycleBin under the FTP folder, not under
        // uploads.
        var bin = Path.Combine(app.FtpFolder, "RecycleBin", "recycler", "RecycleBin");

        await app.InScopeAsync(async sp =>
        {
            var recycleBin = sp.GetRequiredService<IRecycleBinService>();
            await recycleBin.AddFileRecycleBinAsync(old, user.Id);
            await recycleBin.AddFileRecycleBinAsync(fresh, user.Id);
            // Backdates the moved copy by 6 days, past CleanOlderThanDays = 5; fresh.bak keeps the
            // current time, so only old.bak is cleaned.
            File.SetLastWriteTime(Path.Combine(bin, "old.bak"), DateTime.Now.AddDays(-6));
            await recycleBin.CleanRecycleBinAsync();
        });

        Assert.False(File.Exists(old));
        Assert.Equal(["fresh.bak"], Directory.GetFiles(bin).Select(Path.GetFileName));
    }

    [Fact]
    public async Task The_optimizer_keeps_the_newest_backup_of_a_day()
    {
        await app.CreateUserAsync("optimizer", configure: u => u.StorageOptimizationSettings = new() { EnableOptimization = true, KeepDailyBackup = true });
        await DropFileAsync("optimizer", "first.bak");
        // The pause makes second.bak strictly newer, so it is the one the optimizer keeps.
        await Task.Delay(50);
        await DropFileAsync("optimizer", "second.bak");

        await app.InScopeAsync(sp => sp.GetRequiredService<IStorageOptimizerService>().OptimizeStorageAsync());

        Assert.Equal(["second.bak"], Directory.GetFiles(Path.Combine(app.FtpFolder, "uploads", "optimizer")).Select(Path.GetFileName));
    }
}
