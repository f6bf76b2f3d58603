/*
 * Gives fields whose layout (picked by the subclass through ResourceId) holds a FloatLabelEditText
 * inside a ViewSwitcher their shared behaviour. CreateView routes taps on the label's hint and
 * text to view_Click. While the field is enabled, view_Click moves the switcher from the label to
 * its next child. Value changes are copied into the label's text on the UI thread, and the tap
 * handlers are removed when the view leaves the window.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Client.Core.ViewModels;
using MiroLor.UI.Tools;
using System;

namespace MiroLor.UI.Controls.FieldView
{
    public abstract class BaseSwitchableField : BaseField
    {
        /// <summary>
        /// Layout resource inflated by CreateView. It must contain a view with id
        /// floatLabelEditText, or the lookup below returns null.
        /// </summary>
        protected abstract int ResourceId { get; }

        public BaseSwitchableField(DataLayoutPosition position)
            : base(position)
        {
        }

        protected override View CreateView(Context context, IAttributeSet attrs = null, int? defStyle = null)
        {
            var v = LayoutInflater.FromContext(context).Inflate(ResourceId, null);

            var floatLabel = v.FindViewById<FloatLabelEditText>(Resource.Id.floatLabelEditText);
            floatLabel.Hint = field.DisplayName;
            // The text is made non-focusable, so a tap raises Click rather than giving the text
            // focus for typing.
            floatLabel.EditText.Focusable = false;
            floatLabel.HintText.Click += view_Click;
            floatLabel.EditText.Click += view_Click;

            return v;
        }

        protected override void view_Click(object sender, EventArgs e)
        {
            if (value.FieldState == FieldStates.Enabled)
            {
                base.view_Click(sender, e);

                // The cast requires _view to be a ViewSwitcher and throws otherwise. ShowNext runs
                // only while the label is the current child, so a second tap does not advance past
                // the next child.
                var switcher = (ViewSwitcher)_view;
                if (value.FieldState == FieldStates.Enabled && switcher.CurrentView.Id == Resource.Id.floatLabelEditText)
                {
                    switcher.ShowNext();
                }
            }
        }

        protected override void FieldValueChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Client.Core.Helpers.Threads.InvokeToUIThread(() =>
            {
                base.FieldValueChangedHandler(sender, e);
                // Child 0 is expected to be the label. The as-cast turns any other child into
                // null, and then the text is left unchanged.
                var floatLabel = ((ViewSwitcher)_view).GetChildAt(0) as FloatLabelEditText;
                if (floatLabel != null)
                {
                    floatLabel.EditText.Text = value.Value;
                }
            });
        }

        protected override void _view_ViewDetachedFromWindow(object sender, View.ViewDetachedFromWindowEventArgs e)
        {
            var floatLabel = ((ViewSwitcher)_view).GetChildAt(0) as FloatLabelEditText;
            if (floatLabel != null)
            {
                // Unsubscribes from both tap sources wired in CreateView before the base cleanup
                // runs.
                floatLabel.EditText.Click -= view_Click;
                floatLabel.HintText.Click -= view_Click;
            }

            base._view_ViewDetachedFromWindow(sender, e);
        }
    }
}
