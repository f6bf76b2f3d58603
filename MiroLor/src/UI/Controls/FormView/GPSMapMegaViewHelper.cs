/*
 * Shows a GPS field as a map picture on a MegaView and edits it in a dialog. Drawing and position
 * updates go to the image and base helpers. A value update turns the field's stored GPS file into
 * a full path and hands it to ImageMegaViewHelper.SetImage. A click keeps the MegaView and
 * DrawPosition in static fields, checks permissions, and shows a GPSFieldDialogFragment named
 * after the field. OpenGPSMapDialog builds a separate AlertDialog whose buttons all share one
 * Listener; that Listener holds the coordinates, zoom and map type and reloads the map image
 * whenever one of them changes.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.ViewModels;
using System.Diagnostics;
using Android.Content;
using System.ComponentModel;
using Android.Graphics;
using Android.Graphics.Drawables;
using System.IO;
using DrabeRia.Common.Contracts.Shared;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels.ControlFieldValues;
using File = Client.Core.DataAccessLayer.File;
using Client.Core.Enums;
using MiroLor.Common;
using MiroLor.UI.Tools;
using Android.OS;
using Client.Core.DataLayer;
using MiroLor.UI.Fragments;
using Activity = Android.App.Activity;

namespace MiroLor.UI.Controls.FormView
{
    public class GPSMapMegaViewHelper
    {
        /// <summary>
        /// Shared between Click and CreateGPSDialog. Click must set both before CreateGPSDialog
        /// runs, because CreateGPSDialog reads them and does not check for null.
        /// </summary>
        private static MegaView megaview;
        private static DrawPosition drawPosition;
        /// <summary>
        /// Zoom level for every new map dialog. The plus and minus buttons move it one step at a
        /// time from here.
        /// </summary>
        public const int DefaultZoom = 16;
        public const LocationManager.GPSMapType DefaultMapType = LocationManager.GPSMapType.roadmap;

        public static void Draw(MegaView mv, DrawPosition dp, Canvas c)
        {
            ImageMegaViewHelper.Draw(mv, dp, c);
        }

        /// <summary>
        /// Map fields position like any other field, so this passes straight through to the base
        /// helper.
        /// </summary>
        public static async Task<bool> PositionUpdateHandler(WeakReference<MegaView> megaView, FieldPositionViewModel position, DrawPosition dp, PropertyChangedEventArgs e)
        {
            return await BaseMegaViewHelper.PositionUpdateHandler(megaView, position, dp, e);
        }

        public static async Task<bool> ValueUpdateHandler(WeakReference<MegaView> megaView, FieldValueViewModel value, DrawPosition dp, PropertyChangedEventArgs e)
        {
            try
            {
                // A null file means the field has no map yet, so any bitmaps still held by the
                // draw position are released instead.
                File gpsFile = await value.GetGpsFile();
                if (gpsFile != null)
                {
                    string fullPath = await Services.Get<FileManager>().GetFullFilePath(gpsFile.Location);
                    await ImageMegaViewHelper.SetImage(megaView, dp, fullPath);
                }
                else
                    dp.DisposeAllImages();
            }
            catch (Exception ex)
            {
            }

            return true;
        }

        public static void Click(MegaView megaView, DrawPosition dp)
        {
            megaview = megaView;
            drawPosition = dp;
            try
            {
                // The dialog opens only when the GPS permission group is already granted. If it is
                // not, the static fields stay set.
                if (AndroidPermissions.HasPermissions(GFApp.CurrentActivity, AndroidPermissions.GPSField_Group, 10, true))
                {
                    CreateGPSDialog();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        public static void CreateGPSDialog()
        {
            // The fragment learns which field it edits only through the "FIELD_NAME" argument in
            // the bundle.
            var DialogFrag = new GPSFieldDialogFragment();
            var bundle = new Bundle();
            bundle.PutString("FIELD_NAME", drawPosition.position.Field.Name);
            DialogFrag.Arguments = bundle;
            // The tag check stops a second copy of the dialog stacking up from a repeated tap. The
            // static fields are cleared only when a dialog is actually shown, so they stay set
            // while one is already open.
            if (((Activity)megaview.Context).FragmentManager.FindFragmentByTag("GPSFieldDialogFragment") == null)
            {
                DialogFrag.Show(((Activity)megaview.Context).FragmentManager, "GPSFieldDialogFragment");
                megaview = null;
                drawPosition = null;
            }
        }

        /// <summary>
        /// An async void method, so callers cannot await it. Every failure, including layout or
        /// lookup errors, is caught and logged here.
        /// </summary>
        public static async void OpenGPSMapDialog(FieldValueViewModel value, Field field, Context context)
        {
            try
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(context);
                var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
                View dialogView = inflater.Inflate(Resource.Layout.gpsmaptemplate, null);
                ImageView image = dialogView.FindViewById<ImageView>(Resource.Id.gpsImage);
                builder.SetView(dialogView);
                builder.SetTitle(field.Name);
                AlertDialog mapDialog = builder.Create();

                Button plusButton = dialogView.FindViewById<Button>(Resource.Id.PlusButton);
                Button minusButton = dialogView.FindViewById<Button>(Resource.Id.MinusButton);
                Button mapButton = dialogView.FindViewById<Button>(Resource.Id.MapButton);
                Button satelliteButton = dialogView.FindViewById<Button>(Resource.Id.SatelliteButton);
                Button terrainButton = dialogView.FindViewById<Button>(Resource.Id.TerrainButton);
                ImageButton refreshButton = dialogView.FindViewById<ImageButton>(Resource.Id.ImageButton03);
                ImageButton clearButton = dialogView.FindViewById<ImageButton>(Resource.Id.ImageButton02);
                Button cancelButton = dialogView.FindViewById<Button>(Resource.Id.CancelButton);
                Button okButton = dialogView.FindViewById<Button>(Resource.Id.OkButton);
                // One Listener holds all dialog state, so every button handler sees the same
                // coordinates, zoom, map type and temporary attachment ids.
                var listener = new Listener
                                    {
                                        Dialog = mapDialog,
                                        Value = value,
                                        Context = context,
                                        ImageView = image,
                                        MapType = DefaultMapType,
                                        ZoomLevel = DefaultZoom
                                    };
                clearButton.Click += listener.ClearClick;
                cancelButton.Click += listener.CancelClick;
                cancelButton.Text = JargonManager.BUTTON_CANCEL;
                okButton.Click += listener.OkClick;
                okButton.Text = JargonManager.BUTTON_OK;
                refreshButton.Click += listener.RefreshClick;
                plusButton.Click += listener.PlusClick;
                minusButton.Click += listener.MinusClick;
                mapButton.Click += listener.MapClick;
                mapButton.Text = JargonManager.GPS_MAP;
                satelliteButton.Click += listener.SatelliteClick;
                satelliteButton.Text = JargonManager.GPS_SAT;
                terrainButton.Click += listener.TerrainClick;
                terrainButton.Text = JargonManager.GPS_TER;

                GPSValue value1 = value.GetGPSValue();
                // With no saved value, the dialog starts from the current device fix. If no fix is
                // available, Latitude and Longitude stay at their default of 0.
                if(value1 == null)
                {
                    Location gpsLocation = await Services.Get<LocationManager>().GetCurrentLocation();
                    if (gpsLocation != null)
                    {
                        listener.Latitude = gpsLocation.Latitude.Value;
                        listener.Longitude = gpsLocation.Longitude.Value;
                        listener.Accuracy = gpsLocation.Accuracy.Value;
                    }
                }
                else
                {
                    listener.Latitude = (double)value1.Latitude.Value;
                    listener.Longitude = (double)value.GetGPSValue().Longitude.Value;
                    listener.Accuracy = value.GetGPSValue().Accuracy.Value;
                }

                // The first map load starts before Show. UpdateImage does not block, so the dialog
                // may appear before the picture arrives.
                listener.UpdateImage();
                mapDialog.Show();
                // The dismiss handler releases the bitmap and drops the Listener's references to
                // the view, dialog and context.
                mapDialog.DismissEvent += listener.OnDismissEvent;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        public class Listener
        {
            public Context Context { get; set; }
            public ImageView ImageView { get; set; }
            public AlertDialog Dialog { get; set; }
            public FieldValueViewModel Value { get; set; }
            /// <summary>
            /// Set by each completed UpdateImage, and copied into the saved GPS value on OK. They
            /// stay null if no map load has finished.
            /// </summary>
            public string TempAttachmentId { get; set; }
            public string TempFileAttachmentId { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public float Accuracy { get; set; }
            public int ZoomLevel { get; set; }
            public LocationManager.GPSMapType MapType { get; set; }

            /// <summary>
            /// Requests a map image for the current Latitude, Longitude, MapType and ZoomLevel, and
            /// records its attachment and file ids. It decodes the bitmap at the ImageView's size
            /// on a worker thread, then posts the SetImageBitmap call to the view's thread. Each
            /// button that changes a setting calls this again. Loads are not cancelled, so when
            /// several overlap the last one to finish wins.
            /// </summary>
            public async void UpdateImage()
            {
                try
                {
                    var map = GFApp.ServiceManager;

                    File file = await Value.GPSLoadMapImage(Latitude, Longitude, MapType, ZoomLevel);
                    TempAttachmentId = file.AttachmentId;
                    TempFileAttachmentId = file.Id;
                    string path = await Services.Get<FileManager>().GetFullFilePath(file.Location);
                    Bitmap bitmap = await Task.Run(() => { return SketchMegaViewHelper.GetBitmapsHelper(path, ImageView.Width, ImageView.Height); });
                    ImageView.Post(() =>
                    {
                        try
                        {
                            ImageView.SetImageBitmap(bitmap);
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex);
                        }
                    });
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }

            public void CancelClick(object sender, EventArgs e)
            {
                Dialog.Dismiss();
            }

            public void ClearClick(object sender, EventArgs e)
            {
                // Clearing saves a null GPS value and closes the dialog at once, with no
                // confirmation.
                Value.SetGPSValue(null);
                Dialog.Dismiss();
            }

            public void MapClick(object sender, EventArgs e)
            {
                // Pressing the button for the type already shown does nothing, so no needless
                // reload happens. SatelliteClick and TerrainClick follow the same pattern for
                // hybrid and terrain.
                if (MapType != LocationManager.GPSMapType.roadmap)
                {
                    MapType = LocationManager.GPSMapType.roadmap;
                    UpdateImage();
                }
            }

            public void MinusClick(object sender, EventArgs e)
            {
                // ZoomLevel has no bounds here; each press moves it one step and reloads, for
                // example 16 to 15.
                ZoomLevel--;
                UpdateImage();
            }

            /// <summary>
            /// OK keeps a saved location while its coordinates are still the ones shown; otherwise
            /// it saves a fresh fix. With no fix nothing is saved, but the dialog still closes.
            /// </summary>
            public async void OkClick(object sender, EventArgs e)
            {
                try
                {
                    GPSValue saved = Value.GetGPSValue();
                    // The coordinates are compared exactly, so any change to Latitude or Longitude
                    // sends the else branch. Zoom and map-type changes keep the saved value. For
                    // example, a value saved at the dialog's starting point is kept after zooming
                    // from 16 to 18, only taking the new image ids.
                    if (saved != null && (double)saved.Latitude.Value == Latitude && (double)saved.Longitude.Value == Longitude)
                    {
                        saved.AttachmentId = TempAttachmentId;
                        saved.FileId = TempFileAttachmentId;
                        Value.SetGPSValue(saved);
                    }
                    else
                    {
                        // The new value comes from a fresh device fix, not from the Latitude and
                        // Longitude shown in the dialog. The two may differ if the device has
                        // moved since the last refresh.
                        Location gpsLocation = await Services.Get<LocationManager>().GetCurrentLocation();
                        if (gpsLocation != null)
                        {
                            var value = GPSTextMegaViewHelper.GetGPSValueFromLocation(gpsLocation);
                            value.AttachmentId = TempAttachmentId;
                            value.FileId = TempFileAttachmentId;
                            Value.SetGPSValue(value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                // Outside the try block, so the dialog closes even when saving throws.
                Dialog.Dismiss();
            }

            public void PlusClick(object sender, EventArgs e)
            {
                // Same as MinusClick, in the other direction: 16 becomes 17.
                ZoomLevel++;
                UpdateImage();
            }

            public async void RefreshClick(object sender, EventArgs e)
            {
                try
                {
                    Location gpsLocation = await Services.Get<LocationManager>().GetCurrentLocation();
                    // Without a fix, the coordinates and picture stay unchanged and the user gets
                    // no message.
                    if (gpsLocation != null)
                    {
                        Latitude = gpsLocation.Latitude.Value;
                        Longitude = gpsLocation.Longitude.Value;
                        Accuracy = gpsLocation.Accuracy.Value;
                        UpdateImage();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }

            public void SatelliteClick(object sender, EventArgs e)
            {
                if (MapType != LocationManager.GPSMapType.hybrid)
                {
                    MapType = LocationManager.GPSMapType.hybrid;
                    UpdateImage();
                }
            }

            public void TerrainClick(object sender, EventArgs e)
            {
                if (MapType != LocationManager.GPSMapType.terrain)
                {
                    MapType = LocationManager.GPSMapType.terrain;
                    UpdateImage();
                }
            }

            public void OnDismissEvent(object sender, EventArgs e)
            {
                // Only a BitmapDrawable owns a bitmap to release. Both the bitmap and the drawable
                // are disposed before the view reference is dropped.
                if (ImageView != null && ImageView.Drawable is BitmapDrawable)
                {
                    BitmapDrawable drawable = (BitmapDrawable)ImageView.Drawable;
                    if (drawable != null)
                    {
                        if (drawable.Bitmap != null)
                            drawable.Bitmap.Dispose();
                        drawable.Dispose();
                    }
                    ImageView = null;
                }
                // Context and Dialog are nulled even when the image branch is skipped, so a
                // handler that runs after dismissal would find Dialog null.
                Context = null;
                Dialog = null;
            }
        }
    }
}
