/*
 * Builds and tears down the app's service registry. The constructor registers the platform
 * services passed in plus a set of core managers. Initialize loads the credential store and hooks
 * login changes, and Start then prepares the database and registers the data-backed managers,
 * which Stop removes in part. Login state drives DeviceRegistrationManager: it is registered while
 * logged in and removed on logout. A failure in the constructor, Initialize or Start is shown as
 * an alert whose callback exits the application.
 */
using System;
using Client.Core.Authentication;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.DataSources;
using Client.Core.BusinessLayer.Onboarding;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer.Files;
using Client.Core.ServiceAccessLayer.SSO;
using Client.Core.ServiceAccessLayer.Sync;
using Client.Core.ServiceAccessLayer.WebServices;
using DrabeRia.Common.Utilities;
using System.Threading.Tasks;

namespace Client.Core.ServiceAccessLayer
{
    public class ServiceManager : IDisposable
    {
        /// <summary>
        /// Milliseconds that Start waits before doing anything, applied only when
        /// EnvironmentInfoManager.IsDevelopment is true.
        /// </summary>
        public int StartDelay;

        public ServiceManager(FileManager fileManager, DeviceManager deviceManager, LocationManager locationManager,
            Action<Action> invokeToUIThread, CredentialStore credStore, ConnectionManagerBase connectionManager,
            LogManager logger = null)
        {
            try
            {
                Logger.LogManager = logger;

                Threads.Configure(invokeToUIThread);

                Services.Set(fileManager);
                Services.Set(deviceManager);
                Services.Set(locationManager);
                Services.Set(credStore);
                Services.Set(connectionManager);
                Services.Set(new CustomActionManager());
                Services.Set(new HttpClientManager());
                Services.Set(new WebService());
                Services.Set(new DataRecovery());
                Services.Set(new SSOManager());
                // LoginManager is the only registration given a reference to this ServiceManager.
                Services.Set(new LoginManager(this));
                Services.Set(new TimedTaskManager());
                Services.Set(new Uris());
                Services.Set(new DataSourceManager());
                Services.Set(new ConfigurationManager(), true);
                Services.Set(new InactivityManager());
                Services.Set(new AppLaunchUrlProcessor());
                EnvironmentInfoManager.Initialize();
            }
            catch (Exception ex)
            {
                // A failure stops registration part-way; the remaining registrations are skipped
                // and the alert's callback exits the application.
                EncapsulatedSingleton<Alert>.SingletonInstance.ShowException("Application Error", ex, Services.Get<DeviceManager>().ExitApplication);
            }
        }

        /// <summary>
        /// Must run after the constructor, since it reads CredentialStore from Services. Login
        /// services are started directly for a user who is already logged in, and the change
        /// handler is attached only afterwards, so that initial state is handled once rather than
        /// through the event.
        /// </summary>
        public async Task Initialize()
        {
            try
            {
                var credStore = Services.Get<CredentialStore>();
                await credStore.Initialize();
                EnvironmentInfoManager.Initialize();
                if (credStore.IsLoggedIn)
                {
                    StartLoginServices();
                }

                credStore.OnLoggedInChanged += OnLoggedInChanged;
            }
            catch (Exception ex)
            {
                EncapsulatedSingleton<Alert>.SingletonInstance.ShowException("Application Error", ex, Services.Get<DeviceManager>().ExitApplication);
            }
        }

