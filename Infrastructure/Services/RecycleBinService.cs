/*
 * Moves a user's file into a per-user recycle bin folder and deletes old files from those folders,
 * following each user's RecycleBinSettings. Both methods build the same path,
 * FTPStorageDirectory/RecycleBin/<user dir>/RecycleBin. The user dir is UserDirectory with spaces
 * removed or, when UserDirectory is null, UserName. A missing user or missing settings only logs a
 * warning and ends the work for that user.
 */
using System;
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Application.Common.Interfaces.Identity;
using Telridor.VelteVio.Infrastructure.Constants;
using Microsoft.Extensions.Logging;


namespace Telridor.VelteVio.Infrastructure.Services;

public class RecycleBinService : IRecycleBinService
{
    private readonly ILogger<RecycleBinService> _logger;
    private readonly IIdentityService _identityService;

    public RecycleBinService(ILogger<RecycleBinService> logger, IIdentityService identityService)
    {
        _logger = logger;
        _identityService = identityService;
    }
    /// <summary>
    /// Any exception inside, including a failed move, is caught and logged, so callers never see
    /// it. A disabled bin returns without logging and leaves the file where it is.
    /// </summary>
    public async Task AddFileRecycleBinAsync(string filePath,string UserId)
    {
        try
        {
            var user = await _identityService.GetApplicationUserDtoById(UserId);
            if (user == null)
            {
                _logger.LogWarning($"{nameof(RecycleBinService)}:No user data");
                return;
            }
            var settings = user.RecycleBinSettings;
            if (settings == null)
            {
                _logger.LogWarning($"{nameof(RecycleBinService)}:The current user {user.UserName} has no file RecycleBin settings.");
                return;
            }
            if (!settings.EnableRecycleBin)
            {
                return;
            }
            // For example, UserDirectory "Team A" becomes "TeamA".
            var UserDirectory = user.UserDirectory == null ? user.UserName : user.UserDirectory.Replace(" ", "");
            var RecycleBinDirectory = Path.Combine(GlobalVariable.FTPStorageDirectory, "RecycleBin", UserDirectory, "RecycleBin");
         
            // The bin folder is created on first use, after a warning is logged.
            if (!Directory.Exists(RecycleBinDirectory))
            {
                _logger.LogWarning("Recycle bin path does not exist: {RecycleBinPath}", RecycleBinDirectory);
                Directory.CreateDirectory(RecycleBinDirectory);
            }
            var file = new FileInfo(filePath);
            if (!file.Exists)
            {
                _logger.LogWarning("The file not exist: {RecycleBinPath}", filePath);
                return;
            }
            var destinationPath = Path.Combine(RecycleBinDirectory, file.Name);
            // The file keeps its name, and overwrite: true replaces any earlier file of the same
            // name already in the bin.
            File.Move(filePath, destinationPath, overwrite : true);
            _logger.LogInformation("Moved file: {FileName} to Recycle Bin", file.Name);
        }
        catch (Exception ex)
        {
           _logger.LogError(ex, $"Failed to Moved file: {filePath} to Recycle Bin. Subject: {ex.Message}. An exception occurred.");
        }

    }
    /// <summary>
    /// Unlike the add method, this method catches no exceptions, so an I/O failure stops the
    /// remaining users and reaches the caller.
    /// </summary>
    public async Task CleanRecycleBinAsync()
    {
        var users = await _identityService.GetUsersSettings();
        if (users == null)
        {
            _logger.LogWarning($"{nameof(RecycleBinService)}:No user data");
            return;
        }
        foreach (var user in users)
        {
            var settings = user.RecycleBinSettings;
            if (settings == null)
            {
               _logger.LogWarning($"{nameof(RecycleBinService)}:The current user {user.UserName} has no file RecycleBin settings.");
                continue;
            }
            // Only users with both EnableRecycleBin and AutoClean set go on to be cleaned.
            if (settings is not null && (!settings.EnableRecycleBin || !settings.AutoClean))
            {
                continue;
            }
            var UserDirectory = user.UserDirectory == null ? user.UserName : user.UserDirectory.Replace(" ", "");
            var RecycleBinDirectory = Path.Combine(GlobalVariable.FTPStorageDirectory, "RecycleBin", UserDirectory, "RecycleBin");

            if (!Directory.Exists(RecycleBinDirectory))
            {
                _logger.LogWarning("Recycle bin path does not exist: {RecycleBinPath}", RecycleBinDirectory);
                // Cleaning never creates the folder, so a user without one is skipped.
                continue;
            }

            foreach (var file in Directory.GetFiles(RecycleBinDirectory))
            {
                var fileInfo = new FileInfo(file);
                // The cutoff is local time minus CleanOlderThanDays. With 30 days, a file last
                // written 31 days ago is deleted and one written 29 days ago is kept. GetFiles
                // lists only top-level files, so subfolders are not touched.
                if (fileInfo.LastWriteTime < DateTime.Now.AddDays(-settings.CleanOlderThanDays))
                {
                    _logger.LogInformation("Deleting old file: {FileName}", fileInfo.Name);
                    fileInfo.Delete();
                }
            }
        }

    }
}
