/*
 * Shows a date-only picker dialog for one form field and writes the chosen day back to that field.
 * NewInstance puts the field name and the field's value into the fragment arguments, using the
 * current time when the field has none. OnCreateDialog reads those values back, from the saved
 * bundle after recreation, to set the picker. The OK and Clear handlers look the field up again by
 * name through the host activity, so that activity must implement IGetFieldData.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using Client.Core.ViewModels.Helpers;
using Client.Core.ServiceAccessLayer;


namespace MiroLor.UI.Fragments
{
    public class DateFieldFragment : DialogFragment
    {
        public const string TAG = "DateFieldFragment";
        public const string DateTicksKey = "DateTicksKey";
        public const string TimeSpanKey = "TimeSpanKey";
        public const string FieldNameKey = "FieldNameKey";

        private DatePicker _datePicker;

        public static DateFieldFragment NewInstance(FieldValueViewModel fieldValue)
        {

            var modal = new DateFieldFragment();

            var date = fieldValue.GetDateValue() ?? DateTimeOffset.Now;
            
            modal.Arguments = new Bundle();
            // pass these state so that we can redraw after being destroyed
            modal.Arguments.PutString(FieldNameKey, fieldValue.Field.Name);
            // The ticks are the clock time in the value's own offset. They are stored apart from
            // the offset ticks, and the two together rebuild the same DateTimeOffset.
            modal.Arguments.PutLong(DateTicksKey, date.Ticks);
            modal.Arguments.PutLong(TimeSpanKey, date.Offset.Ticks);

            return modal;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            if (savedInstanceState == null)
            {
                // On first creation there is no saved bundle. Arguments holds the same keys, so
                // either source works for the reads below.
                savedInstanceState = Arguments;
            }

            View view = Activity.LayoutInflater.Inflate(Resource.Layout.fragment_datepicker, null);

            _datePicker = view.FindViewById<DatePicker>(Resource.Id.fragment_datepicker_dp);

            // Rebuilding with the stored offset and then taking DateTime shows the day as seen in
            // the value's own offset, not converted to device time.
            _datePicker.DateTime = new DateTimeOffset(
                savedInstanceState.GetLong(DateTicksKey),
                new TimeSpan(savedInstanceState.GetLong(TimeSpanKey))).DateTime;

            _datePicker.CalendarViewShown = false;

            return new AlertDialog.Builder(Activity)
                .SetTitle(string.Empty)
                .SetView(view)
                .SetNegativeButton(JargonManager.BUTTON_CLEAR,OnClear)
                .SetNeutralButton(JargonManager.BUTTON_CANCEL, OnCancel)
                .SetPositiveButton(JargonManager.BUTTON_OK, OnOk)
                .Create();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // The saved bundle gets only the values put there by NewInstance, so a recreated
            // dialog is set from the original field value.
            outState.PutAll(Arguments); 
        }

        public async void OnClear(object sender, DialogClickEventArgs args)
        {
            var fieldShared = ((IGetFieldData)Activity).GetFieldFromName(Arguments.GetString(FieldNameKey));
            await fieldShared.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(""));
        }

        /// <summary>
        /// Left empty because the AlertDialog closes itself on any button press; Cancel just leaves
        /// the field unchanged.
        /// </summary>
        public void OnCancel(object sender, DialogClickEventArgs args)
        {
        }

        public async void OnOk(object sender, DialogClickEventArgs args)
        {
            var fieldShared = ((IGetFieldData)Activity).GetFieldFromName(Arguments.GetString(FieldNameKey));
            await fieldShared.SetDateValue(GetDateTimeOffset());
        }

        public DateTimeOffset GetDateTimeOffset()
        {
            // DatePicker months are zero-based, so Month 0 becomes 1. The time is fixed at
            // midnight. The offset is the device's offset at the moment of this call, not the
            // offset of the chosen date or of the original value.
            return new DateTimeOffset(
                _datePicker.Year,
                _datePicker.Month + 1,
                _datePicker.DayOfMonth,
                0,
                0,
                0,
                DateTimeOffset.Now.Offset
            );
        }

    }
}
