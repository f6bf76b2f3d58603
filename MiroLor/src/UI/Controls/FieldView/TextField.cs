/*
 * Single-line text field built on a float-label editor. It writes its text back through the field
 * value's SendToCalc when the editor loses focus and the text differs from the stored value.
 * CreateView keeps the editor in _editText for the handlers, applies the field's optional
 * character limit and subscribes the focus handler. Both change handlers run on the UI thread and
 * keep the editor's enabled and focusable flags matched to whether the field state is Enabled.
 */
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared.Types;
using MiroLor.UI.Tools;
using System;
using System.ComponentModel;
using static Android.Views.View;
using Android.Text.Method;

namespace MiroLor.UI.Controls.FieldView
{
    public class TextField : BaseTextField
    {
        EditText _editText;
        public TextField(DataLayoutPosition position) : base(position)
        {
        }

        protected override View CreateView(Context context, IAttributeSet attrs = null, int? defStyle = null)
        {
            FloatLabelEditText ctrl = base.CreateView(context, attrs, defStyle) as FloatLabelEditText;
            ctrl.SetPadding(0, 20, 0, 0);
            _editText = ctrl.EditText;
            _editText.Focusable = true;
            _editText.FocusableInTouchMode = true;
            _editText.FocusChange += EditText_FocusChange;
            _editText.SetSingleLine(true);
            // Without a CharacterLimit no filter is set and input length is unbounded. A limit of
            // 10 cuts typed or pasted text to 10 characters.
            if (DataLayoutPosition.Field.CharacterLimit.HasValue)
                _editText.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(DataLayoutPosition.Field.CharacterLimit.Value) });
            return ctrl;
        }

        public async void EditText_FocusChange(object sender, FocusChangeEventArgs focusChangeEventArgs)
        {
            var control = (EditText)sender;
            Log.Debug("DTF", "TextField_FocusChange");
            // Only losing focus with changed text starts a calculation, so moving through the
            // field without editing sends nothing.
            if (!focusChangeEventArgs.HasFocus && control.Text != value.Value)
            {
                await value.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(control.Text));
            }
        }

        protected override void FieldValueChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            Threads.InvokeToUIThread(() =>
            {
                base.FieldValueChangedHandler(sender, e);
                // When e is null the name compares as empty, and only the base handling runs.
                if ((e?.PropertyName ?? string.Empty).Equals("FieldState"))
                {
                    // Focusable too: a view built while the field was disabled is not focusable.
                    _editText.Enabled = _editText.Focusable = _editText.FocusableInTouchMode = value.FieldState == FieldStates.Enabled;
                }
            });
        }

        protected override void DataLayoutPositionChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            Threads.InvokeToUIThread(() =>
            {
                base.DataLayoutPositionChangedHandler(sender, e);
                // The view exists only after CreateView, so position changes that arrive earlier
                // skip the focus update.
                if (_view != null)
                {
                    if (value.FieldState == FieldStates.Enabled)
                    {
                        (_view as FloatLabelEditText).EditText.Focusable = true;
                        (_view as FloatLabelEditText).EditText.FocusableInTouchMode = true;
                    }
                    else
                    {
                        (_view as FloatLabelEditText).EditText.Focusable = false;
                        (_view as FloatLabelEditText).EditText.FocusableInTouchMode = false;
                    }
                }
            });
        }
    }
}
