/*
 * Shows a lookup dialog where the user types into a search box, sees matching options loaded from
 * a data source, and sends the chosen text to the field's calculation. OnCreateDialog reads the
 * source, filter, display column, starting value and field name from the saved bundle, or from
 * Arguments. It also builds the views and a text-change stream throttled to 300 ms. OnStart gets
 * the field view model and calculator from the hosting activity and runs the first search. Each
 * search runs GetAutoCompleteOptions on a worker thread and posts the list, the no-results label
 * and the exact-match state back to the UI thread. OK, a list tap and Clear each push a value
 * through SendToCalc.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Client.Core;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.BusinessLayer.DataSources;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared.Types;
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Uri = Android.Net.Uri;

namespace MiroLor.UI.Fragments
{
    public class DatabaseFieldDialogFragment : DialogFragment, ViewTreeObserver.IOnGlobalLayoutListener
    {
        public event EventHandler<DatabaseFieldEventArgs> OnValueSelected;

        private ListView _resultsListView;
        private EditText _searchEditText;
        private TextView _noResultsText;
        private ProgressBar _loadingBar;
        private LinearLayout _body;

        /// <summary>
        /// Throttled stream built from the search box's TextChanged events in OnCreateDialog; its
        /// OnNext handler is attached only between OnResume and OnPause.
        /// </summary>
        private IEventPatternSource<Android.Text.TextChangedEventArgs> _textChangedEvent;
        private FieldValueViewModel _fieldValueViewModel;
        private CalculationRunner _calculator;

        /// <summary>
        /// Passed to the data source manager with every search as its limit argument.
        /// </summary>
        private const int _cacheLimit = 500;

        private string _dataSource;
        private string _filter;
        private string _displayColumn;
        private string _value;
        /// <summary>
        /// The value the dialog opened with; OK puts it back when the field disallows other values
        /// and the typed text matches no option.
        /// </summary>
        private string _previousValue;
        /// <summary>
        /// The option text, in the data source's own casing, that equals the search text ignoring
        /// case; null when the last search found no such option.
        /// </summary>
        private string _dataSourceFoundValue;
        private string _fieldName;
        /// <summary>
        /// True only when the last search found an option equal to the typed text.
        /// </summary>
        private bool _hasSearchResults;

        private View _dialogView;

        public const string DATA_SOURCE = "DATA_SOURCE";
        public const string FILTER = "FILTER";
        public const string DISPLAY_COLUMN = "DISPLAY_COLUMN";
        public const string VALUE = "VALUE";
        public const string FIELD_NAME = "FIELD_NAME";


        #region Lifecycle methods

        public override void OnStart()
        {
            // set observer on body layout to center dialog when it is drawn.
            _body?.ViewTreeObserver.AddOnGlobalLayoutListener(this);

            // The hosting activity must implement IGetFieldData; the casts throw otherwise.
            _fieldValueViewModel = ((IGetFieldData)Activity).GetFieldFromName(_fieldName);
            _calculator = ((IGetFieldData)Activity).GetCalculator();

            // Seeds the box only while it is empty, so a later OnStart, such as when the dialog
            // comes back from the background, does not append the value a second time.
            if (_value != null && _searchEditText != null && string.IsNullOrEmpty(_searchEditText.Text))
            {
                _searchEditText.Append(_value);
            }

            if (_loadingBar != null)
                _loadingBar.Visibility = ViewStates.Visible;
            // First search, using whatever text the box holds now; the loading bar shown just
            // above is hidden again when the results reach the UI thread.
            Threads.RunOnWorkerThread(() => GetAutoCompleteOptions(_resultsListView, _searchEditText.Text));

            base.OnStart();

            // With AllowOther explicitly false, OK is hidden so a value can only come from tapping
            // a row; a null AllowOther leaves OK visible. This runs after base.OnStart because the
            // dialog's buttons exist only once it has been shown.
            if (_fieldValueViewModel.Field.AllowOther != null && !_fieldValueViewModel.Field.AllowOther.Value)
            {
                ((AlertDialog)Dialog).GetButton((int)DialogButtonType.Positive).Visibility = ViewStates.Gone;
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            // Throttled searches and row taps are handled only while the dialog is resumed.
            AttachEventHandlers();
        }

        public override void OnPause()
        {
            base.OnPause();
            DetachEventHandlers();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            FreeMemory();
        }

        private void AttachEventHandlers()
        {
            if (_textChangedEvent != null)
            {
                _textChangedEvent.OnNext += OnThrottledTextChange;
            }

            if (_resultsListView != null)
                _resultsListView.ItemClick += OnResultsListViewItemClick;
        }

        private void DetachEventHandlers()
        {
            if (_textChangedEvent != null)
            {
                _textChangedEvent.OnNext -= OnThrottledTextChange;
            }

            if (_resultsListView != null)
                _resultsListView.ItemClick -= OnResultsListViewItemClick;
        }

        /// <summary>
        /// Disposes each retained view wrapper and clears the fields; the UI-thread part of
        /// GetAutoCompleteOptions checks the loading bar and the no-results label for null before
        /// it uses them.
        /// </summary>
        private void FreeMemory()
        {
            if (_resultsListView != null)
            {
                _resultsListView.Dispose();
                _resultsListView = null;
            }

            if (_searchEditText != null)
            {
                _searchEditText.Dispose();
                _searchEditText = null;
            }

            if (_noResultsText != null)
            {
                _noResultsText.Dispose();
                _noResultsText = null;
            }

            if (_loadingBar != null)
            {
                _loadingBar.Dispose();
                _loadingBar = null;
            }

            if (_body != null)
            {
                _body.Dispose();
                _body = null;
            }

            _textChangedEvent = null;
            _fieldValueViewModel = null;
            _calculator = null;
        }
        #endregion

        /// <summary>
        /// Writes the same five keys that OnCreateDialog reads back; VALUE holds the value the
        /// dialog opened with, not the text typed since.
        /// </summary>
        public override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutString(DATA_SOURCE, _dataSource);
            outState.PutString(FILTER, _filter);
            outState.PutString(DISPLAY_COLUMN, _displayColumn);
            outState.PutString(VALUE, _value);
            outState.PutString(FIELD_NAME, _fieldName);

            base.OnSaveInstanceState(outState);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // On first creation the settings come from Arguments; after recreation they come from
            // the saved bundle.
            if (savedInstanceState == null)
                savedInstanceState = Arguments;

            _dataSource = savedInstanceState.GetString(DATA_SOURCE);
            _filter = savedInstanceState.GetString(FILTER);
            _displayColumn = savedInstanceState.GetString(DISPLAY_COLUMN);
            _value = savedInstanceState.GetString(VALUE);
            _previousValue = _value;
            _fieldName = savedInstanceState.GetString(FIELD_NAME);
            _hasSearchResults = false;
 
            var b = new AlertDialog.Builder(Activity);

            b.SetPositiveButton(JargonManager.BUTTON_OK, OnOkButtonClicked);
            b.SetNegativeButton(JargonManager.BUTTON_CANCEL, OnCancelButtonClicked);
            b.SetNeutralButton(JargonManager.BUTTON_CLEAR, OnClearButtonClicked);
            // Inflated without a parent because the AlertDialog takes the view through SetView
            // below.
            _dialogView = Activity.LayoutInflater.Inflate(Resource.Layout.database_field, null);
            _body = _dialogView.FindViewById<LinearLayout>(Resource.Id.dbFieldBody);

            _resultsListView = _dialogView.FindViewById<ListView>(Resource.Id.dbFieldResult);
            _searchEditText = _dialogView.FindViewById<EditText>(Resource.Id.dbFieldLookup);
            _loadingBar = _dialogView.FindViewById<ProgressBar>(Resource.Id.dbFieldLoading);
            _noResultsText = _dialogView.FindViewById<TextView>(Resource.Id.noResultsText);

            _noResultsText.Text = JargonManager.DATABASE_NORESULTS;
            _searchEditText.Hint = JargonManager.DATABASE_PLACEHOLDER;

            _loadingBar.Visibility = ViewStates.Invisible;
            _noResultsText.Visibility = ViewStates.Invisible;

            // Each keystroke raises TextChanged; Throttle passes an event on only after 300 ms
            // with no further change, so typing "abc" quickly starts one search for "abc" rather
            // than three.
            var eventPatternSource = Observable.FromEventPattern<Android.Text.TextChangedEventArgs>(_searchEditText, "TextChanged");
            // ToEventPattern turns the stream back into an OnNext event that AttachEventHandlers
            // can subscribe to.
            _textChangedEvent = eventPatternSource.Throttle(TimeSpan.FromMilliseconds(300)).ToEventPattern();

            b.SetView(_dialogView);
            b.SetCancelable(true);
            return b.Create();
        }

        /// <summary>
        /// Runs after the body's first layout and removes itself first, so later layouts do not
        /// apply this again. It then centres the dialog window and stretches it to full width.
        /// </summary>
        public void OnGlobalLayout()
        {
            //remove the observer because the view is drawn this will keep the dialog centered.
            _body?.ViewTreeObserver.RemoveGlobalOnLayoutListener(this);
            var layoutParameters = Dialog.Window.Attributes;
            layoutParameters.Gravity = Android.Views.GravityFlags.Center;
            layoutParameters.Width = ViewGroup.LayoutParams.MatchParent;
            Dialog.Window.Attributes = layoutParameters;
        }

        /// <summary>
        /// A tapped row sends its text straight to the calculation and closes the dialog; unlike
        /// OK, it makes no AllowOther check. On failure the error is logged and the dialog stays
        /// open.
        /// </summary>
        private async void OnResultsListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                // Rows are built from SimpleListItem1, whose row view is a TextView, so the cast
                // holds.
                var tv = (TextView)e.View;

                await _fieldValueViewModel.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(tv.Text));

                this.Dismiss();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);

            }
        }

        /// <summary>
        /// Queries DataSourceManager with the text, source, filter, display column, limit and
        /// calculator. It then updates the list, the loading bar, the no-results label and the
        /// match state on the UI thread. Any exception is caught and logged here, because an async
        /// void method cannot pass it to a caller.
        /// </summary>
        private async void GetAutoCompleteOptions(ListView listView, string text, bool fromClickHandler = false)
        {
            try
            {
                var dataSourceManager = Services.Get<DataSourceManager>();
                if (dataSourceManager == null)
                {
                    Logger.Log(LogLevel.Error, "Error in DatabaseField getAutoCompleteOptions: dataSourceManager is null");
                }

                if (_calculator == null)
                {
                    Logger.Log(LogLevel.Error, "Error in DatabaseField getAutoCompleteOptions: _calculator is null");
                }

                var autoCompleteOptions = await dataSourceManager.GetAutoCompleteOptions(text, _dataSource, _filter, _displayColumn, _cacheLimit, _calculator);

                Threads.InvokeToUIThread(() =>
                {
                    //hide loading bar on ui thread
                    if (_loadingBar != null)
                        _loadingBar.Visibility = ViewStates.Invisible;

                    //set the ListView adapter
                    if (listView != null && autoCompleteOptions != null)
                        listView.Adapter = new ArrayAdapter(listView.Context,
                            Android.Resource.Layout.SimpleListItem1, autoCompleteOptions.ToArray());

                    //update _noResultsText
                    var noResultsVisibility = ViewStates.Invisible;

                    // Both a null result and an empty result show the no-results label.
                    if (autoCompleteOptions == null || autoCompleteOptions.Count == 0)
                        noResultsVisibility = ViewStates.Visible;

                    // Match state is reset on every search, so a match found for earlier text does
                    // not survive a later search.
                    _hasSearchResults = false;
                    _dataSourceFoundValue = null;
                    if (!string.IsNullOrEmpty(text) && autoCompleteOptions != null && autoCompleteOptions.Count > 0)
                    {
                        // For example, typed "abc" with an option "ABC" sets the found value to
                        // "ABC"; a prefix such as "ab" finds nothing and leaves it null.
                        var option = autoCompleteOptions.Find(s => s.Equals(text, StringComparison.OrdinalIgnoreCase)); // ignoring case

                        if (option != null)
                        {
                            _hasSearchResults = true;
                            _dataSourceFoundValue = option;
                        }
                    }

                    if (_noResultsText != null)
                        _noResultsText.Visibility = noResultsVisibility;
                });
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, "Error in DatabaseField getAutoCompleteOptions:" +ex);
            }

        }

        /// <summary>
        /// Reads the box's current text rather than the event arguments, so the search always uses
        /// the latest text, and runs it off the UI thread.
        /// </summary>
        private void OnThrottledTextChange(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            Threads.RunOnWorkerThread(() => GetAutoCompleteOptions(_resultsListView, _searchEditText.Text,true));
        }

        private async void OnOkButtonClicked(object sender, DialogClickEventArgs dialogClickEventArgs)
        {
            try
            {
                // True only when the last search found an option equal to the box text ignoring
                // case; the box then takes the option's own casing, so "abc" becomes "ABC".
                var foundMatchesText = _dataSourceFoundValue != null && _dataSourceFoundValue.Equals(_searchEditText.Text, StringComparison.OrdinalIgnoreCase);
                if (foundMatchesText)
                    _searchEditText.Text = _dataSourceFoundValue;

                // A null AllowOther accepts any text. False with no match reverts the box to the
                // value the dialog opened with, so OK leaves the field unchanged.
                if (_fieldValueViewModel.Field.AllowOther != null)
                {
                    if (!_fieldValueViewModel.Field.AllowOther.Value && !foundMatchesText)
                    {
                        _searchEditText.Text = _previousValue;
                    }
                }
                // Whatever the box holds after these steps is what gets sent.
                var tempValue = _searchEditText.Text;
                await _fieldValueViewModel.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(tempValue));
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, "Error in DatabaseField OnOkButtonClicked:" + ex);
            }
        }

        /// <summary>
        /// Nothing extra to do here; the AlertDialog closes itself when any of its buttons is
        /// pressed.
        /// </summary>
        private void OnCancelButtonClicked(object sender, DialogClickEventArgs dialogClickEventArgs)
        {

        }

        private async void OnClearButtonClicked(object sender, DialogClickEventArgs dialogClickEventArgs)
        {
            try
            {
                // Clear sends an empty string as the field's new value.
                await _fieldValueViewModel.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(string.Empty));
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, "Error in DatabaseField OnClearButtonClicked:" + ex);
            }
        }
    }
}
