/*
 * Coordinates data syncing and hands the work to a newer sync engine whenever
 * ISyncService.UseNewSync() is true. In the older path, requests from login, the timer, form saves
 * and queued e-mails all go through StartOrQueueSync. It starts one sync on a worker thread and
 * folds any later requests into a single pending slot, nextSyncType, which StartSyncType drains in
 * a loop before it restarts the full-sync timer and reports status. A full sync saves user data,
 * runs a chain of batch downloads, pulls the remaining data, uploads attachments and can end with
 * a database cleanup. The stop flags in SyncState are checked between these steps, so a stop takes
 * effect at the next check rather than at once.
 */
using Client.Core.BusinessLayer;
using Client.Core.DataAccessLayer;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer.Files;
using Client.Core.ServiceAccessLayer.WebServices;
using DrabeRia.Common.Contracts.Shared.Types;
using DrabeRia.Common.Utilities;
using Microsoft.Extensions.Options;
using Mobile.Common;
using Mobile.Common.Sync;
using ISyncService = Mobile.Common.ISyncService;
using StandardStorage;
using SyncObjectDef = DrabeRia.Common.Contracts.Shared.Types.SyncObjectDef;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mobile.Common.Enums;
using Mobile.Common.Events;

namespace Client.Core.ServiceAccessLayer.Sync
{
    public class SyncManager
    {
        /// <summary>
        /// Invoked once at the end of each StartSyncType run, after the status has been updated and
        /// before isSyncInProgress is cleared; WaitForSyncToFinish attaches a one-shot handler
        /// here.
        /// </summary>
        public System.Action OnSyncEndEvent;
        public SyncStatus SyncStatus { get; set; }

        /// <summary>
        /// Together with syncUpdateCompleteEvent this gates doPostSyncUpdates:
        /// EnableDelayedSyncUpdates arms the gate and CompleteSyncUpdates releases it, and the gate
        /// only applies outside production.
        /// </summary>
        private bool isSyncUpdateDelayed;
        private ManualResetEvent syncUpdateCompleteEvent = new ManualResetEvent(false);

        /// <summary>
        /// Set and cleared under lock(this) in StartSyncType; other methods read it without the
        /// lock as a quick check.
        /// </summary>
        private bool isSyncInProgress;
        /// <summary>
        /// True from the moment StartOrQueueSync hands a sync to a worker until StartSyncType
        /// returns, so a second worker is not dispatched before isSyncInProgress is set.
        /// </summary>
        private bool isSyncQueued;

        /// <summary>
        /// Manual behaves like Full except that it ignores the Wi-Fi-only setting; None marks an
        /// empty pending slot.
        /// </summary>
        public enum SyncType
        {
            None,
            Save,
            Full,
            Manual
        }

        /// <summary>
        /// Single pending-sync slot read by the StartSyncType loop; a Full request replaces a
        /// pending Save, and the slot is reset to None each time it is taken.
        /// </summary>
        private SyncType nextSyncType;

        /// <summary>
        /// The timer measures its interval from this value, so any full or manual sync, and a
        /// successful LoginSync, pushes the next timed full sync back.
        /// </summary>
        private DateTime lastSyncStartTime;
        /// <summary>
        /// Keeps StartSyncType from starting a second timer loop while one is already waiting.
        /// </summary>
        private bool timerRunning = false; 
        private SyncProvider syncProvider;
        /// <summary>
        /// Only StartBackgroundSync sets this back to Active; StopBackgroundSync and ForceSyncStop
        /// set the two stop states.
        /// </summary>
        private SyncState SyncState;
        /// <summary>
        /// ForceStop counts as stopped here too, so it blocks everything that BackgroundSyncStopped
        /// blocks.
        /// </summary>
        public bool IsBackgroundSyncStopped
        {
            get
            {
                return SyncState == SyncState.BackgroundSyncStopped || SyncState == SyncState.ForceStop;
            }
        }
        public bool IsAllSyncingStopped
        {
            get
            {
                return SyncState == SyncState.ForceStop;
            }
        }
        /// <summary>
        /// Starts true so the timer can queue syncs without a LoginSync; LoginSync sets it false
        /// until its sync succeeds and the credentials have been stored.
        /// </summary>
        private bool didLoginSyncCompleteSuccessfully = true;
        /// <summary>
        /// Milliseconds; used as the delay of StartTimerForNextFullSync.
        /// </summary>
        public int TimerInterval { get; set; }

        public event ObjectReceivedEventHandler ObjectReceived;
        /// <summary>
        /// True only when the last doPostSyncUpdates ran to its end without hitting a stop check.
        /// </summary>
        public bool IsSyncUpdateComplete { get; private set; }
        /// <summary>
        /// When true, the next full sync that gets past every download step ends with
        /// doDatabaseCleanup, which clears it.
        /// </summary>
        public bool DataCleanupNeeded { get; set; }

