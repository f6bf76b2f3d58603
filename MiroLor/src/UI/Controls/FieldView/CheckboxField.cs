/*
 * A form field shown as a native CheckBox. Its label is the field's display name and its checked
 * state is read from the layout position. A click while the field is enabled runs the base click
 * and then calls SetChecked(null) on the position. Both change handlers run their base handler
 * first and then update the CheckBox on the UI thread. A position change refreshes the label. A
 * value change sets the enabled flag from the field state and reloads IsChecked.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using Client.Core.Helpers;
using Client.Core.ViewModels;

namespace MiroLor.UI.Controls.FieldView
{
    public class CheckboxField : BaseField
    {
        public CheckboxField(DataLayoutPosition position): base(position)
        {

        }

        protected override View CreateView(Context context, IAttributeSet attrs = null, int? defStyle = null)
        {
            CheckBox view = null;

            // The constructor overload depends on which optional arguments are given. defStyle is
            // used only together with attrs, so a defStyle passed without attrs is ignored.
            if (attrs != null)
            {
                if (defStyle != null)
                {
                    view = new CheckBox(context, attrs, defStyle.Value);
                }
                else
                {
                    view = new CheckBox(context, attrs);
                }
            }
            else
            {
                view = new CheckBox(context);
            }

            view.SetPadding(0, 20, 0, 0);

            return view;
        }

        protected override void view_Click(object sender, EventArgs e)
        {
            if (value.FieldState == FieldStates.Enabled)
            {
                base.view_Click(sender, e);
                // The box's displayed state is not set here. FieldValueChangedHandler reads it
                // back from IsChecked.
                DataLayoutPosition.SetChecked(null);
            }
        }

        protected override void DataLayoutPositionChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            Threads.InvokeToUIThread(() =>
            {
                base.DataLayoutPositionChangedHandler(sender, e);

                ((CheckBox)_view).Text = field.DisplayName;
            });
        }

        protected override void FieldValueChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            Threads.InvokeToUIThread(() =>
            {
                base.FieldValueChangedHandler(sender, e);

                // Any field state other than Enabled disables the box.
                if (value.FieldState == FieldStates.Enabled)
                {
                    _view.Enabled = true;
                }
                else
                {
                    _view.Enabled = false;
                }

                ((CheckBox)_view).Checked = DataLayoutPosition.IsChecked();
            });
        }
    }
}
