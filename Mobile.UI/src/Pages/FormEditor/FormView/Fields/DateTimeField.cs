/*
 * Shows a date-and-time field's value as text and refreshes it whenever the FieldView raises its
 * value, color, visibility or lock events. The handlers added in OnInitialized must match the ones
 * removed in Dispose one for one. A tap on an unlocked field either runs SetValue on a worker
 * thread when ShouldUseCurrent is set, or opens DateTimeModal. The value is read as a DateValue,
 * as in the date-only field.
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
    public partial class DateTimeField : ComponentBase, IDisposable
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
            // Any value that is not a DateValue, including null, renders as an empty string.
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
                // The worker thread keeps the awaited SetValue off the UI thread. Any resulting
                // OnValueChanged event comes back through the UI-thread handler above.
                Threads.InvokeToWorkerThread(async () =>
                {
                    await FieldView.SetValue();
                });

                // Without this return, the modal would also open after SetValue was started.
                return; 
            }

            DateTimeModal.Show(FieldView);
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
