/*
 * Tracks how long a logged-in user has been idle and forces a re-login once the client's
 * configured timeout passes. Start subscribes to pause and credential-change events and starts a
 * repeating timed task. Each tick of that task runs UpdateInactivityTimer, which moves State from
 * Running to HasWarned when 60 seconds or less remain, showing a warning alert, and to Expired at
 * zero, showing a full-screen relogin alert. RegisterUserActivity resets LastActivityTime and
 * returns State to Running. The last activity time is persisted to the database and read back when
 * the timer starts, so idle time from an earlier run still counts.
 */
using System;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;

namespace Client.Core.ServiceAccessLayer
{
    public class InactivityManager : IDisposable
    {
        //Time Manager
        public TimeManager TimeManager { get; set; }

        /// <summary>
        /// Database key under which LastActivityTime is stored and from which StartInactivityTimer
        /// reads it back.
        /// </summary>
        private const string LastActivityTimeKey = "InactivityManagerLastTime";
        /// <summary>
        /// RegisterUserActivity writes to the database only when more than this many seconds have
        /// passed since LastDbWriteTime.
        /// </summary>
        public const int WriteToDBInterval = 5;
        /// <summary>
        /// The warning appears once this many seconds or fewer remain, and this is also the first
        /// countdown value shown in the alert.
        /// </summary>
        public const int WarningIntervalInSec = 60;
        /// <summary>
        /// Goes negative once the timeout has passed: a 300-second timeout after 250 idle seconds
        /// gives 50, which is inside the warning window. _inactivityTimeoutInterval is zero until
        /// StartInactivityTimer sets it.
        /// </summary>
        public double TimeRemainingUntilTimeout => _inactivityTimeoutInterval - SecondsSinceLastActivity;

        public DateTimeOffset LastActivityTime { get; protected set; }

        /// <summary>
        /// MinValue makes the first call to RegisterUserActivity always write to the database.
        /// </summary>
        public DateTimeOffset LastDbWriteTime = DateTimeOffset.MinValue;

        public double SecondsSinceLastActivity => TimeManager.CurrentTime.Subtract(LastActivityTime).TotalSeconds;

        /// <summary>
        /// Copied from the client's InactivityTimeout, and a value of zero or less keeps the timer
        /// from starting.
        /// </summary>
        private int _inactivityTimeoutInterval;
        /// <summary>
        /// Handle of the TimedTaskManager task, where zero means no task; it is read and written
        /// under lock(this).
        /// </summary>
        private uint _inactivityTimerTask;

        public enum TimerState
        {
            NotStarted,
            Running,
            HasWarned,
            Expired
        }
        /// <summary>
        /// NotStarted goes to Running or Expired on start, Running goes to HasWarned, any started
        /// state goes to Expired, HasWarned returns to Running through RegisterUserActivity, and
        /// StopInactivityTimer resets everything to NotStarted.
        /// </summary>
        public TimerState State = TimerState.NotStarted;
        /// <summary>
        /// Matches on the first 20 characters of the template because the displayed message has the
        /// countdown formatted into it.
        /// </summary>
        private bool IsWarningShowing => Alert.SingletonInstance.IsShowing && Alert.SingletonInstance.Message.StartsWith(JargonManager.INACTIVITY_WARNING_MESSAGE.Substring(0, 20));
        public bool IsFullscreenAlertShowing => FullScreenAlert.SingletonInstance.IsShowing;

        public InactivityManager()
        {
            TimeManager = new TimeManager();
        }

        /// <summary>
        /// When no CredentialStore is registered this throws, but only after OnPaused has already
        /// been subscribed.
        /// </summary>
        public void Start()
        {
            var deviceManager = Services.Get<DeviceManager>();
            deviceManager.OnApplicationPaused += OnPaused;
            
            var credential = Services.Get<CredentialStore>();
            if (credential == null)
            {
                throw new System.MissingMemberException("No credential store was found in service manager for login and logout detection");
            }
            
            credential.OnCredentialsChanged += OnCredentialsChanged;

            StartInactivityTimer();
        }

