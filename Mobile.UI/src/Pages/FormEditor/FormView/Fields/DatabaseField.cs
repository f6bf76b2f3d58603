/*
 * Shows a field's value as text, reading it as a StringValue, and opens DatabaseModal on a tap
 * unless the field is locked. OnInitialized subscribes to the FieldView's value, color, visibility
 * and lock events, and Dispose removes exactly the same handlers so the view stops calling into a
 * disposed component. Each handler re-renders through Threads.InvokeToUIThread, and a value change
 * first recomputes LabelValue.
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
    public partial class DatabaseField : ComponentBase, IDisposable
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
            // A null value, or one that is not a StringValue, gives an empty label rather than
            // null.
            var val = FieldView.Value as StringValue;
            LabelValue = val?.DisplayText ?? "";
        }

        protected void StateHasChangedUIThread()
        {
            Threads.InvokeToUIThread(() => { StateHasChanged(); });
        }

        protected void OnValueChanged()
        {
            // ApplyValue runs inside the same UI-thread call, so LabelValue is already updated
            // when the re-render reads it.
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

            DatabaseModal.Show(FieldView);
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
