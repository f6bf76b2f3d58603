/*
 * Inflates a labelled field with one button, passes button taps to the subclass, and relabels the
 * button whenever the field's value changes. CreateView builds the view and wires a debounced
 * click stream to button_Click. FieldValueChangedHandler then picks one of two subclass-supplied
 * captions depending on whether the value counts as empty. Subclasses also receive activity
 * results through HandleActivityResult.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using MiroLor.UI.Activities;
using Result = Android.App.Result;

namespace MiroLor.UI.Controls.FieldView
{
    public abstract class BaseTextFieldWithButton : BaseField, IActivityResultHandler
    {
        public BaseTextFieldWithButton(DataLayoutPosition position) : base(position)
        {
        }

        /// <summary>
        /// Reads and writes the Id of _view rather than storing a value of its own.
        /// </summary>
        public int Id { get { return _view.Id; } set { _view.Id = value; } }

        protected override View CreateView (Context context, Android.Util.IAttributeSet attrs = null, int? defStyle = null)
        {
            var view = LayoutInflater.FromContext(context).Inflate(Resource.Layout.textfield_button, null);
            view.SetPadding(0, 20, 0, 0);
            // Each subscription takes one click and drops it if it arrives within a second of
            // subscribing, and Repeat then resubscribes. As a result, a tap within one second of
            // the view's creation, or of the previous tap, never reaches button_Click.
            Observable.FromEventPattern<EventArgs>(view.FindViewById<Button>(Resource.Id.textfield_button_button), "Click")
                .Take(1)
                .Skip (TimeSpan.FromMilliseconds (1000))
                .Repeat ()
                .ToEventPattern()
                .OnNext += button_Click;
            // The label starts as the field name, and SetText can replace it later.
            view.FindViewById<TextView>(Resource.Id.textfield_button_label).Text = @field.Name;
            return view;
        }

        protected void SetText(string text)
        {
            // Before the view exists the call does nothing, and the text is not kept for later.
            if(_view != null)
            {
                _view.FindViewById<TextView>(Resource.Id.textfield_button_label).Text = text;
            }
        }

        protected override void FieldValueChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // The base handler and the caption update both run on the UI thread, because the
            // button text is a view property.
            Threads.InvokeToUIThread(() =>
            {
                base.FieldValueChangedHandler(sender, e);

                if (_view != null)
                {
                    var button = _view.FindViewById<Button>(Resource.Id.textfield_button_button);
                    // Either a blank value or an attachment field's list that is present but empty
                    // counts as "no value"; a null attachment list does not, nor another field's value.
                    if (string.IsNullOrWhiteSpace(value.Value) || this is FileAttachmentField && value.GetFileAttachmentValue()?.Count == 0)
                    {
                        button.Text = GetButtonTextWithNoValue();
                    }
                    else
                    {
                        button.Text = GetButtonTextWithValue();
                    }
                }
            });
        }

        protected abstract string GetButtonTextWithValue();

        protected abstract string GetButtonTextWithNoValue();
        public abstract void HandleActivityResult (int requestCode, Result resultCode, Intent data);

        protected abstract void button_Click (object sender, EventArgs e);
    }
}
