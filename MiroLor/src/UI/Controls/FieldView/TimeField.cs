/*
 * Time-of-day field whose layout is a ViewSwitcher holding a display view with id
 * floatLabelEditText and a time picker page with OK, Clear and Cancel buttons. Tapping the enabled
 * display either fills in the current time, when the field uses the current time and is still
 * empty, or flips to the picker. OK stores today's date with the picked hour and minute, and Clear
 * sends an empty value to the calculation. Both then reset the picker and flip back with ShowNext.
 * Cancel only flips back.
 */
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Client.Core;
using Client.Core.BusinessLayer;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Client.Core.ViewModels.Helpers;
using DrabeRia.Common.Contracts.Shared.Types;
using MiroLor.UI.Tools;
using Java.Util;
using System;
using static Android.Widget.TimePicker;

namespace MiroLor.UI.Controls.FieldView
{
    public class TimeField : BaseSwitchableField
    {
        public TimeField(DataLayoutPosition position) : base(position)
        { }

        protected override int ResourceId
        {
            get { return Resource.Layout.FieldView_Time_layout; }
        }

        protected override View CreateView(Context context, IAttributeSet attrs = null, int? defStyle = null)
        { 
            var v = base.CreateView(context, attrs, defStyle);

            // Buttons are different from the base class. Get them here and call the click handlers.
            Button ok = v.FindViewById<Button>(Resource.Id.time_ok_button);
            Button clear = v.FindViewById<Button>(Resource.Id.time_clear_button);
            Button cancel = v.FindViewById<Button>(Resource.Id.time_cancel_button);
            ok.Click += ok_Click;
            clear.Click += clear_Click;
            cancel.Click += cancel_Click;

            ok.Text = JargonManager.BUTTON_OK;
            clear.Text = JargonManager.BUTTON_CLEAR;
            cancel.Text = JargonManager.BUTTON_CANCEL;

            // The picker opens on the stored time, or on the current time when the field has no
            // date value.
            SetTimePicker(v, value.GetDateValue() ?? DateTimeOffset.Now);

            var picker = v.FindViewById<Android.Widget.TimePicker>(Resource.Id.timePicker);
            // Whether the picker shows a 12 or 24 hour clock follows the field's date formatter.
            picker.SetIs24HourView((Java.Lang.Boolean)DateTimeValueExtension.GetDateFormatter(value.Field).Is24Hrs());

            return v;
        }

        void SetTimePicker(View v, DateTimeOffset dto)
        {
            var picker = v.FindViewById<Android.Widget.TimePicker>(Resource.Id.timePicker);
            var theHour = dto.Hour;
            var theMinute = dto.Minute;

            // Only the hour and minute are copied; the date and seconds of dto are ignored.
            picker.CurrentHour = (Java.Lang.Integer)theHour;
            picker.CurrentMinute = (Java.Lang.Integer)theMinute;
        }



        void cancel_Click(object sender, EventArgs e)
        {
            (_view as ViewSwitcher).ShowNext();
        }

        async void clear_Click(object sender, EventArgs e)
        {
            try
            {
                await value.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(""));
                // This runs only if SendToCalc completes. If it fails, the exception is logged and
                // the picker page stays shown.
                SetTimePicker(_view, DateTimeOffset.Now); // Reset the picker to the current time
                (_view as ViewSwitcher).ShowNext();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        async void ok_Click(object sender, EventArgs e)
        {
            try
            {
                var picker = _view.FindViewById<Android.Widget.TimePicker>(Resource.Id.timePicker);

                // Seconds are set to zero and the date is today's. For example, picking 14:05
                // gives today at 14:05:00 with the device's current UTC offset.
                DateTimeOffset dto = new DateTimeOffset(DateTime.Now.Year, DateTime.Now.Month, System.DateTime.Now.Day, picker.CurrentHour.IntValue(), picker.CurrentMinute.IntValue(), 00, DateTimeOffset.Now.Offset);
                await value.SetDateValue(dto);
                // The picker is reset from the value read back from the field, not from the picked
                // time.
                SetTimePicker(_view, value.GetDateValue() ?? DateTimeOffset.Now); // Reset the picker to the field value

                (_view as ViewSwitcher).ShowNext();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

        }

        protected override void view_Click(object sender, EventArgs e)
        {
            // Taps are ignored while the field is disabled or while the picker page is already
            // showing.
            if (value.FieldState == FieldStates.Enabled && (_view as ViewSwitcher).CurrentView.Id == Resource.Id.floatLabelEditText)
            {
                //USE CURRENT IF EMPTY
                bool useCurrentTimeFirstTime = field.UseCurrent == true;
                // With UseCurrent set and no value yet, a tap stores the current time and stays on
                // the display instead of opening the picker.
                if (useCurrentTimeFirstTime && value.Value == null)
                {
                    value.SetDateValue(DateTimeOffset.Now);
                    return;
                }
                else
                    (_view as ViewSwitcher).ShowNext();
            }
        }
    }
}
