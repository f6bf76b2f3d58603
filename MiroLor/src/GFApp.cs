/*
 * Sets up the client core when the Android application starts. OnCreate attaches crash reporting
 * and creates a Handler on the main looper. Then, on a worker thread, it registers the Android
 * implementations of navigation, notifications, alerts, web view and browser, and
 * InitializeAndroidApplication builds the ServiceManager, initializes navigation and handles any
 * pending LaunchUri. The static ServiceManager and CurrentActivity are shared with the rest of the
 * app, and OnTerminate stops the ServiceManager. The exported methods can be called by name from
 * Java to adjust start delay, sync updates and browser mode.
 */
using System;
using System.Threading.Tasks;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ServiceAccessLayer.Sync;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Accounts;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android;
using Android.Content.PM;
using Android.Gms.Common;
using FileManager = Client.Core.ServiceAccessLayer.FileManager;
using CoreImpl = MiroLor.CoreImpl;
using UI = MiroLor.UI;
using MiroLor.Common.Managers;
using StandardStorage;
using Android.Webkit;
using Mindscape.Raygun4Net;
using Client.Core.ServiceAccessLayer.SSO;
using Mobile.Core;
using Microsoft.Extensions.Configuration;

namespace MiroLor
{
	[Application]
	public class GFApp : Application
	{
		/// <summary>
		/// Bound to the main looper in OnCreate; the ServiceManager's UI dispatch callback posts
		/// through it, so it must exist before CreateServiceManager runs.
		/// </summary>
		public Handler UIHandler { get; set; }
		public static GFApp Current { get; private set; }
		/// <summary>
		/// Not assigned in this class; AndroidWebView reads it to start and finish the web view
		/// activity.
		/// </summary>
		public static Activity CurrentActivity { get; set; }
		public static ServiceManager ServiceManager { get; private set; }
		public GFApp ()
		{}

