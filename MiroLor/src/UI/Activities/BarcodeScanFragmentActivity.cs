/*
 * Shows a barcode scanner with a custom overlay so the user can fill a list of name and value
 * fields one at a time, by scanning or by typing. The field list comes in as JSON from the intent
 * extras or the saved state, along with the current index and scanner state. When Done is pressed
 * the list goes back as JSON in the result intent. SetScanMode is the one place that turns the
 * ScannerState into overlay and button visibility; text edits, scan results, Next and Rescan all
 * end up calling it. OnResume rebinds the click handlers and starts scanning, and OnPause stops
 * scanning and unbinds them.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Widget;
using Client.Core.BusinessLayer;
using Newtonsoft.Json;
using ZXing.Mobile;
using Android.Views;
using Client.Core.ServiceAccessLayer;

namespace MiroLor.UI.Activities
{
    /// <summary>
    /// With AdjustPan the window pans instead of resizing when the soft keyboard opens, so the
    /// focused input box stays in view over the camera preview.
    /// </summary>
    [Activity(WindowSoftInputMode = SoftInput.AdjustPan)]
    public class BarcodeScanFragmentActivity : FragmentActivity
    {
        /// <summary>
        /// Created in InitializeViewElements with the inflated overlay as its custom overlay view;
        /// every widget field below is looked up from that overlay.
        /// </summary>
        private ZXingScannerFragment _scanFragment;

        //Widget Elements
        private TextView _inputFieldLabel, _rescanButton, _cancelButton, _barcodeCapturedText;
        private EditText _inputFieldValue;
        private Button _doneButton, _nextButton;
        private TableRow _laserBeam;
        private LinearLayout _barcodeCapturedImageView;

        //State and UX Variables
        private IList<FieldNameValuePair> _fields;
        /// <summary>
        /// Index into _fields of the field on screen; Next moves it forward only while a later
        /// field exists.
        /// </summary>
        private int _currFieldIndex;
        /// <summary>
        /// Holds whatever SetScanMode last applied; the scan callback drops results unless this is
        /// AwaitingBarcode, so a captured value isn't overwritten by later frames.
        /// </summary>
        private ScannerState _scannerState;
        private Vibrator _vibrator;
        /// <summary>
        /// The same keys are read from the launching intent's extras, written to the saved-state
        /// bundle, and used for the list in the result intent.
        /// </summary>
        public const string BUNDLE_FIELD_CURRENT_INDEX = "MiroLor.CurrentFieldIndex";
        public const string BUNDLE_FIELD_LIST = "MiroLor.Fields";
        public const string BUNDLE_BARCODE_SCANNER_STATE = "MiroLor.BarcodeScannerState";

        //Activity Code
        public const string TAG = "BarcodeScanFragmentActivity";
        public const int BARCODE_SCAN_REQUEST_CODE = 113;

        /// <summary>
        /// Any exception is logged and swallowed, which leaves the activity showing whatever had
        /// been set up before the failure.
        /// </summary>
        protected async override void OnCreate(Bundle bundle)
        {
            try
            {
                // With no saved state, the intent extras stand in for it, so first launch and
                // re-creation read the same three keys.
                if (bundle == null) bundle = Intent.Extras;

                base.OnCreate(bundle);

                SetContentView(Resource.Layout.BarcodeScanFragmentActivity);
                InitializeViewElements();
                try { _vibrator = (Vibrator)GetSystemService(Context.VibratorService); } catch (Exception) { } //Simply means the phone has no vibrator

                // GetInt gives 0 for a missing key, so a launch that sends no index starts at the
                // first field.
                _scannerState = (ScannerState)bundle.GetInt(BUNDLE_BARCODE_SCANNER_STATE);
                _currFieldIndex = bundle.GetInt(BUNDLE_FIELD_CURRENT_INDEX);
                // Json.NET builds a list for the IList interface and fills FieldNameValuePair's
                // readonly fields through its constructor, matching parameters to properties by
                // name.
                _fields = JsonConvert.DeserializeObject<IList<FieldNameValuePair>>(bundle.GetString(BUNDLE_FIELD_LIST, null));
                // If there is no list, the overlay stays empty and the scanner fragment is never
                // placed in the container.
                if (_fields != null)
                {
                    _inputFieldLabel.Text = _fields[_currFieldIndex].FieldName;
                    _inputFieldValue.Text = _fields[_currFieldIndex].FieldValue;
                    _inputFieldValue.InputType = GetKeyboardInputType(_fields[_currFieldIndex].Keyboard);
                    // A field that already has a value opens in the captured state, while an empty
                    // or whitespace value waits for a scan.
                    SetScanMode(string.IsNullOrWhiteSpace(_inputFieldValue.Text) ? ScannerState.AwaitingBarcode : ScannerState.BarcodeScanned);

                    // Replace puts a fresh scanner fragment, carrying the overlay, into
                    // scanner_container, including on re-creation.
                    SupportFragmentManager.BeginTransaction()
                        .Replace(Resource.Id.scanner_container, _scanFragment)
                        .Commit();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Done and Rescan show in any state other than AwaitingBarcode, and Cancel and the laser
        /// beam show only while awaiting. Next also needs a later field: with 3 fields, index 1
        /// gives 2 &lt; 3 and Next shows, while index 2 gives 3 &lt; 3 and Next is hidden. This
        /// reads _fields.Count, so _fields must be set before it runs.
        /// </summary>
        private void SetScanMode(ScannerState scanState)
        {
            _scannerState = scanState;
            _doneButton.Visibility = scanState != ScannerState.AwaitingBarcode ? ViewStates.Visible : ViewStates.Gone;
            _rescanButton.Visibility = scanState != ScannerState.AwaitingBarcode ? ViewStates.Visible : ViewStates.Gone;
            _nextButton.Visibility = scanState != ScannerState.AwaitingBarcode && _currFieldIndex + 1 < _fields.Count && _fields.Count > 1 ? ViewStates.Visible : ViewStates.Gone;
            _barcodeCapturedImageView.Visibility = scanState == ScannerState.BarcodeScanned ? ViewStates.Visible : ViewStates.Gone;
            _cancelButton.Visibility = scanState == ScannerState.AwaitingBarcode ? ViewStates.Visible : ViewStates.Gone;
            _laserBeam.Visibility = scanState == ScannerState.AwaitingBarcode ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Widgets are taken from the inflated overlay view and not from the activity layout,
        /// because the fragment draws that overlay over the camera preview.
        /// </summary>
        private void InitializeViewElements()
        {
            ActionBar.Hide();

            _scanFragment = new ZXingScannerFragment();
            var view = LayoutInflater.FromContext(this).Inflate(Resource.Layout.BarcodeScannerOverlayView, null);
            _scanFragment.UseCustomOverlayView = true;
            _scanFragment.CustomOverlayView = view;
            _inputFieldLabel = view.FindViewById<TextView>(Resource.Id.textViewInputFieldLabel);
            _inputFieldValue = view.FindViewById<EditText>(Resource.Id.textViewInputFieldValue);
            _inputFieldValue.SetTypeface(null, Android.Graphics.TypefaceStyle.Italic);
            _inputFieldValue.Hint = JargonManager.BARCODE_TEXTBOX_PLACEHOLDER;
            // Typing or clearing the box switches the mode, so a typed value counts the same as a
            // scanned one.
            _inputFieldValue.TextChanged += OnInputFieldValueTextChanged;
            _doneButton = view.FindViewById<Button>(Resource.Id.buttonFormViewBarcodeScannerDone);
            _doneButton.Text = JargonManager.BUTTON_DONE;
            _doneButton.Click += OnDoneButtonClicked;
            _nextButton = view.FindViewById<Button>(Resource.Id.buttonFormViewBarcodeScannerNext);
            _nextButton.Text = JargonManager.BUTTON_NEXT;
            _nextButton.Click += OnNextButtonClicked;
            _rescanButton = view.FindViewById<TextView>(Resource.Id.textViewFormViewBarcodeScannerRescan);
            _rescanButton.Text = JargonManager.BARCODE_RESCAN;
            _rescanButton.Click += OnRescanButtonClicked;
            _cancelButton = view.FindViewById<TextView>(Resource.Id.textViewFormViewBarcodeScannerCancel);
            _cancelButton.Text = JargonManager.BUTTON_CANCEL;
            _cancelButton.Click += OnCancelButtonClicked;
            _laserBeam = view.FindViewById<TableRow>(Resource.Id.tableRowFormViewBarcodeScannerLaserBeam);
            _barcodeCapturedImageView = view.FindViewById<LinearLayout>(Resource.Id.barcodeCapturedImageView);
            _barcodeCapturedText = view.FindViewById<TextView>(Resource.Id.barcodeCapturedTextView);
            _barcodeCapturedText.Text = JargonManager.BARCODE_CAPTURED;
        }

        /// <summary>
        /// Stores the index, the state as an int and the whole list as JSON under the keys OnCreate
        /// reads back.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            outState.PutInt(BUNDLE_FIELD_CURRENT_INDEX, _currFieldIndex);
            outState.PutInt(BUNDLE_BARCODE_SCANNER_STATE, (int)_scannerState);
            outState.PutString(BUNDLE_FIELD_LIST, JsonConvert.SerializeObject(_fields));
        }

        //State Method: Event

        private void OnInputFieldValueTextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only text counts as empty and returns the screen to waiting for a scan.
            SetScanMode(string.IsNullOrWhiteSpace(e.Text.ToString()) ? ScannerState.AwaitingBarcode : ScannerState.BarcodeScanned);
        }

        //Activity Method: UI Event Handling

        private void OnDoneButtonClicked(object sender, EventArgs e)
        {
            // Any edit or scan replaces the pair with a new one made from the label and text; that
            // pair keeps the field's keyboard setting.
            if (_inputFieldValue.Text != _fields[_currFieldIndex].FieldValue)
            {
                _fields[_currFieldIndex] = new FieldNameValuePair(_inputFieldLabel.Text, _inputFieldValue.Text, _fields[_currFieldIndex].Keyboard);
            }
            // The result carries the full list, including fields the user never visited, under the
            // same key the caller used to send it.
            var resultIntent = new Intent(this, typeof(FormEditorActivity));
            resultIntent.PutExtra(BUNDLE_FIELD_LIST, JsonConvert.SerializeObject(_fields));
            SetResult(Result.Ok, resultIntent);
            Finish();
        }

        /// <summary>
        /// Like Done, it commits the text, then loads the next field. On the last field it only
        /// commits and refreshes the mode. Whether a next field exists is checked before the
        /// commit.
        /// </summary>
        private void OnNextButtonClicked(object sender, EventArgs e)
        {
            bool isMoveToNextField = _fields.Count > _currFieldIndex + 1;
            if (_inputFieldValue.Text != _fields[_currFieldIndex].FieldValue)
            {
                _fields[_currFieldIndex] = new FieldNameValuePair(_inputFieldLabel.Text, _inputFieldValue.Text, _fields[_currFieldIndex].Keyboard);
            }
            if (isMoveToNextField)
            {
                _currFieldIndex++;
                _inputFieldLabel.Text = _fields[_currFieldIndex].FieldName;
                _inputFieldValue.Text = _fields[_currFieldIndex].FieldValue;
                _inputFieldValue.InputType = GetKeyboardInputType(_fields[_currFieldIndex].Keyboard);
            }
            // For example, moving to a field whose stored value is "12" shows Done and Rescan,
            // while a blank one brings back the laser beam and Cancel.
            SetScanMode(string.IsNullOrWhiteSpace(_inputFieldValue.Text) ? ScannerState.AwaitingBarcode : ScannerState.BarcodeScanned);
        }

        private void OnRescanButtonClicked(object sender, EventArgs e)
        {
            // Clearing the box lets the scan callback accept the next result, since it writes only
            // while AwaitingBarcode.
            _inputFieldValue.Text = string.Empty;
            SetScanMode(ScannerState.AwaitingBarcode);
        }

        private void OnCancelButtonClicked(object sender, EventArgs e)
        {
            // No intent is returned, so the caller gets none of the edits, not even those already
            // committed with Next.
            SetResult(Result.Canceled);
            Finish();
        }

        protected override void OnResume()
        {
            if (_doneButton != null)
            {
                _doneButton.Click -= OnDoneButtonClicked;   //removing existing eventhandlers first to avoid multiple bindings (if any)
                _doneButton.Click += OnDoneButtonClicked;
            }
            if (_nextButton != null)
            {
                _nextButton.Click -= OnNextButtonClicked;   //removing existing eventhandlers first to avoid multiple bindings (if any)
                _nextButton.Click += OnNextButtonClicked;
            }
            if (_rescanButton != null)
            {
                _rescanButton.Click -= OnRescanButtonClicked;   //removing existing eventhandlers first to avoid multiple bindings (if any)
                _rescanButton.Click += OnRescanButtonClicked;
            }
            if (_cancelButton != null)
            {
                _cancelButton.Click -= OnCancelButtonClicked;   //removing existing eventhandlers first to avoid multiple bindings (if any)
                _cancelButton.Click += OnCancelButtonClicked;
            }
            base.OnResume();
            // Scanning starts on every resume, which pairs with StopScanning in OnPause.
            DoScan();
        }

        protected override void OnPause()
        {
            if (_scanFragment != null)
            {
                // The camera is stopped before the click handlers are unbound.
                _scanFragment.StopScanning();
            }
            if (_doneButton != null)
            {
                _doneButton.Click -= OnDoneButtonClicked;
            }
            if (_nextButton != null)
            {
                _nextButton.Click -= OnNextButtonClicked;
            }
            if (_rescanButton != null)
            {
                _rescanButton.Click -= OnRescanButtonClicked;
            }
            if (_cancelButton != null)
            {
                _cancelButton.Click -= OnCancelButtonClicked;
            }
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // This runs after base.OnDestroy. It disposes the wrappers of the overlay widgets and
            // the vibrator, nulls them, then forces a garbage collection.
            FreeMemory();
        }

        //Memory management

        private void FreeMemory()
        {
            if (_doneButton != null)
            {
                _doneButton.Dispose();
                _doneButton = null;
            }
            if (_nextButton != null)
            {
                _nextButton.Dispose();
                _nextButton = null;
            }
            if (_rescanButton != null)
            {
                _rescanButton.Dispose();
                _rescanButton = null;
            }
            if (_cancelButton != null)
            {
                _cancelButton.Dispose();
                _cancelButton = null;
            }
            if (_laserBeam != null)
            {
                _laserBeam.Dispose();
                _laserBeam = null;
            }
            if (_barcodeCapturedImageView != null)
            {
                _barcodeCapturedImageView.Dispose();
                _barcodeCapturedImageView = null;
            }
            if (_barcodeCapturedText != null)
            {
                _barcodeCapturedText.Dispose();
                _barcodeCapturedText = null;
            }
            if (_vibrator != null)
            {
                _vibrator.Dispose();
                _vibrator = null;
            }
            GC.Collect();
        }

        //Helper Methods

        private void DoScan()
        {
            // The state check runs inside the callback, so once the posted update has set
            // BarcodeScanned, further results are ignored. Widget changes are posted to the UI
            // thread.
            _scanFragment.StartScanning((ZXing.Result result) =>
            {
                if (_scannerState != ScannerState.AwaitingBarcode || result == null || string.IsNullOrEmpty(result.Text)) return;
                RunOnUiThread(() =>
                {
                    _inputFieldValue.Text = result.Text;
                    SetScanMode(ScannerState.BarcodeScanned);
                    // Vibrates for 100 ms; the null-conditional skips it when no vibrator service
                    // was obtained.
                    _vibrator?.Vibrate(100);
                });
            }, null);
        }

        private InputTypes GetKeyboardInputType(string keyboard)
        {
            // "numeric" gives a number keyboard that allows a decimal point and a sign; any other
            // value, including "alpha" and null, gives plain text.
            return keyboard == "numeric" ? InputTypes.ClassNumber | InputTypes.NumberFlagDecimal | InputTypes.NumberFlagSigned : InputTypes.ClassText;
        }
    }
}
