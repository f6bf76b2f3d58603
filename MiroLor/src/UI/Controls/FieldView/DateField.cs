/*
 * Edits a date field through the label/picker ViewSwitcher set up by BaseSwitchableField.
 * CreateView wires the OK, Clear and Cancel buttons on the picker page and sets the DatePicker
 * from the stored value. OK and Clear write the value through the field's value object, reset the
 * picker from what was stored, and then call ShowNext to go back to the label; Cancel goes back
 * without writing. The label text is refreshed by the base class's value-changed handler, not
 * here.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Views;

using System;

using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using Client.Core.ViewModels.Helpers;
using Client.Core.BusinessLayer;

namespace MiroLor.UI.Controls.FieldView
{
	/// <summary>
	/// Date picker field; OK stores the chosen day at midnight in the device's current offset.
	/// </summary>
	public class DateField : BaseSwitchableField
	{
		public DateField(DataLayoutPosition position)
			: base(position)
		{
		}

		protected override int ResourceId
		{
			get { return Resource.Layout.field_date; }
		}

		protected override View CreateView (Context context, IAttributeSet attrs = null, int? defStyle = null)
		{
            // The base call must come first: it inflates the layout named by ResourceId and hooks
            // the label clicks, and the buttons and picker are looked up inside that view.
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

            var datePicker = v.FindViewById<DatePicker>(Resource.Id.datePicker);
            // An empty value starts the picker at today.
            datePicker.DateTime = (value.GetDateValue() ?? DateTimeOffset.Now).Date;

            return v;
		}

		/// <summary>
		/// Writes nothing; with two children, ShowNext wraps back to the label.
		/// </summary>
		private void cancel_Click(object sender, EventArgs e)
		{
			((ViewSwitcher)_view).ShowNext();
		}

		async private void clear_Click(object sender, EventArgs e)
		{
            try
            {
                // An empty string clears the value.
                await value.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(""));

                var datePicker = _view.FindViewById<DatePicker>(Resource.Id.datePicker);
                // Resets the picker to the stored date, or today once cleared.
                datePicker.DateTime = (value.GetDateValue() ?? DateTimeOffset.Now).Date;

                ((ViewSwitcher)_view).ShowNext();


            }
            catch (Exception exception)
            {
                // On failure ShowNext is skipped, so the picker page stays shown.
                Logger.LogException(exception);
            }
		}

		async private void ok_Click(object sender, EventArgs e)
		{
            try
            {
                var datePicker = _view.FindViewById<DatePicker>(Resource.Id.datePicker);
                // DatePicker months are zero-based, so 0 becomes January: Month 4, day 9 gives 9
                // May at 00:00.
                DateTimeOffset datetime = new DateTimeOffset(datePicker.Year, datePicker.Month + 1, datePicker.DayOfMonth, 0, 0, 0, DateTimeOffset.Now.Offset);

                // Awaited so that the picker below is reset from the stored value rather than from
                // what was picked.
                await value.SetDateValue(datetime);

                datePicker.DateTime = (value.GetDateValue() ?? DateTimeOffset.Now).Date;


                ((ViewSwitcher)_view).ShowNext();
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
		}
	}
}
