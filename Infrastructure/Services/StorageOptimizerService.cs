/*
 * Thins the backups in each user's uploads folder, FTPStorageDirectory/uploads/<user dir>, keeping
 * only the newest file per time bucket. A user is processed only if they have
 * StorageOptimizationSettings with EnableOptimization set. The folder's files are then listed
 * once, sorted by creation time, and passed to RetainLatestBackup for each enabled period in turn:
 * daily, weekly, monthly and yearly. Users without settings, with optimization disabled, or
 * without the folder are skipped.
 */
using System;
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Application.Common.Interfaces.Identity;
using Telridor.VelteVio.Infrastructure.Constants;
using Microsoft.Extensions.Logging;


namespace Telridor.VelteVio.Infrastructure.Services;

public class StorageOptimizerService : IStorageOptimizerService
{
    private readonly ILogger<StorageOptimizerService> _logger;
    private readonly IIdentityService _identityService;

    public StorageOptimizerService(ILogger<StorageOptimizerService> logger, IIdentityService identityService)
    {
        _logger = logger;
        _identityService = identityService;
    }

    public async Task OptimizeStorageAsync()
    {

        var users = await _identityService.GetUsersSettings();
        if (users == null)
        {
            _logger.LogWarning($"{nameof(OptimizeStorageAsync)}:No user data");
            return;
        }
        foreach (var user in users)
        {
            // Same rule as the recycle bin: spaces are removed, and UserName is used when
            // UserDirectory is null.
            var UserDirectory = user.UserDirectory == null ? user.UserName : user.UserDirectory.Replace(" ", "");
            var TargetDirectory = Path.Combine(GlobalVariable.FTPStorageDirectory, "uploads", UserDirectory);
            var options = user.StorageOptimizationSettings;
            if (options == null)
            {
                _logger.LogWarning($"{nameof(OptimizeStorageAsync)}:The current user {user.UserName} has no file Optimize Storage settings.");
                continue;
            }
            if (!options.EnableOptimization)
            {
                continue;
            }
            if (!Directory.Exists(TargetDirectory))
            {
                _logger.LogWarning("Target directory does not exist: {TargetDirectory}", TargetDirectory);
                continue;
            }
            // The list is built once, and every later pass for this user reuses the same FileInfo
            // objects.
            var files = Directory.GetFiles(TargetDirectory).Select(f => new FileInfo(f))
                                 .OrderBy(f => f.CreationTime)
                                 .ToList();

          
            if (options.KeepDailyBackup)
            {
                 await RetainLatestBackup(files, TimeSpan.FromDays(1));
            }
            if (options.KeepWeeklyBackup)
            {
                 await RetainLatestBackup(files, TimeSpan.FromDays(7));
            }
            if (options.KeepMonthlyBackup)
            {
                 await RetainLatestBackup(files, TimeSpan.FromDays(30));
            }
            if (options.KeepYearlyBackup)
            {
                 await RetainLatestBackup(files, TimeSpan.FromDays(365));
            }

        }

    }
    private async Task RetainLatestBackup(List<FileInfo> files, TimeSpan period)
    {
        // Integer division puts each file into a fixed-length bucket counted from DateTime tick
        // zero, not into calendar days, weeks, months or years. The 30 and 365 day buckets
        // therefore do not line up with months or years. With a one-day period, files created at
        // 09:00 and 17:00 on the same day share a bucket.
        var groupedFiles = files.GroupBy(f => f.CreationTime.Ticks / period.Ticks).ToList();
        foreach (var group in groupedFiles)
        {
            // Every file in the bucket except the newest.
            var filesToDelete = group.OrderByDescending(f => f.CreationTime).Skip(1).ToList();

            // In the one-day example, the 09:00 file is deleted and the 17:00 file is kept.
            foreach (var file in filesToDelete)
            {
                file.Delete();
                _logger.LogInformation("Deleting file: {FileName}", file.Name);
            }
        }

        // No asynchronous work happens here, so the method just returns a completed task.
        await Task.CompletedTask;
    }
}
