/*
 * Renders a text or number form field as an absolutely positioned HTML input. Its style, read-only
 * state, keyboard mode, tab order and length limit all come from FieldView. Typing only updates
 * the local InputValue; when the input loses focus, the text is written back to FieldView as a
 * StringValue, with disallowed characters stripped for number fields. Value and colour changes
 * raised by FieldView are copied into local state on the UI thread and re-rendered. After each
 * render that creates a new input element, a JavaScript helper receives that element and the next
 * field's tab index.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Client.Core.Helpers;
using Mobile.UI.Common;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using DrabeRia.Common.Contracts.Shared;
using DrabeRia.Common.Contracts.Shared.Types;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.BusinessLayer;
using System.Text.RegularExpressions;
using Microsoft.JSInterop;

#nullable disable

namespace Mobile.UI.Pages.FormEditor.FormView.Fields
{
    public class InputField : ComponentBase, IDisposable
    {
        [Inject] IJSRuntime JS { get; set; }
        [Inject] FormManager formManager { get; set; }

        ElementReference inputElement;
        /// <summary>
        /// Set by the element reference capture and cleared in OnAfterRenderAsync, so the script
        /// runs once for each newly created element.
        /// </summary>
        bool configureInput;
        [Parameter] public FieldOnPageView FieldView { get; set; }

        /// <summary>
        /// Colours are cached as RGBA strings, and OnFocus and OnBlur swap the background, so it
        /// can differ from FieldView.BackgroundColor while the input has focus.
        /// </summary>
        private string BackgroundColor { get; set; }
        private string ForegroundColor { get; set; }

        private string InputValue { get; set; }


        /// <summary>
        /// Matches any character that is not a digit or one of the listed punctuation marks;
        /// GetFormattedValue deletes each match, so "12a,5" becomes "12,5".
        /// </summary>
        private Regex _numberRegex = new Regex("[^0-9,!@#$%^&*()_+:;<>?/=\\-.]");

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (FieldView.IsVisible)
            {
                var position = FieldView.Position;
                var padding = FieldView.Padding;
                // Numbers use invariant culture so a width of 80.5 is written as 80.5px, not
                // 80,5px; padding follows CSS shorthand order top, right, bottom, left.
                var style = $"left:{position.X.ToInvariantCultureString()}px;top:{position.Y.ToInvariantCultureString()}px;" +
                            $"width:{position.W.ToInvariantCultureString()}px;height:{position.H.ToInvariantCultureString()}px;" +
                            $"background:{BackgroundColor};color:{ForegroundColor};" +
                            $"font-size:{FieldView.FontSize.ToInvariantCultureString()}px;font-family:{FieldView.FontName};" +
                            $"padding:{padding.Top.ToInvariantCultureString()}px {padding.Right.ToInvariantCultureString()}px {padding.Bottom.ToInvariantCultureString()}px {padding.Left.ToInvariantCultureString()}px;" +
                            $"text-align:{FieldView.Alignment};";

                builder.OpenElement(0, "input");
                builder.AddAttribute(1, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
                builder.AddAttribute(2, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, OnFocus));
                builder.AddAttribute(3, "style", style);
                // Blazor omits a boolean attribute whose value is false, so readonly is present
                // only on locked fields.
                builder.AddAttribute(4, "readonly", FieldView.IsLocked);
                builder.AddAttribute(5, "inputmode", KeyboardService.GetHtmlInputMode(FieldView.Keyboard));
                builder.AddAttribute(6, "tabindex", FieldView.TabIndex);
                // Asks the on-screen keyboard to label its enter key as a next action.
                builder.AddAttribute(7, "enterkeyhint", "next");
                builder.AddAttribute(8, "maxlength", FieldView.CharacterLimit);
                builder.AddAttribute(9, "value", BindConverter.FormatValue(InputValue));
                // Each keystroke updates InputValue only, and SetUpdatesAttributeName tells the
                // renderer that this event changes the value attribute, so its diff stays in step
                // with the browser.
                builder.AddAttribute(10, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => InputValue = value, InputValue));
                builder.SetUpdatesAttributeName("value");
                builder.AddElementReferenceCapture(12, reference => { inputElement = reference; configureInput = true; });
                builder.CloseElement();
            }
        }

        protected override void OnInitialized()
        {
            FieldView.OnValueChanged += OnValueChanged;
            FieldView.OnBackgroundColorChanged += OnBackgroundColorChanged;
            FieldView.OnForegroundColorChanged += OnForegroundColorChanged;
            FieldView.OnIsVisibleChanged += StateHasChangedUIThread;
            FieldView.OnIsLockedChanged += StateHasChangedUIThread;
            // Colours are read once here and afterwards only through the colour change handlers.
            ApplyValue();
            BackgroundColor = FieldView.BackgroundColor.ToRgbaString();
            ForegroundColor = FieldView.ForegroundColor.ToRgbaString();
        }

        /// <summary>
        /// inputElement is only captured by a render that draws a new input (a hidden field draws
        /// none), so the script is called after each such render. nextTabIndex is null when there
        /// is no next field.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (configureInput)
            {
                configureInput = false;
                var nextTabIndex = FieldView.GetNextField(NextFieldType.Return)?.TabIndex;
                await JS.InvokeVoidAsync("configureFormViewInput", inputElement, nextTabIndex);
            }
        }

        private void OnValueChanged()
        {
            Threads.InvokeToUIThread(() =>
            {
                ApplyValue();
                StateHasChanged();
            });
        }

        /// <summary>
        /// Only Number fields are filtered, and a null InputValue gives an empty string there;
        /// other field types return InputValue unchanged, including null.
        /// </summary>
        private string GetFormattedValue()
        {
            if (FieldView.FieldType == FieldType.Number)
            {
                if (InputValue != null)
                {
                    return _numberRegex.Replace(InputValue, string.Empty);
                }
                else
                {
                    return string.Empty;
                }
            }

            return InputValue;
        }

        protected void ApplyValue()
        {
            // A null value, or one that is not a StringValue, shows as an empty string.
            InputValue = (FieldView.Value as StringValue)?.DisplayText ?? "";
        }

        protected void StateHasChangedUIThread()
        {
            Threads.InvokeToUIThread(() => StateHasChanged());
        }

        private void OnBackgroundColorChanged()
        {
            Threads.InvokeToUIThread(() =>
            {
                BackgroundColor = FieldView.BackgroundColor.ToRgbaString();
                StateHasChanged();
            });
        }

        private void OnForegroundColorChanged()
        {
            Threads.InvokeToUIThread(() =>
            {
                ForegroundColor = FieldView.ForegroundColor.ToRgbaString();
                StateHasChanged();
            });
        }

        void OnFocus(FocusEventArgs e)
        {
            if (!FieldView.IsLocked)
            {
                // Blazor re-renders after this event callback, which applies the focus colour;
                // locked fields keep their normal background.
                BackgroundColor = FieldView.FocusColor.ToRgbaString();
            }
        }

        private void OnBlur(FocusEventArgs e)
        {
            // The normal background is restored even on locked fields, before any value is written
            // back.
            BackgroundColor = FieldView.BackgroundColor.ToRgbaString();
            if (!FieldView.IsLocked)
            {
                // GetFormattedValue runs inside the worker-thread callback, so it reads InputValue
                // as it stands when that callback runs.
                Threads.InvokeToWorkerThread(async () =>
                {
                    var value = GetFormattedValue();
                    await FieldView.SetValue(new StringValue(value));
                });
            }
        }

        public void Dispose()
        {
            // Removes each handler added in OnInitialized so FieldView stops calling into the
            // disposed component.
            FieldView.OnValueChanged -= OnValueChanged;
            FieldView.OnBackgroundColorChanged -= OnBackgroundColorChanged;
            FieldView.OnForegroundColorChanged -= OnForegroundColorChanged;
            FieldView.OnIsVisibleChanged -= StateHasChangedUIThread;
            FieldView.OnIsLockedChanged -= StateHasChangedUIThread;
        }
    }
}