        #region Constructor
        /// <summary>
        /// A managment tool for all the syncing.  Create a new one, then start the sync, 
        /// ONLY when one hasn't been created and passed to this one.
        /// </summary>
        public SyncManager(bool throwExceptions = true)
        {
            // With throwExceptions false, a failure here leaves syncProvider or SyncStatus
            // unassigned and construction continues.
            try
            {
                syncProvider = new SyncProvider();
                SyncStatus = new SyncStatus();
            }
            catch (Exception ex)
            {
                if (throwExceptions)
                {
                    throw ex;
                }
            }

            // Runs even when the try block failed, so TimerInterval always has a value.
            RefreshSyncTimer();
        }



        /// <summary>
        /// SyncTimer is in seconds and is converted to milliseconds, e.g. 30 gives 30000; a missing
        /// store or client, or a value of zero or below, gives 60000.
        /// </summary>
        public void RefreshSyncTimer()
        {
            if (Services.IsSet<CredentialStore>() && Services.Get<CredentialStore>().Client != null && Services.Get<CredentialStore>().Client.SyncTimer > 0)
            {
                TimerInterval = Services.Get<CredentialStore>().Client.SyncTimer * 1000;
            }
            else
            {
                TimerInterval = 60000;
            }
        }
        #endregion
        #region Sync Progress Updates

        /// <summary>
        /// Sets the sync progress display text.
        /// </summary>
        /// <param name="prefix">Text.</param>
        /// <param name="num">Current item number.</param>
        /// <param name="total">Total number of items.</param>
        public void SetSyncStatusText(string prefix, int num = 0, int total = 0)
        {
            SyncStatus.SetSyncStatusText(prefix, num, total);
        }

        #endregion

        #region Start Sync
        /// <summary>
        /// Starts a full sync of all the data.  Starts and stops activity.
        /// </summary>
        public async Task<WSResult> StartSyncAfterLoginAndPostDeviceInfo()
        {
            // The scheduler is started in both modes; with the new engine the method returns
            // success without touching credentials or the timer.
            Services.Get<Mobile.Common.Sync.ISyncScheduler>().Start();
            if (Services.Get<ISyncService>().UseNewSync())
            {
                return WSResult.Success;
            }
            CredentialStore store = Services.Get<CredentialStore>();

            // Without stored credentials nothing is started and Error is returned.
            if (await store.GetCredentials() != null)
            {
                try
                {
                    // Don't wait for Send Device Info.  User can upload forms till the device info is actually sent.
                    if (store.Client.SyncTimer > 0)
                    {
                        TimerInterval = store.Client.SyncTimer * 1000;
                    }
                    else
                    {
                        TimerInterval = 60000;
                    }

                    // Makes the first full sync after login end with the database cleanup.
                    DataCleanupNeeded = true;
                    StartBackgroundSync(SyncType.Full, true);
                    return WSResult.Success;
                }
                catch (Exception ex)
                {
                    Logger.LogException("Start Sync Failed", ex);
                    // Exceptions are logged and then mapped to a WSResult by the WebService helper
                    // instead of being rethrown.
                    return WebService.GenerateWSResultFromHttpClientException(ex);
                }
            }
            return WSResult.Error;
        }

        /// <summary>
        /// Waits for sync to finish (for up to a millisecond timeout)
        /// </summary>
        /// <param name="millisecondsTimeout">Milliseconds timeout.</param>
        public void WaitForSyncToFinish(int millisecondsTimeout)
        {
            // Returns at once when no sync is running; otherwise it blocks the calling thread. The
            // handler removes itself when it fires, and on a timeout it stays attached until the
            // next sync end.
            if (isSyncInProgress)
            {
                var resetEvent = new ManualResetEvent(false);
                System.Action onSyncEnd = null;
                onSyncEnd = () =>
                            {
                                OnSyncEndEvent -= onSyncEnd;
                                resetEvent.Set();
                            };
                OnSyncEndEvent += onSyncEnd;
                if (!resetEvent.WaitOne(millisecondsTimeout))
                {
                    Logger.Log(LogLevel.Error, "WaitForSyncToFinish timed out waiting for sync");
                }
            }
        }