        /// <summary>
        /// Uses TryGet, so stopping still works when a service is no longer registered.
        /// </summary>
        public void Stop()
        {   
            StopInactivityTimer();

            if (Services.TryGet(out DeviceManager deviceManager))
            {
                deviceManager.OnApplicationPaused -= OnPaused;
            }

            if (Services.TryGet(out CredentialStore credential))
            {
                credential.OnCredentialsChanged -= OnCredentialsChanged;
            }
        }

        public void StartInactivityTimer()
        {
            // Acts only from NotStarted, so repeated calls do nothing while the timer is running,
            // warned or expired.
            if (State != TimerState.NotStarted) return;

            var credentialStore = Services.Get<CredentialStore>();
            if (!credentialStore.IsLoggedIn) return;

            //Because time delta comparisons will blow up if we dont have the client
            if (credentialStore.Client == null) return;

            _inactivityTimeoutInterval = credentialStore.Client.InactivityTimeout;
            if (_inactivityTimeoutInterval <= 0) return;

            // A live task handle here contradicts NotStarted, so the method logs and returns
            // rather than starting a second task.
            if (_inactivityTimerTask != 0)
            {
                Logger.Log(LogLevel.Error, "Inactivity timer is running in state NotStarted.  It should never be running in NotStarted state.");
                return;
            }

            // With no stored value, the current time is the fallback, which gives a full interval.
            GetLastActivityTimeFromDatabase();

            StartTimerTask();

            // If the stored time is already older than the timeout, State starts as Expired and
            // the next tick handles the timeout.
            State = TimeRemainingUntilTimeout <= 0 ? TimerState.Expired : TimerState.Running;
        }

