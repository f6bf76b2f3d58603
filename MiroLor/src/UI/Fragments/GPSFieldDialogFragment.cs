/*
 * Shows a dialog with a map image of a form field's GPS position, where the user can zoom, switch
 * map style, take a new fix, save, clear or cancel. OnCreateDialog restores the field name, zoom
 * and map type and wires the buttons. OnStart then uses the field's stored GPSValue, or asks for a
 * location on a worker thread. Every change of position, zoom or map type goes through
 * UpdateImage, which fetches a map image file through the view model, scales it to the container
 * and keeps the file ids that OK attaches to the saved value.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using static Client.Core.ServiceAccessLayer.LocationManager;
using Client.Core.ViewModels;
using Client.Core.ViewModels.ControlFieldValues;
using MiroLor.UI.Controls.FormView;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Console = System.Console;
using Environment = System.Environment;
using File = System.IO.File;

namespace MiroLor.UI.Fragments
{
	public class GPSFieldDialogFragment : DialogFragment
	{
		/// <summary>
		/// Resolved from the hosting activity by field name, both in OnCreateDialog and again in
		/// OnStart; all loads and saves of the GPS value go through it.
		/// </summary>
		private FieldValueViewModel _fieldValueViewModel;
		private CalculationRunner _calculator;

		/// <summary>
		/// Used when neither saved state nor Arguments carry ZOOM_LEVEL.
		/// </summary>
		const int _defaultZoom = 16;
		const GPSMapType _defaultMapType = GPSMapType.roadmap;

		// set the cache limit here. keep the same as backend.
		const int _cacheLimit = 500;

		private string _fieldName;

		/// <summary>
		/// Bundle keys shared by Arguments and saved instance state, so a caller builds Arguments
		/// with these same keys.
		/// </summary>
		public const string FIELD_NAME = "FIELD_NAME";

		public const string ZOOM_LEVEL = "ZOOM_LEVEL";

		public const string MAP_TYPE = "MAP_TYPE";

		public const string TAG = "GPSFieldDialogFragment";

		private double _latitude;

		private double _longitude;

		private double _accuracy;

		private int _zoomLevel;

		/// <summary>
		/// Ids of the map image file from the latest UpdateImage; OK copies them onto the saved
		/// GPSValue.
		/// </summary>
		private string _tempAttachmentId;

		private string _tempFileId;

		private GPSMapType _mapType;

		private ImageView _imageView;

		private RelativeLayout _imageViewContainer;

		private View _view;

		private ProgressBar _mapProgressBar;

		/// <summary>
		/// The value OK saves; set from the stored field value or from each new location fix.
		/// </summary>
		private GPSValue _currentGPSValue;

        public event EventHandler<DatabaseFieldEventArgs> OnValueSelected;

        /// <summary>
        /// Runs after OnCreateDialog, so _view and the buttons already exist when UpdateImage or
        /// ShowErrorText runs from here.
        /// </summary>
        public override async void OnStart()
        {
	        base.OnStart();

	        try
	        {
		        // get field from activity
		        _fieldValueViewModel = ((IGetFieldData)Activity).GetFieldFromName(_fieldName);

		        GPSValue gpsValue = _fieldValueViewModel.GetGPSValue();

		        // With no stored latitude a fix is requested with false, while the refresh button
		        // passes true.
		        if (gpsValue == null || !gpsValue.Latitude.HasValue)
		        {
			        Threads.InvokeToWorkerThread(async () =>
			        {
				        SetGPSLocation(await Services.Get<LocationManager>().GetCurrentLocation(false));
			        });
		        }
		        else
		        {
			        // we should already have the location
                    if (gpsValue.Latitude.HasValue)
                    {
                        // Longitude and Accuracy are read with Value, so they must be set whenever
                        // Latitude is; otherwise the exception is caught and logged below.
                        _latitude = gpsValue.Latitude.Value;
                        _longitude = gpsValue.Longitude.Value;
                        _accuracy = (float)gpsValue.Accuracy.Value;
                        _currentGPSValue = gpsValue;

                        UpdateImage();
                    }
                    else if (!string.IsNullOrWhiteSpace(gpsValue.Error))
                    {
                        ShowErrorText();
                    }
		        }
	        }
	        catch (Exception ex)
	        {
		        Logger.LogException(ex);
	        }
        }

        private void SetGPSLocation(Location location)
        {
	        // Called from worker threads, so all view work is moved to the UI thread.
	        Threads.InvokeToUIThread(() =>
	        {
		        if (location != null)
		        {
			        _latitude = location.Latitude.Value;
			        _longitude = location.Longitude.Value;
			        _accuracy = location.Accuracy.Value;
			        // Replacing the current value makes OK save this new fix rather than the
			        // earlier one.
			        _currentGPSValue = GPSTextMegaViewHelper.GetGPSValueFromLocation(location);

			        UpdateImage();
		        }
		        else
		        {
			        ShowErrorText();
		        }
	        });
        }

        /// <summary>
        /// Hides the map, its controls and the refresh, clear and cancel buttons but leaves OK,
        /// then shows the no-GPS message.
        /// </summary>
        public void ShowErrorText()
        {
	        _view.FindViewById(Resource.Id.im_value).Visibility = ViewStates.Gone;
	        _view.FindViewById(Resource.Id.gps_ProgressBar).Visibility = ViewStates.Gone;
	        _view.FindViewById(Resource.Id.gps_buttons).Visibility = ViewStates.Gone;
	        _view.FindViewById(Resource.Id.gps_maptype_container).Visibility = ViewStates.Gone;
            _view.FindViewById(Resource.Id.gf_refreshValue_button).Visibility = ViewStates.Gone;
            _view.FindViewById(Resource.Id.gf_closeValue_button_imgsel).Visibility = ViewStates.Gone;
            _view.FindViewById(Resource.Id.gf_cancel_button_gpsfield).Visibility = ViewStates.Gone;

            TextView cannotGetGpsTextView = _view.FindViewById<TextView>(Resource.Id.gps_msg_textview);
            cannotGetGpsTextView.Visibility = ViewStates.Visible;
            cannotGetGpsTextView.Text = JargonManager.GPS_VALUENOGPS;
        }

        /// <summary>
        /// Only the field name, map type and zoom are kept; coordinates are loaded again in OnStart
        /// from the field or a new fix.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
	        outState.PutString(FIELD_NAME, _fieldName);
	        outState.PutString(MAP_TYPE, GetStringFromMapType(_mapType));
	        outState.PutInt(ZOOM_LEVEL, _zoomLevel);

	        base.OnSaveInstanceState(outState);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
	        // On first creation there is no saved state, so the Arguments bundle supplies the same
	        // keys.
	        if (savedInstanceState == null)
	        {
		        savedInstanceState = Arguments;
	        }

	        _fieldName = savedInstanceState.GetString(FIELD_NAME);
	        _zoomLevel = savedInstanceState.GetInt(ZOOM_LEVEL, _defaultZoom);
	        var mapTypeString = savedInstanceState.GetString(MAP_TYPE);

	        // A missing MAP_TYPE gives null, which maps to roadmap.
	        _mapType = GetMapTypeFromString(mapTypeString);

	        _fieldValueViewModel = ((IGetFieldData)Activity).GetFieldFromName(_fieldName);

	        AlertDialog.Builder builder = new AlertDialog.Builder(Activity);

	        _view = Activity.LayoutInflater.Inflate(Resource.Layout.GPSLayout, null);
	        _imageView = _view.FindViewById<ImageView>(Resource.Id.im_value);

	        Button zoomInButton = _view.FindViewById<Button>(Resource.Id.gps_zoomin_button);
	        Button zoomOutButton = _view.FindViewById<Button>(Resource.Id.gps_zoomout_button);
	        Button mapViewButton = _view.FindViewById<Button>(Resource.Id.gps_mapview_button);
	        Button satelliteViewButton = _view.FindViewById<Button>(Resource.Id.gps_satview_button);
	        Button terrainViewButton = _view.FindViewById<Button>(Resource.Id.gps_terview_button);

	        ImageButton refreshButton = _view.FindViewById<ImageButton>(Resource.Id.gf_refreshValue_button);

	        _mapProgressBar = _view.FindViewById<ProgressBar>(Resource.Id.gps_ProgressBar);

	        ImageButton clearButton = _view.FindViewById<ImageButton>(Resource.Id.gf_closeValue_button_imgsel);
	        Button cancelButton = _view.FindViewById<Button>(Resource.Id.gf_cancel_button_gpsfield);
	        Button okButton = _view.FindViewById<Button>(Resource.Id.gf_ok_button_gpsfield);

	        _imageViewContainer = _view.FindViewById<RelativeLayout>(Resource.Id.gps_image_viewcontainer);

	        clearButton.Click += OnClearClick;

	        cancelButton.Click += OnCancelClick;
	        cancelButton.Text = JargonManager.BUTTON_CANCEL;

            okButton.Click += OnOkClick;
            okButton.Text = JargonManager.BUTTON_OK;

	        refreshButton.Click += OnRefreshClick;
	        zoomInButton.Click += OnPlusClick;
	        zoomOutButton.Click += OnMinusClick;
	        mapViewButton.Click += OnMapClick;
	        mapViewButton.Text = JargonManager.GPS_MAP;

	        satelliteViewButton.Click += OnSatelliteClick;
	        satelliteViewButton.Text = JargonManager.GPS_SAT;

	        terrainViewButton.Click += OnTerrainClick;
	        terrainViewButton.Text = JargonManager.GPS_TER;


	        var dialog = builder.Create();
	        dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);

	        dialog.SetView(_view);
	        dialog.SetCancelable(true);

	        return dialog;
        }

        /// <summary>
        /// Any unknown or null string falls back to roadmap, so "satellite" gives roadmap.
        /// </summary>
        GPSMapType GetMapTypeFromString(string mapTypeString)
        {
			switch (mapTypeString)
			{
				case "terrain":
					return GPSMapType.terrain;
				case "roadmap":
					return GPSMapType.roadmap;
				case "hybrid":
					return GPSMapType.hybrid;
				default:
					return GPSMapType.roadmap;
			}
		}

        /// <summary>
        /// Inverse of GetMapTypeFromString for the three handled types; any other value gives null,
        /// which reads back as roadmap.
        /// </summary>
        string GetStringFromMapType(GPSMapType mapType)
        {
			switch (mapType)
			{
				case GPSMapType.terrain:
					return "terrain";
				case GPSMapType.roadmap:
					return "roadmap";
				case GPSMapType.hybrid:
					return "hybrid";
				default:
					return null;
			}
		}

		/// <summary>
		/// Async void, so callers do not wait; several clicks can start overlapping loads, and the
		/// image from the last one to finish is shown.
		/// </summary>
		public async void UpdateImage()
		{
					// The finally hides the bar after the file load and bitmap decode, before the
					// posted layout step runs.
					_mapProgressBar.Visibility = ViewStates.Visible;

					try
                    {
	                    var serviceManager = GFApp.ServiceManager;

						Client.Core.DataAccessLayer.File newFile =
	                        await _fieldValueViewModel.GPSLoadMapImage(_latitude, _longitude, _mapType, _zoomLevel);

	                    // Kept so that OK links the saved value to the image the user saw.
	                    _tempAttachmentId = newFile.AttachmentId;
	                    _tempFileId = newFile.Id;

	                    string filename = await Services.Get<FileManager>().GetFullFilePath(newFile.Location);

	                    string path = filename;

	                    // Decoded off the UI thread, sized to the image view's current width and
	                    // height.
	                    Bitmap bitmap = await Task.Run(() =>
	                    {
		                    return SketchMegaViewHelper.GetBitmapsHelper(path, _imageView.Width,
			                                _imageView.Height
		                    );
	                    });

	                    // Posted so the container's MeasuredWidth is read on the UI thread after
	                    // layout.
	                    _imageView.Post(() =>
	                    {

		                    try
		                    {
			                    var originalViewWidth = _imageViewContainer.MeasuredWidth;
			                    // Keeps the bitmap's aspect ratio at the container width: a
			                    // 640x480 bitmap in a 600 wide container gives 600*480/640 = 450.
			                    var newHeight = Convert.ToInt32((float)(originalViewWidth * bitmap.Height) /
			                                                    (float)bitmap.Width);

			                    _imageView.SetImageBitmap(bitmap);

			                    _imageView.LayoutParameters.Height = newHeight;
			                    _imageView.LayoutParameters.Width = originalViewWidth;

			                    // -2 is WRAP_CONTENT, so the container shrinks or grows to the
			                    // resized image.
			                    _imageViewContainer.LayoutParameters.Width = -2;
			                    _imageViewContainer.LayoutParameters.Height = -2;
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
					finally
					{
						_mapProgressBar.Visibility = ViewStates.Gone;
					}
		}

        /// <summary>
        /// Frees the shown bitmap and its drawable on close; _imageView is cleared only when a
        /// bitmap drawable was present.
        /// </summary>
        public override void OnDismiss(IDialogInterface dialog)
        {
	        if (_imageView != null)
	        {
		        var currentBitmapDrawable = _imageView.Drawable as BitmapDrawable;

		        if (currentBitmapDrawable != null)
		        {
			        if (currentBitmapDrawable.Bitmap != null)
			        {
				        currentBitmapDrawable.Bitmap.Dispose();
			        }
			        currentBitmapDrawable.Dispose();

			        _imageView = null;
		        }
	        }

	        base.OnDismiss(dialog);
        }

        private void OnTerrainClick(object sender, EventArgs e)
        {
			ChangeMapType(GPSMapType.terrain);
        }

        /// <summary>
        /// The satellite button selects hybrid, so saved state holds "hybrid" for it.
        /// </summary>
        private void OnSatelliteClick(object sender, EventArgs e)
        {
			ChangeMapType(GPSMapType.hybrid);
        }

        private void OnMapClick(object sender, EventArgs e)
        {
			ChangeMapType(GPSMapType.roadmap);
        }

		/// <summary>
		/// Clicking the type already shown starts no reload.
		/// </summary>
		private void ChangeMapType(GPSMapType newMapType)
		{
			if (_mapType != newMapType)
			{
				_mapType = newMapType;
				UpdateImage();
			}
		}

		/// <summary>
		/// Each click changes the zoom by one step and reloads; the new level survives recreation
		/// through OnSaveInstanceState.
		/// </summary>
		private void OnPlusClick(object sender, EventArgs e)
        {
			_zoomLevel++;
			UpdateImage();
        }

        private void OnMinusClick(object sender, EventArgs e)
        {
			_zoomLevel--;
			UpdateImage();
		}

        /// <summary>
        /// The bar shown here is hidden again by UpdateImage when a fix arrives, or by
        /// ShowErrorText when none does.
        /// </summary>
        private async void OnRefreshClick(object sender, EventArgs e)
        {
	        _mapProgressBar.Visibility = ViewStates.Visible;

	        try
	        {
				Threads.InvokeToWorkerThread(async () =>
				{
					SetGPSLocation(await Services.Get<LocationManager>().GetCurrentLocation(true));
				});
	        }
	        catch (Exception ex)
	        {
		        Logger.LogException(ex);
	        }
        }

        private async void OnOkClick(object sender, EventArgs e)
        {
	        try
	        {
		        // OK saves the coordinates of the map shown; with none shown yet it takes a new
		        // fix, and if no fix is obtained nothing is saved.
		        GPSValue shown = _currentGPSValue;
		        // The value is read into a local before the worker runs, so the saved value is the
		        // one current at the click.
		        Threads.InvokeToWorkerThread(async () =>
		        {
			        Location location = shown == null ? await Services.Get<LocationManager>().GetCurrentLocation(false) : null;
			        if (shown != null || location != null)
			        {
				        GPSValue gpsValue = shown ?? GPSTextMegaViewHelper.GetGPSValueFromLocation(location);

				        gpsValue.AttachmentId = _tempAttachmentId;
				        gpsValue.FileId = _tempFileId;

				        await _fieldValueViewModel.SetGPSValue(gpsValue);
			        }

		        });
	        }
	        catch (Exception ex)
	        {
		        Logger.LogException(ex);
	        }

			// Dismiss runs right after the save is scheduled and does not wait for it, so the save
			// may finish after the dialog closes.
			Dialog.Dismiss();
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
			Dialog.Dismiss();
		}

        /// <summary>
        /// Saving null removes the field's GPS value; the dialog closes only after that save
        /// completes.
        /// </summary>
        private async void OnClearClick(object sender, EventArgs e)
        {
	        await _fieldValueViewModel.SetGPSValue(null);

			Dialog.Dismiss();
        }
    }

	/// <summary>
	/// Carries a single text string for the OnValueSelected event.
	/// </summary>
	public class DatabaseFieldEventArgs : EventArgs
	{
		public DatabaseFieldEventArgs(string text)
		{
			Text = text;
		}

		public string Text { get; set; }
	}
}
