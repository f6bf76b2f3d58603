/*
 * Picks how a barcode scan starts for a form field. If the permission manager allows the native
 * scanner feature, it launches that scanner and falls back to the browser scanner when the launch
 * throws. Otherwise it goes straight to the browser path, which shows an upgrade alert on old
 * Android instead of the scanner.
 */
using System;
using System.Threading.Tasks;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Mobile.Common;
using Mobile.Common.Enums;
using Mobile.Common.Helpers;
using Mobile.Core.Models;
using Mobile.UI.Pages.Barcode;

namespace Mobile.UI.Components;

internal class BarcodeHelper
{
   
    public static async Task LaunchBarcode(FieldView fieldView)
    {
        var permissionManager = Services.Get<PermissionManager>();

        if (permissionManager.AppFeatureCanIUse(AppFeatures.DynamsoftBarcode))
        {
            try
            {
                // Only an exception escaping Launch triggers the fallback; if Launch shows an init
                // error alert and returns, no browser scanner opens.
                await Pages.Barcode.DynamsoftBarcodeScanner.Launch(fieldView);
            }
            catch
            {
                LaunchBrowserBarcode(fieldView);
            }
        }
        else
        {
            LaunchBrowserBarcode(fieldView);
        }

        return;
    }

    private static void LaunchBrowserBarcode(FieldView fieldView)
    {
        // This check is false only on Android below API 26, so only those
        // devices get the Android upgrade notice.
        if (!OperatingSystem.IsAndroid() || OperatingSystem.IsAndroidVersionAtLeast(26))
        {
            BrowserBarcode.Show(fieldView);
        }
        else
        {
            EncapsulatedSingleton<Alert>.SingletonInstance.Show(
                JargonManager.UPGRADE_BARCODESCANNER_HEADER_ANDROID,
                JargonManager.UPGRADE_BARCODESCANNER_BODY_ANDROID,
                JargonManager.BUTTON_OK, () => { }, null);
        }
    }
}
