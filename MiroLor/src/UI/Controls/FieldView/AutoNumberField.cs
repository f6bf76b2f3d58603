/*
 * A text field for auto-numbered values: tapping it while the field is enabled runs the base click
 * and then asks the field value to generate a number. Each value change is redrawn on the UI
 * thread. The base handler writes its text first, and then the displayed text is replaced with a
 * pending message while a number is awaited, or with a tap-to-set prompt when the value is empty
 * or whitespace.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Util;
using Android.Views;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using MiroLor.UI.Tools;

namespace MiroLor.UI.Controls.FieldView
{
    public class AutoNumberField : BaseTextField
    {
        public AutoNumberField(DataLayoutPosition position) : base(position)
        {
            
        }

        protected override void view_Click(object sender, EventArgs e)
        {
            if (value.FieldState == FieldStates.Enabled)
            {
                base.view_Click(sender, e);
                value.GenerateAutoNumber();
            }
        }

        protected override View CreateView(Context context, IAttributeSet attrs = null, int? defStyle = null)
        {
            // The base view is cast to FloatLabelEditText, and the later casts of _view in
            // FieldValueChangedHandler expect that type. 20 pixels of top padding are added.
            View v = base.CreateView(context, attrs, defStyle) as FloatLabelEditText;

            v.SetPadding(0, 20, 0, 0);

            return v;
        }

        protected override void FieldValueChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // The base handler and the text override both run inside this one UI-thread call, so
            // the override always follows the base write.
            Threads.InvokeToUIThread(() =>
            {
                base.FieldValueChangedHandler(sender, e);

                // Handling an override issue in the field template. Steal back control to write the pending autonumber text to display here.
                if (_view != null)
                {
                    if (value.IsPendingAutoNumber)
                        (_view as FloatLabelEditText).Text = JargonManager.AUTONUMBER_PENDING;
                    else if (string.IsNullOrWhiteSpace(value.Value))
                        // occurs if they clear out the textbox
                        (_view as FloatLabelEditText).Text = JargonManager.AUTONUMBER_TAPTOSET;
                }
            });
        }
    }
}
