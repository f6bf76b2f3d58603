/*
 * Supplies the app's mobile configuration, using a valid copy cached in local storage when one
 * exists and otherwise downloading it from the gateway on a background task and blocking until it
 * arrives. Whenever environment info is received, a fresh download starts in the background, and a
 * successful download is kept in memory and written back to local storage. The in-memory
 * configuration and the current download task are shared between the blocking path and the event
 * path. Dispose removes the event subscription.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Client.Core.BusinessLayer;
using Client.Core.ServiceAccessLayer.WebServices;

namespace Client.Core.ServiceAccessLayer
{
	public class ConfigurationManager : IDisposable
    {
        private const int MAXIMUM_RETRIES = 3;
        private const string SAVED_CONFIGURATION_KEY = "MobileAppConfiguration";          // Key for *local* storage, not the mobile device

		private MobileAppConfiguration configuration;
        /// <summary>
        /// Holds the single download that is running or last ran, so a running download is joined
        /// by later callers instead of being started again.
        /// </summary>
        private Task<ConfigurationDownloadResult> downloadConfigurationTask;

        public ConfigurationManager()
		{
            // The static event keeps a reference to this instance until Dispose unsubscribes it.
            EnvironmentInfoManager.OnEnvironmentInfoReceived += FetchNewConfiguration;
        }

		void FetchNewConfiguration()
		{
			StartConfigurationDownloadTask ();
		}

		#region IDisposable implementation

		public void Dispose()
		{
			Dispose (true);
			System.GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool disposing)
		{
            if (disposing)
            {
                EnvironmentInfoManager.OnEnvironmentInfoReceived -= FetchNewConfiguration;
            }
		}

		#endregion

		/// <summary>
		/// Local storage is read on every call, and a valid cached copy is returned without any
		/// network call. Otherwise the call starts or joins a download and blocks on Result, so a
		/// failed download's result is handed back as-is and the field keeps its earlier value.
		/// </summary>
		public ConfigurationDownloadResult WaitForConfiguration()
        {
			LoadConfiguration ();
			if (configuration != null) 
			{
				return new ConfigurationDownloadResult (WSResult.Success, configuration, null);
			}
			StartConfigurationDownloadTask ();

            // our behavior in case we don't have a cached configuration is the same as we've always done, synchronously loading.
            return downloadConfigurationTask.Result;
		}

		private void StartConfigurationDownloadTask()
		{
            // Checking IsCompleted lets a new download replace one that has finished, whether it
            // succeeded or failed, while one still running is reused.
            if (downloadConfigurationTask == null || downloadConfigurationTask.IsCompleted)
            {
                downloadConfigurationTask = new Task<ConfigurationDownloadResult>(DownloadConfigurationFromGateway);
                downloadConfigurationTask.Start();
            }
        }

		/// <summary>
		/// Runs on the task's thread. The field is overwritten and persisted only when the result
		/// is Success, so a failed download leaves both the memory and the cache as they were.
		/// </summary>
		private ConfigurationDownloadResult DownloadConfigurationFromGateway()
		{
			var result = Helpers.Services.Get<WebService> ().DownloadMobileAppConfiguration ();
			
            if (result.Result == WSResult.Success)
            {
                configuration = result.Configuration;
                SaveConfiguration();
            }

            return result;
		}

		private void LoadConfiguration()
		{
            var configurationAsJson = ReadConfigurationStringFromLocalStorage();
            if (!string.IsNullOrWhiteSpace(configurationAsJson))
            {
                MobileAppConfiguration loadedConfiguration = null;
                try
                {
                    // Malformed JSON is swallowed and handled the same way as having no cached
                    // copy.
                    loadedConfiguration = JsonConvert.DeserializeObject<MobileAppConfiguration>(configurationAsJson);
                }
                catch (JsonException)
                {
                }
                // A null or invalid parse leaves the current in-memory configuration untouched.
                if (loadedConfiguration != null && loadedConfiguration.IsValid())
                {
                    configuration = loadedConfiguration;
                }
            }
        }

		private void SaveConfiguration()
		{
            if (configuration == null)
            {
                return;
            }

            string configurationAsJson = JsonConvert.SerializeObject(configuration);
            WriteConfigurationStringToLocalStorage(configurationAsJson);
        }

        /// <summary>
        /// This method and the read below are virtual, so a subclass can change where the JSON is
        /// stored without touching the load and save logic.
        /// </summary>
        public virtual void WriteConfigurationStringToLocalStorage(string configurationAsJson)
        {
            Helpers.Services.Get<CredentialStore>().SetLocalStorageValue(SAVED_CONFIGURATION_KEY, configurationAsJson);
        }

        public virtual string ReadConfigurationStringFromLocalStorage()
        {
            return Helpers.Services.Get<CredentialStore>().GetLocalStorageValue(SAVED_CONFIGURATION_KEY);
        }
    }
}
