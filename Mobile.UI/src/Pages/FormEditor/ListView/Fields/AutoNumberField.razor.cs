/*
 * Shows a FieldOnSectionView's string value as display and placeholder text and re-renders when
 * the value or lock state changes. OnInitialized subscribes to both events and copies the value
 * once. The value handler recopies it on the UI thread before re-rendering, and Dispose removes
 * the same two handlers. A click on an unlocked field sends a null value to the field from a
 * worker thread.
 */
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;

namespace Mobile.UI.Pages.FormEditor.ListView.Fields;

public partial class AutoNumberField : ComponentBase, IDisposable
{
    [Parameter] public FieldOnSectionView FieldView { get; set; }

    private string displayText;
    private string placeholderText;

    protected override void OnInitialized()
    {
        FieldView.OnValueChanged += OnValueChanged;
        FieldView.OnIsLockedChanged += ApplyStateChange;
        ApplyValue();
    }

    private void OnValueChanged()
    {
        Threads.InvokeToUIThread(() =>
        {
            ApplyValue();
            StateHasChanged();
        });
    }

    private void ApplyValue()
    {
        var value = FieldView.Value as StringValue;
        // A missing or non-string value shows as empty text, and the placeholder then stays null.
        displayText = value?.DisplayText ?? "";
        placeholderText = value?.PlaceholderText;
    }

    private void ApplyStateChange()
    {
        Threads.InvokeToUIThread(StateHasChanged);
    }

    private async Task SetAutoNumberClicked()
    {
        if (FieldView.IsLocked) { return; }

        Threads.InvokeToWorkerThread(async () =>
        {
            await FieldView.SetValue(null);
        });
    }

    public void Dispose()
    {
        FieldView.OnValueChanged -= OnValueChanged;
        FieldView.OnIsLockedChanged -= ApplyStateChange;
    }
}