		public GFApp (IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
			: base (handle, transfer)
		{
			GFApp.Current = this;
		}

		public override void OnCreate()
		{
			RaygunClient.Attach("YOUR_RAYGUN_API_KEY");
			// Created before the worker thread starts, so the dispatcher handed to ServiceManager
			// always has a handler to post to.
			this.UIHandler = new Handler(this.MainLooper);
			base.OnCreate();

			// Startup runs off the main thread, so OnCreate returns before ServiceManager exists,
			// and code that reads it early can see null.
			Threads.InvokeToWorkerThread(async () =>
			                             {
				Services.Set<NavigationManager>(new MiroLor.Common.Managers.AndroidNavigationManager());
				Services.Set<Client.Core.BusinessLayer.NotificationManager>(new AndroidNotificationManager());

				// Tells the core which concrete type to create for each abstract UI service.
				EncapsulatedRegistry<Alert>.RegisterCreateInstanceType(typeof(AndroidAlert));
				EncapsulatedRegistry<FullScreenAlert>.RegisterCreateInstanceType(typeof(AndroidFullScreenAlert));
				EncapsulatedRegistry<Client.Core.ServiceAccessLayer.WebView>.RegisterCreateInstanceType(typeof(AndroidWebView));
				EncapsulatedRegistry<Browser>.RegisterCreateInstanceType(typeof(UI.Helpers.AndroidBrowser));

				await InitializeAndroidApplication();



			});

		}
		/// <summary>
		/// Walks the folder tree depth first and logs each file's name and path at Debug level;
		/// returns true once the whole subtree has been logged.
		/// </summary>
		async Task<bool> findDatabase(IFolder folder)
		{
			LogManager.Log(Client.Core.ServiceAccessLayer.LogLevel.Debug, "Searching Folder " + folder.Name + " Located at " + folder.Path);
			var files = await folder.GetFilesAsync();
			foreach (var file in files)
				LogManager.Log(Client.Core.ServiceAccessLayer.LogLevel.Debug, "Found file " + file.Name + " at (" + file.Path + ")");
			var folders = await folder.GetFoldersAsync();
			foreach (var nextFolder in folders)
				await findDatabase(nextFolder);
			return true;
		}


		public async Task InitializeAndroidApplication()
		{
			try
			{
				// Skips startup when a ServiceManager already exists, so a repeated call does not
				// build a second one.
				if (GFApp.ServiceManager == null)
				{
					await this.CreateServiceManager();


					// Runs even when CreateServiceManager failed, because that method catches and
					// logs its own exceptions.
					Services.Get<NavigationManager>().InitializeApplication();

					this.ProcessAndroidUrl();


				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex);
			}
		}
		public void ProcessAndroidUrl()
		{
			if (LaunchUri == null)
				return;

			Threads.InvokeToWorkerThread(() => {
				
				try
				{
					var urlString = LaunchUri.ToString();
					// Cleared before processing, so a later call does not handle the same URI
					// again.
					LaunchUri = null;
					Services.Get<AppLaunchUrlProcessor>().ProcessIncomingUrl(urlString);
				}
				catch (Exception ex)
				{
					Logger.LogException(ex);
				}
			});
		}
		public override void OnTerminate()
		{
			this.DestroyServiceManager();

			base.OnTerminate();
		}

		LocationManager GetLocationManager()
		{
			// The Play Services location manager is used only when Play Services reports Success;
			// any other code falls back to the legacy manager, and a user-resolvable code is
			// logged as an error first.
			int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
			if (resultCode == ConnectionResult.Success)
			{
				return new AndroidLocationManager(this);
			}
			if(GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
			{
				var errorString = Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorString(resultCode);
				Logger.Log(Client.Core.ServiceAccessLayer.LogLevel.Error, 
				           string.Format("There is a problem with Google Play Services on this device: {0} - {1}", resultCode, errorString));
			}
			return new LegacyAndroidLocationManager(this);
		}

		async Task CreateServiceManager()
		{
			try
			{
				Logger.Log(Client.Core.ServiceAccessLayer.LogLevel.Debug, "begin servicemanager start");
				FileManager = new AndroidFileManager();
				CredentialStore = new AndroidCredentialStore();
				// One log manager instance serves both the static Logger and the ServiceManager.
				Logger.LogManager = LogManager = new AndroidLogManager();
				ConnectionManager = new ConnectionManager(this);
				OfflineTransferManager = new CoreImpl.OfflineTransferManagerBaseImpl();
				DeviceManager = new AndroidDeviceManager(this);
				JargonManager.Instance = new JargonManager(Java.Util.Locale.Default.ToString());
				// The server's addresses come from the embedded settings, which ServiceManager's
				// EnvironmentInfoManager reads, so AppStartup is set up first.
				AppStartup.Initialize(new ConfigurationBuilder().AddJsonStream(typeof(GFApp).Assembly.GetManifestResourceStream("MiroLor.appsettings.json")).Build());
				// The last lambda moves each action onto the main thread through UIHandler.
				ServiceManager = new ServiceManager(FileManager, DeviceManager, GetLocationManager(), (Action action) =>
				                                    {
					UIHandler.Post(action);
				}, CredentialStore, ConnectionManager, LogManager);
				Services.Set<Client.Core.ServiceAccessLayer.OfflineTransfer.OfflineTransferManagerBase>(OfflineTransferManager);

				// AppStartup services are initialized after ServiceManager.Initialize and before
				// Start.
				await GFApp.ServiceManager.Initialize();
				await AppStartup.InitializeServices();
				await GFApp.ServiceManager.Start();

				var credentials = await this.CredentialStore.GetCredentials();
				// With null credentials, a fixed text is used as the user name in the log meta
				// info.
				Logger.LogManager.SetMetaInfo(Logger.LogManager.UserId, credentials != null ? credentials.Username : "loggedin user with null name", Logger.LogManager.ClientId, null);

				// Sync is started only for a logged-in user.
				if (this.CredentialStore.IsLoggedIn ) { 
					Log.Debug("GFAPP", "restart ServiceManager before startsync");
					Services.Get<SyncManager>().StartSyncAfterLoginAndPostDeviceInfo();
				}

				var utm = new UserTrackingManager("Android");
                utm.Initialize();
                Services.Set(utm);
			} catch (Exception ex) {
				// Errors are logged and swallowed, so callers never see them, and managers
				// assigned before the failure stay assigned.
				Log.Error("draberia", "GFApp " + ex.Message);
				Logger.LogException (ex);
			}
		}

		public void DestroyServiceManager()
		{
			try 
			{
				// Stop is called only if a ServiceManager was created; a failure is logged at
				// Debug level, so OnTerminate still reaches base.OnTerminate.
				if(GFApp.ServiceManager != null)
					GFApp.ServiceManager.Stop();
			} 
			catch (Exception ex)
			{
				Client.Core.ServiceAccessLayer.Logger.Log(Client.Core.ServiceAccessLayer.LogLevel.Debug, "Error stopping serviceManager: " + JargonManager.ExceptionToString(ex));
			}
		}

		public AndroidDeviceManager DeviceManager { get; private set; }
		public AndroidFileManager FileManager { get; private set; }
		public AndroidLogManager LogManager { get; private set; }
		public ConnectionManager ConnectionManager { get; private set; }
		public AndroidCredentialStore CredentialStore { get; private set; }
		public CoreImpl.OfflineTransferManagerBaseImpl OfflineTransferManager { get; set; }

		public Android.Net.Uri LaunchUri { get; set; }

		[Java.Interop.Export("EnableSlowServiceManagerStart")]
		public void EnableSlowServiceManagerStart(){
			// Must be called after CreateServiceManager has assigned ServiceManager.
			GFApp.ServiceManager.StartDelay = 3000;
		}

		[Java.Interop.Export("EnableDelayedSyncUpdates")]
		public void EnableDelayedSyncUpdates()
		{
			Services.Get<SyncManager>().EnableDelayedSyncUpdates();
		}

		[Java.Interop.Export("CompleteSyncUpdates")]
		public void CompleteSyncUpdates()
		{
			Services.Get<SyncManager>().CompleteSyncUpdates();
		}

		[Java.Interop.Export("IsSyncUpdateComplete")]
		public string IsSyncUpdateComplete()
		{
			// Returns the flag as text through bool.ToString, so the result is "True" or "False".
			return (Services.Get<SyncManager>().IsSyncUpdateComplete).ToString();
		}

		[Java.Interop.Export("EnableEmbeddedBrowser")]
		public void EnableEmbeddedBrowser()
		{
			// Has no effect in the production environment; elsewhere it makes the browser open
			// links in the embedded web view.
			if (EnvironmentInfoManager.EnvironmentInfo.IsProductionEnvironment)
				return;
			
			UI.Helpers.AndroidBrowser.BrowserLaunchType = UI.Helpers.AndroidBrowser.AndroidBrowserLaunchType.EmbeddedWebView;
		}
		 
	}
}
