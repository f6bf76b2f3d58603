/*
 * Shows a GPS field as text through TextMegaViewHelper and lets the user capture a location into
 * it. Both click entry points, for the form view and the list view, store the value model, field
 * and context in static fields. Once permissions pass, they fetch the current location on a worker
 * thread behind a waiting indicator, then show a dialog on the UI thread. The dialog shows
 * existing coordinates if a latitude is stored, otherwise the fetched location; OK stores that
 * value and Clear empties it.
 */
using System;
using System.Threading.Tasks;

using System.ComponentModel;


using Android.Graphics;


using Android.Text;
using Android.Widget;
using Android.Content;
using Android.App;
using Android.Views;
using Android.Text.Method;

using Client.Core.BusinessLayer;
using Client.Core.ServiceAccessLayer;

using Client.Core.ViewModels;
using Client.Core.ViewModels.ControlFieldValues;
using MiroLor.Common;
using Client.Core.Helpers;

namespace MiroLor.UI.Controls.FormView
{
	public class GPSTextMegaViewHelper
	{
        /// <summary>
        /// Written by each click method and read by ShowGPSTextDialog after the location lookup
        /// finishes, so a click in between replaces them.
        /// </summary>
        private static FieldValueViewModel value;
        private static Field field;
        private static Context context;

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

		public static void FormViewClick(MegaView megaView, DrawPosition dp)
        {
            value = dp.value;
            field = dp.position.Field;
            context = megaView.Context; 

            // Without permission nothing is fetched and no dialog appears from this call.
            if (AndroidPermissions.HasPermissions(GFApp.CurrentActivity, AndroidPermissions.GPSField_Group, 9, true))
            {
                Threads.InvokeToWorkerThread(() => CreateGPSField());
            }
        }

		public static void ListViewClick(FieldValueViewModel _value, Field _field, Context _context)
        {
            value = _value;
            field = _field;
            context = _context;

            if (AndroidPermissions.HasPermissions(GFApp.CurrentActivity, AndroidPermissions.GPSField_Group, 9, true))
            {
                Threads.InvokeToWorkerThread(() => CreateGPSField());
            }
        }

		public static async void CreateGPSField()
        {
            // The indicator covers only the location lookup and is hidden before moving to the UI
            // thread, even when no location came back.
            Services.Get<DeviceManager>().ShowWaitingIndicator();

            Location location = await Services.Get<LocationManager>().GetCurrentLocation(false);

            Services.Get<DeviceManager>().HideWaitingIndicator();

            Threads.InvokeToUIThread(() => ShowGPSTextDialog(location));
        }

        private static void ShowGPSTextDialog(Location location)
        {
            try
            {
                // Default text for when neither a stored latitude nor a fetched location exists;
                // the second text is used only if the first is null.
                string message = JargonManager.GPS_ERRORFINDINGLOCATION ?? JargonManager.GPS_VALUENOGPS;
                var gpsValue = value.GetGPSValue();

                // A stored value counts only if it has a latitude; e.g. a stored value with null
                // latitude plus a fetched 51.5, -0.12 builds a new GPSValue from the fetch.
                if (gpsValue == null || gpsValue.Latitude == null)
                {
                    if (location != null)
                    {
                        // The accuracy line, in metres, is added only when accuracy is non-null.
                        message = JargonManager.GPS_LATITUDE + ": " + location.Latitude + "\n" + JargonManager.GPS_LONGITUDE + ": " + location.Longitude + (location.Accuracy != null ? "\n" + JargonManager.GPS_ACCURACY + ": " + location.Accuracy + "m" : "");
                        gpsValue = new GPSValue();
                        gpsValue.Accuracy = location.Accuracy;
                        gpsValue.Latitude = location.Latitude;
                        gpsValue.Longitude = location.Longitude;
                    }
                }
                else
                {
                    message = JargonManager.GPS_LATITUDE + ": " + gpsValue.Latitude + "\n" + JargonManager.GPS_LONGITUDE + ": " + gpsValue.Longitude + (gpsValue.Accuracy != null ? "\n" + JargonManager.GPS_ACCURACY + ": " + gpsValue.Accuracy + "m" : "");
                }

                Android.App.AlertDialog.Builder dialog = new Android.App.AlertDialog.Builder(context);
                dialog.SetMessage(message)
                      .SetTitle(field.Name);

                // Cancel and Clear appear only for a value with no error text; a null gpsValue
                // leaves only OK.
                if (gpsValue != null && string.IsNullOrWhiteSpace(gpsValue.Error))
                {
                    dialog.SetNegativeButton(JargonManager.BUTTON_CANCEL, (sender, args) =>
                    {
                        // do nothing
                    });
                }
                    
                if (gpsValue != null && string.IsNullOrWhiteSpace(gpsValue.Error))
                {
                    dialog.SetNeutralButton(JargonManager.BUTTON_CLEAR, async (sender, args) =>
                    {
                        await value.SetGPSValue(null);
                    });
                }
                    
                // OK closes the dialog but writes only an error-free value, which may rewrite the
                // same stored coordinates that were shown.
                dialog.SetPositiveButton(JargonManager.BUTTON_OK, async (sender, args) =>
                {
                    if (gpsValue != null && string.IsNullOrWhiteSpace(gpsValue.Error))
                    {
                        await value.SetGPSValue(gpsValue);
                    }
                });

                dialog.Create().Show();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Makes the same field copy as the dialog path for callers that hold a Location; null in
        /// gives null out.
        /// </summary>
        public static GPSValue GetGPSValueFromLocation(Location location)
        {
            if (location == null)
            {
                return null;
            }

            GPSValue gpsValue = new GPSValue();
            gpsValue.Accuracy = location.Accuracy;
            gpsValue.Latitude = location.Latitude;
            gpsValue.Longitude = location.Longitude;

            return gpsValue;
        }
    }
}
