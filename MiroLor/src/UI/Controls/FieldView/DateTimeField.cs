/*
 * Edits a combined date and time field through the label/picker ViewSwitcher of
 * BaseSwitchableField, with separate DatePicker and TimePicker controls on the picker page.
 * CreateView wires OK, Clear and Cancel, and fills both pickers through SetTimePicker from the
 * stored value or the current time. OK builds one local DateTimeOffset from both pickers and
 * stores it. Clear stores an empty value and resets the pickers to now. Each of the three buttons
 * then calls ShowNext to return to the label.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Views;

using System;

using Client.Core.ServiceAccessLayer;
using Client.Core.BusinessLayer;
using Client.Core.ViewModels;
using Client.Core.ViewModels.Helpers;

namespace MiroLor.UI.Controls.FieldView
{
	/// <summary>
	/// Date and time picker field; OK combines both pickers into one value in the device's local
	/// offset in force on the chosen date.
	/// </summary>
	public class DateTimeField : BaseSwitchableField
	{
		public DateTimeField(DataLayoutPosition position)
			: base(position)
		{
		}

		protected override int ResourceId
		{
			get {  return Resource.Layout.field_datetime; }
		}

		protected override View CreateView (Context context, IAttributeSet attrs = null, int? defStyle = null)
		{
            // The base call inflates field_datetime and hooks the label clicks; the button and
            // picker lookups below depend on that view.
            var v = base.CreateView(context, attrs, defStyle);

            var ok = v.FindViewById<Button>(Resource.Id.button_ok);
            var clear = v.FindViewById<Button>(Resource.Id.button_clear);
            var cancel = v.FindViewById<Button>(Resource.Id.button_cancel);
            ok.Click += ok_Click;
            clear.Click += clear_Click;
            cancel.Click += cancel_Click;
            ok.Text = JargonManager.BUTTON_OK;
            clear.Text = JargonManager.BUTTON_CLEAR;
            cancel.Text = JargonManager.BUTTON_CANCEL;

			SetTimePicker(v, value.GetDateValue() ?? DateTimeOffset.Now);

            var timePicker = v.FindViewById<TimePicker> (Resource.Id.timePicker);
            // 24-hour mode follows the field's date formatter.
            timePicker.SetIs24HourView ((Java.Lang.Boolean)(Java.Lang.Object)value.Field.GetDateFormatter().Is24Hrs());

            return v;
		}

		private void cancel_Click(object sender, EventArgs e)
		{
			((ViewSwitcher)_view).ShowNext();
		}

		/// <summary>
		/// The pickers are reset only after the empty value has been sent.
		/// </summary>
		async private void clear_Click(object sender, EventArgs e)
		{
		    await value.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(""));
		    // After clearing, the pickers show the current time.
		    SetTimePicker(_view, DateTimeOffset.Now);
			((ViewSwitcher)_view).ShowNext();

		}

		/// <summary>
		/// Hour and minute are read in dto's own offset and are not converted to the device's, so a
		/// stored 14:30 +02:00 shows 14:30 on any device.
		/// </summary>
		private void SetTimePicker(View v, DateTimeOffset dto)
		{
			var timePicker = v.FindViewById<TimePicker>(Resource.Id.timePicker);
			timePicker.CurrentHour = (Java.Lang.Integer)(Java.Lang.Object)dto.Hour;
			timePicker.CurrentMinute = (Java.Lang.Integer)(Java.Lang.Object)dto.Minute;

			var datePicker = v.FindViewById<DatePicker>(Resource.Id.dateTimeDatePicker);
			// Only the calendar date is taken; the offset is dropped.
			datePicker.DateTime = new DateTime(dto.Year, dto.Month, dto.Day);
		}

		async private void ok_Click(object sender, EventArgs e)
		{
            try
            {
                var datePicker = _view.FindViewById<DatePicker>(Resource.Id.dateTimeDatePicker);
                // With DatePicker Month 11, day 31 and TimePicker 23:05, the value is 31 December
                // 23:05 with whatever offset the device's time zone has on that date.
                var timePicker = _view.FindViewById<TimePicker>(Resource.Id.timePicker);
                // Month is zero-based in DatePicker, hence +1; seconds are always zero.
                DateTimeOffset datetime = new DateTimeOffset(new DateTime(datePicker.Year, datePicker.Month + 1, datePicker.DayOfMonth, timePicker.CurrentHour.IntValue(), timePicker.CurrentMinute.IntValue(), 0, DateTimeKind.Local));

                // Unlike DateField, the pickers are not reset from the stored value after saving.
                await value.SetDateValue(datetime);
                ((ViewSwitcher)_view).ShowNext();
            }
            catch (Exception exception)
            {
                // A failed store is logged, and the picker page stays open.
                Logger.LogException(exception);
            }
		}
	}
}
