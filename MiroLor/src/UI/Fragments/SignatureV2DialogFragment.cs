/*
 * Shows a non-cancelable dialog where the user draws or types a signature or initials inside a
 * WebView, then stores the result. OnCreate resolves the field's view model from the host
 * activity. It also builds the WebView with a JavaScript bridge and a SignatureV2Helper that reads
 * values through that bridge, and retains the fragment so the WebView survives rotation. OnStart
 * wires the buttons once per view, loads the signature page only on the first start, and shows the
 * dialog. A one-shot layout listener then sets the mode visuals and sizes the canvas, and Done
 * either sends initials to calculation or finishes the e-signature before dismissing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Client.Core.ViewModels.Helpers;
using DrabeRia.Common.Contracts.Shared.Types;
using MiroLor.UI.Activities;
using Java.Lang;
using Math = System.Math;
using WebView = Android.Webkit.WebView;

namespace MiroLor.UI.Fragments
{
    [Activity(Label = "SignatureV2DialogFragment", Theme = "@style/DrabeRiaTheme.Dialog")]
    [Obsolete]
    public class SignatureV2DialogFragment : DialogFragment,
        ViewTreeObserver.IOnGlobalLayoutListener
    {
        /// <summary>
        /// FIELD_NAME is the bundle key that carries the field name through both the creation
        /// arguments and the saved state.
        /// </summary>
        public const string TAG = "SignatureV2DialogFragment";
        public const string FIELD_NAME = "FIELD_NAME";

        private string fieldName;
        /// <summary>
        /// HasViewInitialized guards InitializeUI and is reset in OnDestroyView. HasDataInitialized
        /// limits the HTML load to once per fragment instance.
        /// </summary>
        public bool HasViewInitialized;
        public bool HasDataInitialized;

        private SignatureV2Helper _signatureHelper;

        private WebView _webView;

        private Dialog _mainDialog;

        private FieldValueViewModel _fieldValueViewModel;
        private Button _doneButton;
        
        /// <summary>
        /// The arguments must hold a FIELD_NAME string, because OnCreate reads it to resolve the
        /// field.
        /// </summary>
        public static SignatureV2DialogFragment NewInstance(Bundle arguments)
        {
            var fragment = new SignatureV2DialogFragment
            {
                Arguments = arguments,
            };
            return fragment;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            base.OnCreateDialog(savedInstanceState);

            View view = Activity.LayoutInflater.Inflate(Resource.Layout.SignatureV2DialogFragment, null);

            var builder = new AlertDialog.Builder(Activity);
            builder.SetView(view);

            _mainDialog = builder.Create();

            // Back presses and outside touches are disabled, so the dialog closes only through its
            // Cancel or Done buttons.
            _mainDialog.SetCancelable(false);
            _mainDialog.SetCanceledOnTouchOutside(false);

            return _mainDialog;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            //this is required to fix orientation changes - dialog does not support orientation changes
            RetainInstance = true;

            HasDataInitialized = false;

            // On first creation there is no saved state, so the field name comes from Arguments.
            // OnSaveInstanceState writes it back under the same key.
            if (savedInstanceState == null)
            {
                savedInstanceState = Arguments;
            }

            fieldName = savedInstanceState.GetString(FIELD_NAME);

            if (_fieldValueViewModel == null)
            {
                // The hosting activity must implement IGetFieldData, or this cast throws.
                var caller = (IGetFieldData) Activity;
                _fieldValueViewModel = caller.GetFieldFromName(fieldName);
            }

            _webView = new WebView(Activity);

            var fileManager = Services.Get<FileManager>();

            var jsInterface = new SketchDialogFragment.SynchronousJavascriptInterface();

            // The helper evaluates script in the WebView through the synchronous bridge. The
            // lambda reads the _webView field at the time of each call.
            _signatureHelper = new SignatureV2Helper(s => jsInterface.GetJSValue(_webView, s),
                _fieldValueViewModel);

            _webView.SetWebChromeClient(new SketchDialogFragment.CustomWebChromeClient(Activity));

            _webView.Settings.JavaScriptEnabled = true;
            _webView.AddJavascriptInterface(jsInterface, jsInterface.GetInterfaceName());

            // The client lets the helper veto navigations, which is how the page signals back to
            // native code.
            var client = new SignatureWebViewClient(_signatureHelper);
            _webView.SetWebViewClient(client);

            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// The view wiring, the flag and, on the first start, the awaited page load all complete
        /// before Show is called.
        /// </summary>
        public override async void OnStart()
        {
            base.OnStart();

            InitializeUI();

            HasViewInitialized = true;

            //Only want to init this stuff once so that on rotation the signature stays in the html (we never get delete the webview dom)
            if (!HasDataInitialized)
            {
                HasDataInitialized = true;
                if (_webView != null)
                {
                    // The app's files directory becomes the page's base URL, so relative
                    // references in the generated HTML resolve against it.
                    var cssPath = await Services.Get<FileManager>().GetDirectoryPath(GfDirectory.Files);
                    var cssUri = new Uri(cssPath).AbsoluteUri;

                    _webView.LoadDataWithBaseURL(cssUri, SignatureV2Helper.GetHtml(), "text/html", "UTF-8", "");
                }

            }

            _mainDialog.Show();

        }

        /// <summary>
        /// This runs after the layout pass, when measured sizes are available. Removing the
        /// listener makes it fire once per registration in InitializeUI, while the mode buttons
        /// call UpdateUI and ResizeUI themselves.
        /// </summary>
        public async void OnGlobalLayout()
        {
            UpdateUI();
            ResizeUI();
            var layout = Dialog.FindViewById<LinearLayout>(Resource.Id.webViewLayout);
            layout.ViewTreeObserver.RemoveGlobalOnLayoutListener(this);
        }

        /// <summary>
        /// Fits the WebView to the screen at the helper's aspect ratio; tempH holds the available
        /// width and tempW the available height. Example: a 1080 by 1920 screen, an unmeasured
        /// toolbar (so 50), a 100 pixel text row, a legal allowance of 100 and a 200 pixel button
        /// column. That gives tempW = 1920 - 250 - 320 = 1350 and tempH = 1080 - 200 - 96 = 784.
        /// With AspectRatio 2 the canvas is 784 by 392, which is under 1350, so no clamp applies.
        /// </summary>
        void ResizeUI()
        {
            var size = new Point();
            Activity.WindowManager.DefaultDisplay.GetSize(size);

            var verticalMargin = 160;
            var horizontalMargin = 48;

            var titleHeight = Dialog.FindViewById<LinearLayout>(Resource.Id.toolBar).MeasuredHeight != 0 ? Dialog.FindViewById<LinearLayout>(Resource.Id.toolBar).MeasuredHeight : 50;

            var textHeight = Dialog.FindViewById<EditText>(Resource.Id.signatureText);

            var buttonLayout = Dialog.FindViewById<LinearLayout>(Resource.Id.esignButtonLayout);

            var legalHeight = 0;
            // Legal Disclaimer Adds ~100
            if (_fieldValueViewModel.Field.Type == FieldType.eSignature || _fieldValueViewModel.Field.Type == FieldType.eSignatureInitials)
            {
                // Screens wider than 1200 pixels reserve 80 instead of 100 for the legal text.
                legalHeight = size.X > 1200 ? 80 : 100;
            }

            var buttonWidth = buttonLayout.MeasuredWidth;
            var buttonsHeight = titleHeight + textHeight.MeasuredHeight + legalHeight;

            // Take into account vertical margins aas well.
            var tempW = size.Y - buttonsHeight - verticalMargin*2;

            var tempH = size.X - buttonWidth - horizontalMargin*2;

            var canvasHeight = (int) Math.Floor(tempH/_signatureHelper.AspectRatio);

            // Don't exceed maximum height while preserving aspect ratio
            if (canvasHeight > tempW)
            {
                canvasHeight = tempW;
                tempH = (int) Math.Floor(canvasHeight*_signatureHelper.AspectRatio);
            }

            // Resize the webview
            if (_webView != null)
            {
                if (_webView.LayoutParameters == null)
                {
                    _webView.LayoutParameters = new ViewGroup.LayoutParams(tempH, canvasHeight);
                }
                else
                {
                    _webView.LayoutParameters.Width = tempH;
                    _webView.LayoutParameters.Height = canvasHeight;
                }
            }


            // The container gets the same size so it neither stretches nor clips the WebView.
            var layout = Dialog.FindViewById<LinearLayout>(Resource.Id.webViewLayout);
            layout.LayoutParameters.Width = tempH;
            layout.LayoutParameters.Height = canvasHeight;

        }

        /// <summary>
        /// The retained fragment keeps its fields across rotation, but the dialog's views are new.
        /// Once OnDestroyView resets HasViewInitialized, this rewires them.
        /// </summary>
        private void InitializeUI()
        {
            if (HasViewInitialized)
            {
                return;
            }

            var btnCancel = Dialog.FindViewById<Button>(Resource.Id.btnCancel);
            btnCancel.Click += OnCancelButtonClick;

            btnCancel.Text = JargonManager.BUTTON_CANCEL;

            var btnSignType = Dialog.FindViewById<Button>(Resource.Id.btnSignType);
            btnSignType.Click += OnTypeButtonClicked;
            btnSignType.Text = JargonManager.SIGNATURE_TYPE;

            var btnSignDraw = Dialog.FindViewById<Button>(Resource.Id.btnSignDraw);
            btnSignDraw.Click += OnDrawButtonClicked;
            btnSignDraw.Text = JargonManager.SIGNATURE_DRAW;

            var btnSignDone = Dialog.FindViewById<Button>(Resource.Id.btnSignDone);
            btnSignDone.Click += OnDoneButtonClicked;
            _doneButton = btnSignDone;
            // Initials get a plain done label; every other field type gets the e-sign label.
            if (_fieldValueViewModel.Field.Type == FieldType.eSignatureInitials)
            {
                btnSignDone.Text = JargonManager.BUTTON_DONE;
            }
            else
            {
                btnSignDone.Text = JargonManager.ESIGN_SIGN;
            }

            var actionText = Dialog.FindViewById<EditText>(Resource.Id.signatureText);
            actionText.Text = _signatureHelper.Text;
            actionText.TextChanged += SignatureText_TextChanged;
            actionText.Hint = JargonManager.SIGNATURE_TEXTPLACEHOLDER;

            var actionButton = Dialog.FindViewById<ImageButton>(Resource.Id.btnSignClear);
            actionButton.Click += OnActionButtonClicked;

            var layout = Dialog.FindViewById<LinearLayout>(Resource.Id.webViewLayout);

            // Sizing waits for the layout listener because measured sizes are still zero at this
            // point.
            layout.ViewTreeObserver.AddOnGlobalLayoutListener(this);


            var esignLegalTx = Dialog.FindViewById<TextView>(Resource.Id.esign_legal_txt);

            // The legal text with its terms link is shown for every type except initials.
            if ( _fieldValueViewModel.Field.Type == FieldType.eSignatureInitials)
                esignLegalTx.Visibility = ViewStates.Gone;
            else
            {
                esignLegalTx.Visibility = ViewStates.Visible;

                var legalEsign = "";
                if (_fieldValueViewModel.Field.Type == FieldType.eSignature)
                    legalEsign = JargonManager.ESIGN_SIGNATURE_LEGAL;
                else if (_fieldValueViewModel.Field.Type == FieldType.eSignatureInitials)
                    legalEsign = JargonManager.ESIGN_INITIALS_LEGAL;

                esignLegalTx.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
                esignLegalTx.SetText( Html.FromHtml(legalEsign + " <a href='https://www.signingvendor.example/terms'>"+ JargonManager.TERMSOFSERVICE + "</a>"), TextView.BufferType.Spannable);

            }


            // The retained WebView moves into the freshly inflated container. A view can have only
            // one parent, so OnDestroyView detaches it from the old one first.
            layout.RemoveAllViews();
            layout.AddView(_webView);
        }

        private void UpdateUI()
        {
            var actionText = Dialog.FindViewById<EditText>(Resource.Id.signatureText);
            var actionDoType = Dialog.FindViewById<Button>(Resource.Id.btnSignType);
            var actionDoDraw = Dialog.FindViewById<Button>(Resource.Id.btnSignDraw);
            var actionButton = Dialog.FindViewById<ImageButton>(Resource.Id.btnSignClear);
            // The underline marks the active mode. The action button's icon matches what
            // OnActionButtonClicked does in that mode.
            if (_signatureHelper.SigningMethod == SigningMethod.Draw)
            {
                // drawMode
                actionText.Visibility = ViewStates.Gone;
                actionDoType.PaintFlags = 0;
                actionDoDraw.PaintFlags = PaintFlags.UnderlineText;
                actionButton.SetImageResource(Resource.Drawable.sig_clear);
            }
            else
            {
                // typeMode
                actionText.Visibility = ViewStates.Visible;
                actionDoType.PaintFlags = PaintFlags.UnderlineText;
                actionDoDraw.PaintFlags = 0;
                actionButton.SetImageResource(Resource.Drawable.sig_font);
            }

            if (_fieldValueViewModel.Field.Type == FieldType.eSignatureInitials)
            {
                // For initials, both mode buttons are hidden unless the field's SigningMethod is
                // 2.
                if (_fieldValueViewModel.Field.SigningMethod != 2)
                {
                    actionDoType.Visibility = ViewStates.Gone;
                    actionDoDraw.Visibility = ViewStates.Gone;
                }
            }
        }

        #region Event Handlers

        private void OnCancelButtonClick(object sender, EventArgs e)
        {
            Dismiss();
        }

        public override void OnDestroyView()
        {

            // The retained WebView is detached so it can be added to the next dialog's layout.
            if (RetainInstance && (_webView != null && _webView.Parent != null))
                ((ViewGroup)_webView.Parent).RemoveView(_webView);

            HasViewInitialized = false;

            //http://code.google.com/p/android/issues/detail?id=17423
            if (Dialog != null && RetainInstance)
            {
                Dialog.SetDismissMessage(null);
            }

            base.OnDestroyView();
        }

        private void OnTypeButtonClicked(object sender, EventArgs clickEventArgs)
        {
            _signatureHelper.SetSigningMethod(SigningMethod.Type);
            UpdateUI();
            ResizeUI();
        }

        private void OnDrawButtonClicked(object sender, EventArgs clickEventArgs)
        {
            _signatureHelper.SetSigningMethod(SigningMethod.Draw);
            UpdateUI();
            ResizeUI();
        }


        /// <summary>
        /// Unsubscribing first makes any taps during the awaits do nothing. InitializeUI subscribes
        /// again only after a new view is created.
        /// </summary>
        private async void OnDoneButtonClicked(object sender, EventArgs clickEventArgs)
        {

            //fix for double-clicks on the done button
            if (_doneButton != null)
                _doneButton.Click -= OnDoneButtonClicked;

            if ( _fieldValueViewModel.Field.Type == FieldType.eSignatureInitials)
            {
                // Initials go straight to calculation as a string value; other types hand
                // completion to the helper.
                string retString = await _signatureHelper.GetValue();
                await _fieldValueViewModel.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(retString));
            }
            else
            {
                await _signatureHelper.FinishESign();
            }

            Dismiss();
        }

       

        /// <summary>
        /// Every edit to the typed signature is forwarded to the helper.
        /// </summary>
        private void SignatureText_TextChanged(object sender, TextChangedEventArgs e)
        {
            var editText = (EditText)sender;
            _signatureHelper.SetText(editText.Text);
        }

        private void OnActionButtonClicked(object sender, EventArgs clickEventArgs)
        {
            // Clear mode
            if (_signatureHelper.SigningMethod == SigningMethod.Draw)
            {
                _signatureHelper.ClearDrawing();
            }
            else //Font Mode
            {
                _signatureHelper.SetSelectFontMode(true);
            }
        }

        public override async void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Saves the field name so OnCreate can resolve the field again if the fragment is
            // recreated.
            outState.PutString(FIELD_NAME, fieldName);
        }

        #endregion

        #region PhoneGap Webkit Subclass

#pragma warning disable 612

        public class SignatureWebViewClient : WebViewClient
        {
            private SignatureV2Helper signatureHelper;

            public SignatureWebViewClient(SignatureV2Helper signatureHelper)
            {
                this.signatureHelper = signatureHelper;
            }

            /// <summary>
            /// Returning true blocks the navigation. The helper decides from the URL, and a blocked
            /// load is also stopped.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                var shouldOverrideUrlLoading = !signatureHelper.ShouldStartLoad(url);

                if (shouldOverrideUrlLoading)
                {
                    view.StopLoading();
                }

                return shouldOverrideUrlLoading;
            }

            public override void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
            {
                base.OnReceivedError(view, errorCode, description, failingUrl);
            }

            public override void OnPageStarted(WebView view, string url, Bitmap favicon)
            {
                // URLs with the callback scheme are stopped as soon as they start, so the
                // signature page stays loaded.
                if (url.StartsWith("callback://"))
                {
                    view.StopLoading();
                }

                base.OnPageStarted(view, url, favicon);
            }
        }

#pragma warning restore 612
        #endregion
    }
}
