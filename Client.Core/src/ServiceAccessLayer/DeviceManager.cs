/*
 * Provides a platform-neutral base for device services such as identity, device details, waiting
 * indicators and HTTP handling, with subclasses supplying the abstract parts. The concrete members
 * build on those parts and on the registered CredentialStore and Database. The device token and
 * serial number are generated once through the subclass and then persisted, so later calls return
 * the stored value. Database access goes through a property that gives null when no Database
 * service is registered.
 */
using System;
using System.Threading.Tasks;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.BusinessLayer;
using System.Net.Http;

namespace Client.Core.ServiceAccessLayer
{
    public abstract class DeviceManager
    {
        /// <summary>
        /// Static entry point that works before a DeviceManager is registered, returning a
        /// placeholder text in that case.
        /// </summary>
        public static string StackTrace
        {
            get
            {
                if (!Services.IsSet<DeviceManager>())
                {
                    return "No device manager for stack trace is available";
                }

                return Services.Get<DeviceManager>().stackTrace;
            }
        }

        public abstract bool IsUIThread { get; }

        protected abstract string stackTrace { get; }

        public abstract string GetName();

        public virtual void SetCultureFromAccount() { }

        public abstract Platform Platform { get; }

        public abstract string GetModel();

        public abstract string GetVersion();

        public abstract DeviceType GetDeviceType();

        public String GetEnvironment()
        {
            String environment = "NOT LOADED";
            // Reads "NOT LOADED" until environment info has been loaded.
            if (EnvironmentInfoManager.EnvironmentInfo != null)
            {
                environment = EnvironmentInfoManager.EnvironmentInfo.Environment;
            }
            return environment;
        }

        public abstract string GetAppVersion();
        public string GetEnvironmentAndVersion()
        {
            return GetEnvironment() + " - " + GetAppVersion();
        }

        /// <summary>
        /// Looks first in local storage, then in the older database "token" setting. Only when both
        /// give null is a new token generated and saved to local storage. A token found in the
        /// database is returned but not copied to local storage, and an empty database value is
        /// returned as is.
        /// </summary>
        public async Task<String> GetDeviceToken()
        {
            var deviceToken = credentialStore.GetLocalStorageValue("DeviceToken");
            if (string.IsNullOrEmpty(deviceToken))
            {
                deviceToken = database.GetSettingByKey("token");             // Use older database token by default.
            }


            if (deviceToken == null)
            {
                deviceToken = await generateDeviceToken();
                if (deviceToken != null)
                {
                    SetDeviceToken(deviceToken);
                }
            }
            return deviceToken;
        }

        public bool SetDeviceToken(string token)
        {
            credentialStore.SetLocalStorageValue("DeviceToken", token);
            return true;
        }

        public abstract Task<bool> ClearCookies();

        protected abstract Task<string> generateDeviceToken();

        /// <summary>
        /// The serial number is generated on the first call and stored in the database setting, so
        /// the same value is returned afterwards. An empty stored value also triggers generation.
        /// </summary>
        public string GetSerialNumber()
        {
            var serialNumber = database?.GetSettingByKey("serialNumber");
            if (string.IsNullOrEmpty(serialNumber))
            {
                serialNumber = generateSerialNumber();
                if (serialNumber != null)
                {
                    database.SetSetting("serialNumber", serialNumber);
                }
            }
            return serialNumber;
        }

        protected abstract string generateSerialNumber();

        public abstract string GetWiFiName();

        public abstract string GetIPAddress();

        public abstract void ShowWaitingIndicator();

        public abstract void HideWaitingIndicator();

        public abstract void ShowOverlayWaitingIndicator();

        public abstract void HideOverlayWaitingIndicator();

        /// <summary>
        /// Returns null instead of throwing when no Database is registered.
        /// </summary>
        private Database database
        {
            get
            {
                if (Services.IsSet<Database>())
                {
                    return Services.Get<Database>();
                }
                return null;
            }
        }

        private CredentialStore credentialStore => Services.Get<CredentialStore>();

        /// <summary>
        /// Holders of the MobileFullImageResolution permission get no limit. Otherwise tablets and
        /// other non-phones get 1600 and phones get 1200.
        /// </summary>
        public int GetMaxPageSize()
        {
            if (Services.Get<PermissionManager>().CanIUse("MobileFullImageResolution", false))
            {
                return int.MaxValue;
            }
            if (GetDeviceType() != DeviceType.Phone)
            {
                return 1600;
            }
            return 1200;
        }

        public abstract void CheckShouldUpgrade();
        public abstract Task<bool> HasCamera();

        public virtual HttpClientHandler GetHttpClientHandlerForPlatform => null;
        public Action<bool> OnApplicationPaused { get; set; }

        public abstract void ExitApplication();
        public virtual bool IsMAUI => false;

    }
}
