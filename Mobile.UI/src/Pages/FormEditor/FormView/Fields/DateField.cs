/*
 * Shows a date field's value as text, reading it as a DateValue, and keeps LabelValue in step with
 * the FieldView through its change events. Subscriptions made in OnInitialized are removed one for
 * one in Dispose, and every handler re-renders via Threads.InvokeToUIThread. A tap does nothing on
 * a locked field. Otherwise it calls SetValue on a worker thread when ShouldUseCurrent is set, or
 * opens DateModal.
 */
using System;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Mobile.UI.Common;
using Mobile.UI.Components.SVG;
using Mobile.UI.Pages.FormEditor.Editors;

namespace Mobile.UI.Pages.FormEditor.FormView.Fields
{
    public partial class DateField : ComponentBase, IDisposable
    {
        [Parameter]
        public FieldOnPageView FieldView { get; set; }

        private string LabelValue { get; set; }

        protected override void OnInitialized()
        {
            FieldView.OnValueChanged += OnValueChanged;
            FieldView.OnBackgroundColorChanged += StateHasChangedUIThread;
            FieldView.OnForegroundColorChanged += StateHasChangedUIThread;
            FieldView.OnIsVisibleChanged += StateHasChangedUIThread;
            FieldView.OnIsLockedChanged += StateHasChangedUIThread;

            ApplyValue();
        }

        protected void ApplyValue()
        {
            // A null value, or one that is not a DateValue, leaves the label empty.
            var val = FieldView.Value as DateValue;
            LabelValue = val?.DisplayText ?? "";
        }

        protected void StateHasChangedUIThread()
        {
            Threads.InvokeToUIThread(() => { StateHasChanged(); });
        }

        protected void OnValueChanged()
        {
            Threads.InvokeToUIThread(() =>
            {
                ApplyValue();
                StateHasChanged();
            });
        }

        protected void Tapped()
        {
            if (FieldView.IsLocked)
                return;

            if (FieldView.ShouldUseCurrent)
            {
                // SetValue is awaited on a worker thread so the tap handler returns at once. The
                // label changes only when FieldView later raises OnValueChanged.
                Threads.InvokeToWorkerThread(async () =>
                {
                    await FieldView.SetValue();
                });

                // Returning here skips DateModal, so with ShouldUseCurrent set a tap never opens
                // the picker.
                return;
            }

            DateModal.Show(FieldView);
        }

        public void Dispose()
        {
            FieldView.OnValueChanged -= OnValueChanged;
            FieldView.OnBackgroundColorChanged -= StateHasChangedUIThread;
            FieldView.OnForegroundColorChanged -= StateHasChangedUIThread;
            FieldView.OnIsVisibleChanged -= StateHasChangedUIThread;
            FieldView.OnIsLockedChanged -= StateHasChangedUIThread;
        }
    }
}
