/*
 * Supplies device facts and platform services to the shared core through MAUI Essentials and
 * Android APIs. These cover device name, model, version, idiom, platform, app version, IP address,
 * Wi-Fi name and camera support, plus an HTTP handler with timeouts, the loading overlay and app
 * exit. Some members return fixed answers: an empty device token, no cookie clearing, no upgrade
 * check, and IsMAUI set to true. The device type is cached in Preferences on first read, and
 * serial numbers come from new GUIDs.
 */
using System;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using System.Threading.Tasks;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Android.Net.Wifi;
using Android.Net;
using System.Net.Http;
using Xamarin.Android.Net;
using Microsoft.Maui.Media;
using System.Net.NetworkInformation;
using System.Linq;

using Client.Core;
using static Android.Provider.Settings;
using static Microsoft.Maui.ApplicationModel.Permissions;
using Platform = Client.Core.ServiceAccessLayer.Platform;
using DeviceType = Client.Core.ServiceAccessLayer.DeviceType;



namespace Mobile.UI.Common.Managers
{
    public class UIDeviceManager : DeviceManager
    {
        public override bool IsUIThread => MainThread.IsMainThread;

        protected override string stackTrace => Environment.StackTrace;

        public override string GetName()
        {
            return DeviceInfo.Name;
        }

        public override string GetModel()
        {
            // Device.Model isn't available off the main thread
            return DeviceInfo.Current.Model;
        }

        public override string GetVersion()
        {
            return DeviceInfo.VersionString;
        }

        /// <summary>
        /// A stored value of -1 means "not cached yet". On the first call the idiom is read and
        /// saved, and every later call returns the saved value. Any idiom other than Phone, such as
        /// a desktop or TV, is stored as Tablet.
        /// </summary>
        public override DeviceType GetDeviceType()
        {
            // Device.Idiom isn’t available off the main thread so cache it to preferences on first use
            int iidiom = Preferences.Get("deviceType", -1);
            if (iidiom == -1)
            {
                iidiom = (int)(DeviceInfo.Current.Idiom == DeviceIdiom.Phone ? DeviceType.Phone : DeviceType.Tablet);
                Preferences.Set("deviceType", iidiom);
            }
            return (DeviceType)iidiom;
        }

        /// <summary>
        /// Maps DeviceInfo.Platform to Android or iOS and to Unknown for anything else.
        /// </summary>
        public override Platform Platform
        {
            get
            {
                if (DeviceInfo.Platform == DevicePlatform.Android)
                    return Platform.Android;
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                    return Platform.iOS;
                else
                    return Platform.Unknown;
            }
        }

        protected override Task<string> generateDeviceToken()
        {
            // Not important in a MAUI client
            return Task.FromResult(string.Empty);
        }

        public override bool IsMAUI => true;

        public override void CheckShouldUpgrade()
        {
        }

        public override Task<bool> ClearCookies()
        {
            // We don't store cookies in the current client
            return Task.FromResult(false);
        }
        /// <summary>
        /// Takes the first interface named "en0" and that interface's first IPv4 unicast address.
        /// First throws when either is absent, and the catch turns that into null.
        /// </summary>
        public override string GetIPAddress()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces().First(x => x.Name.Equals("en0")).GetIPProperties().UnicastAddresses.First(x => x.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).Address.ToString();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reports whether media capture is supported, forced to false on WinUI.
        /// </summary>
        public override Task<bool> HasCamera()
        {
            bool hasCamera = MediaPicker.IsCaptureSupported;
            if (DeviceInfo.Platform == DevicePlatform.WinUI)
                hasCamera = false;
            return Task.FromResult(hasCamera);
        }

        /// <summary>
        /// The plain and overlay indicators both go through the same LoaderOverlay actions. Those
        /// are null-checked, so the calls do nothing until the actions are assigned.
        /// </summary>
        public override void ShowWaitingIndicator()
        {
            ShowOverlayWaitingIndicator();
        }

        public override void HideWaitingIndicator()
        {
            HideOverlayWaitingIndicator();
        }

        public override void ShowOverlayWaitingIndicator()
        {
            Shared.LoaderOverlay.ShowLoaderOverlay?.Invoke();
        }

        public override void HideOverlayWaitingIndicator()
        {
            Shared.LoaderOverlay.HideLoaderOverlay?.Invoke();
        }

        public override string GetAppVersion()
        {
            // Reads the VersionName from this app's own package info.
            return Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, Android.Content.PM.PackageInfoFlags.MetaData).VersionName;
        }

        protected override string generateSerialNumber()
        {
            // Builds a new GUID on every call, so two calls never return the same serial.
            return Guid.NewGuid().ToString().Truncate(100);
        }

        /// <summary>
        /// Has three outcomes. It returns the SSID when the active network is connected and a
        /// WifiManager is available. It returns "Not Connected to Wifi" otherwise. After logging
        /// any exception, it returns the error text. Any connected active network passes the check,
        /// not only Wi-Fi.
        /// </summary>
        public override string GetWiFiName()
        {
            try
            {
                Android.Net.NetworkInfo networkInfo = Android.App.Application.Context.GetSystemService(Android.Content.Context.ConnectivityService) is ConnectivityManager connectivityManager ? connectivityManager.ActiveNetworkInfo : null;
                if (networkInfo is object && networkInfo.IsConnected)
                {
                    var wifiManager = Android.App.Application.Context.GetSystemService(Android.Content.Context.WifiService) as WifiManager;
                    if (wifiManager != null)
                    {
                        return wifiManager.ConnectionInfo.SSID;
                    }
                }
                return "Not Connected to Wifi";
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            return "Unable to retrieve wifi network name";            
        }
        /// <summary>
        /// Each read creates a new handler with 30-second connect and read timeouts.
        /// </summary>
        public override HttpClientHandler GetHttpClientHandlerForPlatform => new AndroidClientHandler()
        {
            ConnectTimeout = TimeSpan.FromSeconds(30),
            ReadTimeout = TimeSpan.FromSeconds(30),
        };

        /// <summary>
        /// Finishes every activity in the task and then kills this process. The finish step is
        /// skipped when there is no current activity.
        /// </summary>
        public override void ExitApplication()
        {
            MainApplication.CurrentActivity?.FinishAffinity();
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }
    }
}
