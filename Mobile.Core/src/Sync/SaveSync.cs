/*
 * Runs an upload-only sync pass that pushes local resources to the server and then asks for
 * follow-up syncs by emitting events. A lock-protected _isRunning flag lets only one Run proceed
 * at a time; a second call while one is active returns an unset SyncResult immediately. Run emits
 * SyncStartedEvent and requests a full sync instead when no device is stored. Otherwise it
 * initialises the _sasClient cache and uploads, then emits SyncEndedEvent and any incremental sync
 * requests. Outcome flags on the returned SyncResult tell success, network loss and unexpected
 * errors apart.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Mobile.Common;
using Mobile.Common.Events;
using Mobile.Common.Services;
using Mobile.Core.Exceptions;
using Mobile.Core.Services;
using ExecuteSyncType = Mobile.Common.Enums.ExecuteSyncType;
using SyncResult = Mobile.Common.Sync.SyncResult;
using SyncStatusStates = Mobile.Common.Enums.SyncStatusStates;
using SyncTrigger = Mobile.Common.Enums.SyncTrigger;

namespace Mobile.Core.Sync
{
    public class SaveSync : Mobile.Common.Sync.ISaveSync
    {
        private readonly ILogger _logger;
        private readonly IEventBroker _eventBroker;
        private readonly IDeviceService _deviceService;
        private readonly ISasClient _sasClient;
        private readonly ISyncService _syncService;
        /// <summary>
        /// True while a Run is between its guard check and its finally block; checked and set under
        /// _isRunningLock.
        /// </summary>
        private bool _isRunning;
        private readonly object _isRunningLock = new object();

        public SaveSync(
            ILogger<SaveSync> logger, 
            IEventBroker eventBroker, 
            IDeviceService deviceService,
            ISasClient sasClient,
            ISyncService syncService)
        {
            _logger = logger;
            _eventBroker = eventBroker;
            _deviceService = deviceService;
            _sasClient = sasClient;
            _syncService = syncService;
        }

        public bool IsRunning
        {
            get
            {
                lock (_isRunningLock)
                {
                    return _isRunning;
                }
            }
        }

        /// <summary>
        /// Clears the flag directly so the next Run is accepted even if an earlier one is still
        /// recorded as running.
        /// </summary>
        public void Reset()
        {
            _isRunning = false;
        }

        public async Task<SyncResult> Run(CancellationToken cancellationToken = default)
        {
            // The cast selects the event overload with no arguments, so follow-up requests default
            // to a Manual trigger.
            return await Run(null as ExecuteSyncEvent, cancellationToken);
        }

        public async Task<SyncResult> Run(ExecuteSyncEvent args, CancellationToken cancellationToken = default)
        {
            var result = new SyncResult();

            // When the new sync path is off, nothing runs and the result keeps its default values.
            if (_syncService.UseNewSync() == false)
            {
                return result;
            }

            // Check and set happen inside one lock so two concurrent callers cannot both pass the
            // guard.
            lock (_isRunningLock)
            {
                if (_isRunning)
                {
                    return result;
                }
                _isRunning = true;
            }

            _eventBroker.Emit<SyncStartedEvent>();

            try
            {
                var device = _deviceService.GetDbDevice();


                // With no stored device, the upload is skipped and a full sync is requested
                // instead; the finally block still clears the flag.
                if (device == null)
                {
                    _eventBroker.Emit<ExecuteSyncEvent>(new ExecuteSyncEvent
                    {
                        SyncType = ExecuteSyncType.Full
                    });

                    return result;
                }

                _eventBroker.UpdateSyncText(Client.Core.BusinessLayer.JargonManager.SYNC_INPROGRESS, 0, 0);

                await _sasClient.InitCache(cancellationToken);
                // Stop requests are checked after cache initialisation; the StoppingException
                // catch below ends the run with no result flag set.
                cancellationToken.ThrowIfStopping();

                var afterSyncId = await _syncService.UploadAllResources(cancellationToken);

                _eventBroker.Emit<SyncEndedEvent>(new SyncEndedEvent(SyncStatusStates.SyncSuccess));
                // The flag is cleared before the follow-up events, so a handler that starts Run
                // again is not turned away by the guard.
                _isRunning = false;

                // Example: afterSyncId 5 with a NetworkRestored trigger emits two incremental
                // requests, the first carrying NetworkRestored and the second the default trigger.
                if (afterSyncId > 0)
                {
                    _eventBroker.Emit<ExecuteSyncEvent>(new ExecuteSyncEvent
                    {
                        SyncType = ExecuteSyncType.Incremental,
                        TriggeredBy = args?.TriggeredBy ?? SyncTrigger.Manual
                    });
                }

                if (args != null && args.TriggeredBy == SyncTrigger.NetworkRestored)
                {
                    _eventBroker.Emit<ExecuteSyncEvent>(new ExecuteSyncEvent
                    {
                        SyncType = ExecuteSyncType.Incremental
                    });
                }

                result.Success = true;
            }
            catch (StoppingException)
            {
            }
            catch (NetworkLostException)
            {
                result.NetworkError = true;
            }
            catch (Exception ex)
            {
                // Only this path reports SyncFail; stopping and network loss end without a
                // SyncEndedEvent.
                _logger.LogError(ex, "Save sync unhandled exception");
                _eventBroker.Emit<SyncEndedEvent>(new SyncEndedEvent(SyncStatusStates.SyncFail));
                result.UnhandledException = true;
            }
            finally
            {
                // Runs on every exit after the guard, including the early device return and caught
                // exceptions.
                _isRunning = false;
            }

            return result;
        }
    }
}
