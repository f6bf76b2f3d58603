/*
 * Chooses which backend environment the app talks to and keeps that choice as JSON in the
 * credential store's local storage. Initialize falls back to Production when nothing is stored and
 * otherwise reapplies the stored choice. SetEnvironmentInfo builds the URLs and Raygun key for an
 * environment, stores them and drops the cached copy; it then sets up Raygun, logs, pushes the
 * URLs into the shared Uris service, and raises OnEnvironmentInfoReceived. The EnvironmentInfo
 * getter reloads from storage whenever its cache is empty, applying any appsettings route
 * overrides before caching. Upgrades are detected by comparing the stored app version with the
 * running one.
 */
using System;
using System.Runtime.CompilerServices;
using Client.Core.DataAccessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace Client.Core.BusinessLayer
{
    public static class EnvironmentInfoManager
    {
        private const string EnvironmentInfoKey = "EnvironmentInfo";
        public static Action OnEnvironmentInfoReceived;

        /// <summary>
        /// Set to true by SetUpgradeState when the stored app version differs from the running one,
        /// with UpgradeFromVersion holding the stored version.
        /// </summary>
        public static bool IsUpgrade = false;
        public static string UpgradeFromVersion;

        public static bool IsDevelopment => EnvironmentInfo?.IsDevelopmentEnvironment ?? false;

        public static bool IsAlpha => EnvironmentInfo?.IsAlphaEnvironment ?? false;

        /// <summary>
        /// Initializes the EnvironmentInfoManager by reading the environment info from the credential store.
        /// If environment info is not available, defaults to production.
        /// Subsequent changes are made via SetEnvironmentInfo.
        /// </summary>
        public static void Initialize()
        {
            // This read loads from storage; null means nothing was stored or the stored value was
            // empty.
            if (EnvironmentInfo == null)
            {
                // SetEnvironmentInfo already does the Raygun, logging and URI steps, so returning
                // here avoids doing them twice.
                SetEnvironmentInfo(Environment.Production);
                return;
            }

            SetRaygunEnvironment();
            LogInformation();
            ApplyUrisFromEnvironmentInfo();
        }

        public static void SetEnvironmentInfo(Environment env)
        {
            // The running app version is stamped in so that SetUpgradeState can later tell an
            // upgrade from it.
            var appVersion = Services.Get<DeviceManager>().GetAppVersion();

            var envInfo = new EnvironmentInfo()
            {
                AppVersion = appVersion,                                
                Environment = env.ToString()
            };

            // Any environment value not listed falls through to the production settings.
            switch (env)
            {
                case Environment.Dev:
                    envInfo.ApiUrl = "https://syncdev.forms.example/";
                    envInfo.APIMUrl = "https://apimdev.forms.example/internal/mobile";
                    envInfo.GatewayUrl = "https://gatewaydev.forms.example/mobileapp";
                    envInfo.RaygunKey= "YOUR_RAYGUN_API_KEY_DEV";
                    break;
                case Environment.Alpha:
                    envInfo.ApiUrl = "https://syncalpha.forms.example/";
                    envInfo.APIMUrl = "https://apimalpha.forms.example/internal/mobile";
                    envInfo.GatewayUrl = "https://gatewayalpha.forms.example/mobileapp";
                    envInfo.RaygunKey = "YOUR_RAYGUN_API_KEY_DEV";
                    break;
                case Environment.Beta:
                    envInfo.ApiUrl = "https://syncbeta.forms.example/";
                    envInfo.APIMUrl = "https://apimbeta.forms.example/internal/mobile";
                    envInfo.GatewayUrl = "https://gatewaybeta.forms.example/mobileapp";
                    envInfo.RaygunKey = "YOUR_RAYGUN_API_KEY";
                    break;
                case Environment.Production:
                default:
                    envInfo.ApiUrl = "https://sync.forms.example/";
                    envInfo.APIMUrl = "https://apim.forms.example/internal/mobile";
                    envInfo.GatewayUrl = "https://gateway.forms.example/mobileapp";
                    envInfo.RaygunKey = "YOUR_RAYGUN_API_KEY";
                    break;
            }

            // InitializeEnvironmentInfoFromCredentialStore reads this value back and deserializes
            // it as JSON.
            Services.Get<CredentialStore>().SetLocalStorageValue(EnvironmentInfoKey, envInfo.ToString());
            
            // Clearing the cache makes the next EnvironmentInfo read reload from storage and apply
            // the appsettings overrides, so the URIs applied below can differ from the ones set in
            // the switch.
            _environmentInfo = null;
            SetRaygunEnvironment();
            LogInformation();
            ApplyUrisFromEnvironmentInfo();
            // Subscribers run last, so they see the new endpoints already in Uris.
            OnEnvironmentInfoReceived?.Invoke();
        }

        /// <summary>
        /// With no hosting settings nothing changes. A SyncService route replaces ApiUrl and also
        /// sets GatewayUrl, and an APIM route replaces APIMUrl; routes that are absent leave the
        /// stored URLs as they are.
        /// </summary>
        private static void OverrideWithAppSettingsIfApplicable(EnvironmentInfo environmentInfo)
        {
            var hostingSettings = Services.Get<IOptions<HostingEnvironment>>();
            
            // If there's a local appsettings.json file, compare the urls it contains and fix any mismatch
            // This is meant for dev/testing on emulators
            if (hostingSettings.Value == null)
            {
                return;
            }

            if (hostingSettings.Value?.Routes?.ContainsKey("SyncService") == true)
            {
                environmentInfo.ApiUrl = hostingSettings.Value.Routes["SyncService"];
            }
                
            if (hostingSettings.Value?.Routes?.ContainsKey("APIM") == true)
            {
                environmentInfo.APIMUrl = hostingSettings.Value.Routes["APIM"];
            }

            if (hostingSettings.Value?.Routes?.ContainsKey("SyncService") == true)
            {
                var uri = new UriBuilder(hostingSettings.Value.Routes["SyncService"]);
                // Any path on the SyncService route is replaced, while its scheme, host and port
                // are kept.
                uri.Path = "/mobileapp"; // This is needed in production as well

                environmentInfo.GatewayUrl = uri.ToString();
            }
        }

        /// <summary>
        /// An empty or missing URL leaves the current Uris value alone; a non-empty string that
        /// isn't an absolute URI makes new Uri throw.
        /// </summary>
        private static void ApplyUrisFromEnvironmentInfo()
        {
            if (EnvironmentInfo == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(EnvironmentInfo.ApiUrl))
            {
                Services.Get<Uris>().ApiUrl = new Uri(EnvironmentInfo.ApiUrl);
            }

            if (!string.IsNullOrEmpty(EnvironmentInfo.GatewayUrl))
            {
                Services.Get<Uris>().GatewayUrl = new Uri(EnvironmentInfo.GatewayUrl);
            }

            if (!string.IsNullOrEmpty(EnvironmentInfo.APIMUrl))
            {
                Services.Get<Uris>().APIMUrl = new Uri(EnvironmentInfo.APIMUrl);
            }
        }

        /// <summary>
        /// Stays null while nothing is stored, so each getter call retries storage until a value is
        /// found.
        /// </summary>
        private static EnvironmentInfo _environmentInfo;
        public static EnvironmentInfo EnvironmentInfo
        {
            get
            {
                if (_environmentInfo != null)
                    return _environmentInfo;

                InitializeEnvironmentInfoFromCredentialStore();
                return _environmentInfo;
            }
        }

        private static void InitializeEnvironmentInfoFromCredentialStore()
        {
            var envInfoJson = Services.Get<CredentialStore>().GetLocalStorageValue(EnvironmentInfoKey);
            // An empty stored value, or stored JSON that is null, both end with nothing cached;
            // malformed JSON throws from JsonConvert.
            var envInfo = !string.IsNullOrEmpty(envInfoJson) ? JsonConvert.DeserializeObject<EnvironmentInfo>(envInfoJson) : null;

            if (envInfo == null)
            {
                return;
            }
            
            // Overrides are applied before caching, so every cached instance already includes
            // them.
            OverrideWithAppSettingsIfApplicable(envInfo);
            _environmentInfo = envInfo;
        }

        public static void SetUpgradeState()
        {
            var currentAppVersion = Services.Get<DeviceManager>().GetAppVersion();
           
            // Example: stored AppVersion "1.4.0" with running "1.5.0" sets IsUpgrade and
            // UpgradeFromVersion "1.4.0". This must run before SetEnvironmentInfo stamps the
            // current version, or the two versions would match.
            if (EnvironmentInfo != null && EnvironmentInfo.AppVersion != currentAppVersion)
            {
                IsUpgrade = true;
                UpgradeFromVersion = EnvironmentInfo.AppVersion;
            }
        }

        public static bool IsUpgradingFromVersion(Version oldVersion)
        {
            // The comparison is inclusive: with UpgradeFromVersion "1.4.0", an oldVersion of 1.4.0
            // or 2.0 returns true and 1.3 returns false. A stored version string that Version
            // cannot parse throws.
            if (IsUpgrade && UpgradeFromVersion != null && new Version(UpgradeFromVersion) <= oldVersion)
            {
                return true;
            }

            return false;
        }


        internal static void LogInformation()
        {
            // Dereferences EnvironmentInfo without a null check; its callers reach it after
            // confirming or storing a value.
            Logger.Log(LogLevel.Info, $"EnvironmentInfo: {EnvironmentInfo.ToString()}");
        }

        private static void SetRaygunEnvironment()
        {
            // Like LogInformation, this assumes EnvironmentInfo is non-null.
            var key = EnvironmentInfo.RaygunKey;
            Logger.LogManager.SetRaygun(key);
        }
    }
}