        public void UpdateInactivityTimer()
        {
            try
            {
                //Don't handle timeout during MinIO file sync (not doing this causes a crash)
                if (LoginManager.IsLoginSyncing) return;

                //Stop the timer IF the state is not running
                if (State == TimerState.NotStarted)
                {
                    StopInactivityTimer();
                    return;
                }

                //If timeout (done first because if we are in this state no need to do additional checks)
                if (TimeRemainingUntilTimeout <= 0 || State == TimerState.Expired)
                {
                    // StopInactivityTimer resets State to NotStarted, so Expired has to be
                    // assigned after it.
                    HandleTimeout();
                    StopInactivityTimer();
                    State = TimerState.Expired;
                    return;
                }

                //Check if timeout will happen within 60 seconds
                var warningInterval = WarningIntervalInSec;
                // With 45 seconds left, State becomes HasWarned once, the alert is shown if it is
                // absent, and each tick rewrites its text with the new count.
                if (TimeRemainingUntilTimeout <= warningInterval)
                {
                    //Transition to Warned state if first warning
                    if (State == TimerState.Running)
                    {
                        State = TimerState.HasWarned;
                    }

                    //Show Popup Warning
                    if (!IsWarningShowing)
                    {
                        HandleWarning();
                    }

                    //Update counter text if there is an existing warning (this works except on android, which uses system alert and refreshes by re-showing alert instead of updating existing object)
                    if (IsWarningShowing)
                    {
                        // The cast truncates, so 45.8 seconds displays as 45.
                        Alert.SingletonInstance.Message = string.Format(JargonManager.INACTIVITY_WARNING_MESSAGE, (int)TimeRemainingUntilTimeout);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("Error in UpdateInactivityTimer (loop)", ex);
            }
        }

        public void StopInactivityTimer()
        {
            StopTimerTask();
            State = TimerState.NotStarted;
        }

        private void RestartActivityTimer()
        {
            // Stopping first returns State to NotStarted, which is the only state from which
            // StartInactivityTimer will reload the timeout for the new credentials.
            StopInactivityTimer();

            LastActivityTime = TimeManager.CurrentTime;
            SetLastActivityTimeInDatabase();

            StartInactivityTimer();
        }

        /// <summary>
        /// A pause stops only the task and leaves State and LastActivityTime unchanged, so paused
        /// time counts at the next tick. If State is NotStarted on resume, the task stops itself on
        /// its first tick.
        /// </summary>
        private void OnPaused(bool isPaused)
        {
            if (isPaused)
            {
                StopTimerTask();
            }
            else
            {
                StartTimerTask();
            }
        }

        private void StopTimerTask()
        {
            // The warning is hidden on every task stop, including a pause.
            HideWarningAlert();

            lock (this)
            {
                if (_inactivityTimerTask != 0)
                {
                    Services.Get<TimedTaskManager>().StopTask(_inactivityTimerTask);
                    _inactivityTimerTask = 0;
                }
            }
        }

        private void StartTimerTask()
        {
            lock (this)
            {
                if (_inactivityTimerTask == 0)
                {
                    // The handle is kept so StopTimerTask can cancel this same task later.
                    _inactivityTimerTask = Services.Get<TimedTaskManager>().StartTask(UpdateInactivityTimer, 1f, true);
                }
            }
        }
        /// <summary>
        /// Ignored while NotStarted or Expired. In HasWarned, only calls that pass true, as the
        /// warning alert's button does, are counted.
        /// </summary>
        public void RegisterUserActivity(bool allowRegistrationDuringWarning = false)
        {
            if (State == TimerState.Expired) return;
            if (State == TimerState.NotStarted) return;

            //Allow doing activity during warning if coming from user pressing "I'm Still Active" alert
            if (State == TimerState.HasWarned && !allowRegistrationDuringWarning) return;

            LastActivityTime = TimeManager.CurrentTime;

            //set the last activity time, but only if 5 seconds have elapsed from last activity time
            if (TimeManager.CurrentTime.Subtract(LastDbWriteTime).TotalSeconds > WriteToDBInterval)
            {
                LastDbWriteTime = TimeManager.CurrentTime;
                SetLastActivityTimeInDatabase();     
            }

            HideWarningAlert();
            State = TimerState.Running;
        }

        public void HandleTimeout()
        {
            try
            {
                HideWarningAlert();
                // Returns early so no second full-screen alert is shown while one is already
                // visible.
                if (FullScreenAlert.SingletonInstance.IsShowing)
                {
                    return;
                }

                FullScreenAlert.ShowReloginAlert(FullScreenAlertType.Inactivity);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        public void HideWarningAlert()
        {
            if (IsWarningShowing)
            {
                Alert.SingletonInstance.Hide();
            }
        }

        public void HandleWarning()
        {
            try
            {
                Alert.SingletonInstance.Show(
                    title: JargonManager.INACTIVITY_WARNING_TITLE,
                    message: string.Format(JargonManager.INACTIVITY_WARNING_MESSAGE, WarningIntervalInSec),
                    primaryButtonText: JargonManager.INACTIVITY_WARNING_PRIMARYBTNTEXT,
                    primaryAction: () => RegisterUserActivity(true),
                    secondaryButtonText: null,
                    secondaryAction: null,
                    hideOnButtonClick: true);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        public void OnCredentialsChanged()
        {
            RestartActivityTimer();
        }

        public void GetLastActivityTimeFromDatabase()
        {
            // The current time is passed as the fallback for when nothing is stored under the key.
            LastActivityTime = TimeManager.GetTimeFromDatabase(LastActivityTimeKey, TimeManager.CurrentTime);
        }

        public void SetLastActivityTimeInDatabase()
        {
            try
            {
                TimeManager.StoreTimeInDatabase(LastActivityTime, LastActivityTimeKey);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }
        #region Dispose

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the managed path stops the task and unsubscribes the events.
            if (disposing)
            {
                Stop();
            }
        }
        #endregion

    }
}
