/*
 * Displays a barcode field as text through TextMegaViewHelper and, on request, opens the barcode
 * scan activity for it. CheckPermissions stores the view and draw position in static fields and
 * launches the scan only when the permission check passes. LaunchBarcodeFragment reads those
 * fields, so CheckPermissions, or an equal assignment, must run before it. The fields are cleared
 * before the activity starts, so each launch uses one stored pair.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.Content.PM;
using Android.Graphics;
using Android.Text;
using Android.Views.InputMethods;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.ServiceAccessLayer;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using Newtonsoft.Json;
using Android;
using MiroLor.Common;
using MiroLor.UI.Activities;

namespace MiroLor.UI.Controls.FormView
{
    public class BarcodeTextMegaViewHelper
    {
        /// <summary>
        /// Shared by CheckPermissions and LaunchBarcodeFragment; because they are static, a second
        /// CheckPermissions call overwrites the first call's view and position before any launch.
        /// </summary>
        private static MegaView megaview;
        private static DrawPosition drawPosition;

        public static void Draw(MegaView mv, DrawPosition dp, Canvas c)
        {
            TextMegaViewHelper.Draw(mv, dp, c);
        }

        public static async Task<bool> PositionUpdateHandler(System.WeakReference<MegaView> megaView, FieldPositionViewModel position, DrawPosition dp, PropertyChangedEventArgs e)
        {
            return await TextMegaViewHelper.PositionUpdateHandler(megaView, position, dp, e);
        }

        public static async Task<bool> ValueUpdateHandler(System.WeakReference<MegaView> megaView, FieldValueViewModel value, DrawPosition dp, PropertyChangedEventArgs e)
        {
            return await TextMegaViewHelper.ValueUpdateHandler(megaView, value, dp, e);
        }

        public static void CheckPermissions(MegaView megaView = null, DrawPosition dp = null)
        {
            try
            {
                megaview = megaView;
                drawPosition = dp;
                
                // When permissions are missing nothing launches here, but the view and position
                // stay stored, so a later LaunchBarcodeFragment call can still use them.
                if (AndroidPermissions.HasPermissions(GFApp.CurrentActivity, AndroidPermissions.BarcodeActivity_Group, 2, true))
                {
                    LaunchBarcodeFragment();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        public static void LaunchBarcodeFragment()
        {
            var fieldsJson = JsonConvert.SerializeObject(megaview.GetBarcodeFields(drawPosition));
            var intent = new ActivityRouter(megaview.Context, MiroLor.Activities.BarcodeScan);
            intent.Intent.PutExtra("MiroLor.Fields", fieldsJson);
            // The scan screen gets the barcode fields as JSON and starts at index 0, the first
            // entry of that list.
            intent.Intent.PutExtra("MiroLor.CurrentFieldIndex", 0);
            // Cleared before the activity starts, so the static fields hold no reference to the
            // view while scanning.
            megaview = null;
            drawPosition = null;
            intent.StartForResult(BarcodeScanFragmentActivity.BARCODE_SCAN_REQUEST_CODE);
        }
    }
}
