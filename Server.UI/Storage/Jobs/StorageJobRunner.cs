/*
 * Runs four maintenance services in a fixed order: file organizing, recycle-bin cleanup, storage
 * optimizing, then late-upload notifications. ExecuteAsync drives a PeriodicTimer and calls
 * RunOnceAsync on each tick, and other code can also call RunOnceAsync directly. RunStepAsync
 * resolves each service from a new scope and disposes that scope once its step ends.
 */
namespace Telridor.VelteVio.Server.UI.Storage.Jobs;

/// <summary>
/// Every "StorageJobs:IntervalMinutes" minutes (0 turns it off) runs the storage steps, each in its
/// own scope; a step that throws is logged and the next still runs.
/// </summary>
public class StorageJobRunner : BackgroundService
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly IConfiguration _configuration;
    private readonly ILogger<StorageJobRunner> _logger;

    public StorageJobRunner(IServiceScopeFactory scopeFactory, IConfiguration configuration, ILogger<StorageJobRunner> logger)
    {
        _scopeFactory = scopeFactory;
        _configuration = configuration;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // The value is a double, so 0.5 gives a 30-second period. It is read once at startup, so a
        // later configuration change needs a restart.
        var minutes = _configuration.GetValue("StorageJobs:IntervalMinutes", 0.0);
        if (minutes <= 0)
        {
            return;
        }
        // The first run comes one full interval after start, not at startup.
        using var timer = new PeriodicTimer(TimeSpan.FromMinutes(minutes));
        // The loop ends when stoppingToken is cancelled, because WaitForNextTickAsync then throws
        // OperationCanceledException.
        while (await timer.WaitForNextTickAsync(stoppingToken))
        {
            await RunOnceAsync();
        }
    }

    public async Task RunOnceAsync()
    {
        await RunStepAsync<IFileOrganizerService>(s => s.OrganizeFilesEnhancedAsync());
        await RunStepAsync<IRecycleBinService>(s => s.CleanRecycleBinAsync());
        await RunStepAsync<IStorageOptimizerService>(s => s.OptimizeStorageAsync());
        await RunStepAsync<INotificationServices>(s => s.LateUploadNotificationsAsync());
    }

    /// <summary>
    /// The notnull constraint matches the one on GetRequiredService&lt;T&gt;. A failure to resolve
    /// TService is thrown inside the try, so it is logged like any other step failure.
    /// </summary>
    private async Task RunStepAsync<TService>(Func<TService, Task> step) where TService : notnull
    {
        try
        {
            using var scope = _scopeFactory.CreateScope();
            await step(scope.ServiceProvider.GetRequiredService<TService>());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Storage job {Service} failed.", typeof(TService).Name);
        }
    }
}
