/*
 * Supplies Android device facts and services to the shared DeviceManager: names, versions, form
 * factor, a serial identifier, network details, cookie clearing, an HTTP handler, camera detection
 * and process exit. One lazily created progress dialog fragment backs both the plain and overlay
 * waiting indicators. The isShowingWaitingIndicator flag records whether that dialog is up, and
 * showing and dismissing are marshalled to the UI thread.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Webkit;
using Client.Core.ServiceAccessLayer;
using MiroLor.UI.Tools;
using Client.Core.Helpers;
using Xamarin.Forms;

namespace MiroLor
{
  public class AndroidDeviceManager : DeviceManager, IDisposable
  {
    Context context;
    IndeterminateProgressDialogFragment dialog;
    bool isShowingWaitingIndicator;
    
    public AndroidDeviceManager(Context context)
    {
      this.context = context;
      DeviceTokenSource = new TaskCompletionSource<string>();
    }

    /// <summary>
    /// When not paused, re-applies the recorded indicator state. A paused notification changes
    /// nothing.
    /// </summary>
    void OnPaused(bool isPaused)
    {
      if (!isPaused)
      {
        if (isShowingWaitingIndicator)
        {
          ShowWaitingIndicator();
        }
        else
        {
          HideWaitingIndicator();
        }
      }
    }

    public void Dispose()
    {
    }

    protected override string stackTrace => System.Environment.StackTrace;

    /// <summary>
    /// Falls back to Build.Model when there is no Bluetooth adapter or the adapter reports no name.
    /// </summary>
    public override string GetName()
    {
      //Bluetooth Name
      var mBluetoothAdapter = BluetoothAdapter.DefaultAdapter;

      var deviceModel = Build.Model;

      if (mBluetoothAdapter != null)
      {
        return mBluetoothAdapter.Name ?? deviceModel;
      }
      else
      {
        return deviceModel;
      }
    }

    /// <summary>
    /// True only on the main thread, because only that thread's looper is the main looper.
    /// </summary>
    public override bool IsUIThread => Looper.MyLooper() == Looper.MainLooper;

    public override Client.Core.ServiceAccessLayer.Platform Platform
    {
      get { return Client.Core.ServiceAccessLayer.Platform.Android; }
    }

    public override string GetModel()
    {
      return Build.Model;
    }

    public override string GetVersion()
    {
      return Build.VERSION.Release;
    }

    /// <summary>
    /// Converts density-independent units to pixels. On a screen with density 2.0, an input of 16
    /// becomes 32.0.
    /// </summary>
    public static float GetPixelsFromDPI(int dpi)
    {
      DisplayMetrics metrics = Android.Content.Res.Resources.System.DisplayMetrics;
      return TypedValue.ApplyDimension(ComplexUnitType.Dip, dpi, metrics);
    }

    public override DeviceType GetDeviceType()
    {
      // Masks the layout down to its size bits. Large and extra-large sizes compare at or above
      // SizeLarge and count as tablets; small and normal sizes count as phones.
      var deviceType = GFApp.Current.ApplicationContext.Resources.Configuration.ScreenLayout & ScreenLayout.SizeMask;
      if (deviceType >= ScreenLayout.SizeLarge)
      {
        return DeviceType.Tablet;
      }
      return  DeviceType.Phone;
    }

    public override string GetAppVersion()
    {
      return context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.MetaData).VersionName;
    }

    public TaskCompletionSource<string> DeviceTokenSource { get; set; }

    protected override async Task<string> generateDeviceToken()
    {      
      return null;
    }

    /// <summary>
    /// Android 8.0 and later use the secure Android ID, and older versions use Build.Serial. If the
    /// lookup throws, a freshly generated GUID is returned, so the result differs on each failing
    /// call.
    /// </summary>
    protected override string generateSerialNumber()
    {
      try
      {
        if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
        {
          return Android.Provider.Settings.Secure.GetString(GFApp.CurrentActivity.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
        }
        else
        {
          return Build.Serial;
        }
      }
      catch (System.Exception e)
      {
        Logger.LogException(e);
        return Client.Core.Helpers.Strings.Truncate(Guid.NewGuid().ToString(), 100);
      }
    }
  
    public override async Task<bool> ClearCookies()
    {
      // Runs on a thread-pool thread. The sync manager is created for the context before all
      // cookies are removed, and the result is true whenever nothing throws.
      return await Task.Run(() =>
      {
        CookieSyncManager.CreateInstance(context);
        CookieManager.Instance.RemoveAllCookie();

        return true;
      });
    }

    public override string GetWiFiName()
    {
      try
      {
        // The connectivity check accepts whichever network is active, not only Wi-Fi. A missing or
        // disconnected network, or no Wi-Fi manager, gives the not-connected text. An exception is
        // logged and gives the other message.
        var cm = (Android.Net.ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService);

        var isConntected = cm.ActiveNetworkInfo;

        if (isConntected != null && isConntected.IsConnected)
        {
          var wifiManager = (Android.Net.Wifi.WifiManager)context.GetSystemService(Context.WifiService);

          if (wifiManager != null)
          {
            return wifiManager.ConnectionInfo.SSID;
          }
        }

        return "Not Connected to Wifi";
      }
      catch (System.Exception e)
      {
        Logger.LogException(e);
      }

      return "Unable to retrieve wifi network name";
    }

    public override string GetIPAddress()
    {
      try
      {
        var cm = (Android.Net.ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService);

        var isConntected = cm.ActiveNetworkInfo;

        if (isConntected != null && isConntected.IsConnected)
        {
          var wifiManager = (Android.Net.Wifi.WifiManager)context.GetSystemService(Context.WifiService);

          if (wifiManager != null)
          {
            // Wi-Fi reports the address as an integer, which FormatIpAddress turns into dotted
            // form.
            return Android.Text.Format.Formatter.FormatIpAddress(wifiManager.ConnectionInfo.IpAddress);
          }
        }
      }
      catch (System.Exception e)
      {
        Logger.LogException(e);
      }

      return "Unable to retrieve ip address";
    }

    /// <summary>
    /// Each read builds a new handler with 30-second connect and read timeouts.
    /// </summary>
    public override HttpClientHandler GetHttpClientHandlerForPlatform => new Xamarin.Android.Net.AndroidClientHandler
    {
      ConnectTimeout = TimeSpan.FromSeconds(30),
      ReadTimeout = TimeSpan.FromSeconds(30),
    };

    /// <summary>
    /// Returns early while the flag is set. The fragment is created once and reused, and it is
    /// dismissed first in case it is still attached. The flag is set only after Show succeeds, so a
    /// failed show leaves it false.
    /// </summary>
    public override void ShowWaitingIndicator()
    {
      if (isShowingWaitingIndicator) { return; }

      if (dialog == null)
      {
        dialog = IndeterminateProgressDialogFragment.NewInstance(false);
      }
      
      DismissWaitingDialog();

      Threads.InvokeToUIThread(() =>
      {
        try
        {
          dialog.Show(GFApp.CurrentActivity.FragmentManager, "PROGRESS_DIALOG_FRAGMENT");
          isShowingWaitingIndicator = true;
        }
        catch (Exception e)
        {
          Logger.LogException("Unable to show waiting dialog", e);
        }
      });
    }

    public override void HideWaitingIndicator()
    {
      DismissWaitingDialog();
    }

    /// <summary>
    /// Clears the flag before dismissing, so the flag reads false even if Dismiss throws. Dismiss
    /// is called only while the fragment is added.
    /// </summary>
    void DismissWaitingDialog()
    {
      Threads.InvokeToUIThread(() =>
      {
        try
        {
          isShowingWaitingIndicator = false;
          if (dialog != null && dialog.IsAdded)
          {
            dialog.Dismiss();
          }
        }
        catch (Exception e)
        {
          Logger.LogException(e);
        }
      });
    }

    public override void CheckShouldUpgrade()
    {
    }

    public override Task<bool> HasCamera()
    {
      // FeatureCameraAny counts a camera facing either way.
      return Task.FromResult(context.PackageManager.HasSystemFeature(PackageManager.FeatureCameraAny));
    }

    /// <summary>
    /// The overlay variants share the plain indicator's dialog and flag.
    /// </summary>
    public override void ShowOverlayWaitingIndicator()
    {
      ShowWaitingIndicator();
    }

    public override void HideOverlayWaitingIndicator()
    {
      DismissWaitingDialog();
    }

    /// <summary>
    /// Finishes this activity and those below it in its task, then kills the app's own process.
    /// </summary>
    public override void ExitApplication()
    {
      GFApp.CurrentActivity?.FinishAffinity();

      Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
    }
  }
}
