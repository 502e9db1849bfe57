/*
 * Builds backup-file notifications and sends them to one user over WhatsApp, Telegram and e-mail.
 * Each public method checks that user's flag for its event, reads the file's name, size and
 * creation time from disk, writes an Arabic message body, wraps it with
 * CreateBackupNotificationArabic and passes it to SendNotificationsAsync. SendNotificationsAsync
 * sends to every channel the user has turned on. The recipient is the shared _currentUser field:
 * the constructor loads it, UploadingFilesNotificationsAsync fills it only when it is null, and
 * LateUploadNotificationsAsync replaces it for each user it scans. The scope opened in the
 * constructor holds the database context until Dispose is called.
 */
using System.Globalization;
using AutoMapper;
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Application.Common.Interfaces.Identity;
using Telridor.VelteVio.Application.Features.Documents.EventHandlers;
using Telridor.VelteVio.Application.Features.Identity.DTOs;
using Telridor.VelteVio.Domain.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Telridor.VelteVio.Infrastructure.Services;

/// <summary>
/// Implements IDisposable only to release the scope opened in the constructor, which owns the
/// database context that FilesComparationsNotificationsAsync queries.
/// </summary>
public class NotificationServices : INotificationServices, IDisposable
{
    private readonly IApplicationDbContext _context;
    private readonly IServiceScope _scope;
    private readonly ILogger<NotificationServices> _logger;
    private readonly IMailService _mailService;
    private readonly IWhatsAppService _whatsAppService;
    private readonly ITelegramService _telegramService;
    private readonly ICurrentUserService _currentUserService;
    private readonly IIdentityService _identityService;
    private readonly IStringLocalizer<DocumentCreatedEventHandler> _localizer;
    private readonly IApplicationSettings _settings;
    private readonly IMapper _mapper;
    private readonly ITaskTriggerService _taskTriggerService;
    private readonly IUserSettingsService _userSettingsService;


    /// <summary>
    /// The user every message is addressed to, read by SendNotificationsAsync. It stays null when
    /// the lookup finds nobody, and then most public methods only log and return.
    /// </summary>
    ApplicationUserDto? _currentUser;

    public NotificationServices(IServiceScopeFactory scopeFactory, ILogger<NotificationServices> logger, IMailService mailService, 
        IWhatsAppService whatsAppService, ITelegramService telegramService, ICurrentUserService currentUserService,
           IIdentityService identityService,  IStringLocalizer<DocumentCreatedEventHandler> localizer,
        IApplicationSettings settings, IMapper mapper, ITaskTriggerService taskTriggerService, 
        IUserSettingsService userSettingsService)
    {

        // The database context is resolved from a scope created here rather than injected, so this
        // service works with its own context instance and not the one in the caller's scope.
        // Dispose releases the scope.
        _scope = scopeFactory.CreateScope();
        _context = _scope.ServiceProvider.GetRequiredService<IApplicationDbContext>();

        _logger = logger;
        _mailService = mailService;
        _whatsAppService = whatsAppService;
        _telegramService = telegramService;
        _currentUserService = currentUserService;
        _identityService = identityService;
        _localizer = localizer;
        _settings = settings;
        _mapper = mapper;
        _taskTriggerService = taskTriggerService;
        _userSettingsService = userSettingsService;

        // Blocks until the lookup finishes, so the recipient is fixed when the service is built. A
        // null result is not an error here; each method checks for it later.
        _currentUser =  _identityService.GetApplicationUserDto(_currentUserService.UserName,CancellationToken.None).Result;


    }

    /// <summary>
    /// Ends the scope and with it the context. FilesComparationsNotificationsAsync is the only
    /// method that uses _context, so it fails after this call and the others do not.
    /// </summary>
    public void Dispose() => _scope.Dispose();

    #region Documents Notifications

