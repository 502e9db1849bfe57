/*
 * Infrastructure services: bound settings, the current user's name from the HTTP context, database
 * reads and writes for user settings, task triggers, documents and tenants, events published in a
 * fresh DI scope, mail over SMTP, Telegram messages over HTTP, per-property validation and uploads
 * to the web root. FilesService saves a new Document and then publishes DocumentCreatedEvent
 * through ScopedMediator, which resolves the mediator in its own scope. TaskTriggerService's two
 * methods share TaskTrigger rows: one stamps a task's last run and the other adds the user's alert
 * hours to that stamp to get a deadline.
 */
using System.ComponentModel.DataAnnotations;
using System.Net.Http.Json;
using System.Net.Mail;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using MediatR;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Telridor.VelteVio.Application.Common.Interfaces;
using Telridor.VelteVio.Application.Common.Interfaces.Identity;
using Telridor.VelteVio.Application.Common.Interfaces.MediatorWrapper;
using Telridor.VelteVio.Application.Common.Interfaces.MultiTenant;
using Telridor.VelteVio.Application.Common.Models;
using Telridor.VelteVio.Application.Features.Documents.EventHandlers;
using Telridor.VelteVio.Application.Features.Tenants.DTOs;
using Telridor.VelteVio.Domain.Entities;

namespace Telridor.VelteVio.Infrastructure.Services;

/// <summary>
/// Bound from the "ApplicationSettings" section.
/// </summary>
public class ApplicationSettings : IApplicationSettings
{
    /// <summary>
    /// Company defaults to an empty string, so readers get "" rather than null when the section
    /// omits it.
    /// </summary>
    public string Company { get; set; } = string.Empty;
}

public class CurrentUserService : ICurrentUserService
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public CurrentUserService(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Null when there is no current HTTP context, as in work outside a request, or when the
    /// identity has no name.
    /// </summary>
    public string? UserName => _httpContextAccessor.HttpContext?.User.Identity?.Name;
}

public class UserSettingsService : IUserSettingsService
{
    private readonly IApplicationDbContext _context;

    public UserSettingsService(IApplicationDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// AsNoTracking returns detached rows, so edits to the result are not saved by a later
    /// SaveChangesAsync; null when the user has no settings row.
    /// </summary>
    public Task<UserSettings?> GetUserSettingsAsync(string userId) =>
        _context.UserSettings.AsNoTracking().FirstOrDefaultAsync(x => x.UserId == userId);

    public Task<List<UserSettings>> GetAllUserSettingsAsync() => _context.UserSettings.AsNoTracking().ToListAsync();
}

public class TaskTriggerService : ITaskTriggerService
{
    private readonly IApplicationDbContext _context;

