/*
 * Lets the user pick a value for a form field from the field's defined items, or type one when the
 * field allows other values. The choice is sent to the calculation through the field's view model.
 * OnCreateDialog reads the field name and value from the saved state or, on first creation, from
 * Arguments, then builds the list, the text box and the Done, Cancel and Clear buttons. OnStart
 * gets the field and the calculator from the hosting activity, fills the list and marks the
 * current value. Every selection path awaits SendToCalc and then dismisses the dialog. A one-shot
 * layout listener widens the dialog window.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using Client.Core.BusinessLayer.Calculation;
using Client.Core.BusinessLayer;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared.Types;
using System.Linq;

namespace MiroLor.UI.Fragments
{
    public class DropDownDialogFragment : DialogFragment, ViewTreeObserver.IOnGlobalLayoutListener
    {
        ListView _listview;
        EditText _editText;
        ArrayAdapter _dropDownAdapter;
        FieldValueViewModel _fieldValueViewModel;
        CalculationRunner _calculator;
        string _dataSource;
        string _filter;
        string _displayColumn;

        const int _cacheLimit = 500;
        View _dialogView;

        public override void OnStart()
        {
            if (_dialogView != null)
                _dialogView.FindViewById<LinearLayout>(Resource.Id.linearLayout).ViewTreeObserver.AddOnGlobalLayoutListener(this);
            // The hosting activity must implement IGetFieldData, or this cast throws.
            _fieldValueViewModel = ((IGetFieldData)Activity).GetFieldFromName(_fieldName);
            _calculator = ((IGetFieldData)Activity).GetCalculator();

            var i = 0;
            // Stays -1 when no item's Value equals the field's current value, so nothing is
            // checked.
            var checkedPosition = -1;
            var items = _fieldValueViewModel.Field.Items;
            // With no items the adapter is empty, and the list's empty view shows the no-results
            // text.
            if (items == null)
                _dropDownAdapter = new ArrayAdapter(Activity, Resource.Layout.list_item);
            else
            {
                var strItems = new String[items.Count];
                // The list shows DisplayName, but the check is matched on Value. For items A with
                // value "a" and B with value "b", and a current value of "b", position 1 is
                // checked.
                foreach (var itemDef in items)
                {
                    if (itemDef.Value == _fieldValueViewModel.Value)
                        checkedPosition = i;
                    strItems[i++] = itemDef.DisplayName;
                    _dropDownAdapter = new ArrayAdapter(Activity, Resource.Layout.list_item, strItems);
                }

            }
            _listview.Adapter = _dropDownAdapter;
            if (checkedPosition != -1)
                _listview.SetItemChecked(checkedPosition, true);

            // The box is prefilled only when it is empty, so text already typed or restored is not
            // overwritten.
            if (_fieldValueViewModel.Value != null && string.IsNullOrEmpty(_editText.Text))
                _editText.Append(_fieldValueViewModel.Value);

            // AllowOther is nullable, and only an explicit true shows the free-text box. Otherwise
            // the box is hidden but still holds the prefilled value that Done sends.
            if (_fieldValueViewModel.Field.AllowOther != null && (bool)_fieldValueViewModel.Field.AllowOther == true)
            {
                _editText.Hint = JargonManager.DROPDOWN_PLACEHOLDER;
                _editText.EditorAction += OnEditTextEditorAction;

            }
            else
            {
                _editText.Visibility = ViewStates.Gone;
            }


            base.OnStart();
        }

        public const string VALUE = "VALUE";

        public const string FIELD_NAME = "FIELD_NAME";

        string _value;

        string _fieldName;

        void OnEditTextEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // The keyboard's Done action behaves like the Done button.
            if (e.ActionId == ImeAction.Done)
            {
                OnDoneButtonClicked(this, null);
            }
        }


        public override void OnSaveInstanceState(Bundle outState)
        {
            // OnCreateDialog reads back these same two keys, so a caller must put them into
            // Arguments as well.
            outState.PutString(VALUE, _value);
            outState.PutString(FIELD_NAME, _fieldName);

            base.OnSaveInstanceState(outState);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {

            // Without saved state, Arguments supplies VALUE and FIELD_NAME; a key missing from it
            // reads back as null.
            if (savedInstanceState == null)
            {
                savedInstanceState = Arguments; //in fragment activity has saved instance state
            }
            _value = savedInstanceState.GetString(VALUE);
            _fieldName = savedInstanceState.GetString(FIELD_NAME);

            //define the builder
            var builder = new AlertDialog.Builder(Activity);
            //create the view to be displayed in the Dialog, set its text
            _dialogView = Activity.LayoutInflater.Inflate(Resource.Layout.drop_down_dialog, null);

            _dialogView.FindViewById<TextView>(Resource.Id.emptyView).Text = JargonManager.DATABASE_NORESULTS;
            // The list shows this text view whenever its adapter has no items.
            _dialogView.FindViewById<ListView>(Resource.Id.drop_down_list).EmptyView = _dialogView.FindViewById<TextView>(Resource.Id.emptyView);

            _editText = _dialogView.FindViewById<EditText>(Resource.Id.drop_down_edit);
            _listview = _dialogView.FindViewById<ListView>(Resource.Id.drop_down_list);
            // Only list clicks map a display name back to an item Value; the Done button sends the
            // typed text unchanged.
            _listview.ItemClick += OnListViewItemClick;

            //calls assigned methods on button click
            builder.SetPositiveButton(JargonManager.BUTTON_DONE, OnDoneButtonClicked);
            builder.SetNegativeButton(JargonManager.BUTTON_CANCEL, OnCancelButtonClicked);
            builder.SetNeutralButton(JargonManager.BUTTON_CLEAR, OnClearButtonClicked);

            builder.SetView(_dialogView);
            builder.SetCancelable(true);
            //create the alert dialog
            return builder.Create();
        }

        public void OnGlobalLayout()
        {
            // Removing the listener first makes this run once for each registration made in
            // OnStart.
            _dialogView.FindViewById<LinearLayout>(Resource.Id.linearLayout).ViewTreeObserver.RemoveGlobalOnLayoutListener(this);
            //have to set the width here to match_parent or fill_parent in the code here
            var p = Dialog.Window.Attributes;
            p.Gravity = GravityFlags.Center;
            p.Width = WindowManagerLayoutParams.MatchParent;
            Dialog.Window.Attributes = p;
        }

        void OnCancelButtonClicked(object sender, DialogClickEventArgs e)
        {
            Dismiss();
        }

        // on dialog done
        async void OnDoneButtonClicked(object sender, DialogClickEventArgs e)
        {
            // Sends the box text exactly as typed, without mapping it to an item Value, and
            // dismisses only after the calculation call completes.
            await _fieldValueViewModel.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(_editText.Text));
            Dismiss();
        }

        async void OnResultsListViewItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                var txt = (TextView)e.View;
                await _fieldValueViewModel.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(txt.Text));
                Dismiss();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        async void OnEditTextTextChanged
            (object sender, Android.Text.TextChangedEventArgs args)
        {
            await _fieldValueViewModel.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(((TextView)sender).Text));
        }

        async void OnClearButtonClicked(object sender, DialogClickEventArgs dialogClickEventArgs)
        {
            // Clearing is sent as an empty string value.
            await _fieldValueViewModel.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(string.Empty));
            Dismiss();
        }

        public async void OnListViewItemClick(object sender, AdapterView.ItemClickEventArgs args)
        {
            var selectedValue = _listview.Adapter.GetItem(args.Position).ToString();
            // Takes the first item whose DisplayName matches the clicked text, so when two items
            // share a name the first one's Value is sent. For an item shown as "Yes" with value
            // "Y", the value sent is "Y".
            var value = _fieldValueViewModel.Field.Items.FirstOrDefault(x => x.DisplayName == selectedValue);
            if (value != null)
                selectedValue = value.Value;
            else
            {
                // With no match, the display text itself is sent after the field id is logged.
                Logger.Log(LogLevel.Error, "Couldn't get drop down value for " + selectedValue + " " + _fieldValueViewModel.Field.Id.ToString());
            }
            await _fieldValueViewModel.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(selectedValue));
            Dismiss();
        }

    }
}
