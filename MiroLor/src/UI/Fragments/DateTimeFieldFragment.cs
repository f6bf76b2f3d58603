/*
 * Shows a combined date and time picker dialog for one form field and stores the chosen local date
 * and time back into it. NewInstance records the field name, the hour and minute, the 24-hour flag
 * from the field's date formatter, and the date as ticks plus offset. OnCreateDialog sets both
 * pickers from those arguments, or from the saved bundle after recreation. OK and Clear resolve
 * the field by name through the host activity, which must implement IGetFieldData, and log any
 * failure instead of letting it escape.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Client.Core.ViewModels.Helpers;

namespace MiroLor.UI.Fragments
{
    /// <summary>
    /// Provides an orientation and state change safe way to wrap Android's Time and DatePickers.
    /// </summary>
    public class DateTimeFieldFragment : DialogFragment
    {
        public const string TAG = "DateTimeFieldFragment";
        public const string DateTicksKey = "DateTicksKey";
        public const string TimeSpanKey = "TimeSpanKey";

        public const string HourKey = "HourKey";
        public const string MinutesKey = "MinutesKey";
        public const string Use24HrsKey = "Use24HrsKey";
        public const string FieldNameKey = "FieldNameKey";

        private TimePicker _timePicker;
        private DatePicker _datePicker;

        public static DateTimeFieldFragment NewInstance(FieldValueViewModel fieldValue)
        {
            var modal = new DateTimeFieldFragment();

            var date = fieldValue.GetDateValue() ?? DateTimeOffset.Now;
            modal.Arguments = new Bundle();

            // pass these state so that we can redraw after being destroyed
            modal.Arguments.PutString(FieldNameKey, fieldValue.Field.Name);
            // Hour and minute are stored apart from the ticks because the TimePicker is set from
            // them, not from the date value. Both are read in the value's own offset.
            modal.Arguments.PutInt(HourKey, date.Hour);
            modal.Arguments.PutInt(MinutesKey, date.Minute);
            modal.Arguments.PutBoolean(Use24HrsKey, fieldValue.Field.GetDateFormatter().Is24Hrs());
            modal.Arguments.PutLong(DateTicksKey, date.Ticks);
            modal.Arguments.PutLong(TimeSpanKey, date.Offset.Ticks);

            return modal;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            if (savedInstanceState == null)
            {
                // On first creation there is no saved bundle. Arguments carries the same keys, so
                // the reads below work either way.
                savedInstanceState = Arguments;
            }

            View view = Activity.LayoutInflater.Inflate(Resource.Layout.fragment_datetimepicker, null);
            _timePicker = view.FindViewById<TimePicker>(Resource.Id.fragment_datepicker_tp);
            _datePicker = view.FindViewById<DatePicker>(Resource.Id.fragment_datepicker_dp);

            // The binding takes boxed Java integers, hence the Java.Lang wrappers. CurrentHour is
            // set and read in 0–23 form whichever view mode is shown.
            _timePicker.CurrentHour = new Java.Lang.Integer(savedInstanceState.GetInt(HourKey));
            _timePicker.CurrentMinute = new Java.Lang.Integer(savedInstanceState.GetInt(MinutesKey));
            _timePicker.SetIs24HourView(new Java.Lang.Boolean(savedInstanceState.GetBoolean(Use24HrsKey)));

            // Rebuilding with the stored offset and taking DateTime shows the date as it was in
            // the value's own offset, with no conversion to device time.
            _datePicker.DateTime = new DateTimeOffset(
                savedInstanceState.GetLong(DateTicksKey),
                new TimeSpan(savedInstanceState.GetLong(TimeSpanKey))).DateTime;
            _datePicker.CalendarViewShown = false;

            return new AlertDialog.Builder(Activity)
                .SetTitle(string.Empty)
                .SetView(view)
                .SetNegativeButton(JargonManager.BUTTON_CLEAR, OnClear)
                .SetNeutralButton(JargonManager.BUTTON_CANCEL, OnCancel)
                .SetPositiveButton(JargonManager.BUTTON_OK, OnOk)
                .Create();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Only the NewInstance arguments are saved, so after recreation both pickers start
            // again from the original field value.
            outState.PutAll(Arguments);
        }

        public async void OnClear(object sender, DialogClickEventArgs args)
        {
            // An exception in an async void handler has no caller to reach and would otherwise
            // surface on the UI thread. Catching it here keeps it in the log instead.
            try
            {
                var fieldShared = ((IGetFieldData)Activity).GetFieldFromName(Arguments.GetString(FieldNameKey));
                // Clear goes through the field's SendToCalc path with an empty calculation value,
                // not through SetDateValue.
                await fieldShared.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(""));
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Left empty because the AlertDialog dismisses itself on any button; Cancel leaves the
        /// field as it was.
        /// </summary>
        public void OnCancel(object sender, DialogClickEventArgs args)
        {
        }

        public async void OnOk(object sender, DialogClickEventArgs args)
        {
            try
            {
                var fieldShared = ((IGetFieldData)Activity).GetFieldFromName(Arguments.GetString(FieldNameKey));
                await fieldShared.SetDateValue(GetDateTimeOffset());
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Seconds are always zero, and hour and minute come straight from the TimePicker's 0–23
        /// values.
        /// </summary>
        public DateTimeOffset GetDateTimeOffset()
        {
            // Month is zero-based on Android (0 = January, hence +1); the result uses the device's
            // offset in force on the chosen date, not the original value's offset.
            return new DateTimeOffset(new DateTime(
                _datePicker.Year,
                _datePicker.Month + 1,
                _datePicker.DayOfMonth,
                _timePicker.CurrentHour.IntValue(),
                _timePicker.CurrentMinute.IntValue(),
                0,
                DateTimeKind.Local
            ));
        }

    }
}
