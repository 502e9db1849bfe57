/*
 * Sorts each user's uploaded files into date-named subfolders under the FTP storage "uploads"
 * folder, using each file's creation time. Both public methods load all users' settings from the
 * identity service, work out the user's folder and skip any user with no settings,
 * auto-organization switched off or no folder on disk. OrganizeFilesAsync moves only top-level
 * files into one folder picked by the OrganizationType keyword, through MoveFileToFolder.
 * OrganizeFilesEnhancedAsync walks every subfolder, builds a year/month/week/day path, moves the
 * file there and sends its storage-relative path to the files service.
 */
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Application.Common.Interfaces.Identity;
using Telridor.VelteVio.Domain.Entities;
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Telridor.VelteVio.Infrastructure.Services
{
    /// <summary>
    /// Keeps no state between runs, so each call rescans the disk and works only from what it finds
    /// there.
    /// </summary>
    public class FileOrganizerService : IFileOrganizerService
    {
        private readonly ILogger<FileOrganizerService> _logger;
        private readonly IIdentityService _identityService;
        /// <summary>
        /// Only OrganizeFilesEnhancedAsync uses this, to record where each file ends up.
        /// </summary>
        private readonly IFilesService _filesService;

        public FileOrganizerService(ILogger<FileOrganizerService> logger, IIdentityService identityService, IFilesService filesService)
        {
            _logger = logger;
            _identityService = identityService;
            _filesService = filesService;
        }

        public async Task OrganizeFilesAsync()
        {
            var usersSettings = await _identityService.GetUsersSettings();
            // A null result stops the whole run. An empty collection just skips the loop.
            if (usersSettings == null)
            {
                _logger.LogWarning("FileOrganizerService:No user data");
                return;
            }

            foreach (var applicationUserDto in usersSettings)
            {
                // A null UserDirectory falls back to UserName, which keeps its spaces. Otherwise
                // the spaces are stripped, so "My Files" becomes the folder "MyFiles".
                var directoryName = applicationUserDto.UserDirectory == null? applicationUserDto.UserName: applicationUserDto.UserDirectory.Replace(" ", "");
                var basePath = Path.Combine(Constants.GlobalVariable.FTPStorageDirectory, "uploads", directoryName);
                OrganizationSettings? settings = applicationUserDto.OrganizationSettings;
                if (settings == null)
                {
                    _logger.LogWarning("FileOrganizerService:The current user " + applicationUserDto.UserName + " has no file organization settings.");
                    continue;
                }
                if (!settings.EnableAutoOrganization)
                {
                    continue;
                }
                if (!Directory.Exists(basePath))
                {
                    _logger.LogWarning("Target directory does not exist: {TargetDirectory}",basePath);
                    continue;
                }
                // Without a search option only the files directly in basePath are listed, so files
                // already moved into subfolders are not touched again.
                var files = Directory.GetFiles(basePath);
                // The culture and calendar are built once per user and reused for every file of
                // that user.
                CultureInfo gregorianCulture = GetGregorianCultureInfo();
                GregorianCalendar calendar = new GregorianCalendar();
                foreach (var file in files)
                {
                    var creationDate = File.GetCreationTime(file);
                    // If OrganizationType contains none of the four keywords, subfolder stays
                    // empty and the file is left where it is.
                    string subfolder = string.Empty;

                    // OrganizationType is matched by case-insensitive substring, and the first
                    // keyword found, in the order below, chooses the one folder.
                    if (settings.OrganizationType.Contains("Daily", StringComparison.OrdinalIgnoreCase))
                    {
                        subfolder = creationDate.ToString("yyyy-MM-dd",gregorianCulture);
                        await MoveFileToFolder(file, basePath, subfolder);
                    }

                    else if (settings.OrganizationType.Contains("Weekly", StringComparison.OrdinalIgnoreCase))
                    {
                        // With CalendarWeekRule.FirstDay, week 1 is the partial week holding the
                        // first day of the year, and each new week starts on Monday. The folder
                        // name has no year, so files with the same week number from different
                        // years share a folder such as "Week-3".
                        var week = calendar.GetWeekOfYear(creationDate, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
                        subfolder = $"Week-{week}";
                        await MoveFileToFolder(file, basePath, subfolder);
                    }

                    else if (settings.OrganizationType.Contains("Monthly", StringComparison.OrdinalIgnoreCase))
                    {
                        subfolder = creationDate.ToString("yyyy-MM", gregorianCulture);
                        await MoveFileToFolder(file, basePath, subfolder);
                    }

                    else if (settings.OrganizationType.Contains("Yearly", StringComparison.OrdinalIgnoreCase))
                    {
                        // The folder name is the bare year number, with no culture-specific
                        // formatting beyond plain digits.
                        subfolder = creationDate.Year.ToString();
                        await MoveFileToFolder(file, basePath, subfolder);
                    }
                }


            }
        }


        public async Task OrganizeFilesEnhancedAsync()
        {
            var usersSettings = await _identityService.GetUsersSettings();

            if (usersSettings == null)
            {
                _logger.LogWarning("FileOrganizerService:No user data");
                return;
            }

            foreach (var applicationUserDto in usersSettings)
            {
                var directoryName = applicationUserDto.UserDirectory == null ? applicationUserDto.UserName : applicationUserDto.UserDirectory.Replace(" ", "");
                var basePath = Path.Combine(Constants.GlobalVariable.FTPStorageDirectory, "uploads", directoryName);
                OrganizationSettings? settings = applicationUserDto.OrganizationSettings;
                if (settings == null)
                {
                    _logger.LogWarning("FileOrganizerService:The current user " + applicationUserDto.UserName + " has no file organization settings.");
                    continue;
                }
                if (!settings.EnableAutoOrganization)
                {
                    continue;
                }
                if (!Directory.Exists(basePath))
                {
                    _logger.LogWarning("Target directory does not exist: {TargetDirectory}",basePath);
                    continue;
                }

                // Recursively get all files in the target directory and its subdirectories
                // The search covers all subdirectories, so files sorted on earlier runs are
                // visited again on every run.
                string[] files = Directory.GetFiles(basePath, "*.*", SearchOption.AllDirectories);
                CultureInfo gregorianCulture = GetGregorianCultureInfo();
                foreach (var filePath in files)
                {
                    FileInfo fileInfo = new FileInfo(filePath);

                    // Builds basePath/yyyy/MM/Week-n/yyyy-MM-dd. For a file created on day 15 of
                    // month 03, GetWeekNumberInMonth gives ((15-1)/7)+1 = 3, so the file goes
                    // under "03/Week-3/" followed by the full date folder.
                    var newFolderName = Path.Combine(basePath,
                                                fileInfo.CreationTime.ToString("yyyy", gregorianCulture),
                                                fileInfo.CreationTime.ToString("MM", gregorianCulture),
                                                $"Week-{GetWeekNumberInMonth(fileInfo.CreationTime)}",
                                                fileInfo.CreationTime.ToString("yyyy-MM-dd",gregorianCulture));

                    var newFilePath = Path.Combine(newFolderName, fileInfo.Name);
                    // This is a plain string comparison of the full folder paths. A file already
                    // in its target folder is not moved, but its record is still refreshed, so
                    // each run also brings the files service up to date.
                    if (fileInfo.DirectoryName == newFolderName)
                    {
                        var relativePath = Path.Combine(GetRelativePath(newFolderName), fileInfo.Name);
                        await _filesService.UpdateFileAsync(fileInfo.Name, relativePath, applicationUserDto.Id);
                        _logger.LogDebug("File already organized: {FileName}",fileInfo.Name);
                        continue;
                    }

                    // Creates any missing levels of the year/month/week/day chain and does nothing
                    // if the folder already exists.
                    Directory.CreateDirectory(newFolderName);

                    // On a name clash the source file stays where it is. The record is still
                    // pointed at the file of that name already in the target folder.
                    if (File.Exists(newFilePath))
                    {
                        _logger.LogWarning("File already exists in target folder: {FileName}. Skipping.",fileInfo.Name);
                        var relativePath = Path.Combine(GetRelativePath(newFolderName), fileInfo.Name);
                        await _filesService.UpdateFileAsync(fileInfo.Name, relativePath, applicationUserDto.Id);
                        continue;
                    }
                    // The check above makes sure no file of that name is waiting in the
                    // destination, so the move does not collide with an existing file.
                    File.Move(filePath, newFilePath);
                    _logger.LogInformation("Moved file: {FileName} to {NewFolder}",fileInfo.Name,newFolderName);
                    var newRelativePath= Path.Combine(GetRelativePath(newFolderName), fileInfo.Name);
                    // The record is found by file name and user id, and given the path relative to
                    // FTPStorageDirectory with forward slashes.
                    await _filesService.UpdateFileAsync(fileInfo.Name, newRelativePath, applicationUserDto.Id);
                }
            }
        }

        /// <summary>
        /// Fixing the culture to en-US with the Gregorian calendar keeps folder names the same
        /// whatever culture the server runs with.
        /// </summary>
        private static CultureInfo GetGregorianCultureInfo()
        {
            CultureInfo gregorianCulture = new CultureInfo("en-US");
            gregorianCulture.DateTimeFormat.Calendar = new GregorianCalendar();
            return gregorianCulture;
        }

        /// <summary>
        /// Cuts the FTPStorageDirectory prefix off fullPath. For example, base "/srv/ftp/" and full
        /// "/srv/ftp/uploads/u1/x" give "uploads/u1/x". A null or empty input returns empty, and a
        /// path outside the base comes back unchanged.
        /// </summary>
        private static string GetRelativePath(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                return string.Empty;
            }

            var basePath = Constants.GlobalVariable.FTPStorageDirectory;
            if (string.IsNullOrEmpty(basePath))
            {
                // If FTPStorageDirectory is not set, we cannot make the full path relative.
                return fullPath;
            }

            // Normalize paths to handle directory separators correctly
            var normalizedFullPath = fullPath.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            var normalizedBasePath = basePath.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);

            // Remove any trailing separator from the base path
            normalizedBasePath = normalizedBasePath.TrimEnd(Path.DirectorySeparatorChar);

            // The prefix match ignores case. It runs after both paths use the platform separator
            // and the base has lost its trailing separator.
            if (normalizedFullPath.StartsWith(normalizedBasePath, StringComparison.OrdinalIgnoreCase))
            {
                string relativePath = normalizedFullPath.Substring(normalizedBasePath.Length);

                // Remove any leading separator from the relative path
                if (relativePath.StartsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    // Drops the separator left behind after the base prefix, so the result never
                    // starts with a slash.
                    relativePath = relativePath.Substring(1);
                }

                // Use forward slashes in the relative path
                return relativePath.Replace(Path.DirectorySeparatorChar, '/');
            }

            // If the fullPath is not under FTPStorageDirectory, return it unchanged.
            return fullPath;
        }

        /// <summary>
        /// Counts seven-day blocks from the first of the month without regard to weekdays. Days 1–7
        /// give 1, days 8–14 give 2, and days 29–31 give 5.
        /// </summary>
        private int GetWeekNumberInMonth(DateTime date)
        {
            return ((date.Day - 1) / 7) + 1;
        }

        /// <summary>
        /// Creates the target subfolder and moves the file only if no file of the same name is
        /// already there. On a clash the source is left in place without logging. All the work is
        /// synchronous, and the await only satisfies the async signature.
        /// </summary>
        private async Task MoveFileToFolder(string file, string basePath, string folderName)
        {
            string subfolderPath = Path.Combine(basePath, folderName);
            Directory.CreateDirectory(subfolderPath);
            string destFile = Path.Combine(subfolderPath, Path.GetFileName(file));
            if (!File.Exists(destFile))
            {
                File.Move(file, destFile);
                // Logs the full source path and the full destination path, not just the folder.
                _logger.LogInformation("Moved file: {FileName} to {NewFolder}",file,destFile);
            }
            await Task.CompletedTask;
        }
    }
}
