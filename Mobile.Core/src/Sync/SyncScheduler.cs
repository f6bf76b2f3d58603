/*
 * Coordinates four kinds of sync (full, incremental, save and file) using three repeating timers
 * and ExecuteSyncEvent messages from the event broker. Start or StartAsync marks the scheduler
 * started and subscribes to sync events. Depending on the sync toggles and whether a full sync has
 * completed before, it then runs a full or an incremental sync, and it arms the file-sync timer.
 * Each Run method checks the started flag and stops its own timer. It backs off by rescheduling
 * while a conflicting sync runs, then checks connectivity and runs with the shared stopping token.
 * A successful incremental sync chains into a save sync. Stop unsubscribes, cancels, waits for
 * running syncs and resets them.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Mobile.Common;
using Mobile.Common.Enums;
using Mobile.Common.Events;
using Mobile.Common.Sync;
using Mobile.Core.Clients;
using Mobile.Core.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mobile.Core.Sync;

public class SyncScheduler : ISyncScheduler
{
    private const int _defaultSyncTimerSeconds = 60;
    private const int _minSyncTimerSeconds = 30;

    private readonly ILogger<SyncScheduler> _logger;
    private readonly IEventBroker _eventBroker;
    private readonly IConnectionClient _connectionClient;
    private readonly ISignalRClient _signalRClient;
    private readonly ISyncService _syncService;
    private readonly IFullSync _fullSync;
    private readonly IIncrementalSync _incrementalSync;
    private readonly ISaveSync _saveSync;
    private readonly IFileSync _fileSync;
    private readonly Timer _incrementalSyncTimer;
    private readonly Timer _saveSyncTimer;
    private readonly Timer _fileSyncTimer;
    private int _syncTimerSeconds;
    private bool _isStarted;
    private IDisposable _executeSyncSubscription;
    private CancellationTokenSource _stoppingCancellationTokenSource;

    private object _scheduleLock = new();
    // Set under _scheduleLock when a run passes its check and cleared once the sync's own
    // IsRunning is set, so the other run's check cannot pass in between.
    private bool _incrementalSyncStarting;
    private bool _saveSyncStarting;
    private readonly object _isStartedLock = new();

    public SyncScheduler(
        ILogger<SyncScheduler> logger,
        IEventBroker eventBroker,
        IConnectionClient connectionClient,
        ISignalRClient notificationClient,
        IAccountService accountService,
        ISyncService syncService,
        IFullSync fullSync,
        IIncrementalSync incrementalSync,
        ISaveSync saveSync,
        IFileSync fileSync)
    {
        _logger = logger;
        _eventBroker = eventBroker;
        _connectionClient = connectionClient;
        _signalRClient = notificationClient;
        _syncService = syncService;
        _fullSync = fullSync;
        _incrementalSync = incrementalSync;
        _saveSync = saveSync;
        _fileSync = fileSync;

        var client = accountService.GetClient();
        // A client value is used only when it is at least 30 seconds. A null client makes the
        // lifted comparison false, so 60 is used. For example, a SyncTimer of 20 also gives 60.
        _syncTimerSeconds = client?.SyncTimer >= _minSyncTimerSeconds ? client.SyncTimer : _defaultSyncTimerSeconds;
        // All three timers start disarmed, so nothing fires until a Schedule method arms them.
        // Their state argument is null, so timer callbacks always pass a null event on to the Run
        // methods.
        _incrementalSyncTimer = new Timer(OnRunIncrementalSync, null, Timeout.Infinite, Timeout.Infinite);
        _saveSyncTimer = new Timer(OnRunSaveSync, null, Timeout.Infinite, Timeout.Infinite);
        _fileSyncTimer = new Timer(OnRunFileSync, null, Timeout.Infinite, Timeout.Infinite);

        // This subscription lasts for the object's lifetime. The ExecuteSyncEvent subscription, by
        // contrast, is made on each start and disposed on each stop.
        _eventBroker.Subscribe<SyncSettingsChangedEvent>(OnUpdateSyncSettings);
    }

    public void Start()
    {
        // Fire-and-forget: the caller gets no result or exception from InternalStart. StartAsync
        // instead logs the exception and returns false.
        Task.Run(InternalStart);
    }

    public async Task<bool> StartAsync()
    {
        try
        {
            await InternalStart();
            return true;
        }
        catch (Exception e)
        {
            _logger.LogWrappedError("Error starting sync scheduler", e);
            return false;
        }
    }

    public void Stop()
    {
        if (!IsStarted())
        {
            return;
        }

        // Timers, SignalR and the event subscription are shut down before cancelling, so no new
        // run is triggered while the running ones wind down.
        _signalRClient.Stop();
        StopIncrementalSyncTimer();
        StopSaveSyncTimer();
        StopFileSyncTimer();
        _executeSyncSubscription?.Dispose();
        _executeSyncSubscription = null;
        _stoppingCancellationTokenSource?.Cancel();

        // Block until cancellations have completed
        WaitWhileCancelling();

        // The started flag is cleared only after the wait, so IsStarted stays true while cancelled
        // syncs finish.
        lock (_isStartedLock)
        {
            _isStarted = false;
        }

        // The resets happen after the wait, so each sync object is reset once it has stopped
        // running or the 10-second wait has given up.
        _incrementalSync.Reset();
        _fullSync.Reset();
        _saveSync.Reset();
        _fileSync.Reset();
    }

    public void LogoutReset()
    {
        // Clearing this flag makes the next InternalStart run a full sync instead of an
        // incremental one when the new sync is enabled.
        _syncService.SetFullSyncCompleted(false);
    }

    private bool IsStarted()
    {
        lock (_isStartedLock)
        {
            return _isStarted;
        }
    }

    private async Task InternalStart()
    {
        // The check-and-set under the lock means concurrent start calls run the rest of this
        // method only once until Stop clears the flag.
        lock (_isStartedLock)
        {
            if (_isStarted)
            {
                return;
            }

            _isStarted = true;
        }

        // A fresh token source is needed on each start because Stop cancels the previous one.
        _stoppingCancellationTokenSource = new CancellationTokenSource();
        _executeSyncSubscription = _eventBroker.Subscribe<ExecuteSyncEvent>(OnExecuteSync);

        // With the new sync off, only the file-sync timer below is armed.
        if (_syncService.UseNewSync())
        {
            // only run both syncs if the new sync features are toggled on
            if (_syncService.IsFullSyncCompleted())
            {
                // full sync has been done before so run incremental sync
                _syncService.SetOkToShowUi(true);

                await RunIncrementalSync();
            }
            else
            {
                await RunFullSync();
            }
        }

        // The first file sync is delayed by 1.5 intervals using integer division. For example, 60
        // gives 60 + 30 = 90 seconds, and 45 gives 45 + 22 = 67.
        ScheduleNextFileSync(_syncTimerSeconds + _syncTimerSeconds / 2);
    }

    private void OnUpdateSyncSettings(SyncSettingsChangedEvent args)
    {
        // Values under 30 are ignored. The new value applies only when a timer is next scheduled,
        // so timers that are already armed keep their old period.
        if (args.SyncSeconds >= _minSyncTimerSeconds)
        {
            _syncTimerSeconds = args.SyncSeconds;
        }
    }

    private void OnExecuteSync(ExecuteSyncEvent args)
    {
        if (!_syncService.UseNewSync() && args.SyncType != ExecuteSyncType.File)
        {
            // if user is not toggled on for the new sync, only file sync runs
            return;
        }

        // Clearing TimeZoneInfo's cached data makes local-time conversions during the sync reflect
        // any change to the device time zone.
        TimeZoneInfo.ClearCachedData();

        switch (args.SyncType)
        {
            case ExecuteSyncType.Full:
                // The Run tasks are not awaited, so the handler returns as soon as each run
                // reaches its first await.
                RunFullSync(args);
                return;
            case ExecuteSyncType.Incremental:
                RunIncrementalSync(args);
                return;
            case ExecuteSyncType.Save:
                RunSaveSync(args);
                return;
            case ExecuteSyncType.File:
                RunFileSync(args);
                return;
            default:
                return;
        }
    }

    private void OnRunIncrementalSync(object state)
    {
        // The timer state is always null here, so the run uses defaults: no Wi-Fi override, no
        // RunAsap, and no TriggeredBy.
        var syncEvent = state as ExecuteSyncEvent;
        RunIncrementalSync(syncEvent);
    }

    private void OnRunSaveSync(object state)
    {
        var syncEvent = state as ExecuteSyncEvent;
        RunSaveSync(syncEvent);
    }

    private void OnRunFileSync(object state)
    {
        var syncEvent = state as ExecuteSyncEvent;
        RunFileSync(syncEvent);
    }
    private async Task RunFullSync(ExecuteSyncEvent args = null)
    {
        if (!IsStarted())
        {
            return;
        }

        // Pausing the incremental timer keeps timed incremental runs from competing with the full
        // sync. This method never re-arms that timer itself.
        StopIncrementalSyncTimer();

        var forceRunIfNotOnWifi = args?.ForceRunIfNotOnWifi ?? false;
        if (ConnectionOk(forceRunIfNotOnWifi))
        {
            await _fullSync.Run(args, _stoppingCancellationTokenSource.Token);
            // This repeat check emits an offline or Wi-Fi-only SyncEndedEvent if connectivity
            // dropped during the run. Its return value is ignored.
            ConnectionOk(forceRunIfNotOnWifi);
        }
    }
    private async Task<bool> RunIncrementalSync(ExecuteSyncEvent args = null)
    {
        if (!IsStarted())
        {
            return false;
        }

        StopIncrementalSyncTimer();
        lock (_scheduleLock)
        {
            // While full or save sync is busy or starting, this retries after 1 second if RunAsap
            // is set, or after 10 seconds otherwise. The parse is (RunAsap ?? false) ? 1 : 10.
            if (_fullSync.IsRunning || _saveSync.IsRunning || _saveSyncStarting)
            {
                var intervalSeconds = args?.RunAsap ?? false ? 1 : 10;
                ScheduleNextIncrementalSync(intervalSeconds);
                return false;
            }

            // Every path below clears this flag once the incremental sync's own IsRunning covers
            // the window, or once it is clear no run will happen.
            _incrementalSyncStarting = true;
        }

        var forceRunIfNotOnWifi = args?.ForceRunIfNotOnWifi ?? false;
        var scheduleNext = true;
        var result = new SyncResult();
        if (ConnectionOk(forceRunIfNotOnWifi))
        {

            // With null args, as from the timer, none of the trigger checks match. A timer-driven
            // run therefore syncs only when SignalR is not connected. Otherwise SignalR-delivered
            // changes are relied on and only the reconnect logic runs.
            if (args?.TriggeredBy == SyncTrigger.Manual || args?.TriggeredBy == SyncTrigger.Timer || args?.TriggeredBy == SyncTrigger.Unknown || _signalRClient.State != HubConnectionState.Connected)
            {
                // Run sets the incremental sync's IsRunning before it returns its task.
                var run = _incrementalSync.Run(args?.ResourceChanges, _stoppingCancellationTokenSource.Token);
                _incrementalSyncStarting = false;
                result = await run;
                // Any other failure leaves scheduleNext false, so the incremental timer stays
                // stopped and the method returns false.
                scheduleNext = result.Success || result.UnhandledException || result.NetworkError;
            }
            else
            {
                _incrementalSyncStarting = false;
            }

            // only attempt to start SignalR after triggered by event or timer since the connection times out on its own
            if (!result.NetworkError && _syncService.UseSignalR() && _signalRClient.State == HubConnectionState.Disconnected)
            {
                await _signalRClient.Start();
            }

            if (result.NetworkError)
            {
                ConnectionOk(forceRunIfNotOnWifi);
            }
        }
        else
        {
            _incrementalSyncStarting = false;
        }

        if (scheduleNext)
        {
            // Rescheduling uses the full _syncTimerSeconds interval.
            ScheduleNextIncrementalSync();
        }

        // only do save sync if incremental is successful
        if (result.Success)
        {
            // The save sync is started without awaiting and receives the same event arguments.
            _ = RunSaveSync(args);
        }

        // InternalStart ignores this value.
        return scheduleNext;

    }
    private async Task RunSaveSync(ExecuteSyncEvent args = null)
    {
        if (!IsStarted())
        {
            return;
        }

        StopSaveSyncTimer();
        lock (_scheduleLock)
        {
            // Save waits for full and incremental sync, including an incremental run that has
            // passed its check but not yet set IsRunning. The retry comes after half the interval,
            // e.g. 30 seconds for 60, or after 1 second when RunAsap is set.
            if (_fullSync.IsRunning || _incrementalSync.IsRunning || _incrementalSyncStarting)
            {
                var intervalSeconds = args?.RunAsap ?? false ? 1 : _syncTimerSeconds / 2;
                ScheduleNextSaveSync(intervalSeconds);
                return;
            }

            _saveSyncStarting = true;
        }

        var result = new SyncResult();
        var forceRunIfNotOnWifi = args?.ForceRunIfNotOnWifi ?? false;
        if (ConnectionOk(forceRunIfNotOnWifi))
        {
            // Run sets the save sync's IsRunning before it returns its task.
            var run = _saveSync.Run(args, _stoppingCancellationTokenSource.Token);
            _saveSyncStarting = false;
            result = await run;
            if (result.NetworkError)
            {
                ConnectionOk(forceRunIfNotOnWifi);
            }
        }
        else
        {
            _saveSyncStarting = false;
        }

        // On any other failure the save timer stays stopped until an event or a successful
        // incremental sync starts save again.
        if (result.Success || result.NetworkError)
        {
            ScheduleNextSaveSync();
        }
    }
    private async Task RunFileSync(ExecuteSyncEvent args = null)
    {
        if (!IsStarted())
        {
            return;
        }

        StopFileSyncTimer();
        lock (_scheduleLock)
        {
            // File sync checks only full and incremental sync, so it can run at the same time as a
            // save sync.
            if (_fullSync.IsRunning || _incrementalSync.IsRunning)
            {
                var intervalSeconds = args?.RunAsap ?? false ? 1 : _syncTimerSeconds / 2;
                ScheduleNextFileSync(intervalSeconds);
                return;
            }
        }

        var forceRunIfNotOnWifi = args?.ForceRunIfNotOnWifi ?? false;
        if (ConnectionOk(forceRunIfNotOnWifi))
        {
            //download resources
            await _fileSync.Run(_stoppingCancellationTokenSource.Token);
            ConnectionOk(forceRunIfNotOnWifi);
        }

        // A background trigger gives half the interval, e.g. 30 seconds for 60. Any other trigger
        // passes null, which means the full interval.
        var intervalSeconds2 = args?.TriggeredBy == SyncTrigger.Background ? _syncTimerSeconds / 2 : default(int?);
        ScheduleNextFileSync(intervalSeconds2);

    }
    private void StopIncrementalSyncTimer()
    {
        _ = _incrementalSyncTimer.Change(Timeout.Infinite, Timeout.Infinite);
    }

    private void ScheduleNextIncrementalSync(int? intervalSeconds = default)
    {
        // The seconds are converted to milliseconds, and the period equals the due time, so the
        // timer repeats until it is changed. Each Run method stops its timer on entry and re-arms
        // it when done.
        var intervalMilliseconds = (intervalSeconds ?? _syncTimerSeconds) * 1000;
        _ = _incrementalSyncTimer.Change(intervalMilliseconds, intervalMilliseconds);
    }
    private void StopSaveSyncTimer()
    {
        _ = _saveSyncTimer.Change(Timeout.Infinite, Timeout.Infinite);
    }

    private void ScheduleNextSaveSync(int? intervalSeconds = default)
    {
        var intervalMilliseconds = (intervalSeconds ?? _syncTimerSeconds) * 1000;
        _ = _saveSyncTimer.Change(intervalMilliseconds, intervalMilliseconds);
    }

    private void StopFileSyncTimer()
    {
        _ = _fileSyncTimer.Change(Timeout.Infinite, Timeout.Infinite);
    }

    private void ScheduleNextFileSync(int? intervalSeconds = default)
    {
        var intervalMilliseconds = (intervalSeconds ?? _syncTimerSeconds) * 1000;
        _ = _fileSyncTimer.Change(intervalMilliseconds, intervalMilliseconds);
    }

    // return true if connection ok
    private bool ConnectionOk(bool forceRunIfNotOnWifi = false)
    {
        // It returns false, emitting SyncOffline or SyncWiFiOnly, when there is no connection or
        // when only Wi-Fi is allowed and Wi-Fi is off. An exception is logged and returns false
        // without an event.
        var result = true;

        try
        {
            if (!_connectionClient.IsConnected())
            {
                _eventBroker.Emit(new SyncEndedEvent(SyncStatusStates.SyncOffline));
                result = false;
            }
            else if (!forceRunIfNotOnWifi && !_connectionClient.IsWifiConnected() && _syncService.IsAutoSyncOnWifiOnly())
            {
                _eventBroker.Emit(new SyncEndedEvent(SyncStatusStates.SyncWiFiOnly));
                result = false;
            }
        }
        catch (Exception e)
        {
            _logger.LogWrappedError("Error getting connection info", e);
            result = false;
        }

        return result;
    }

    private void WaitWhileCancelling()
    {
        // The loop polls every 500 ms for at most about 10 seconds, roughly 20 polls. On timeout
        // it logs the error and Stop carries on regardless.
        var tokenSource = new CancellationTokenSource(10000); // fail if it takes more than 10 seconds

        while (_fullSync.IsRunning || _incrementalSync.IsRunning || _saveSync.IsRunning || _fileSync.IsRunning)
        {
            Thread.Sleep(500);
            if (tokenSource.Token.IsCancellationRequested)
            {
                _logger.LogError("Stopping sync scheduler timed out waiting for syncs to cancel");
                break;
            }
        }
    }
}