    /// <summary>
    /// Takes the current user's two most recent documents by Created and warns only when the newer
    /// file on disk is strictly smaller than the older one. For example, a new file of 900 KB after
    /// one of 1.2 MB sends a warning, while an equal or larger size returns quietly without
    /// logging.
    /// </summary>
    public async Task FilesComparationsNotificationsAsync()
    {
        if (_currentUser != null)
        {
            try
            {

                // The flag is checked before any database or disk work, so a user who has turned
                // the warning off costs no query.
                if (!_currentUser.FilesComparationsNotifications)
                {
                    return;
                }

                // جيب كل ملفات المستخدم مرتبة من الأحدث للأقدم
                var docs = await _context.Documents
                    .Where(u => u.CreatedByUser!.Id == _currentUser.Id)
                    .OrderByDescending(f => f.Created)
                    .ToListAsync();

                if (docs == null)
                {
                    return;
                }

                // لو أقل من ملفين مفيش مقارنة
                if (docs.Count < 2)
                {
                    return;
                }

                // الملف الأحدث والتالي
                var latestbackupfile = docs.First();
                // Skip(1).First cannot throw here because the count check above guarantees at
                // least two documents.
                var previousbackupfile = docs.Skip(1).First();

                //--------------------------------Latest file-------
                string latestbackupfilepath = Path.Combine(Constants.GlobalVariable.FTPStorageDirectory, latestbackupfile.URL);

                //--------------------------------Previous file-------
                string previousbackupfilepath = Path.Combine(Constants.GlobalVariable.FTPStorageDirectory, previousbackupfile.URL);

                FileInfo latestfilebackupinfo = new FileInfo(latestbackupfilepath);
                FileInfo previousfilebackupinfo = new FileInfo(previousbackupfilepath);

                //----------------------------
                // التحقق من وجود الملفات والمقارنة
                if (latestfilebackupinfo.Exists && previousfilebackupinfo.Exists)
                {
                    long latestfilesize = latestfilebackupinfo.Length;
                    long previousfilesize = previousfilebackupinfo.Length;

                    // Only a strictly smaller size counts. The message then shows the old file's
                    // CreationTime as read from disk, not the document's Created value, next to
                    // the current time.
                    if (latestfilesize < previousfilesize)
                    {
                        // الملف الجديد أصغر من السابق - إشعار تحذير
                        var bodycontent = $"🚨📉 حجم ملف النسخة الاحتياطية  *{latestfilebackupinfo.Name}* التي تم رفعها *اقل* من حجم اخر نسخة احتياطية سابقة  .\n"
                                        + $"📏 حجم النسخة الاحتياطية المرفوعة: *{FormatSize(latestfilesize)}*\n"
                                        + $"📅 تاريخ التحميل: *{FormatDateTime(DateTime.Now)}*\n"
                                        + $"📏 حجم اخر نسخة احتياطية سابقة: *{FormatSize(previousfilesize)}*\n"
                                        + $"📅 تاريخ التحميل: *{FormatDateTime(previousfilebackupinfo.CreationTime)}*\n";
                                    

                        string notificationsmessages = CreateBackupNotificationArabic(_currentUser.DisplayName, _settings.Company, "🏢", bodycontent);

                        await SendNotificationsAsync(notificationsmessages);
                        return;
                    }
                }
                else
                {
                    // Missing files are only logged, and nothing is sent, even if only one of the
                    // two files is missing.
                    _logger.LogError($"One or both files do not exist.");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed query, is swallowed here and only its message
                // is logged, so the caller never sees the failure.
                _logger.LogError($"Error :" + ex.Message + ".");
            }
        }
        else
        {
            _logger.LogError($"The Current User not found.");
        }
    }

    /// <summary>
    /// Uses a fixed en-US culture with the Gregorian calendar, so digits and calendar stay the same
    /// whatever culture the server runs under. The output is day-month-year with a 24-hour time,
    /// for example "dd-MM-yyyy HH:mm:ss" filled with two-digit fields.
    /// </summary>
    private string FormatDateTime(DateTime datetime)
    {
        var culture = new CultureInfo("en-US");
        culture.DateTimeFormat.Calendar = new GregorianCalendar();
        return datetime.ToString("dd-MM-yyyy HH:mm:ss", culture);
    }


    /// <summary>
    /// Falls back to userName only when the constructor found no user. If _currentUser is already
    /// set, that user gets the message and userName is used only in log text.
    /// </summary>
    public async Task UploadingFilesNotificationsAsync(string documentUrl, string userName)
    {
        try
        {

            _logger.LogInformation($"[UploadNotification] Starting notification process for file: {documentUrl}, User: {userName}");

            // Try to load current user if not already loaded
            if (_currentUser == null)
            {
                _logger.LogWarning($"[UploadNotification] Current user is null, attempting to load user: {userName}");
                // This assignment changes the shared field, so later calls on the same instance
                // also go to this user.
                _currentUser = _identityService.GetApplicationUserDto(userName, CancellationToken.None).Result;
            }

            if (_currentUser == null)
            {
                _logger.LogError($"[UploadNotification] Failed to load user: {userName}. Cannot send notification.");
                return;
            }

            _logger.LogInformation($"[UploadNotification] User loaded successfully. UserId: {_currentUser.Id}, UserName: {_currentUser.UserName}");

            _logger.LogInformation($"[UploadNotification] User notification settings loaded from database - UploudingFilesNotifications: {_currentUser.UploudingFilesNotifications}, IsUseWhatsApp: {_currentUser.IsUseWhatsApp}, WhatsAppNumbers: {_currentUser.WhatsAppNumbers}");

            if (!_currentUser.UploudingFilesNotifications)
            {
                _logger.LogWarning($"[UploadNotification] User {userName} has UploudingFilesNotifications disabled. Notification skipped.");
                return;
            }

            _logger.LogInformation($"[UploadNotification] UploudingFilesNotifications is enabled for user {userName}");

            // Log notification settings
            _logger.LogInformation($"[UploadNotification] User notification preferences - IsUseWhatsApp: {_currentUser.IsUseWhatsApp}, WhatsAppNumbers: {(string.IsNullOrWhiteSpace(_currentUser.WhatsAppNumbers) ? "not configured" : "configured")}");
            _logger.LogInformation($"[UploadNotification] Begin preparing Whatsapp message for Upload file {documentUrl}.");

            // documentUrl is taken as relative to the storage directory, as it is in
            // DeleteFilesNotificationsAsync. The download, encrypt and decrypt methods take a full
            // path instead.
            string documentPath = Path.Combine(Constants.GlobalVariable.FTPStorageDirectory, documentUrl);
            _logger.LogInformation($"[UploadNotification] File path constructed: {documentPath}");

            FileInfo fileInfo = new FileInfo(documentPath);

            if (!fileInfo.Exists)
            {
                _logger.LogError($"[UploadNotification] Upload file does not exist at path: {documentPath}. Cannot send notification.");
                return;
            }

            _logger.LogInformation($"[UploadNotification] File exists: {fileInfo.Name}, Size: {fileInfo.Length} bytes");
            var filesize = fileInfo.Length;
            // The date shown is the moment the notification is built (DateTime.Now), not the
            // file's own creation time.
            var bodycontent = $"📂🔐🚀✔️ تم عمل النسخة الاحتياطية *{fileInfo.Name}* بنجاح.\n"
                            + $"📏 حجم الملف: *{FormatSize(filesize)}*\n"
                            + $"📅 تاريخ التحميل: *{FormatDateTime(DateTime.Now)}*\n";


            string notificationsmessages = CreateBackupNotificationArabic(_currentUser.DisplayName, _settings.Company, "🏢", bodycontent);

            _logger.LogInformation($"[UploadNotification] Message template created successfully. Sending notification...");

            // SendNotificationsAsync catches its own errors, so the success log below is written
            // even when every channel failed.
            await SendNotificationsAsync(notificationsmessages);

            _logger.LogInformation($"[UploadNotification] Notification sent successfully for file: {documentUrl}");

            // Update task trigger
            var userSettings = await _userSettingsService.GetUserSettingsAsync(_currentUser.Id);
            // The task trigger is updated only after a send attempt and only when settings exist
            // for the user. LateUploadNotificationsAsync makes the same
            // UpdateTaskTriggerRunTimeAsync call after a late alert.
            if (userSettings != null)
            {
                await _taskTriggerService.UpdateTaskTriggerRunTimeAsync(userSettings.TaskName);
                _logger.LogInformation($"[UploadNotification] Task trigger updated for user: {userName}");
            }
        }
        catch (Exception ex)
        {
            // The exception is logged with its stack trace and not rethrown, so an upload never
            // fails because its notification failed.
            _logger.LogError(ex, $"[UploadNotification] Exception occurred while sending notification for file: {documentUrl}, User: {userName}");
        }
    }

    #endregion


    #region DownloadingFiles
    /// <summary>
    /// في حاله ان يريد تنزيل النسخة الاحتياطية فسيقوم النظام بارسال رسالة اشعار على الواتساب 
    /// </summary>
    public async Task DownloadingFilesNotificationsAsync(string documentPath)
    {
        // documentPath is used as given, with no storage directory added, so callers must pass a
        // full or working-directory-relative path.
        if (_currentUser != null)
        {
            if (!_currentUser.DownloadingFilesNotifications)
            {
                return;
            }

            FileInfo fileInfo = new FileInfo(documentPath);

            if (fileInfo.Exists)
            {
                var filesize = fileInfo.Length;
                // The upload date in the message is the file's CreationTime on this disk and the
                // download date is the current time.
                var bodycontent = $"⬇️🗒️ تم تنزيل ملف النسخ الاحتياطي *{fileInfo.Name}* بنجاح.\n"
                                + $"📏 حجم الملف: *{FormatSize(filesize)}*\n"
                                + $"📅 تاريخ الرفع: *{FormatDateTime(fileInfo.CreationTime)}*\n"
                                + $"📅 تاريخ التنزيل: *{FormatDateTime(DateTime.Now)}*\n";

                var notificationsmessages = CreateBackupNotificationArabic(_currentUser.DisplayName, _settings.Company, "🏢", bodycontent);

                await SendNotificationsAsync(notificationsmessages);
            }
            else
            {
                // A missing file is logged at information level, not as an error, and nothing is
                // sent.
                _logger.LogInformation($"The Downlowd file " + fileInfo.Name + " is not Exists.");
            }

        }
        else
        {
            _logger.LogInformation($"The Current User not found.");
        }
    }
    #endregion

    #region DeleteFiles
    /// <summary>
    /// في حاله ان يريد حذف  النسخة الاحتياطية فسيقوم النظام بارسال رسالة اشعار على الواتساب 
    /// </summary>
    public async Task DeleteFilesNotificationsAsync(string documentUrl)
    {
        // The file must still exist when this runs, because its size is read from disk. If the
        // call comes after the deletion, it only logs and sends nothing.
        if (_currentUser != null)
        {
            if (!_currentUser.DeleteFilesNotifications)
            {
                return;
            }

            // Joins the storage directory and documentUrl the same way
            // UploadingFilesNotificationsAsync does.
            FileInfo fileInfo = new FileInfo(Path.Combine(Constants.GlobalVariable.FTPStorageDirectory, documentUrl));

            if (fileInfo.Exists)
            {
                var filesize = fileInfo.Length;
                var bodycontent = $"🚫🗑️ تم حذف ملف النسخ الاحتياطي *{fileInfo.Name}* بنجاح.\n"
                                + $"📏 حجم الملف: *{FormatSize(filesize)}*\n"
                                + $"📅 تاريخ الحذف: *{FormatDateTime(DateTime.Now)}*\n";

                var notificationsmessages = CreateBackupNotificationArabic(_currentUser.DisplayName, _settings.Company, "🏢", bodycontent);

                await SendNotificationsAsync(notificationsmessages);
            }
            else
            {
                _logger.LogInformation($"The Delete file " + documentUrl + " is not Exists.");
            }

        }
        else
        {
            _logger.LogInformation($"The Current User not found.");
        }
    }
    #endregion

    #region EncryptFiles
    /// <summary>
    /// // في حاله ان يريد تشفير النسخة الاحتياطية فسيقوم النظام بارسال رسالة اشعار على الواتساب 
    /// </summary>
     public async Task EncryptFilesNotificationsAsync(string documentPath)
    {
        // Works like DownloadingFilesNotificationsAsync on a path used as given. The size reported
        // is that of the file at documentPath when this runs.
        if (_currentUser != null)
        {
            if (!_currentUser.EncryptFilesNotifications)
            {
                return;
            }

            FileInfo fileInfo = new FileInfo(documentPath);

            if (fileInfo.Exists)
            {

                var filesize = fileInfo.Length;
                var bodycontent = $"🔐🗒️ تم تشفير ملف النسخ الاحتياطي *{fileInfo.Name}* بنجاح.\n"
                                + $"📏 حجم الملف: *{FormatSize(filesize)}*\n"
                                + $"📅 تاريخ الرفع: *{FormatDateTime(fileInfo.CreationTime)}*\n"
                                + $"📅 تاريخ التشفير: *{FormatDateTime(DateTime.Now)}*\n";

                var notificationsmessages = CreateBackupNotificationArabic(_currentUser.DisplayName, _settings.Company, "🏢", bodycontent);


                await SendNotificationsAsync(notificationsmessages);
            }
            else
            {
                _logger.LogInformation($"The Downlowd file " + fileInfo.Name + " is not Exists.");
            }

        }
        else
        {
            _logger.LogInformation($"The Current User not found.");
        }

    }
    #endregion

    #region DecryptFilesNotifications
    /// <summary>
    /// // في حاله ان يريد فك تشفير النسخة الاحتياطية فسيقوم النظام بارسال رسالة اشعار على الواتساب 
    /// </summary>
        public async Task DecryptFilesNotificationsAsync(string documentPath)
    {
        // Same flow as the encrypt notice, gated by DecryptFilesNotifications. The message shows
        // the file's creation time and the time of decryption.
        if (_currentUser != null)
        {
            if (!_currentUser.DecryptFilesNotifications)
            {
                return;
            }

            FileInfo fileInfo = new FileInfo(documentPath);

            if (fileInfo.Exists)
            {

                var filesize = fileInfo.Length;
                var bodycontent = $"🔓🗒️ تم فك تشفير ملف النسخ الاحتياطي *{fileInfo.Name}* بنجاح.\n"
                                + $"📏 حجم الملف: *{FormatSize(filesize)}*\n"
                                + $"📅 تاريخ الرفع: *{FormatDateTime(fileInfo.CreationTime)}*\n"
                                + $"📅 تاريخ فك التشفير: *{FormatDateTime(DateTime.Now)}*\n";

                var notificationsmessages = CreateBackupNotificationArabic(_currentUser.DisplayName, _settings.Company, "🏢", bodycontent);


                await SendNotificationsAsync(notificationsmessages);

            }
            else
            {
                _logger.LogInformation($"The Downlowd file " + fileInfo.Name + " is not Exists.");
            }

        }
        else
        {
            _logger.LogInformation($"The Current User not found.");
        }
    }
    #endregion

    #region LateUploadNotifications 
    /// <summary>
    /// //   تشغيل اشعارات التأخر في الرفع
    /// </summary>
    public async Task LateUploadNotificationsAsync()
    {

        // Scans every stored user setting. For each user who has LateUploadNotifications on and
        // whose next scheduled trigger time has passed, it sends a late-upload alert and then
        // updates that task's trigger run time. The alert repeats on each scan for as long as
        // GetNextTriggerTimeAsync keeps returning a past time.
        try
        {

            // A failure while reading the settings stops the scan; a failure for one user is
            // caught in the loop. Both are logged as errors.
            List<UserSettings> usersnotifications = await _userSettingsService.GetAllUserSettingsAsync();

            // Taken once before the loop, so every user is measured against the same instant. For
            // example, with a scan at 10:00, a next trigger of 09:30 gets an alert and one of
            // 10:30 does not.
            DateTime currentTime = DateTime.Now;

            foreach (UserSettings userset in usersnotifications)
            {
                try
                {
                    // Replaces the shared recipient, which is how SendNotificationsAsync reaches
                    // this user. When the loop ends, the instance keeps the last user loaded, or
                    // null.
                    _currentUser = _identityService.GetApplicationUserDtoById(userset.UserId, CancellationToken.None).Result;

                    if (_currentUser != null)
                    {

                        if (_currentUser.LateUploadNotifications)
                        {
                            #region Late Upload Notifications
                            string userid = userset.UserId;
                            string taskName = userset.TaskName;

                            DateTime nextScheduledTime = await _taskTriggerService.GetNextTriggerTimeAsync(userid, taskName);

                            // Strictly later only. A scan at exactly the scheduled time sends
                            // nothing.
                            if (currentTime > nextScheduledTime)
                            {
                                // SendAlertAfterTimePeriodHour appears only in the message text
                                // and plays no part in the time comparison above.
                                var bodycontent = $"⏰🚨 لم يتم رفع ملف النسخ الاحتياطي في الوقت المجدول لرفع النسخ الاحتياطية، يرجى مراجعة الاسباب المحتملة .\n"
                                    + $"📅 وقت رفع النسخ المتوقع: *{FormatDateTime(nextScheduledTime)}*\n"
                                    + $"⏰ وقت الانتظار: *{_currentUser.SendAlertAfterTimePeriodHour} Hour*\n";

                                var notificationsmessages = CreateBackupNotificationArabic(_currentUser.DisplayName, _settings.Company, "🏢", bodycontent);

                                await SendNotificationsAsync(notificationsmessages);

                                // Runs only after a late alert was attempted, and is keyed by task
                                // name alone.
                                await _taskTriggerService.UpdateTaskTriggerRunTimeAsync(taskName);
                            }

                            #endregion Late Upload Notifications
                        }


                    }
                }
                catch (Exception ex)
                {
                    // One user's failure is logged and the scan goes on with the next user.
                    _logger.LogError(ex, "Error in LateUploadNotifications for user {UserId}.", userset.UserId);
                }
            }
        }
        catch (Exception ex)
        {
            // Only the message is logged here, not the stack trace, unlike the per-user handler
            // inside the loop.
            _logger.LogError($"Error in LateUploadNotifications :" + ex.Message + ".");
        }

    }

    #endregion


    #region SendNotifications
    /// <summary>
    /// Channels are handled in order (WhatsApp, Telegram, e-mail), and each one is independent. A
    /// failure for one recipient is logged and the remaining recipients and channels are still
    /// tried.
    /// </summary>
    private async Task SendNotificationsAsync(string message)
    {
        try
        {
            if (_currentUser == null)
            {
                _logger.LogError($"[SendNotification] Current user is null. Cannot send notification.");
                return;
            }

            _logger.LogInformation($"[SendNotification] Starting notification send for user: {_currentUser.UserName}");

            // Send WhatsApp notification
            if (_currentUser.IsUseWhatsApp)
            {
                // WhatsApp gets the whole WhatsAppNumbers string in a single call, while Telegram
                // and e-mail split their lists per recipient.
                if (string.IsNullOrWhiteSpace(_currentUser.WhatsAppNumbers))
                {
                    _logger.LogWarning($"[SendNotification] User {_currentUser.UserName} has IsUseWhatsApp enabled but WhatsAppNumbers is empty.");
                }
                else
                {
                    _logger.LogInformation($"[SendNotification] Sending WhatsApp message to numbers: {_currentUser.WhatsAppNumbers}");
                    try
                    {
                        await _whatsAppService.SendWhatsAppMessageAsync(_currentUser.WhatsAppNumbers, message);
                        _logger.LogInformation($"[SendNotification] WhatsApp message sent successfully to: {_currentUser.WhatsAppNumbers}");
                    }
                    catch (Exception whatsappEx)
                    {
                        _logger.LogError(whatsappEx, $"[SendNotification] Failed to send WhatsApp message to: {_currentUser.WhatsAppNumbers}");
                    }
                }
            }
            else
            {
                _logger.LogWarning($"[SendNotification] User {_currentUser.UserName} has IsUseWhatsApp disabled. WhatsApp notification skipped.");
            }




            if (_currentUser.IsUseTelegram)                               
            {
                // A null list counts as empty, and blank or padded entries are dropped. For
                // example, "a, ,b " yields "a" and "b", and an empty list sends nothing and logs
                // nothing.
                foreach (var chatId in (_currentUser.TelegramNumbers ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    try
                    {
                        await _telegramService.SendMessageAsync(chatId, message);
                    }
                    catch (Exception telegramEx)
                    {
                        _logger.LogError(telegramEx, $"[SendNotification] Failed to send Telegram message to: {chatId}");
                    }
                }
            }

            if (_currentUser.IsUseEmails)
            {
                // Each address gets its own send call, and the company name is passed as the
                // second argument with the full message as the third.
                foreach (var email in (_currentUser.Emails ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    try
                    {
                        await _mailService.SendAsync(email, _settings.Company, message);
                    }
                    catch (Exception mailEx)
                    {
                        _logger.LogError(mailEx, $"[SendNotification] Failed to send e-mail to: {email}");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"[SendNotification] Unexpected exception occurred in SendNotificationsAsync");
        }
    }
    #endregion SendNotifications

    #region NotificationUI
    /// <summary>
    /// Builds the message as header, body, separator and footer. Text between asterisks is marked
    /// bold in WhatsApp formatting, and the body is inserted unchanged, so callers end each body
    /// line with a newline.
    /// </summary>
    private static string CreateBackupNotificationArabic(string customerName, string yourCompany, string companyIcon,string bodyMsg)
    {
        // fix ui
        const string rightLeftMarker = "\u200F";
        const string leftRightMarker = "\u200E";

        var header = $"{rightLeftMarker}" +
                     $"{companyIcon} *{yourCompany}*\n\n" +
                     $"👋 مرحبًا *{customerName}*,\n\n";


        var body = bodyMsg;


        // Separates the caller's body from the fixed support footer. The body already ends in a
        // newline, so a blank-looking gap appears above the line.
        var separator = "\n-----------------------------------\n\n";


        var footer = $"إذا كان لديك أي أسئلة أو تحتاج إلى مساعدة إضافية، لا تتردد في الاتصال بنا." +
                    $"\n\n" +
                    $"أطيب التحيات،\n" +
                    $"فريق الدعم من {yourCompany}" +
                    $"{leftRightMarker}";

        return header + body + separator + footer;
    }


    #endregion



    #region FileNotifications
    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or the unit reaches TB, then prints at most
    /// two decimals. For example, 1,572,864 bytes becomes 1536 and then 1.5, shown as "1.5 MB". 500
    /// bytes stays "500 B", and a negative value skips the loop.
    /// </summary>
    private static string FormatSize(long bytes)
    {
        string[] sizes = { "B", "KB", "MB", "GB", "TB" };
        double len = bytes;
        int i = 0;
        while (len >= 1024 && i < sizes.Length - 1)
        {
            len /= 1024;
            i++;
        }
        // The interpolation uses the current culture, so the decimal separator follows server
        // settings, unlike FormatDateTime. Sizes beyond the TB range stay in TB, for example "2048
        // TB".
        return $"{len:0.##} {sizes[i]}";
    }
    #endregion FileNotifications
}
