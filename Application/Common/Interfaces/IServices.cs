/*
 * Declares the service contracts the application layer calls for clock, file storage, encryption,
 * notifications, messaging, settings, picklists, validation and uploads. The infrastructure
 * registration binds each to a concrete class and fixes its lifetime. Picklist, validation and
 * clock services live for the whole app, file and settings services per scope, and notification
 * services per resolve. Several contracts pair an event with a shared DataSource list, so UI parts
 * can re-read cached data when it changes. Notification methods take a document path or URL and
 * derive recipients themselves, so callers only say which file an event concerns.
 */
using Telridor.VelteVio.Application.Common.Models;
using Telridor.VelteVio.Application.Features.PicklistSets.DTOs;
using Telridor.VelteVio.Domain.Entities;

namespace Telridor.VelteVio.Application.Common.Interfaces;

/// <summary>
/// Abstracts the clock so time-based logic can be given a fixed time.
/// </summary>
public interface IDateTime
{
    DateTime Now { get; }
}

public interface IEncryptionService
{
    /// <summary>
    /// Directory and file are passed apart, so the file name need not carry the path.
    /// </summary>
    string Encrypt(string directory, string file, string encryptionKey);
    string Decrypt(string directory, string file, string encryptionKey);
}

public interface IFileOrganizerService
{
    Task OrganizeFilesAsync();
    Task OrganizeFilesEnhancedAsync();
}

public interface IFilesService
{
    /// <summary>
    /// Records the file in the catalogue: updates the user's document of that name, or adds one.
    /// </summary>
    Task UpdateFileAsync(string name, string relativePath, string userId);
}

public interface IRecycleBinService
{
    Task AddFileRecycleBinAsync(string filePath, string UserId);
    Task CleanRecycleBinAsync();
}

public interface IStorageOptimizerService
{
    Task OptimizeStorageAsync();
}

public interface INotificationServices
{
    /// <summary>
    /// Takes no arguments, so the comparison works out what to compare by itself.
    /// </summary>
    Task FilesComparationsNotificationsAsync();
    /// <summary>
    /// DocumentCreatedEventHandler passes the catalogued URL, which is relative to the FTP storage
    /// folder.
    /// </summary>
    Task UploadingFilesNotificationsAsync(string documentUrl, string userName);
    Task DownloadingFilesNotificationsAsync(string documentPath);
    Task DeleteFilesNotificationsAsync(string documentUrl);
    Task EncryptFilesNotificationsAsync(string documentPath);
    Task DecryptFilesNotificationsAsync(string documentPath);
    Task LateUploadNotificationsAsync();
}

public interface IWhatsAppService
{
    Task SendWhatsAppMessageAsync(string to, string message);
}

public interface IMailService
{
    Task SendAsync(string to, string subject, string body);
}

public interface ITelegramService
{
    Task SendMessageAsync(string chatId, string message);
}

public interface ICurrentUserService
{
    /// <summary>
    /// Null when no signed-in user is known to the current scope.
    /// </summary>
    string? UserName { get; }
}

public interface IApplicationSettings
{
    string Company { get; }
}

public interface ITaskTriggerService
{
    /// <summary>
    /// Keyed by task name only, while the read below also needs a user id.
    /// </summary>
    Task UpdateTaskTriggerRunTimeAsync(string taskName);
    /// <summary>
    /// The late-upload deadline is counted from the trigger's LastRunTime.
    /// </summary>
    Task<DateTime> GetNextTriggerTimeAsync(string userId, string taskName);
}

public interface IUserSettingsService
{
    Task<UserSettings?> GetUserSettingsAsync(string userId);
    Task<List<UserSettings>> GetAllUserSettingsAsync();
}

public interface IPicklistService
{
    /// <summary>
    /// One shared list for the whole app, since the service is registered as a singleton.
    /// </summary>
    List<PicklistSetDto> DataSource { get; }
    /// <summary>
    /// Handlers return a Task, so subscribers can do async work such as re-rendering.
    /// </summary>
    event Func<Task> OnChange;
    void Initialize();
    void Refresh();
}

public interface IValidationService
{
    /// <summary>
    /// The form of MudForm's Validation: (model, property name) gives that property's errors.
    /// </summary>
    Func<object, string, Task<IEnumerable<string>>> ValidateValue<T>(T model);
}

public interface IUploadService
{
    /// <summary>
    /// Takes the bytes, file name and upload kind in one request; Overwrite defaults to false.
    /// </summary>
    Task<string> UploadAsync(UploadRequest request);
}
