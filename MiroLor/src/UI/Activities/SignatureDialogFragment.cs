/*
 * Shows a signature capture dialog at the bottom of the screen, sized to the aspect ratio of the
 * target field. NewInstance stores the option bundle as Arguments, OnCreate reads it, and
 * OnCreateDialog builds a hidden AlertDialog from the layout. OnStart awaits InitializeUI, which
 * finds the buttons, loads an optional background image and places the SignatureView in the body;
 * ResizeUI then sizes the window and shows it, and runs once more on the body's first global
 * layout pass. Click handlers are attached in OnResume and removed in OnPause. Done sends the
 * signature data to the host activity's named field before dismissing.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Client.Core.ServiceAccessLayer;
using MiroLor.UI.Controls.Signature;
using System;
using System.Threading.Tasks;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using MiroLor.UI.Fragments;

namespace MiroLor.UI.Activities
{
public class SignatureDialogFragment : Android.App.DialogFragment, ViewTreeObserver.IOnGlobalLayoutListener
{
    public const string TAG = "SignatureDialogFragment";
    public static string IdExtra = "Id";
    public static string MaxDialogWidth = "MaxDialogWidth";
    public static string MaxDialogHeight = "MaxDialogHeight";
    public static string ImageWidth = "ImageWidth";
    public static string ImageHeight = "ImageHeight";
    /// <summary>
    /// Bundle keys read in OnCreate. Missing widths and heights default to -1, field width and
    /// height default to 1, and the flags fall back to the defaults given there.
    /// </summary>
    public static String FIELDW_EXTRA = "fieldW";
    public static String FIELDH_EXTRA = "fieldH";
    public static String EDITABLE_EXTRA = "editable";
    public static String SHOWBUTTONS_EXTRA = "showbuttons";
    public static String SHOWHELPLINE_EXTRA = "showHelpLine";
    public static String ENABLEPHOTO_EXTRA = "enablePhoto";
    public static String BACKGROUNDSOURCE_EXTRA = "backgroundImageSrc";
    public static String HEIGHT_EXTRA = "height";
    public static String WIDTH_EXTRA = "width";
    public static String SCALE_EXTRA = "scale";
    public static String POINTS_RESULTS_EXTRA = "points";
    public static String FIELD_NAME = "FIELD_NAME";
    public static String ROTATE_EXTRA = "rotate";

    /// <summary>
    /// Field width and height set the aspect ratio that ResizeUI keeps and the size used to load
    /// the background image.
    /// </summary>
    int _fieldW;
    int _fieldH;
    bool _editable;
    bool _showButtons;
    bool _showHelpLine;
    bool _enablePhoto;
    string _backgroundSourcePath;
    int _heightExtra;
    int _widthExtra;
    /// <summary>
    /// Serialized points from an earlier signature, handed to the SignatureView so it can redraw
    /// them.
    /// </summary>
    string _pointsData;
    string _fieldName;
    float _ratio;
    bool _rotate;
    public bool HasInitialized;

    /// <summary>
    /// The dialog built in OnCreateDialog, created hidden so it appears only after ResizeUI has
    /// sized it.
    /// </summary>
    Dialog _mainDialog;
    SignatureView _signatureView;
    Android.Graphics.Bitmap _backgroundSource;

    Button _doneButton;
    Button _clearButton;
    Button _cancelButton;
    LinearLayout _body;
    LinearLayout _toolBar;


    public static SignatureDialogFragment NewInstance(Bundle arguments)
    {
        return new SignatureDialogFragment { Arguments = arguments };
    }

    public override Dialog OnCreateDialog(Bundle savedInstanceState)
    {
        base.OnCreateDialog(savedInstanceState);

        // Inflated without a parent because the AlertDialog supplies the container through
        // SetView.
        View dialogView = Activity.LayoutInflater.Inflate(Resource.Layout.layoutDialogSignature, null);

        var builder = new AlertDialog.Builder(Activity);
        builder.SetView(dialogView);
        _mainDialog = builder.Create();

        // Neither the back key nor an outside touch closes the dialog, so it closes through
        // Dismiss from the Cancel or Done handlers.
        _mainDialog.SetCancelable(false);
        _mainDialog.SetCanceledOnTouchOutside(false);

        _mainDialog.Window.SetGravity(Android.Views.GravityFlags.Bottom);
        _mainDialog.Hide();

        return _mainDialog;
    }

    public override void OnCreate(Bundle savedInstanceState)
    {
        RetainInstance = true;
        // Options come from the saved state when there is one, otherwise from the Arguments given
        // to NewInstance.
        if (savedInstanceState == null)
            savedInstanceState = Arguments;

        _widthExtra = savedInstanceState.GetInt(WIDTH_EXTRA, -1);
        _heightExtra = savedInstanceState.GetInt(HEIGHT_EXTRA, -1);
        _editable = savedInstanceState.GetBoolean(EDITABLE_EXTRA, true);
        _showHelpLine = savedInstanceState.GetBoolean(SHOWHELPLINE_EXTRA, true);
        _showButtons = savedInstanceState.GetBoolean(SHOWBUTTONS_EXTRA, true);
        _enablePhoto = savedInstanceState.GetBoolean(ENABLEPHOTO_EXTRA, false);
        _backgroundSourcePath = savedInstanceState.GetString(BACKGROUNDSOURCE_EXTRA);
        _pointsData = savedInstanceState.GetString(POINTS_RESULTS_EXTRA);
        _fieldName = savedInstanceState.GetString(FIELD_NAME);
        _rotate = savedInstanceState.GetBoolean(ROTATE_EXTRA, false);
        _ratio = (float) _fieldW / _fieldH;
        _fieldW = savedInstanceState.GetInt(FIELDW_EXTRA, 1);
        _fieldH = savedInstanceState.GetInt(FIELDH_EXTRA, 1);

        base.OnCreate(savedInstanceState);
    }

    public override void OnDestroyView()
    {
        // A retained fragment outlives its view, so the dismiss message is cleared to keep the
        // dialog's teardown from dismissing the fragment when its view is destroyed.
        if (Dialog != null && RetainInstance)
            Dialog.SetDismissMessage(null);
        base.OnDestroyView();
    }

    public override void OnDestroy()
    {
        // Each held view and the bitmap is disposed and nulled so the fragment keeps no references
        // to them.
        if (_signatureView != null)
        {
            _signatureView.Dispose();
            _signatureView = null;
        }

        if (_backgroundSource != null)
        {
            // Recycle frees the bitmap's pixel memory; it is skipped if the bitmap was already
            // recycled.
            if (!_backgroundSource.IsRecycled)
                _backgroundSource.Recycle();

            _backgroundSource.Dispose();
            _backgroundSource = null;
        }

        if (_doneButton != null)
        {
            _doneButton.Dispose();
            _doneButton = null;
        }

        if (_clearButton != null)
        {
            _clearButton.Dispose();
            _clearButton = null;
        }

        if (_cancelButton != null)
        {
            _cancelButton.Dispose();
            _cancelButton = null;
        }

        if (_toolBar != null)
        {
            _toolBar.Dispose();
            _toolBar = null;
        }

        if (_body != null)
        {
            _body.Dispose();
            _body = null;
        }

        // Any exception from the forced collection is swallowed so the base OnDestroy call still
        // runs.
        try
        { GC.Collect(); }
        catch
        {
        }

        base.OnDestroy();
    }

    void AttachEventHandlers()
    {
        // The null checks matter because the buttons are looked up only when _showButtons is true.
        if (_cancelButton != null)
            _cancelButton.Click += OnCancelButtonClick;
        if (_clearButton != null)
            _clearButton.Click += OnClearButtonClicked;
        if (_doneButton != null)
            _doneButton.Click += OnDoneButtonClicked;
    }

    void DetachEventHandlers()
    {
        if (_cancelButton != null)
            _cancelButton.Click -= OnCancelButtonClick;
        if (_clearButton != null)
            _clearButton.Click -= OnClearButtonClicked;
        if (_doneButton != null)
            _doneButton.Click -= OnDoneButtonClicked;
    }

    /// <summary>
    /// Declared async void, so every exception is caught here and logged; nothing else observes it.
    /// </summary>
    public async override void OnStart()
    {
        try
        {
            base.OnStart();

            // Keeps the dialog hidden while setup runs, so it first appears at the size ResizeUI
            // sets.
            Dialog.Hide();

            await InitializeUI();

            Activity.RunOnUiThread(() =>
            {
                ResizeUI();
            });
        }
        catch (Exception e)
        {
            Logger.LogException(e);
        }

    }

    /// <summary>
    /// The listener removes itself first, so each registration made in InitializeSignatureView
    /// triggers one resize after layout.
    /// </summary>
    public void OnGlobalLayout()
    {
        if (_body != null)
        {
            _body.ViewTreeObserver.RemoveGlobalOnLayoutListener(this);
        }

        Activity.RunOnUiThread(() =>
        {
            ResizeUI();
        });
    }

    public override void OnResume()
    {
        base.OnResume();
        AttachEventHandlers();
    }

    public override void OnPause()
    {
        base.OnPause();
        DetachEventHandlers();
    }

    /// <summary>
    /// Fits the largest rectangle with the field's aspect ratio into the screen minus 30 pixels on
    /// each side. For example, a 1080x1920 portrait screen gives 1020x1860; with a 300x100 field
    /// the recalculated height is 1020*100/300 = 340, which is below 1860, so the view is 1020x340.
    /// </summary>
    private void ResizeUI()
    {
        var size = new Android.Graphics.Point();
        Activity.WindowManager.DefaultDisplay.GetSize(size);

        double padding = 30;
        var rotation = Activity.WindowManager.DefaultDisplay.Rotation;

        double viewHeight = size.Y - (padding * 2);
        double viewWidth = size.X - (padding * 2);

        // The branch depends on the Orientation string resource, not on the display rotation read
        // above.
        var orientation = Resources.GetString(Resource.String.Orientation);

        // Before the toolbar has been measured its height reads 0, so 50 is used instead.
        int toolBarHeight = _toolBar.MeasuredHeight != 0 ? _toolBar.MeasuredHeight : 50;

        if (orientation == "Portrait")
        {
            var recalculateHeight = (Convert.ToDouble(viewWidth * _fieldH) / _fieldW);

            if (recalculateHeight < viewHeight)
                viewHeight = recalculateHeight;
            else
                viewWidth = (Convert.ToDouble(viewHeight * _fieldW) / _fieldH);
        }
        else
        {
            // Landscape example: a 1920x1080 screen gives 1860x1020, and a 300x100 field would
            // need width 1020*300/100 = 3060, which is too wide. The height is therefore reduced
            // to 1860*100/300 = 620.
            var recalculateWidth = (Convert.ToDouble(viewHeight * _fieldW) / _fieldH);

            if (recalculateWidth < viewWidth)
                viewWidth = recalculateWidth;
            else
                viewHeight = (Convert.ToDouble(viewWidth * _fieldH) / _fieldW);
        }

        var height = (int) viewHeight;
        var width = (int) viewWidth;

        Activity.RunOnUiThread(() =>
        {
            // The window gets the toolbar height on top of the drawing area, and the signature
            // view is made 75 pixels smaller in each dimension.
            Dialog.Window.SetLayout(width, height + toolBarHeight);

            if (_signatureView != null)
                _signatureView.UpdateSize(width - 75, height - 75, orientation);

            Dialog.Show();
        });
    }

    async Task InitializeUI()
    {
        // When HasInitialized is true all setup is skipped, leaving the views already in place.
        if (HasInitialized)
            return;

        _toolBar = Dialog.FindViewById<LinearLayout>(Resource.Id.layoutSignature);
        if (_showButtons)
        {
            _cancelButton = Dialog.FindViewById<Button>(Resource.Id.buttonSigCancel);
            _cancelButton.Text = JargonManager.BUTTON_CANCEL;
            _clearButton = Dialog.FindViewById<Button>(Resource.Id.buttonSigClear);
            _clearButton.Text = JargonManager.BUTTON_CLEAR;
            _doneButton = Dialog.FindViewById<Button>(Resource.Id.buttonSigOK);
            _doneButton.Text = JargonManager.BUTTON_DONE;
        }
        else
            Dialog.FindViewById(Resource.Id.layoutSignature).Visibility = ViewStates.Gone;

        if (!String.IsNullOrEmpty(_backgroundSourcePath))
        {
            // The background image is loaded at the field's width and height and is awaited before
            // the signature view is built, so the view receives it.
            var filemanager = Services.Get<FileManager>() as AndroidFileManager;
            _backgroundSource = await filemanager.GetImage(_backgroundSourcePath, _fieldW, _fieldH);
        }

        InitializeSignatureView();
    }

    void InitializeSignatureView()
    {
        // A retained fragment keeps its SignatureView across a new dialog. The existing view is
        // detached from its old parent first, because Android will not add a view that already has
        // a parent.
        if (_signatureView == null)
        {
            _signatureView = new SignatureView(Activity);
            _signatureView.PointsData = _pointsData;
            _signatureView.Editable = _editable;
            _signatureView.ShowHelpLine = _showHelpLine;
            _signatureView.BackgroundSource = _backgroundSource;
            _signatureView.WidthExtra = _widthExtra;
            _signatureView.HeightExtra = _heightExtra;
            _signatureView.FieldHeight = _fieldH;
            _signatureView.FieldWidth = _fieldW;
            _signatureView.Initialize();
        }
        else
            ((ViewGroup) _signatureView.Parent).RemoveView(_signatureView);

        _body = Dialog.FindViewById<LinearLayout>(Resource.Id.linearLayoutBody);
        // Registered before the view is added, so the layout pass that follows triggers
        // OnGlobalLayout and a second resize using measured sizes.
        _body.ViewTreeObserver.AddOnGlobalLayoutListener(this);

        _body.AddView(_signatureView);
    }

    #region button clicks

    void OnCancelButtonClick(object sender, EventArgs e)
    {
        Dismiss();
    }

    void OnClearButtonClicked(object sender, EventArgs clickEventArgs)
    {
        _signatureView.Clear();
    }

    async void OnDoneButtonClicked(object sender, EventArgs clickEventArgs)
    {
        try
        {
            // Unsubscribing first means a second tap during the await cannot send the data twice.
            // If sending fails, the error is logged, the dialog stays open, and Done stays
            // inactive until OnResume attaches it again.
            if (_doneButton != null)
                _doneButton.Click -= OnDoneButtonClicked;

            var data = _signatureView.GetSignatureData();
            // The host activity must implement IGetFieldData. If it does not, the cast throws, the
            // exception is logged and nothing is sent.
            await ((IGetFieldData)Activity).GetFieldFromName(_fieldName).SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(data));
            Dismiss();
        }
        catch (Exception e)
        {
            Logger.LogException(e);
        }
    }
    #endregion
}
}
