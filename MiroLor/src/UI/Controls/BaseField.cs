/*
 * Binds a data layout position and its field value to an Android view that is created on demand.
 * BaseField subscribes to change events on the position and its value in the constructor. The
 * first GetView call builds the view through the abstract CreateView and replays both change
 * handlers so the new view shows the current state. Destroy removes all of this wiring when the
 * view leaves the window. BaseTextField supplies a non-focusable floating-label text view that
 * mirrors the value's display text, and FieldValueBindableView is a separate layout that redraws
 * whenever its assigned value model changes.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using MiroLor.UI.Tools;

namespace MiroLor.UI.Controls
{
    public abstract class BaseField : Java.Lang.Object
    {
        /// <summary>
        /// Subscriptions start before any view exists, so the handlers must tolerate a null _view.
        /// The position and its FieldValue must be non-null here.
        /// </summary>
        public BaseField(DataLayoutPosition position)
        {
            DataLayoutPosition = position;
            DataLayoutPosition.PropertyChanged += DataLayoutPositionChangedHandler;
            DataLayoutPosition.FieldValue.PropertyChanged += FieldValueChangedHandler;

            // These are cached so they stay readable after Destroy sets DataLayoutPosition to
            // null.
            value = DataLayoutPosition.FieldValue;
            field = DataLayoutPosition.Field;
        }

        protected FieldValueViewModel value;
        protected Field field;
        
        public DataLayoutPosition DataLayoutPosition { get; protected set; }

        /// <summary>
        /// A null value means no view currently exists; GetView sets it and Destroy clears it.
        /// </summary>
        protected View _view;
        
        protected virtual void DataLayoutPositionChangedHandler(object sender, PropertyChangedEventArgs e)
        {
        }

        protected virtual void FieldValueChangedHandler(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Only the first call creates, wires and tags the view; every later call returns the
        /// cached one.
        /// </summary>
        public virtual View GetView(Context context, IAttributeSet attrs = null, int? defStyle = null)
        {
            if (_view == null)
            {
                _view = CreateView(context, attrs, defStyle);
                _view.ViewDetachedFromWindow += _view_ViewDetachedFromWindow;

                // Android's AdapterView throws when a click listener is set on it, so those views
                // get no click handler.
                if (!(_view is Android.Widget.AdapterView))
                {
                    _view.Click += view_Click;
                }

                if (DataLayoutPosition != null)
                {
                    // Null event args mark this as an initial sync rather than a real property
                    // change.
                    DataLayoutPositionChangedHandler(DataLayoutPosition, null);
                }

                FieldValueChangedHandler(value, null);

                // Tagging lets code that holds only the view reach its owning field; Destroy
                // clears the tag.
                _view.Tag = this;
            }

            return _view;
        }

        protected virtual void view_Click(object sender, EventArgs e)
        {

        }

        protected virtual void _view_ViewDetachedFromWindow(object sender, View.ViewDetachedFromWindowEventArgs e)
        {
            Destroy();
        }

        protected abstract View CreateView(Context context, IAttributeSet attrs = null, int? defStyle = null);

        /// <summary>
        /// It dereferences _view without a check, so it must run at most once per created view.
        /// Afterwards _view and DataLayoutPosition are null, while value and field keep their
        /// references.
        /// </summary>
        public void Destroy()
        {
            _view.ViewDetachedFromWindow -= _view_ViewDetachedFromWindow;
            _view.Tag = null;
            _view = null;

            if (DataLayoutPosition != null)
            {
                DataLayoutPosition.PropertyChanged -= DataLayoutPositionChangedHandler;
                DataLayoutPosition.FieldValue.PropertyChanged -= FieldValueChangedHandler;

                DataLayoutPosition = null;
            }
        }

    }
    
    /// <summary>
    /// this should only be used for readonly text fields.
    /// if its for a number field - don't use this.
    /// if the field type is fieldType.Text && fieldDef.IsAutoCalc == true then this SHOULD be readonly - otherwise it would overrite the value
    /// sent back from DCS
    /// </summary>
    public abstract class BaseTextField : BaseField
    {
        public BaseTextField(DataLayoutPosition position)
            : base(position)
        {

        }

        /// <summary>
        /// Events may arrive off the UI thread, so the update is marshalled to it. If DisplayText
        /// is 'abc' and the view shows '', the text becomes 'abc'. If DisplayText and Value are
        /// both empty, the text is cleared. If DisplayText is empty but Value is not, the text is
        /// left unchanged.
        /// </summary>
        protected override void FieldValueChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            Threads.InvokeToUIThread(() =>
            {
                base.FieldValueChangedHandler(sender, e);
                if (_view != null)
                {
                    // The cast holds because CreateView here always builds a FloatLabelEditText,
                    // and GetView passes value as the sender.
                    var view = (FloatLabelEditText)_view;
                    var valueVm = (FieldValueViewModel)sender;

                    if (!string.IsNullOrEmpty(valueVm.DisplayText) &&
                        view.Text != valueVm.DisplayText)
                    {
                        ((FloatLabelEditText)_view).Text = valueVm.DisplayText;
                    }
                    else if (string.IsNullOrEmpty(valueVm.Value))
                    {
                        ((FloatLabelEditText)_view).Text = "";
                    }
                }
            });
        }

        protected override View CreateView(Context context, IAttributeSet attrs = null, int? defStyle = null)
        {
            FloatLabelEditText view;
            // defStyle is applied only when attrs is also given.
            if (attrs != null)
            {
                if (defStyle.HasValue)
                {
                    view = new FloatLabelEditText(context, attrs, defStyle.Value);
                }
                else
                {
                    view = new FloatLabelEditText(context, attrs);
                }
            }
            else
            {
                view = new FloatLabelEditText(context);
            }

            view.SetPadding(0, 20, 0, 0);

            view.Hint = field.DisplayName;
            // With focus off on the inner text, the hint and the container, the keyboard cannot
            // open. Taps on either inner view go to view_Click instead.
            view.EditText.Focusable = false;
            view.HintText.Focusable = false;
            view.Focusable = false;

            view.HintText.Click += view_Click;
            view.EditText.Click += view_Click;
            return view;
        }

        /// <summary>
        /// The inner click subscriptions from CreateView must be removed before the base handler's
        /// Destroy nulls _view.
        /// </summary>
        protected override void _view_ViewDetachedFromWindow(object sender, View.ViewDetachedFromWindowEventArgs e)
        {
            var view = _view as FloatLabelEditText;

            if (view != null)
            {
                view.EditText.Click -= view_Click;
                view.HintText.Click -= view_Click;
            }

            base._view_ViewDetachedFromWindow(sender, e);
        }
    }

    /// <summary>
    /// THIS HAS BEEN REPLACED BY THE MVVM HANDLING AS PART OF Utilae.  BaseModelView and BaseModelObject
    /// </summary>
    public abstract class FieldValueBindableView : LinearLayout
    {
        public FieldValueBindableView(Context context)
            : base(context)
        {
            Initialize();
        }

        public FieldValueBindableView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public FieldValueBindableView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private FieldValueViewModel _value;
          
        protected virtual void ValueUpdatedHandler(object sender, PropertyChangedEventArgs e)
        {
            Invalidate();
        }

        public virtual void Initialize()
        {
        }

        public FieldValueViewModel Value
        {
            get
            {
                return _value;
            }
            // The subscription moves from the old model to the new one. Calling the handler
            // afterwards redraws the view even when the new value is null.
            set
            {
                if (_value != null)
                {
                    _value.PropertyChanged -= ValueUpdatedHandler;
                }

                if (value != null)
                {
                    value.PropertyChanged += ValueUpdatedHandler;
                }

                _value = value;
                ValueUpdatedHandler(value, null);
            }
        }
    }
}
