/*
 * Shows a form field's string value as an absolutely positioned textarea and keeps it in step with
 * its FieldOnPageView. OnInitialized subscribes to the view's change events and takes the first
 * value and colours. Later changes come back through handlers that update the cached text or
 * colour on the UI thread and re-render. Typing only changes the local InputValue. The edited text
 * is written back to the view model on focus loss, unless the field is locked. Dispose must remove
 * exactly the handlers OnInitialized added.
 */
using System;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Mobile.UI.Common;
using Mobile.UI.Pages.FormEditor.ListView;
using Microsoft.AspNetCore.Components.Web;

namespace Mobile.UI.Pages.FormEditor.FormView.Fields
{
    /// <summary>
    /// The colours are cached as CSS strings because focus temporarily replaces the background with
    /// FocusColor.
    /// </summary>
    public class TextAreaField : ComponentBase, IDisposable
    {
        [Inject] FormManager formManager { get; set; }

        [Parameter]
        public FieldOnPageView FieldView { get; set; }

        string backgroundColor { get; set; }
        string foregroundColor { get; set; }

        string InputValue { get; set; }

        protected override void OnInitialized()
        {

            // Each of these five subscriptions has a matching removal in Dispose; add or remove
            // them in pairs so no handler outlives the component.
            FieldView.OnValueChanged += OnValueChanged; 
            FieldView.OnBackgroundColorChanged += OnBackgroundColorChanged;
            FieldView.OnForegroundColorChanged += OnForegroundColorChanged;
            FieldView.OnIsVisibleChanged += StateHasChangedUIThread;
            FieldView.OnIsLockedChanged += StateHasChangedUIThread;

            ApplyValue();
            backgroundColor = FieldView.BackgroundColor.ToRgbaString();
            foregroundColor = FieldView.ForegroundColor.ToRgbaString();
        }

        private void OnValueChanged()
        {
            // StateHasChanged has to run on the renderer's dispatcher, so the refresh is
            // marshalled to the UI thread.
            Threads.InvokeToUIThread(() => 
            {
                ApplyValue();
                StateHasChanged();
            });
        }

        protected void ApplyValue()
        {
            // Any value that is null or not a StringValue shows as an empty textarea; for example,
            // a view holding a DateValue renders "".
            InputValue = (FieldView.Value as StringValue)?.DisplayText ?? "";
        }

        protected void StateHasChangedUIThread()
        {
            Threads.InvokeToUIThread(() => {
                StateHasChanged();
            });
        }

        private void OnBackgroundColorChanged()
        {
            Threads.InvokeToUIThread(() =>
            {
                backgroundColor = FieldView.BackgroundColor.ToRgbaString();
                StateHasChanged();
            });
        }

        private void OnForegroundColorChanged()
        {
            Threads.InvokeToUIThread(() =>
            {
                foregroundColor = FieldView.ForegroundColor.ToRgbaString();
                StateHasChanged();
            });
        }

        /// <summary>
        /// No explicit re-render is needed here: ComponentBase re-renders after an event callback
        /// created with this component as receiver.
        /// </summary>
        private void OnFocus(FocusEventArgs e)
        {
            if (!FieldView.IsLocked)
            {
                // A locked field keeps its normal background, so focus gives no visual hint that
                // it can be edited.
                backgroundColor = FieldView.FocusColor.ToRgbaString();
            }
        }

        private void OnBlur(FocusEventArgs e)
        {
            // The background is restored even when locked, which undoes any focus colour.
            backgroundColor = FieldView.BackgroundColor.ToRgbaString();
            if (!FieldView.IsLocked)
            {
                // The write runs on a worker thread and is not awaited, so the blur handler
                // returns before SetValue finishes; any resulting value change arrives through
                // OnValueChanged.
                Threads.InvokeToWorkerThread(async () =>
                {
                    await  FieldView.SetValue(new StringValue(InputValue));
                });
            }
        }

        public void Dispose()
        {
            FieldView.OnValueChanged -= OnValueChanged;
            FieldView.OnBackgroundColorChanged -= OnBackgroundColorChanged;
            FieldView.OnForegroundColorChanged -= OnForegroundColorChanged;
            FieldView.OnIsVisibleChanged -= StateHasChangedUIThread;
            FieldView.OnIsLockedChanged -= StateHasChangedUIThread;
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (FieldView.IsVisible)
            {
                __builder.OpenElement(0, "textarea");
                __builder.AddAttribute(1, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>((object)this, new Action<FocusEventArgs>(OnBlur)));
                __builder.AddAttribute(2, "onfocus", EventCallback.Factory.Create<FocusEventArgs>((object)this, new Action<FocusEventArgs>(OnFocus)));
                // Position, font, padding and line height are formatted with invariant culture so
                // decimals use "." in CSS. A null LineHeight contributes no number.
                __builder.AddAttribute(3, "style", "left:" + FieldView.Position.X.ToInvariantCultureString() + "px;top:" + FieldView.Position.Y.ToInvariantCultureString() + "px;width:" + FieldView.Position.W.ToInvariantCultureString() + "px;height:" + FieldView.Position.H.ToInvariantCultureString() + "px;background:" + backgroundColor + ";color:" + foregroundColor + ";font-size:" + FieldView.FontSize.ToInvariantCultureString() + "px;font-family:" + FieldView.FontName + ";line-height:" + (FieldView.LineHeight?.ToInvariantCultureString()) + "px;padding:" + FieldView.Padding.Top.ToInvariantCultureString() + "px " + FieldView.Padding.Right.ToInvariantCultureString() + "px " + FieldView.Padding.Bottom.ToInvariantCultureString() + "px " + FieldView.Padding.Left.ToInvariantCultureString() + "px;text-align:" + FieldView.Alignment + ";");
                __builder.AddAttribute(4, "readonly", FieldView.IsLocked);
                __builder.AddAttribute(5, "tabindex", FieldView.TabIndex);
                __builder.AddAttribute(6, "maxlength", FieldView.CharacterLimit);

                // The value attribute and the onchange binder form a two-way binding on
                // InputValue; SetUpdatesAttributeName tells the renderer that the browser itself
                // changes "value".
                __builder.AddAttribute(7, "value", BindConverter.FormatValue(InputValue));

                __builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder<string>(this, __value => InputValue = __value, InputValue));
                __builder.SetUpdatesAttributeName("value");
                __builder.AddAttribute(9, "b-8oz7c42ea0");
                __builder.CloseElement();
            }
        }

    }
}
