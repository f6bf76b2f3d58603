/*
 * Starts the native barcode scanner for a form field. Launch reads the license key from a client
 * feature flag and initializes the reader library, then checks or requests camera permission
 * before pushing a modal camera page. The static flag and last key let repeated launches with an
 * unchanged key skip the license call. Initialization and permission failures appear as alerts,
 * and on Windows no camera page opens.
 */
using Dynamsoft;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using SkiaSharp.Views.Maui.Controls;
using System;
using System.Threading.Tasks;

using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.Enums;

using SkiaSharp;
using SkiaSharp.Views.Maui;
using Microsoft.Maui.Devices;
using System.Collections.Concurrent;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Mobile.Common.Enums;
using Permissions = Microsoft.Maui.ApplicationModel.Permissions;


namespace Mobile.UI.Pages.Barcode;

internal class DynamsoftBarcodeScanner
{
    static bool initialized = false;
    static string lastLicenseKey;

    public async static Task Launch(FieldView fieldView)
    {
        string licenseKey = Services.Get<PermissionManager>().GetClientFeatureFlagValue<string>("DynamsoftBarcodeLicense");

        if (string.IsNullOrEmpty(licenseKey))
            licenseKey = "YOUR_DYNAMSOFT_LICENSE_KEY";
        
        // Overwriting the shared flag with the outcome means a failed init makes the next launch
        // retry the license call.
        initialized = await InitBarcodeService(licenseKey);

        if (!initialized)
        {
            EncapsulatedSingleton<Alert>.SingletonInstance.ShowError(
                               JargonManager.ERROR_GENERIC,
                               JargonManager.MSG_ERROR,
                               JargonManager.BARCODESCANNER_INITIALIZE_ERROR, null);
            return;
        }

        // Only a status that is already granted opens the camera at once; any other status leads
        // to a request, and only a grant from that request continues.
        switch (await Permissions.CheckStatusAsync<Permissions.Camera>())
        {
            case PermissionStatus.Granted:
                {
                    await ToCameraPage(fieldView);
                    break;
                }

            default:
                {
                    var status = await Permissions.RequestAsync<Permissions.Camera>();

                    if (status == PermissionStatus.Granted)
                    {
                        await ToCameraPage(fieldView);
                    }
                    else
                    {
                        EncapsulatedSingleton<Alert>.SingletonInstance.Show(
                           JargonManager.ERROR_GENERIC,
                           JargonManager.BARCODESCANNER_PERMISSIONS_CAMERA_ERROR,
                           JargonManager.BUTTON_OK, () => { }, null);
                    }
                    break;
                }
        }
    }

    static async Task ToCameraPage(FieldView fieldView)
    {
        // On Windows, Launch ends here with neither a camera page nor an alert.
        if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
        {
            return;
        }

        try
        {
            await Application.Current.MainPage.Navigation.PushModalAsync(new CameraPage(fieldView));
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// After a success with key A, a call with A returns true at once, while a call with B runs the
    /// license call again.
    /// </summary>
    public async static Task<bool> InitBarcodeService(string licenseKey)
    {
        //Already Initialized ??
        if (initialized && licenseKey == lastLicenseKey)
        {
            return true;
        }

        try
        {
            // If InitLicense throws, the flag and key stay unchanged, the catch logs only the
            // message, and the method returns false.
            await Task.Run(() =>
            {
                BarcodeQRCodeReader.InitLicense(licenseKey);
                initialized = true;
                lastLicenseKey = licenseKey;
            });

            return true;
        }
        catch (System.Exception exception)
        {
            Logger.Log(LogLevel.Error, exception.Message);
            return false;
        }
    }
}