    public TaskTriggerService(IApplicationDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Sets the task's last run to now, adding the trigger for the settings row of that task when missing.
    /// </summary>
    public async Task UpdateTaskTriggerRunTimeAsync(string taskName)
    {
        // The trigger is found by task name alone, whichever user owns it;
        // IdentityService.SaveUserAsync fills an empty settings TaskName with the user name, which
        // is how a task name leads to a user here.
        var trigger = await _context.TaskTriggers.FirstOrDefaultAsync(x => x.TaskName == taskName);
        if (trigger == null)
        {
            // With no settings row for the task, the new trigger gets an empty user id.
            var userId = await _context.UserSettings.Where(x => x.TaskName == taskName).Select(x => x.UserId).FirstOrDefaultAsync();
            trigger = new TaskTrigger { TaskName = taskName, UserId = userId ?? string.Empty };
            _context.TaskTriggers.Add(trigger);
        }
        // Local time, the same clock GetNextTriggerTimeAsync uses, so the two methods compare like
        // with like.
        trigger.LastRunTime = DateTime.Now;
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// The deadline: the task's last run plus the user's alert hours. A missing trigger starts now.
    /// </summary>
    public async Task<DateTime> GetNextTriggerTimeAsync(string userId, string taskName)
    {
        var trigger = await _context.TaskTriggers.FirstOrDefaultAsync(x => x.UserId == userId && x.TaskName == taskName);
        if (trigger == null)
        {
            trigger = new TaskTrigger { UserId = userId, TaskName = taskName, LastRunTime = DateTime.Now };
            _context.TaskTriggers.Add(trigger);
            // Saved at once so the next call finds this trigger and keeps the same start instead
            // of moving it forward.
            await _context.SaveChangesAsync();
        }
        // FirstOrDefaultAsync yields 0 when the user has no settings row, so the deadline is then
        // the last run itself. Example: last run 09:00 with 24 hours gives 09:00 the next day.
        var hours = await _context.UserSettings.Where(x => x.UserId == userId).Select(x => x.SendAlertAfterTimePeriodHour).FirstOrDefaultAsync();
        return trigger.LastRunTime.AddHours(hours);
    }
}

public class FilesService : IFilesService
{
    private readonly IApplicationDbContext _context;
    private readonly IIdentityService _identityService;
    private readonly IScopedMediator _mediator;

    public FilesService(IApplicationDbContext context, IIdentityService identityService, IScopedMediator mediator)
    {
        _context = context;
        _identityService = identityService;
        _mediator = mediator;
    }

    public async Task UpdateFileAsync(string name, string relativePath, string userId)
    {
        // Stored URLs use forward slashes, e.g. "Files\Doc\a.pdf" becomes "Files/Doc/a.pdf".
        var url = relativePath.Replace('\\', '/');
        // A document is matched by creator and title; a match only gets its URL replaced and
        // raises no event.
        var document = await _context.Documents.FirstOrDefaultAsync(x => x.CreatedBy == userId && x.Title == name);
        if (document != null)
        {
            document.URL = url;
            await _context.SaveChangesAsync();
            return;
        }
        document = new Document { Title = name, URL = url, Created = DateTime.Now, CreatedBy = userId };
        _context.Documents.Add(document);
        // Saved before publishing so handlers of DocumentCreatedEvent see the stored document.
        await _context.SaveChangesAsync();
        var user = await _identityService.GetApplicationUserDtoById(userId);
        // A user id that resolves to no user still publishes, with an empty user name.
        await _mediator.Publish(new DocumentCreatedEvent(document, user?.UserName ?? string.Empty));
    }
}

public class ScopedMediator : IScopedMediator
{
    private readonly IServiceScopeFactory _scopeFactory;

    public ScopedMediator(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    public async Task Publish<TNotification>(TNotification notification, CancellationToken cancellationToken = default)
        where TNotification : INotification
    {
        // Each publish gets its own DI scope, so handlers resolve scoped services apart from the
        // caller's, and these are disposed when the scope ends after the awaited publish.
        using var scope = _scopeFactory.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IMediator>().Publish(notification, cancellationToken);
    }
}

/// <summary>
/// Sends over SMTP with the "Smtp" settings: Host, Port, From.
/// </summary>
public class MailService : IMailService
{
    private readonly IConfiguration _configuration;

    public MailService(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public async Task SendAsync(string to, string subject, string body)
    {
        // The port defaults to 25 when "Smtp:Port" is absent.
        using var client = new SmtpClient(_configuration["Smtp:Host"], _configuration.GetValue("Smtp:Port", 25));
        using var message = new MailMessage(_configuration["Smtp:From"]!, to, subject, body);
        await client.SendMailAsync(message);
    }
}

/// <summary>
/// Sends through the Bot API's sendMessage; "Telegram" settings: ApiUrl, BotToken.
/// </summary>
public class TelegramService : ITelegramService
{
    private readonly HttpClient _httpClient;
    private readonly IConfiguration _configuration;

    public TelegramService(HttpClient httpClient, IConfiguration configuration)
    {
        _httpClient = httpClient;
        _configuration = configuration;
    }

    public async Task SendMessageAsync(string chatId, string message)
    {
        // TrimEnd drops a trailing slash so appending "/bot" gives no double slash; an absent
        // ApiUrl falls back to the public Bot API host.
        var apiUrl = (_configuration["Telegram:ApiUrl"] ?? "https://api.telegram.org").TrimEnd('/');
        var response = await _httpClient.PostAsJsonAsync($"{apiUrl}/bot{_configuration["Telegram:BotToken"]}/sendMessage",
            new { chat_id = chatId, text = message });
        // Any non-success status throws HttpRequestException, so a failed send reaches the caller.
        response.EnsureSuccessStatusCode();
    }
}

public class TenantService : ITenantService
{
    private readonly IApplicationDbContext _context;
    private readonly IMapper _mapper;

    public TenantService(IApplicationDbContext context, IMapper mapper)
    {
        _context = context;
        _mapper = mapper;
    }

    public Task<List<TenantDto>> GetTenantsAsync() =>
        _context.Tenants.OrderBy(x => x.Name).ProjectTo<TenantDto>(_mapper.ConfigurationProvider).ToListAsync();
}

public class ValidationService : IValidationService
{
    /// <summary>
    /// Validates the named property by its data annotations; a nested path has none to check.
    /// </summary>
    public Func<object, string, Task<IEnumerable<string>>> ValidateValue<T>(T model) => (instance, propertyName) =>
    {
        // The property is looked up on T, so instance is expected to be a T; a name that is not a
        // direct public property of T gives null and an empty error list.
        var property = typeof(T).GetProperty(propertyName);
        var results = new List<ValidationResult>();
        if (property != null)
        {
            // TryValidateProperty runs only this one property's attributes, not the whole
            // object's.
            Validator.TryValidateProperty(property.GetValue(instance), new ValidationContext(instance) { MemberName = propertyName }, results);
        }
        // A null error message becomes an empty string, keeping one entry per failed rule.
        return Task.FromResult(results.Select(r => r.ErrorMessage ?? string.Empty));
    };
}

/// <summary>
/// Stores uploads under the web root at Files/&lt;UploadType&gt;/&lt;file name&gt; and gives their URL.
/// </summary>
public class UploadService : IUploadService
{
    private readonly IWebHostEnvironment _environment;

    public UploadService(IWebHostEnvironment environment)
    {
        _environment = environment;
    }

    public async Task<string> UploadAsync(UploadRequest request)
    {
        // A null or empty Folder drops out of the path, since Path.Combine omits zero-length
        // segments.
        var folder = Path.Combine("Files", request.UploadType.ToString(), request.Folder ?? string.Empty);
        // CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(Path.Combine(_environment.WebRootPath, folder));
        var path = Path.Combine(folder, request.FileName);
        // An existing file with the same name is overwritten.
        await File.WriteAllBytesAsync(Path.Combine(_environment.WebRootPath, path), request.Data);
        // Example: UploadType Document, Folder "a", FileName "x.pdf" gives
        // "/Files/Document/a/x.pdf".
        return "/" + path.Replace('\\', '/');
    }
}
