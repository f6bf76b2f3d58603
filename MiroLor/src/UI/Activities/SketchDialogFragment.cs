/*
 * Hosts a sketch editor in a non-cancelable dialog whose drawing surface is a WebView running the
 * page from SketchHelper.GetHtml(). OnCreate reads the field settings from the arguments or saved
 * state, builds the WebView and a SketchHelper that runs JavaScript through it, and registers the
 * custom WebView and Chrome clients. OnStart then attaches the WebView to the layout, loads the
 * page once per retained instance and hands the stored field value to the helper. When the page
 * finishes loading, the helper is initialized with the field's size. Toolbar buttons drive
 * clearing, image capture and tool picking, and Done sends the helper's value to the field view
 * model's calculation before dismissing.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Speech;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using Client.Core;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Client.Core.ViewModels.ControlFieldValues;
using Client.Core.ViewModels.Helpers;
using Fragment = Android.Support.V4.App.Fragment;
using Java.Util.Concurrent;
using File = Client.Core.DataAccessLayer.File;
using Newtonsoft.Json;
using Plugin.FilePicker;
using DrabeRia.UI.Fragments;
using MiroLor.UI.Controls.Image;
using MiroLor.UI.Fragments;
using Uri = System.Uri;
using WebView = Android.Webkit.WebView;
using Result = Android.App.Result;

namespace MiroLor.UI.Activities
{
	[Activity(Label="SketchActivity", Theme = "@style/DrabeRiaTheme.Dialog")]
	public class SketchDialogFragment : DialogFragment, ViewTreeObserver.IOnGlobalLayoutListener
	{
		public const String TAG = "SketchDialogFragment";

		/// <summary>
		/// Routes page events to the SketchHelper: it initializes the sketch after load, and it
		/// vetoes navigations the helper rejects.
		/// </summary>
		public class SketchWebViewClient : WebViewClient
		{
			SketchHelper sketchHelper;
			SketchHelper.SketchSize sketchSize;

			public SketchWebViewClient(SketchHelper sketchHelper, SketchHelper.SketchSize sketchSize)
			{
				this.sketchHelper = sketchHelper;
				this.sketchSize = sketchSize;
			}

			/// <summary>
			/// Initialization failures are logged rather than rethrown, because an exception
			/// escaping an async void override would surface on the UI thread.
			/// </summary>
			public override async void OnPageFinished(WebView view, string url)
			{
				try
				{
					await sketchHelper.Initialize(sketchSize);
				}
				catch(System.Exception ex)
				{
					Logger.LogException(ex);
				}

				base.OnPageFinished(view, url);
			}

			public override bool ShouldOverrideUrlLoading(WebView view, string url)
			{
				// The helper returns false for URLs it handles itself. Stopping the load and
				// returning true keeps the WebView on the sketch page.
				bool shouldOverride = !sketchHelper.ShouldStartLoad(url);

				if (shouldOverride)
					view.StopLoading();

				return shouldOverride;
			}

			public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
			{
				base.OnReceivedError(view, errorCode, description, failingUrl);
			}

			public override void OnPageStarted(WebView view, string url, Bitmap favicon)
			{
				if (url.StartsWith("callback://"))
					view.StopLoading();

				base.OnPageStarted(view, url, favicon);
			}
		}

		/// <summary>
		/// Forwards the page's console output to the app log at Info level, tagged with the
		/// script's line and source.
		/// </summary>
		public class CustomWebChromeClient : WebChromeClient
		{
			private readonly Activity _context;

			public CustomWebChromeClient(Activity context)
			{
				this._context = context;
			}

			public override void OnConsoleMessage(string message, int lineNumber, string sourceID)
			{
				Logger.Log(LogLevel.Info, message + " -- sketch -- From line " + lineNumber + " of " + sourceID);
			}
		}

		/// <summary>
		/// Registered on the WebView under the name from GetInterfaceName, so page script can call
		/// SynchJS.SetValue(...) to hand a string back to native code.
		/// </summary>
		public class SynchronousJavascriptInterface : Java.Lang.Object
		{
			private static String TAG = "SynchronousJavascriptInterface";
			private CountDownLatch latch;
			private String returnValue;
			private String interfaceName = "SynchJS";

			public SynchronousJavascriptInterface()
			{

			}

			/// <summary>
			/// Runs an expression in the current page by loading it as a javascript: URL. Any
			/// result reaches native code only if the expression itself calls back into SetValue.
			/// </summary>
			public void GetJSValue(WebView webView, String expression)
			{
				String js = "";
				js = "javascript:" + expression;
				webView.LoadUrl(js);
			}

			/// <summary>
			/// The Export attribute is what makes this method callable from JavaScript under the
			/// name SetValue.
			/// </summary>
			[Java.Interop.Export("SetValue")]
			public void SetValue(Java.Lang.String value)
			{
				returnValue = value.ToString();
				try
				{
					latch.CountDown();
				} 
				catch(System.Exception ex)
				{
					Logger.LogException(ex);
				}
			}

			public String GetInterfaceName()
			{
				return interfaceName;
			}
		}

		/// <summary>
		/// Every key read in OnCreate must be present in the bundle. FIELD_ID in particular must
		/// hold a valid Guid string.
		/// </summary>
		public static SketchDialogFragment NewInstance(Bundle arguments)
		{
			return new SketchDialogFragment { Arguments = arguments };
		}
			
		#region Arguments
		public const String BACKGROUND_IMAGE_URL_EXTRA = "backgroundImageUrl";
		private string backgroundImageUrl;

		public const String FORMID_EXTRA = "formId";
		private string formId;

		public const String FIELDVALUE_EXTRA = "fieldValue";
		private string fieldValue;

		public const String FIELDW_EXTRA = "fieldW";
		private int fieldW;
	
		public const String FIELDH_EXTRA = "fieldH";
		private int fieldH;

		public const String FIELD_TEMPID_EXTRA = "fieldTempId";
		private int fieldTempId;

		public const String FIELD_ALIGN = "fieldAlign";
		private string fieldAlign;

		public const String SUBID_EXTRA = "subId";
		private int subId;

		public const string FIELD_ID = "FIELD_ID";
		private Guid fieldID; 

		public const string FIELD_NAME = "FIELD_NAME";
		private string fieldName; 

		public const string FIELD_DISPLAY_NAME = "FIELD_DISPLAY_NAME";
		private string fieldDisplayName; 

		public const string SKETCH_VALUE = nameof(SKETCH_VALUE);
		private string sketchValue;

		#endregion

		/// <summary>
		/// HasViewInitialized is reset in OnDestroyView so that a recreated view gets wired again.
		/// HasDataInitialized stays set for the life of the retained instance, so the page and the
		/// initial value load only once.
		/// </summary>
		public bool HasViewInitialized;
		public bool HasDataInitialized;

		private string _sketchVal;
		private SketchHelper _sketchHelper;
		private WebView _webView;
		private Dialog _mainDialog;

		private FieldValueViewModel _fieldValueViewModel;
		private SketchToolPickerFragment _sketchToolPicker;
		private Button _doneButton;
		private ImageMetadataOptions _imageMetadataOptions;

		/// <summary>
		/// Wraps the sketch layout in an AlertDialog that ignores the back key and outside touches,
		/// so the toolbar's Cancel and Done buttons are what close it.
		/// </summary>
		public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			base.OnCreateDialog(savedInstanceState);

			var contentView = Activity.LayoutInflater.Inflate(Resource.Layout.sketch_layout, null);

			var builder = new AlertDialog.Builder(Activity);
			builder.SetView(contentView);

			_mainDialog = builder.Create();
			_mainDialog.SetCancelable(false);
			_mainDialog.SetCanceledOnTouchOutside(false);

			return _mainDialog;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			HasDataInitialized = false;
			// Because the instance is retained, the WebView and the SketchHelper survive
			// configuration changes, and the drawing is not reloaded.
			RetainInstance = true;
		
			// On a first creation there is no saved state, so the fragment arguments are read
			// through the same keys.
			if (savedInstanceState == null)
				savedInstanceState = Arguments;

			formId = savedInstanceState.GetString(FORMID_EXTRA);
			fieldValue = savedInstanceState.GetString(FIELDVALUE_EXTRA);
			fieldAlign = savedInstanceState.GetString(FIELD_ALIGN);
			fieldW = savedInstanceState.GetInt(FIELDW_EXTRA, 1);
			fieldH = savedInstanceState.GetInt(FIELDH_EXTRA, 1);
			fieldTempId = savedInstanceState.GetInt(FIELD_TEMPID_EXTRA, 1);
			subId = savedInstanceState.GetInt(SUBID_EXTRA, -1);
			backgroundImageUrl = savedInstanceState.GetString(BACKGROUND_IMAGE_URL_EXTRA);

			// Guid.Parse throws if FIELD_ID is missing or malformed, so creation fails rather than
			// continuing with an empty id.
			fieldID = Guid.Parse(savedInstanceState.GetString(FIELD_ID));
			fieldName = savedInstanceState.GetString(FIELD_NAME);
			fieldDisplayName = savedInstanceState.GetString(FIELD_DISPLAY_NAME);
			string jsonMetadataOptions = savedInstanceState.GetString(ImageActivityHelper.IMAGE_METADATA_OPTIONS);
			// NewInstance arguments may omit the options, and saved state may hold "null". Either
			// way the options stay null.
			if (!string.IsNullOrWhiteSpace(jsonMetadataOptions))
			{
				_imageMetadataOptions = JsonConvert.DeserializeObject<ImageMetadataOptions>(jsonMetadataOptions);
			}

			_webView = new WebView(Activity);
			var fileManager = Services.Get<FileManager>();

			var sketchSize = new SketchHelper.SketchSize()
			{
				ActualWidth = fieldW,
				ActualHeight = fieldH,
			};

			var jsInterface = new SynchronousJavascriptInterface();
			var deviceManager = Services.Get<DeviceManager>();

			// The first callback is how the helper talks to the page: each script string is run
			// through the JavaScript interface. TextToolPrompt and Confirm give the helper native
			// dialogs, and the last callback resolves a file under the Files directory to a full
			// path.
			_sketchHelper = new SketchHelper(s =>
			{
				jsInterface.GetJSValue(_webView, s);
			},
			formId,
			backgroundImageUrl,
			fieldAlign,
			TextToolPrompt,
			Confirm,
			fileManager,
			deviceManager,
			async p => await fileManager.GetFullFilePath(p, GfDirectory.Files));

			var _webChromeClient = new CustomWebChromeClient(this.Activity);

			_webView.SetWebChromeClient(_webChromeClient);

			_webView.Settings.JavaScriptEnabled = true;

			_webView.Settings.AllowFileAccess = true;

			_webView.AddJavascriptInterface(jsInterface, jsInterface.GetInterfaceName());

			SketchWebViewClient sketchWebViewClient = new SketchWebViewClient(_sketchHelper, sketchSize);
			_webView.SetWebViewClient(sketchWebViewClient);

			base.OnCreate(savedInstanceState);

		}

		/// <summary>
		/// The hosting activity must implement IGetFieldData, or the cast throws. The view model is
		/// looked up once by field name and kept across restarts.
		/// </summary>
		public override async void OnStart()
		{
			base.OnStart();

			if (_fieldValueViewModel == null) 
			{
				IGetFieldData fieldDataActivity = (IGetFieldData)this.Activity;
				_fieldValueViewModel = fieldDataActivity.GetFieldFromName (fieldName);
			}

			await InitializeUI();

			HasViewInitialized = true;

			if (!HasDataInitialized)
			{
				HasDataInitialized = true;
				string url;
				if (_webView != null) 
				{
					// The Files directory is used as the base URL so that relative references in
					// the sketch HTML resolve to files stored there.
					url = await Services.Get<FileManager>().GetDirectoryPath(GfDirectory.Files);
					_webView.LoadDataWithBaseURL(new Uri(url).AbsoluteUri, SketchHelper.GetHtml(), "text/html", "UTF-8", "");
				}

				if (_sketchHelper != null) 
				{
					SketchValue svalue = null;
					// A missing field value passes null to the helper, which starts a blank
					// sketch.
					if (!string.IsNullOrEmpty(fieldValue))
						svalue = JsonConvert.DeserializeObject<SketchValue>(fieldValue);

					await _sketchHelper.SetValue(svalue);
				}
			}

			_mainDialog.Show();
		}

		/// <summary>
		/// Resizes once after the first layout pass, when the toolbar has a measured height, then
		/// unregisters itself. InitializeUI registers it again for each new view.
		/// </summary>
		public async void OnGlobalLayout()
		{
			await ResizeUI();

			this.Dialog.FindViewById<LinearLayout>(Resource.Id.sketchToolPickerHost).ViewTreeObserver.RemoveGlobalOnLayoutListener(this);
		}

		async Task ResizeUI()
		{
			var displaySize = new Point();
			Activity.WindowManager.DefaultDisplay.GetSize(displaySize);

			var spacing = 30d; 
			var rotation = Activity.WindowManager.DefaultDisplay.Rotation;

			LinearLayout toolView = this.Dialog.FindViewById<LinearLayout>(Resource.Id.sketch_tool_picker);
			// Falls back to 50 px when the toolbar has not been measured yet.
			int toolbarHeight = toolView.MeasuredHeight != 0 ? toolView.MeasuredHeight : 50;

			//subtract 2x the toolbar height, 1x for the top and 1x for the bottom menu.
			double containerHeight = displaySize.Y - (toolbarHeight * 2);
			double containerWidth = displaySize.X - (1 * toolbarHeight);

			// The larger of the two fitted sizes that still fits the area is kept, preserving the
			// fieldW:fieldH ratio. For example, a 1080x1920 portrait display with a 100 px toolbar
			// gives an area of 980x1720; a 4:3 field gives 980*3/4 = 735 < 1720, so the sketch is
			// 980x735.
			if (this.Resources.GetString(Resource.String.orientation) == "Portrait")
			{
				double sketchHeightForWidth = Convert.ToDouble(containerWidth * this.fieldH) / this.fieldW;

				if (sketchHeightForWidth < containerHeight)
				{
					containerHeight = sketchHeightForWidth;
				}
				else
				{
					containerWidth = Convert.ToDouble(containerHeight * this.fieldW) / this.fieldH;
				}
			}
			else
			{
				// Landscape example: a 1920x1080 display with a 100 px toolbar gives an area of
				// 1820x880; a 4:3 field gives 880*4/3 = 1173.3 < 1820, so the sketch becomes
				// 1173x880 after flooring.
				double sketchWidthForHeight = Convert.ToDouble(containerHeight * this.fieldW) / this.fieldH;

				if (sketchWidthForHeight < containerWidth)
				{
					containerWidth = sketchWidthForHeight;
				}
				else
				{
					containerHeight = Convert.ToDouble(containerWidth * this.fieldH) / this.fieldW;
				}

			}

			var height = (int)Math.Floor(containerHeight);
			var width = (int)Math.Floor(containerWidth);

			if (_webView != null)
			{
				if (_webView.LayoutParameters == null)
					_webView.LayoutParameters = new ViewGroup.LayoutParams(width, height);
				else
				{
					_webView.LayoutParameters.Width = width;
					_webView.LayoutParameters.Height = height;
				}
			}

			// The dialog spans the display minus 30 px on each side, for example 1920 - 60 = 1860.
			// The host's height matches the sketch height.
			var dialogWidth = Convert.ToInt32(displaySize.X - (spacing * 2));

			var resizeView = this.Dialog.FindViewById<LinearLayout>(Resource.Id.sketchToolPickerHost);
			resizeView.LayoutParameters.Width = dialogWidth;

			resizeView.LayoutParameters.Height = height;

			// -2 is WRAP_CONTENT, so the window height follows its content while its width is
			// fixed.
			this.Dialog.Window.SetLayout(dialogWidth, -2);
		}

		async Task InitializeUI()
		{
			// Guards against adding click handlers a second time while the same view is alive.
			if (HasViewInitialized)
				return;

			var cancelButton = this.Dialog.FindViewById<Button>(Resource.Id.cancel_button);
			cancelButton.Click += OnCancelButtonClick;
			cancelButton.Text = JargonManager.BUTTON_CANCEL;

			var trashButton = this.Dialog.FindViewById<ImageButton>(Resource.Id.sketch_toolbar_remove);
			trashButton.Click += OnTrashButtonClicked;

			var cameraButton = this.Dialog.FindViewById<ImageButton>(Resource.Id.sketch_toolbar_camera);
			cameraButton.Click += OnCameraButtonClicked;

			var toolButton = this.Dialog.FindViewById<ImageButton>(Resource.Id.sketch_toolbar_tool);
			toolButton.Click += OnToolButtonClicked;

			this._doneButton = this.Dialog.FindViewById<Button>(Resource.Id.save_button);
			this._doneButton.Click += OnDoneButtonClicked;
			this._doneButton.Text = JargonManager.BUTTON_DONE;

			LinearLayout resizeView = this.Dialog.FindViewById<LinearLayout>(Resource.Id.sketchToolPickerHost);
			resizeView.ViewTreeObserver.AddOnGlobalLayoutListener(this);

			var serviceManager = GFApp.ServiceManager;
			var fileManager = Services.Get<FileManager>();

			var fieldSket = new SketchHelper.SketchSize();
			fieldSket.ActualWidth = fieldW;
			fieldSket.ActualHeight = fieldH;

			// The retained WebView is moved into the current host. OnDestroyView detaches it from
			// its old parent first, because a view can have only one parent.
			resizeView.RemoveAllViews();
			resizeView.AddView(_webView);
		}

		void OnCancelButtonClick(object sender, EventArgs e)
		{
			this.Dismiss();
		}

		public override void OnDestroyView()
		{
			// Detaching the retained WebView from the dying layout lets InitializeUI add it to the
			// next one.
			if (RetainInstance && _webView != null && _webView.Parent != null)
			{
				((ViewGroup)_webView.Parent).RemoveView(_webView);
			}
			HasViewInitialized = false;

			// Clearing the dismiss message keeps a retained dialog from being dismissed when its
			// view is torn down during a configuration change.
			if (Dialog != null && RetainInstance)
				Dialog.SetDismissMessage(null);
			
			base.OnDestroyView();
		}

		void OnTrashButtonClicked(object sender, EventArgs clickEventArgs)
		{
			_sketchHelper.Clear();
		}

		/// <summary>
		/// The picked or captured image comes back through OnActivityResult.
		/// </summary>
		void OnCameraButtonClicked(object sender, EventArgs clickEventArgs)
		{
			ImageActivityHelper helper = new ImageActivityHelper();
			helper.StartImageActivity(Activity, FieldTypeCode.Sketch, fieldH, fieldW, fieldTempId, subId, fieldDisplayName, _imageMetadataOptions);
		}

		void OnToolButtonClicked(object sender, EventArgs clickEventArgs)
		{
			// A new picker is created on each tap, bound to the same helper, so tool choices apply
			// directly to the current sketch.
			_sketchToolPicker = new SketchToolPickerFragment(this._sketchHelper);
			_sketchToolPicker.Show(FragmentManager, "Tool Picker");
		}

		async void OnDoneButtonClicked(object sender, EventArgs clickEventArgs)
		{
			// Unsubscribing first means repeated taps during the awaits below cannot send the
			// value twice.
			if (_doneButton != null)
				_doneButton.Click -= OnDoneButtonClicked;
			
			string val = await _sketchHelper.GetValue();
			await _fieldValueViewModel.SendToCalc (new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(val));
			Dismiss ();
		}

		/// <summary>
		/// Writes back the same keys OnCreate reads. fieldValue is the value passed in, not the
		/// current drawing, which the retained helper keeps. Null metadata options serialize as
		/// "null".
		/// </summary>
		public override async void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);

			outState.PutString(FORMID_EXTRA, formId);
			outState.PutString(FIELDVALUE_EXTRA, fieldValue);
			outState.PutString(FIELD_ALIGN, fieldAlign);
			outState.PutInt(FIELDW_EXTRA, fieldW);
			outState.PutInt(FIELDH_EXTRA, fieldH);
			outState.PutInt(FIELD_TEMPID_EXTRA, fieldTempId);
			outState.PutInt(SUBID_EXTRA, subId);
			outState.PutString(BACKGROUND_IMAGE_URL_EXTRA, backgroundImageUrl);
			outState.PutString(FIELD_ID, fieldID.ToString());
			outState.PutString(FIELD_NAME, fieldName);
			outState.PutString(FIELD_DISPLAY_NAME, fieldDisplayName);
			outState.PutString(ImageActivityHelper.IMAGE_METADATA_OPTIONS, JsonConvert.SerializeObject(_imageMetadataOptions));
		}

		/// <summary>
		/// The helper supplies the current text, and doneAction receives the text the user
		/// confirms.
		/// </summary>
		void TextToolPrompt(string currentText, Action<string> doneAction)
		{
			var dialog = new SketchTextToolPromptFragment(currentText, doneAction);
			dialog.Show(this.FragmentManager, "Sketch Text Prompt");
		}

		/// <summary>
		/// Asks before clearing the sketch. Only Yes runs the action; No just closes the prompt.
		/// </summary>
		void Confirm(Action action)
		{
			var dialog = new DialogAlertFragment(JargonManager.MSG_CLEARSKETCH_TITLE, JargonManager.MSG_CLEARSKETCH, DialogAlertFragment.AlertIcon.None);
			dialog.SetPositiveButton(JargonManager.BUTTON_YES, (s, e) => { action(); });
			dialog.SetNegativeButton(JargonManager.BUTTON_NO, (s, e) => { });
			dialog.Show(this.FragmentManager, "Delete Prompt");
		}



		/// <summary>
		/// Handles the image activity's result. Results other than Ok leave the attachment
		/// unchanged, and any failure is logged rather than thrown from this async void override.
		/// </summary>
		public override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			try
			{
				if (resultCode == Result.Ok)
				{
					var currentImageAttachmentId = data.GetStringExtra("attachmentId");
					var fileId = data.GetStringExtra("fileId");
					// The action is keyed by the enum's full type name. If the extra is absent,
					// the default of -1 is treated as Selected.
					int resultInt = data.GetIntExtra(typeof(ImageActivity.ActionResult).FullName, -1);
					ImageActivity.ActionResult actionResult = ImageActivity.ActionResult.Selected;
					if (resultInt != -1) actionResult = (ImageActivity.ActionResult)resultInt;

					if (actionResult == ImageActivity.ActionResult.Selected)
					{
						// A Selected result without an attachment id is logged and clears the
						// attachment instead of loading a file.
						if (currentImageAttachmentId == null)
						{
							Logger.Log(LogLevel.Error, "Trying to save a null file: UI.Activities.SketchDialogFragment: OnActivityResult()");
							await _sketchHelper.SetAttachment(null);
							return;
						}
						var newAttachment = await Services.Get<FileManager>().GetFileByAttachmentId(currentImageAttachmentId);
						await _sketchHelper.SetAttachment(newAttachment);
					}
					else
					{
						// Any action other than Selected removes the sketch's background
						// attachment.
						await _sketchHelper.SetAttachment(null);
					}
				}
			}
			catch(System.Exception e)
			{
				Logger.LogException(e);
			}
		}

	}
}
