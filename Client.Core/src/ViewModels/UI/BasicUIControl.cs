/*
 * Platform-neutral base for a native widget held in uiControl, keeping a cached copy of each
 * displayed value and passing changes between the widget and worker code. Public setters update
 * the cache and pass the value to the protected Ui* properties through InvokeToUiThread; derived
 * classes override those properties to read and write the real widget. Native event handlers in a
 * derived class call the OnUI* methods, which copy the widget's value back into the cache where
 * needed and raise the public Action delegates through InvokeToWorkerThread. Both invokers run
 * actions synchronously unless a derived class overrides them.
 */
using System;

namespace Client.Core.ViewModels.UI
{
    public abstract class BasicUiControl : IDisposable
    {
        public Action OnClicked;
        public Action OnLongPress;
        public Action OnTextChanged;
        public Action<char> OnKeyDown;
        public Action OnSelectionChanged;
        public Action OnIsCheckedChanged;

        protected object uiControl;
        /// <summary>
        /// Called from the constructor and from Dispose; derived classes hook and unhook the native
        /// widget's events here.
        /// </summary>
        protected abstract void AttachEvents();
        protected abstract void DetachEvents();

        //Ui thread properties
        protected virtual bool UiIsVisible { get; set; }
        protected virtual bool UiIsEnabled { get; set; }
        protected virtual string UiText { get; set; }
        protected virtual string UiPlaceholderText { get; set; }
        protected virtual string UiErrorText { get; set; }
        protected virtual int UiSelectedIndex { get; set; }
        protected virtual object UiItemsSource { get; set; }
        protected virtual bool UiIsChecked { get; set; }

        public bool IsVisible
        {
            get => isVisible;
            set
            {
                isVisible = value;
                InvokeToUiThread(() => UiIsVisible = value);
            }
        }
        private bool isVisible = true;

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                InvokeToUiThread(() => UiIsEnabled = value);
            }
        }
        private bool isEnabled = true;

        public string Text
        {
            get => text ?? "";
            set
            {
                text = value ?? "";
                InvokeToUiThread(() => UiText = text);
            }
        }
        private string text = "";

        public string PlaceholderText
        {
            get => placeholderText ?? "";
            set
            {
                placeholderText = value ?? "";
                InvokeToUiThread(() => UiPlaceholderText = placeholderText);
            }
        }
        private string placeholderText = "";

        public string ErrorText
        {
            get => errorText ?? "";
            set
            {
                errorText = value ?? "";
                InvokeToUiThread(() => UiErrorText = errorText);
            }
        }
        private string errorText;

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                // SelectedIndex and ItemsSource forward only real changes; the other setters
                // forward every write, even a repeat of the same value.
                if (selectedIndex != value)
                {
                    selectedIndex = value;
                    InvokeToUiThread(() => UiSelectedIndex = selectedIndex);
                }
            }
        }
        /// <summary>
        /// -1 means no selection, which is also the value OnUISelectionChanged checks for on the
        /// widget.
        /// </summary>
        private int selectedIndex = -1;

        public object ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource != value)
                {
                    itemsSource = value;
                    InvokeToUiThread(() => UiItemsSource = itemsSource);
                }
            }
        }
        private object itemsSource;

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                isChecked = value;
                InvokeToUiThread(() => UiIsChecked = value);
            }
        }
        private bool isChecked;

        protected virtual Action<Action> InvokeToWorkerThread => (Action action) => action?.Invoke();
        /// <summary>
        /// The defaults call the action on the current thread and ignore a null action, so raising
        /// an unassigned delegate does nothing.
        /// </summary>
        protected virtual Action<Action> InvokeToUiThread => (Action action) => action?.Invoke();


        /// <summary>
        /// AttachEvents is called here, so a derived override runs before the derived constructor
        /// body and can rely only on uiControl and the placeholder already set.
        /// </summary>
        public BasicUiControl(object uiControl, string placeholderText = "")
        {
            this.uiControl = uiControl;

            PlaceholderText = placeholderText;

            AttachEvents();
        }

        public void OnUIClicked()
        {
            InvokeToWorkerThread(OnClicked);
        }

        public void OnUILongPress()
        {
            InvokeToWorkerThread(OnLongPress);
        }

        public void OnUITextChanged()
        {
            // Compares the cache with the widget, so a value the cache already holds raises
            // nothing; when they differ, the Text setter also writes the same value back through
            // UiText.
            if (Text != UiText)
            {
                Text = UiText;
                InvokeToWorkerThread(OnTextChanged);
            }
        }

        public void OnUIKeyEntered(char key)
        {
            // Wrapped in a lambda because the worker invoker takes a parameterless action and the
            // key must be captured.
            InvokeToWorkerThread(() => OnKeyDown?.Invoke(key));
        }

        public void OnUISelectionChanged()
        {
            //Android Spinner initiates a selection changed event
            //at a second before intializing the control, causing
            //a mismatch between the soon-to-be-set control SelectedIndex
            //and the control's existing form's SelectedIndex
            //Hence: Ignore a selectioned chang emamand if the underlying's
            //ui's selectin hasn't been set.
            if (UiSelectedIndex == -1)
            {
                // Example: the cache holds 2 while the widget reports -1; the widget is set to 2
                // and no selection event is raised.
                UiSelectedIndex = SelectedIndex;
                return;
            }

            SelectedIndex = UiSelectedIndex;
            InvokeToWorkerThread(OnSelectionChanged);
        }

        public void OnUIIsCheckedChanged()
        {
            if (IsChecked != UiIsChecked)
            {
                IsChecked = UiIsChecked;
                InvokeToWorkerThread(OnIsCheckedChanged);
            }
        }

        /// <summary>
        /// Only unhooks native events; the widget object and the delegates are not released here.
        /// </summary>
        public void Dispose()
        {
            DetachEvents();
        }
    }
}
