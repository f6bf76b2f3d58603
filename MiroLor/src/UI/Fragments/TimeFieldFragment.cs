/*
 * Shows a time picker dialog for one form field and writes the chosen time back to that field.
 * NewInstance packs the field name, the starting hour and minute, and the 24-hour setting into
 * Arguments. OnCreateDialog reads them back, from the saved state when present, to set up the
 * picker. OK stores today's date with the picked time through the field found by name on the
 * hosting activity. Clear sends an empty value to the calculation, and Cancel does nothing beyond
 * closing the dialog.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Client.Core.ViewModels.Helpers;
using DrabeRia.Common.Contracts.Shared.Types;
using System;
using System.Text;

namespace MiroLor.UI.Fragments
{
    public class TimeFieldFragment : DialogFragment
    {
        public const string TAG = "TimeFieldFragment";

        public const string HourKey = "HourKey";
        public const string MinutesKey = "MinutesKey";
        public const string Use24HrsKey = "Use24HrsKey";
        public const string FieldNameKey = "FieldNameKey";

        private TimePicker _timePicker;

        public static TimeFieldFragment NewInstance(Client.Core.ViewModels.FieldValueViewModel fieldValue)
        {
            var dialogFragment = new TimeFieldFragment();

            // A field with no date value opens at the current time.
            var dateTimeOffset = fieldValue.GetDateValue() ?? DateTimeOffset.Now;

            dialogFragment.Arguments = new Bundle();
            dialogFragment.Arguments.PutString(FieldNameKey, fieldValue.Field.Name);
            dialogFragment.Arguments.PutInt(HourKey, dateTimeOffset.Hour);
            dialogFragment.Arguments.PutInt(MinutesKey, dateTimeOffset.Minute);
            // The picker's 12- or 24-hour mode follows the field's date formatter.
            dialogFragment.Arguments.PutBoolean(Use24HrsKey, fieldValue.Field.GetDateFormatter().Is24Hrs());

            return dialogFragment;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // On first creation there is no saved state, so Arguments supply the values.
            if (savedInstanceState == null)
            {
                savedInstanceState = Arguments;
            }

            var view = Activity.LayoutInflater.Inflate(Resource.Layout.FragmentTimeView, null);
            _timePicker = view.FindViewById<TimePicker>(Resource.Id.TimePicker);
            _timePicker.CurrentHour = (Java.Lang.Integer)savedInstanceState.GetInt(HourKey);
            _timePicker.CurrentMinute = (Java.Lang.Integer)savedInstanceState.GetInt(MinutesKey);
            _timePicker.SetIs24HourView((Java.Lang.Boolean)savedInstanceState.GetBoolean(Use24HrsKey));

            return new AlertDialog.Builder(Activity)
                .SetTitle(string.Empty)
                .SetView(view)
                .SetNegativeButton(Client.Core.BusinessLayer.JargonManager.BUTTON_CLEAR, OnClear)
                .SetNeutralButton(Client.Core.BusinessLayer.JargonManager.BUTTON_CANCEL, OnCancel)
                .SetPositiveButton(Client.Core.BusinessLayer.JargonManager.BUTTON_OK, OnOk)
                .Create();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Copies Arguments into the saved state, so a recreated dialog finds the same keys.
            outState.PutAll(Arguments);
        }

        public async void OnClear(object sender, DialogClickEventArgs args)
        {
            try
            {
                // The hosting activity must implement IGetFieldData; a failed cast or lookup lands
                // in the catch and is logged.
                var fieldData = ((IGetFieldData)Activity).GetFieldFromName(Arguments.GetString(FieldNameKey));
                await fieldData.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(string.Empty));
            }
            catch (Exception ex)
            {
                Client.Core.ServiceAccessLayer.Logger.LogException(ex);
            }
        }

        public void OnCancel(object sender, DialogClickEventArgs args)
        {

        }

        public async void OnOk(object sender, DialogClickEventArgs args)
        {
            try
            {
                var fieldData = ((IGetFieldData)Activity).GetFieldFromName(Arguments.GetString(FieldNameKey));
                await fieldData.SetDateValue(GetDateTimeOffset());
            }
            catch (Exception ex)
            {
                Client.Core.ServiceAccessLayer.Logger.LogException(ex);
            }
        }

        public DateTimeOffset GetDateTimeOffset()
        {
            // Builds today's date with the picked hour and minute, seconds set to zero and the
            // local offset: picking 14:30 gives today at 14:30:00.
            return new DateTimeOffset(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, (int)_timePicker.CurrentHour, (int)_timePicker.CurrentMinute, 0, DateTimeOffset.Now.Offset);
        }
    }
}