        /// <summary>
        /// Runs given function, capturing and logging inner and outer exceptions.
        /// </summary>
        /// <param name="FunctionToLog">Function to log.</param>
        private async Task LogExceptions(Func<Task> FunctionToLog)
        {
            // Swallows every exception so the caller carries on; an AggregateException is unpacked
            // and each inner exception is logged on its own.
            try
            {
                await FunctionToLog();
            }
            catch (AggregateException ae)
            {
                foreach (Exception innerException in ae.InnerExceptions)
                {
                    Logger.LogException(innerException);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
        #endregion

        #region External sync operations (forms and background)
        /// <summary>
        /// Starts the sync of the desired type.  Note: this is sent to a background task/thread, because
        /// we need to be able to stop it.
        /// </summary>
        /// <param name="syncType">Sync type.</param>
        public void StartBackgroundSync(SyncType syncType = SyncType.Full, bool runImmediately = true)
        {
            // With the new engine, syncType and runImmediately are ignored and an incremental,
            // timer-triggered sync event is emitted from a worker thread.
            if (Services.Get<ISyncService>().UseNewSync())
            {
                Threads.InvokeToWorkerThread(() =>
                {
                    Services.Get<IEventBroker>().Emit(new ExecuteSyncEvent()
                                                      {
                                                          SyncType =
                                                              ExecuteSyncType.Incremental,
                                                          TriggeredBy = SyncTrigger.Timer
                                                      });
                });
                return;
            }
            // Clears any earlier stop so that StartSyncType and doPostSyncUpdates will run again.
            SyncState = SyncState.Active;
            if (runImmediately)
            {   // We want to do a full sync, but not necessarily restart the timer, because we may have done a save
                StartOrQueueSync(syncType);
            }
            else
            {
                // Without an immediate run, only the timer is started; the first sync comes once
                // TimerInterval has passed since lastSyncStartTime.
                Threads.InvokeToWorkerThread(async () => { await StartTimerForNextFullSync(); });
            }
        }

        public void StopBackgroundSync()
        {
            // The scheduler is stopped in both modes. In the older path, setting the state makes
            // StartSyncType return early and makes doPostSyncUpdates stop at its next check, while
            // a SyncProvider call already under way keeps going.
            Services.Get<ISyncScheduler>().Stop();
            if (Services.Get<ISyncService>().UseNewSync())
            {
                return;
            }
            SyncState = SyncState.BackgroundSyncStopped;
        }

        /// <summary>
        /// Uses TryGet throughout so it can run when services are not registered; unlike
        /// StopBackgroundSync, it also cancels in-flight HTTP requests in the older path.
        /// </summary>
        public void ForceSyncStop()
        {
            if (Services.TryGet<ISyncScheduler>(out var syncScheduler))
            {
                syncScheduler.Stop();
            }
            if (Services.TryGet<ISyncService>(out var syncService))
            {
                if (syncService.UseNewSync())
                {
                    return;
                }
            }
            SyncState = SyncState.ForceStop;
            if (Services.TryGet<HttpClientManager>(out var httpClientManager))
            {
                httpClientManager.CancelAllRequests();
            }
        }

        /// <summary>
        /// Start a full sync on a delay.
        /// </summary>
        /// <returns>The timer for next full sync.</returns>
        private async Task StartTimerForNextFullSync()
        {
            // The first wait is the full interval; after each wait the remaining time is
            // recomputed from lastSyncStartTime. Example: interval 60000 and a sync starting 20 s
            // into the wait leaves 20000 ms still to wait; a result of zero or less ends the loop.
            Logger.Log(LogLevel.Debug, "Start Sync Timer");
            timerRunning = true;
            int delayInterval = TimerInterval;
            while (delayInterval > 0)
            {
                await Task.Delay(delayInterval);
                delayInterval =
                    (int)(lastSyncStartTime.AddMilliseconds(TimerInterval) - DateTime.Now).TotalMilliseconds;
            }
            // If the timer does not queue a sync here, the loop ends and no timer runs until a
            // later StartSyncType or StartBackgroundSync starts one.
            if (didLoginSyncCompleteSuccessfully && Services.Get<CredentialStore>().IsLoggedIn &&
                !IsBackgroundSyncStopped)
            {
                Logger.Log(LogLevel.Debug, "Queue Full Sync from background timer");
                StartOrQueueSync(SyncType.Full);
            }
            timerRunning = false;
        }
        #endregion

        #region Internal Sync Operation
        /// <summary>
        /// Login sync, then check the result to tell the user the login was successful or not
        /// </summary>
        /// <returns>The sync.</returns>
        /// <param name="credentials">Credentials.</param>
        public virtual async Task<ReturnValue<WSResult, string>> LoginSync(Credential credentials)
        {
            // Blocks timer-driven full syncs until this login sync succeeds, and clears any
            // pending sync.
            didLoginSyncCompleteSuccessfully = false;
            var result = WSResult.FailedOther;
            nextSyncType = SyncType.None;

            DoSyncResult loginResultObj = null;
            // If DoLoginSync throws, the exception is logged and swallowed, result stays
            // FailedOther and the returned message carries no error info.
            await LogExceptions(async () =>
                                {
                                    Logger.Log(LogLevel.Debug, "Start Login Sync");
                                    loginResultObj = await syncProvider.DoLoginSync(credentials);
                                    // When the server selects the new engine, the status event and
                                    // the result are skipped here.
                                    if (loginResultObj.UseNewSync)
                                    {
                                        return;
                                    }
                                    result = loginResultObj.WSResult;

                                    FireSyncStatusUpdateEvent(SyncStatusUpdateArgs.UpdateStageEnum.EndRetrieveNewData, loginResultObj.Created, loginResultObj.Updated, loginResultObj.Deleted);
                                    Logger.Log(LogLevel.Debug, "Finish Login Sync");
                                });
            // Switches this client to the new engine before starting the scheduler.
            if (loginResultObj?.UseNewSync == true)
            {
                Services.Get<ISyncService>().SetUseNewSync();
                // The new engine's calls need the token, so the credentials are stored before it starts.
                await Services.Get<CredentialStore>().SetCredentials(credentials);
            }
            // Called in both modes; in the older path its result is discarded.
            var newSyncSchedulerResult = await StartNewSyncScheduler();
            if (loginResultObj?.UseNewSync == true)
            {
                return newSyncSchedulerResult;
            }

            if (result == WSResult.Success)
            {
                CredentialStore store = Services.Get<CredentialStore>();
                await store.SetCredentials(credentials);
                // Reads the credentials back and throws out of LoginSync if they were not stored,
                // leaving didLoginSyncCompleteSuccessfully false.
                if (await store.GetCredentials() == null)
                {
                    throw new Exception("Unable to store credentials username: " + credentials.Username);
                }
                didLoginSyncCompleteSuccessfully = true;
                // Give us enough time to simulate a delay from the login.
                lastSyncStartTime = DateTime.Now;
                // Persisted through the LastSyncTime setter, so the server-side change window
                // starts at this login.
                LastSyncTime = DateTime.Now;
                Logger.Log(LogLevel.Debug, "Start Background Sync Timer");
                // Runs the first full sync immediately; its own start time then replaces
                // lastSyncStartTime for the timer.
                StartBackgroundSync(SyncType.Full, true);
            }
            // The message is built even on success; a null result object yields an empty suffix.
            return new ReturnValue<WSResult, string>(result, "LoginSync error: " + loginResultObj?.ErrorInfo);
        }

        /// <summary>
        /// Maps the scheduler's true or false start result to Success or SyncFailed.
        /// </summary>
        private async Task<ReturnValue<WSResult, string>> StartNewSyncScheduler()
        {
            var syncResult = await Services.Get<ISyncScheduler>().StartAsync();
            return syncResult
                ? new ReturnValue<WSResult, string>(WSResult.Success, "Sync started")
                : new ReturnValue<WSResult, string>(WSResult.SyncFailed, "Sync failed");
        }

        /// <summary>
        /// Starts one submit type (save or full). Will queue up additional calls if necessary.
        /// This is the core call to manage when the syncing is going to happen.  This will make 
        /// sure we don't have multiple syncs at once and/or take the add'l calls and queue them.
        /// </summary>
        /// <param name="syncType">Sync type.</param>
        /// <param name="formId">Optional form id.</param>
        private void StartOrQueueSync(SyncType syncType, string formId = null)
        {
            // Three cases: nothing running and nothing dispatched, where the sync starts on a
            // worker; a sync running, where the request goes to the pending slot; or a dispatch
            // pending before isSyncInProgress is set, where the request falls through both checks
            // and is not recorded.
            if (!isSyncInProgress)
            {
                if (!isSyncQueued)
                {
                    isSyncQueued = true;
                    Logger.Log(LogLevel.Debug, "Run sync type: " + syncType.ToString());
                    Threads.InvokeToWorkerThread(async () =>
                    {
                        // Cleared only after StartSyncType returns, including when it returns
                        // early because syncing is stopped or another run holds the lock.
                        await StartSyncType(syncType, formId);
                        // Need to reset this. isSyncQueued was causing background syncs to halt after login.
                        // if the login took long enough such that the background sync from StartBackgroundSync was still in progress when the manual one ran,
                        // the isSyncQueued would remain true and the background sync would never execute.
                        isSyncQueued = false;
                    });
                }
            }
            else
            {
                // Example: the slot holds Save and a Full arrives, so the slot becomes Full; the
                // slot holds Full and a Save arrives, so the Save is dropped; a Manual request is
                // dropped whenever anything is already pending.
                if (nextSyncType == SyncType.None)
                {   // No next sync so this will do
                    Logger.Log(LogLevel.Debug, "Queue sync type: " + syncType.ToString());
                    nextSyncType = syncType;
                }
                else if (syncType == SyncType.Full && nextSyncType == SyncType.Save)
                {   // wanted a full, but only save was queued. Go ahead and make the next sync a full
                    Logger.Log(LogLevel.Debug, "Queue full sync");
                    nextSyncType = SyncType.Full;
                }
                else
                {
                    Logger.Log(LogLevel.Debug, "Don't queue sync type: " + syncType.ToString());
                }
            }
        }

        /// <summary>
        /// Manual syncs are never blocked; other types are blocked only when the setting parses as
        /// true and there is no Wi-Fi, so a missing or unparseable setting means no restriction.
        /// </summary>
        private bool IsAutoSyncAndNotConnectedToWifi(SyncType syncType)
        {
            var settingString = Services.Get<Database>().GetSettingByKey("AutoSyncOnlyOnWifi");
            return syncType != SyncType.Manual && Boolean.TryParse(settingString, out bool isAutoSyncOnlyOnWifi) && isAutoSyncOnlyOnWifi && !Services.Get<ConnectionManagerBase>().IsConnectedToWifi();
        }

        /// <summary>
        /// Starts the sync of one sync type (save or full).
        /// </summary>
        /// <param name="syncType">Sync type.</param>
        /// <param name="formId">Form identifier.</param>
        private async Task StartSyncType(SyncType syncType, string formId = null)
        {
            // Checked before taking the lock, so a stopped manager returns without touching
            // isSyncInProgress.
            if (IsBackgroundSyncStopped)
            {
                return;
            }
            // Makes the check and the set one atomic step, so two workers cannot both enter; the
            // second one returns without running its type.
            lock (this)
            {
                if (isSyncInProgress)
                {
                    return;
                }
                isSyncInProgress = true;
            }
            // Per the doc comments on the public entry points, this path must be on a background
            // thread.
            Threads.EnsureIsWorkerThread();

            SyncStatus.UpdateSyncStatusStart();
            var currentSyncType = syncType;
            var syncResult = WSResult.FailedOther;
            // Runs the current type, then takes the pending slot and clears it, ending when the
            // slot is empty. Example: a Save is running and a Full is queued, so the Full runs
            // next and the loop then ends. syncResult reflects only the last iteration.
            while (currentSyncType != SyncType.None)
            {
                // An offline or Wi-Fi-blocked iteration does nothing but still takes the pending
                // slot, so a queued type is dropped rather than retried.
                if (!Services.Get<ConnectionManagerBase>().HasConnection())
                {
                    syncResult = WSResult.NoConnection;
                }
                else if (IsAutoSyncAndNotConnectedToWifi(currentSyncType))
                {
                    syncResult = WSResult.NoWifi;
                }
                else
                {
                    await LogExceptions(async () =>
                    {
                        if (currentSyncType == SyncType.Full || currentSyncType == SyncType.Manual)
                        {
                            // Drops cached time zone data before each full sync.
                            TimeZoneInfo.ClearCachedData();
                            // Need to send the form up first so it gets templateLastUpdated.
                            // Otherwise, we can get a template that is older than the form we upload
                            lastSyncStartTime = DateTime.Now;
                            Logger.Log(LogLevel.Debug, "Start full sync");
                            // SyncAllData saves pending user data before it downloads anything,
                            // which the comments above rely on.
                            syncResult = await SyncAllData();
                            if (syncResult == WSResult.Success)
                            {
                                // The start time is stored rather than the end time, so the next
                                // request to the server covers changes made while this sync ran.
                                LastSyncTime = lastSyncStartTime;
                            }
                            else if (syncResult == WSResult.Forbidden)
                            {
                                FullScreenAlert.ShowUserDeactivatedAlert();
                            }
                            // Checked after every full or manual sync, whatever the result.
                            if (syncProvider.RevokeAccess)
                            {
                               await Services.Get<LoginManager>().TryLogout(true);
                            }
                            Logger.Log(LogLevel.Debug, "End full sync");
                        }
                        else if (currentSyncType == SyncType.Save && formId == null)
                        {
                            Logger.Log(LogLevel.Debug, "Start save sync");
                            syncResult = await syncProvider.SaveAllUserData();
                            Logger.Log(LogLevel.Debug, "End save sync");
                        }
                        else if (currentSyncType == SyncType.Save && formId != null)
                        {
                            Logger.Log(LogLevel.Debug, "Start form sync");
                            syncResult = await syncProvider.SaveSpecificForm(formId);
                            Logger.Log(LogLevel.Debug, "End form sync");
                            // Cleared so that a later Save taken from the pending slot in the same
                            // loop saves all user data instead of repeating this form.
                            formId = null;
                        }
                        else
                        {
                            Logger.Log(LogLevel.Warning, "Unhandled sync type: " + currentSyncType.ToString());
                        }
                        // Emitted after every branch that did not throw, including the
                        // unhandled-type branch.
                        Services.Get<IEventBroker>().Emit(new ExecuteSyncEvent(){ SyncType = ExecuteSyncType.Logs});
                    });
                }
                // The slot is read and cleared without the lock; a request arriving between these
                // two lines is lost.
                currentSyncType = nextSyncType;
                nextSyncType = SyncType.None;
            }

            // start the timer again (if not running)
            if (!timerRunning)
            {
                Threads.InvokeToWorkerThread(async () => { await StartTimerForNextFullSync(); });
            }

            // The initial value is always overwritten; any result other than the three listed,
            // such as Forbidden, is shown as SyncFail.
            SyncStatusStates status = SyncStatusStates.SyncInProgress;
            switch (syncResult)
            {
                case WSResult.Success:
                    status = SyncStatusStates.SyncSuccess;
                    break;
                case WSResult.NoConnection:
                    status = SyncStatusStates.SyncOffline;
                    break;
                case WSResult.NoWifi:
                    status = SyncStatusStates.SyncWiFiOnly;
                    break;
                default:
                    status = SyncStatusStates.SyncFail;
                    break;
            }
            SyncStatus.UpdateSyncStatusEnd(status, LastSyncTime);
            FireSyncEndEvent();
            // Cleared last, so end-event handlers run while isSyncInProgress is still true.
            lock (this)
            {
                isSyncInProgress = false;
            }
        }

        /// <summary>
        /// With the new engine a generic save event is emitted and formId is ignored; otherwise a
        /// null formId saves all user data and a value saves only that form.
        /// </summary>
        public void SaveForm(string formId = null)
        {
            if (Services.Get<ISyncService>().UseNewSync())
            {
                Services.Get<IEventBroker>().Emit(new ExecuteSyncEvent()
                                                  {
                                                      SyncType = ExecuteSyncType.Save
                                                  });
                return;
            }
            StartOrQueueSync(SyncType.Save, formId);
        }

        /// <summary>
        /// Does a full data update. Note: this must run on a background thread, since it calls EnsureIsWorkerThread.
        /// </summary>
        public void FullSync()
        {
            // Goes through the queue, so the sync runs on a worker thread, or is merged into the
            // pending slot while another sync is running.
            StartOrQueueSync(SyncType.Full);
        }

        /// <summary>
        /// Does a full data update. Note: this must run on a background thread, since it calls EnsureIsWorkerThread.
        /// </summary>
        public async Task StartFullSync()
        {
            // Skips the queue: if a sync is running, nothing is queued, and otherwise the sync
            // runs on the caller's thread.
            if (isSyncInProgress)
            {
                return;
            }
            await StartSyncType(SyncType.Full);
        }

        /// <summary>
        /// Save all data, then get new file and upload/download attachements
        /// </summary>
        private async Task<WSResult> SyncAllData()
        {
            // A failed save ends the whole sync with that result, so nothing is downloaded.
            var saveResult = await syncProvider.SaveAllUserData();
            if (saveResult != WSResult.Success)
            {
                // If there's a failure in here, return for huge reasons.
                return saveResult;
            }
            // The post-sync downloads run before the main provider sync and may run a second time
            // after it.
            await doPostSyncUpdates();

            // Now run the rest of the sync
            var syncResult = await syncProvider.SyncAllData();
            FireSyncStatusUpdateEvent(SyncStatusUpdateArgs.UpdateStageEnum.EndRetrieveNewData, syncResult.Created, syncResult.Updated, syncResult.Deleted);

            // SuccessWithUpdateRequired repeats the post-sync downloads and then continues as a
            // success; any other non-success result returns before attachments are handled.
            if (syncResult.WSResult == WSResult.SuccessWithUpdateRequired)
            {
                await doPostSyncUpdates();
            }
            else if (syncResult.WSResult != WSResult.Success)
            {
                return syncResult.WSResult;
            }

            // The upload result is not checked, so attachment problems do not change the returned
            // result.
            await syncProvider.SaveAllAttachmentsAsync();

            await Services.Get<FileManagementService>().DownloadFileAttachmentsFromGateway(0, 200);

            // Reached only when every earlier step succeeded, so a failed sync leaves
            // DataCleanupNeeded set for the next one.
            if (DataCleanupNeeded)
            {
                await doDatabaseCleanup();
            }

            return WSResult.Success;
        }

        /// <summary>
        /// Do a Data Cleanup after the first sync
        /// </summary>
        private async Task doDatabaseCleanup()
        {
            // If CompareData returns null, nothing is deleted and the flag is still cleared; if
            // anything throws, the flag stays true and the cleanup is retried on the next full
            // sync.
            await Task.Run(async () =>
                           {
                               var syncdef = await syncProvider.CompareData();
                               if (syncdef == null)
                               {
                                   return;
                               }


                               // Template resources are deleted for templates picked using the ids
                               // in the compare result, before DeleteData removes the records.
                               var existingTemplates = Services.Get<Database>().GetTemplatesThatNeedCleanup(
                                                                                                            syncdef
                                                                                                              .Templates
                                                                                                              .Select(
                                                                                                                 x => x
                                                                                                                     .Id
                                                                                                                     .ToString()));
                               foreach (var existingTemplate in existingTemplates)
                               {
                                   await syncProvider.DeleteTemplateResources(existingTemplate);
                               }

                               syncProvider.DeleteData(syncdef);
                               // The form ids are taken from the same compare result, so the
                               // attachment files go together with the deleted forms.
                               var formIds = syncdef.Forms.Select(x => x.Id.ToString()).ToList();
                               await syncProvider.DeleteFileAttachmentsForForms(formIds);
                           });

            DataCleanupNeeded = false;
        }

        /// <summary>
        /// Do all post-sync updates.  Forms, thumbnails, templates, etc.
        /// </summary>
        private async Task doPostSyncUpdates()
        {
            // Stays false whenever a stop check below returns early.
            IsSyncUpdateComplete = false;

            // Missing environment info counts as production, so the delay gate is not applied.
            var isEnvProduction = EnvironmentInfoManager.EnvironmentInfo?.IsProductionEnvironment ?? true;
            // Blocks the worker thread with no timeout until CompleteSyncUpdates signals the
            // event.
            if (isSyncUpdateDelayed && !isEnvProduction)
            {
                // Block until syncUpdateCompleteEvent is signalled by a call to CompleteSyncUpdates()
                syncUpdateCompleteEvent.WaitOne();
            }

            if (IsBackgroundSyncStopped)
            {
                return;
            }

            var database = Services.Get<Database>();
            // The pending update info is stored as JSON; it is shown once and then cleared so
            // later syncs do not show it again.
            var updateString = database.GetSettingByKey("UpdateInfo");
            var updateInfo = updateString?.FromJson<UpdateInfoDto>();
            if (updateInfo != null)
            {
                // Kick off the service without awaiting it, we do not need to wait, we can continue the sync
                Services.Get<ISyncService>().ShowUpdateAlert(updateInfo);
                database.SetSetting("UpdateInfo", null);
            }
            // Each step reports what it downloaded as the updated list of a status event. Forms,
            // recent items, data sources and tags only run when the provider flags call for them,
            // while templates, thumbnails and PDFs always run.
            if (syncProvider.HasNewRecentForm)
            {
                var recentForms = await syncProvider.BatchDownloadRecentFormsAsync();
                FireSyncStatusUpdateEvent(SyncStatusUpdateArgs.UpdateStageEnum.EndDownloadRecentForms, null, recentForms?.ToList<object>());
            }
            if (IsBackgroundSyncStopped)
            {
                return;
            }
            if (syncProvider.HasNewRecentTemplates)
            {
                var recentTemplates = await syncProvider.BatchDownloadRecentTemplatesAsync();
                FireSyncStatusUpdateEvent(SyncStatusUpdateArgs.UpdateStageEnum.EndDownloadRecentTemplates, null, recentTemplates?.ToList<object>());
            }
            if (IsBackgroundSyncStopped)
            {
                return;
            }
            if (syncProvider.HasNewForm)
            {
                var newForms = await syncProvider.BatchDownloadFormsAsync();
                FireSyncStatusUpdateEvent(SyncStatusUpdateArgs.UpdateStageEnum.EndDownloadForms, null, newForms?.ToList<object>());
            }
            if (IsBackgroundSyncStopped)
            {
                return;
            }
            // Runs on every call, not behind a provider flag like the form steps above.
            var updatedTemplates = await syncProvider.BatchDownloadTemplatesAsync();
            FireSyncStatusUpdateEvent(SyncStatusUpdateArgs.UpdateStageEnum.EndDownloadTemplates, null, updatedTemplates?.ToList<object>());
            if (IsBackgroundSyncStopped)
            {
                return;
            }
            var thumbnails = await syncProvider.BatchDownloadThumbnailsAsync();
            FireSyncStatusUpdateEvent(SyncStatusUpdateArgs.UpdateStageEnum.EndDownloadThumbnails, null, thumbnails?.ToList<object>());

            if (IsBackgroundSyncStopped)
            {
                return;
            }
            
            if (syncProvider.HasNewDataSource)
            {
                // The only step typed explicitly; like the others its result is passed as a list
                // of objects.
                IEnumerable<DataSource> dataSources = await syncProvider.BatchDownloadDataSourcesAsync();
                FireSyncStatusUpdateEvent(SyncStatusUpdateArgs.UpdateStageEnum.EndDownloadDatasources, null, dataSources?.ToList<object>());
            }
            if (IsBackgroundSyncStopped)
            {
                return;
            }
            if (syncProvider.TagsNeedDownloading)
            {
                await syncProvider.DownloadTagsAsync();
                // Tags raise an event with three empty lists, since this step returns no objects.
                FireSyncStatusUpdateEvent(SyncStatusUpdateArgs.UpdateStageEnum.EndDownloadTags, null, null, null);
            }

            if (IsBackgroundSyncStopped)
            {
                return;
            }
            // Resources are fetched after templates and thumbnails, so they cover the templates
            // downloaded earlier in this call.
            var updatedPdfs = await syncProvider.BatchDownloadTemplatePDFsAsync();
            FireSyncStatusUpdateEvent(SyncStatusUpdateArgs.UpdateStageEnum.EndDownloadTemplateResources, null, updatedPdfs?.ToList<object>());

            if (IsBackgroundSyncStopped)
            {
                return;
            }

            // Reached only when no stop check fired during the whole chain.
            IsSyncUpdateComplete = true;
        }

        /// <summary>
        /// Downloads the form and media.
        /// </summary>
        /// <param name="id">Identifier.</param>
        public async Task<bool> DownloadForm(string id)
        {
            // Runs straight through the provider, outside the queue and the in-progress flag.
            return await syncProvider.DownloadFormAsync(id);
        }

        /// <summary>
        /// Downloads the template.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="versionId">Version identifier.</param>
        public async Task<Template> DownloadTemplate(string id, string versionId)
        {
            // The thumbnail is fetched only for a template that came back; null passes through to
            // the caller.
            var downloadedTemplate = await syncProvider.DownloadTemplateAsync(id, versionId);
            if (downloadedTemplate != null)
            {
                await syncProvider.DownloadThumbnailAsync(downloadedTemplate);
            }
            return downloadedTemplate;
        }

        /// <summary>
        /// Only save user data that needs to be saved when we are doing a logout.
        /// </summary>
        public virtual bool SaveUserDataOnLogout()
        {
            // Blocks the caller until the worker-thread call finishes or WaitOnWorkerThread
            // returns false, which is logged as a timeout. With the new engine it runs the save
            // sync with no cancellation token.
            if (Services.Get<ISyncService>().UseNewSync())
            {
                try
                {
                    if (!Threads.WaitOnWorkerThread(async t => { await Services.Get<ISaveSync>().Run(default(CancellationToken)); }))
                    {
                        Logger.Log(LogLevel.Error, "Time out executing SaveDataAsync");
                        return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    return false;
                }
            }

            // Clears the pending slot so that a running StartSyncType loop stops after its current
            // type.
            nextSyncType = SyncType.None;
            try
            {
                var result = WSResult.Success;
                // The result is captured by the closure; attachments are uploaded only after a
                // successful save, and their outcome does not affect the returned value.
                if (!Threads.WaitOnWorkerThread(async t =>
                                                {
                                                    result = await syncProvider.SaveAllUserData();
                                                    // Also save any attachements and their media
                                                    if (result == WSResult.Success)
                                                    {
                                                        await syncProvider.SaveAllAttachmentsAsync();
                                                    }
                                                }))
                {
                    Logger.Log(LogLevel.Error, "Time out executing SaveDataAsync");
                    return false;
                }

                return result == WSResult.Success;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// In-memory copy of the stored time, so reads after a set skip the database and the parse.
        /// </summary>
        private DateTime? tempLastSyncTime;

        /// <summary>
        /// The last time we started a successful full sync.  Note, this date gets passed to the server each time to 
        /// do the affected sync full sync.
        /// </summary>
        /// <value>The last sync time.</value>
        public DateTime LastSyncTime
        {
            get
            {
                // Falls back to the stored setting and then to a fixed default date when the
                // setting is null or empty.
                if (tempLastSyncTime != null)
                {
                    return tempLastSyncTime.Value;
                }
                var date = Services.Get<Database>().GetSettingByKey("lastSyncTime");
                return !string.IsNullOrEmpty(date) ? Dates.Parse(date, 0d).DateTime : new DateTime(2014, 9, 1);
            }
            set
            {
                tempLastSyncTime = value;
                // Sets the in-memory value and the stored setting together, so later reads get the
                // same value from either source.
                Services.Get<Database>().SetSetting("lastSyncTime", value.ToString());
            }
        }

        #endregion

        #region SyncEvents

        /// <summary>
        /// Null lists are replaced with empty ones, so handlers never see null; the post-sync steps
        /// pass their downloads as the updated list.
        /// </summary>
        internal void FireSyncStatusUpdateEvent(SyncStatusUpdateArgs.UpdateStageEnum stage, IList<object> created = null, IList<object> updated = null, IList<object> deleted = null)
        {
            if (created == null)
            {
                created = new List<object>();
            }
            if (updated == null)
            {
                updated = new List<object>();
            }
            if (deleted == null)
            {
                deleted = new List<object>();
            }
            OnSyncStatusUpdateEvent?.Invoke(new SyncStatusUpdateArgs { UpdateStage = stage, CreatedObjects = created, UpdatedObjects = updated, DeletedObjects = deleted });
        }

        private void FireSyncEndEvent()
        {
            OnSyncEndEvent?.Invoke();
        }

        /// <summary>
        /// A public delegate field, so assigning to it replaces any earlier handler instead of
        /// adding one.
        /// </summary>
        public System.Action<SyncStatusUpdateArgs> OnSyncStatusUpdateEvent;

        #endregion
        /// <summary>
        /// Stores the message in the database and then queues a Save sync to send it; unlike
        /// SaveForm it does not check for the new engine. It reads CurrentUser without a null
        /// check, and with includeCC the copy goes to the user's username.
        /// </summary>
        public void SendEmail(string formId, string to, bool includeCC, string subject, string text, string pages)
        {
            var queuedMessage = new QueuedMessage();
            var user = Services.Get<CredentialStore>().CurrentUser;
            queuedMessage.Id = Guid.NewGuid().ToString();
            queuedMessage.formId = formId;
            queuedMessage.to = to;
            if (includeCC)
            {
                queuedMessage.cc = user.Username;
            }
            queuedMessage.subject = subject;
            queuedMessage.text = text;
            queuedMessage.displayFrom = user.FirstName + " " + user.LastName;
            queuedMessage.domain = user.Id.ToString();
            queuedMessage.pages = pages;
            queuedMessage.timeOffset = "";

            Services.Get<Database>().AddMessage(queuedMessage);

            StartOrQueueSync(SyncType.Save);
        }

        private int newFormCount;
        /// <summary>
        /// Every set raises ObjectReceived with both counts, template count first, even when the
        /// value has not changed.
        /// </summary>
        public int NewFormCount
        {
            get { return newFormCount; }
            set
            {
                newFormCount = value;
                ObjectReceived?.Invoke(this, new ObjectReceivedEventArgs(newTemplateCount, newFormCount));
            }
        }

        private int newTemplateCount;
        public int NewTemplateCount
        {
            get { return newTemplateCount; }
            set
            {
                newTemplateCount = value;
                ObjectReceived?.Invoke(this, new ObjectReceivedEventArgs(newTemplateCount, newFormCount));
            }
        }

        /// <summary>
        /// Resets the event so that the next doPostSyncUpdates outside production blocks until
        /// CompleteSyncUpdates.
        /// </summary>
        public void EnableDelayedSyncUpdates()
        {
            isSyncUpdateDelayed = true;
            syncUpdateCompleteEvent.Reset();
        }

        /// <summary>
        /// The event is left signalled, so later syncs pass through until EnableDelayedSyncUpdates
        /// is called again.
        /// </summary>
        public void CompleteSyncUpdates()
        {
            syncUpdateCompleteEvent.Set();
            isSyncUpdateDelayed = false;
        }
    }
}
