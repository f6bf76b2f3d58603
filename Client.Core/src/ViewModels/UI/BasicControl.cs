/*
 * Keeps a control's visibility, enabled state, text, placeholder and error text in its own fields
 * and mirrors them to a platform BasicUiControl when one is attached. Each setter stores the value
 * first and forwards it only while a control is attached, so values set before attaching are kept.
 * AttachUIControl then pushes all of them at once through InitializeUIControl. Events from the
 * attached control are raised again through the public OnClicked, OnLongPress, OnTextChanged and
 * OnKeyDown delegates, with this instance as the sender, and detaching or disposing unhooks them
 * and disposes the control.
 */
using System;
using Client.Core.Helpers;

namespace Client.Core.ViewModels.UI
{
    public abstract class BasicControl : EncapsulatedFactory<BasicControl>, IDisposable
    {
        public Action<BasicControl> OnClicked;
        public Action<BasicControl> OnLongPress;
        public Action<BasicControl, string> OnTextChanged;
        public Action<BasicControl, char> OnKeyDown;
        protected BasicUiControl uiControl { get; private set; }

        public bool HasAttachedControl => uiControl != null;

        public bool IsVisible
        {
            get => isVisible;
            set
            {
                isVisible = value;

                if (HasAttachedControl)
                {
                    uiControl.IsVisible = value;
                }
            }
        }
        private bool isVisible = true;

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;

                if (HasAttachedControl)
                {
                    uiControl.IsEnabled = value;
                }
            }
        }
        private bool isEnabled = true;

        public string Text
        {
            // String properties never return null: setters store "" for null and getters coalesce
            // again, which also covers errorText starting out null.
            get => text ?? "";
            set
            {
                text = value ?? "";

                if (HasAttachedControl)
                {
                    uiControl.Text = text;
                }
            }
        }
        private string text = "";

        public string PlaceholderText
        {
            get => placeholderText ?? "";
            set
            {
                placeholderText = value ?? "";

                if (HasAttachedControl)
                {
                    uiControl.PlaceholderText = placeholderText;
                }
            }
        }
        private string placeholderText = "";

        public string ErrorText
        {
            get => errorText ?? "";
            set
            {
                errorText = value ?? "";

                if (HasAttachedControl)
                {
                    uiControl.ErrorText = errorText;
                }
            }
        }
        private string errorText;

        public bool HasError => !String.IsNullOrEmpty(ErrorText);

        public BasicControl(string placeholderText = "")
        {
            PlaceholderText = placeholderText;
        }

        /// <summary>
        /// Attaching the control already held does nothing; otherwise the previous control is
        /// detached and disposed before the new one is stored and initialised.
        /// </summary>
        public void AttachUIControl(BasicUiControl uiControl)
        {
            if (this.uiControl == uiControl)
            {
                return;
            }

            DetachUIControl();
            this.uiControl = uiControl;
            InitializeUIControl();
        }

        public void DetachUIControl()
        {
            if (uiControl == null)
            {
                return;
            }

            ShutdownUIControl();
            uiControl.Dispose();
            uiControl = null;
        }

        public virtual void InitializeUIControl()
        {
            // AttachUIControl calls this after storing the control; a direct call with no control
            // attached throws instead of pushing state.
            if (!HasAttachedControl)
            {
                throw new InvalidOperationException(
                    $"Unable to initialize control.  Was the correct type attached?"
                );
            }

            uiControl.IsVisible = IsVisible;
            uiControl.IsEnabled = IsEnabled;
            uiControl.Text = Text;
            uiControl.PlaceholderText = PlaceholderText;
            uiControl.ErrorText = ErrorText;

            // Each subscription here is matched by ShutdownUIControl, which DetachUIControl calls
            // before disposing the control; an override that adds handlers has to remove them
            // there as well.
            uiControl.OnClicked += OnUiClicked;
            uiControl.OnLongPress += OnUiLongPress;
            uiControl.OnTextChanged += OnUiTextChanged;
            uiControl.OnKeyDown += OnUiKeyDown;
        }

        public virtual void ShutdownUIControl()
        {
            uiControl.OnClicked -= OnUiClicked;
            uiControl.OnLongPress -= OnUiLongPress;
            uiControl.OnTextChanged -= OnUiTextChanged;
            uiControl.OnKeyDown -= OnUiKeyDown;
        }

        private void OnUiClicked()
        {
            OnClicked?.Invoke(this);
        }

        private void OnUiLongPress()
        {
            OnLongPress?.Invoke(this);
        }

        private void OnUiKeyDown(char key)
        {
            OnKeyDown?.Invoke(this, key);
        }

        private void OnUiTextChanged()
        {
            // Writes the control's text into the field directly instead of through Text, so the
            // value is not sent back to the control that just reported it.
            text = uiControl.Text ?? "";
            OnTextChanged?.Invoke(this, Text);
        }

        /// <summary>
        /// Disposing releases only the attached control; the event delegates and stored values stay
        /// as they are.
        /// </summary>
        public virtual void Dispose()
        {
            DetachUIControl();
        }
    }
}