        /// <summary>
        /// This method should be moved to a task or moved into the constructor
        /// </summary>
        [Obsolete("Functionality should be moved to either the constructor, or into StartLoginServices")]
        public async Task Start()
        {
            try
            {
                Logger.Log(LogLevel.Info, "ServiceManager StartLoginServices");

                if (EnvironmentInfoManager.IsDevelopment)
                {
                    await Task.Delay(StartDelay);
                }

                var credentialStore = Services.Get<CredentialStore>();

                // Needs to be here since it has to run after environment info manager has run.
                EnvironmentInfoManager.SetUpgradeState();

                var doResyncResources = false;

                Logger.Log(LogLevel.Info, "ServiceManager before directoryexists");
                // NukeIfRequired and DeleteResourcesFromDisk run before the directory check, so
                // their effects are visible to it.
                await credentialStore.NukeIfRequired();
                await SyncProvider.DeleteResourcesFromDisk();

                var fileManager = Services.Get<FileManager>();
                var databaseDirExists = await fileManager.DirectoryExists(GfDirectory.Database);
                Logger.Log(LogLevel.Info, "ServiceManager after directoryexists");

                // Without a database directory, the saved credentials and the current user are
                // cleared before any database is created.
                if (!databaseDirExists)
                {
                    await credentialStore.ClearCredentialsAndCurrentUser();
                }

                // An existing Database registration is kept, so a repeated Start reuses it;
                // otherwise a Database is created with the path database.db3 inside the database
                // directory.
                if (!Services.IsSet<Database>())
                {
                    Services.Set(new Database(System.IO.Path.Combine(await fileManager.GetDirectoryPath(GfDirectory.Database), "database.db3")), true);
                }

                // These registrations follow the Database registration, so any of them that reads
                // Database while being constructed finds it.
                Services.Set(new SyncManager(true), true);

                Services.Set(new RecentItemManager(), true);
                Services.Set(new UserManager(), true);
                Services.Set(new TemplateListManager(), true);
                Services.Set(new TemplateManager(), true);
                Services.Set(new FormManager(), true);
                Services.Set(new SettingsManager(), true);
                Services.Set(new FileManagementService(), true);
                Services.Set(new PermissionManager(), true);
                Services.Set(new FormListManager(), true);
                Services.Set(new SearchManager(), true);
                Services.Set(new BatchDownload(), true);
                Services.Set(new OnboardingManager(), true);

                if (doResyncResources && credentialStore.Client != null && credentialStore.CurrentUser != null)
                {
                    Services.Get<UserTrackingManager>().IdentifyUser(credentialStore.CurrentUser.Id,
                        string.Format("{0} {1}", credentialStore.CurrentUser.FirstName, credentialStore.CurrentUser.LastName),
                        credentialStore.CurrentUser.Username, credentialStore.CurrentUser.Username, credentialStore.CurrentUser.PhoneNumber, null, null, credentialStore.Client.Id);
                }

                // NotificationManager is not registered in this class, so Start depends on it
                // having been set beforehand.
                Services.Get<NotificationManager>().Initialize();
                Services.Get<InactivityManager>().Start();

            }
            catch (Exception ex)
            {
                EncapsulatedSingleton<Alert>.SingletonInstance.ShowException("Application Error", ex, Services.Get<DeviceManager>().ExitApplication);
            }
        }

        [Obsolete("Functionality should be moved to either Dispose, or into StopLoginServices")]
        public void Stop()
        {
            // Checked with IsSet because Stop may run without Start having registered a
            // SyncManager; sync is stopped before any removal.
            if (Services.IsSet<SyncManager>())
            {
                Services.Get<SyncManager>().ForceSyncStop();
            }
            

            // Only part of what was registered is removed; managers such as FormManager and
            // SyncManager stay in Services, and JargonManager's state is cleaned last.
            Services.Remove<InactivityManager>();
            Services.Remove<SSOManager>();
            Services.Remove<LoginManager>();
            Services.Remove<TimedTaskManager>();
            Services.Remove<UserManager>();
            Services.Remove<CredentialStore>();
            Services.Remove<Uris>();
            Services.Remove<WebService>();
            Services.Remove<UserTrackingManager>();
            Services.Remove<DataSourceManager>();
            Services.Remove<Database>();
            Services.Remove<BatchDownload>();
            JargonManager.Instance.Clean();
        }

        /// <summary>
        /// Handler for CredentialStore.OnLoggedInChanged, attached in Initialize. It reads the
        /// current state rather than tracking transitions, so a repeated event with the same state
        /// runs the same start or stop again.
        /// </summary>
        private void OnLoggedInChanged()
        {
            if (Services.Get<CredentialStore>().IsLoggedIn)
            {
                StartLoginServices();
            }
            else
            {
                StopLoginServices();
            }
        }

        /// <summary>
        /// Each call registers a newly constructed DeviceRegistrationManager.
        /// </summary>
        public void StartLoginServices()
        {
            Services.Set(new DeviceRegistrationManager());
        }

        public void StopLoginServices()
        {
            // The result is cleared on the instance before removal, so code still holding that
            // instance sees no registration result; TryGet makes this a no-op when none is
            // registered.
            if (Services.TryGet(out DeviceRegistrationManager deviceRegistrationManager))
            {
                deviceRegistrationManager.DeviceRegistrationResult = null;
            }
            Services.Remove<DeviceRegistrationManager>();
        }

        public void Dispose()
        {
        }
    }
}
