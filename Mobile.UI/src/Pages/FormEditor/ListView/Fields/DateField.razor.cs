/*
 * Edits a FieldOnSectionView's DateValue through a MudDatePicker bound to DateValue, using the
 * short date pattern from the field's date formatter. Field events re-read the value or re-render
 * on the UI thread until Dispose unsubscribes them. Closing the picker sends the chosen date to
 * the field from a worker thread, and the other action sends null.
 */
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.Helpers;
using Client.Core.ViewModels.Helpers;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Mobile.UI.Pages.FormEditor.ListView.Fields;

public partial class DateField : ComponentBase, IDisposable
{
    [Parameter] public FieldOnSectionView FieldView { get; set; }

    private DateTime? DateValue { get; set; }

    private MudDatePicker _picker;

    private string dateFormat;

    protected override void OnInitialized()
    {
        FieldView.OnValueChanged += OnValueChanged;
        FieldView.OnIsLockedChanged += ApplyStateChange;
        dateFormat = FieldView.FieldValueViewModel.Field.GetDateFormatter().ShortDatePattern;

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
        // Only the date part is kept, so 14:30 on a day becomes midnight of that day. A missing or
        // non-date value gives null.
        DateValue = (FieldView.Value as DateValue)?.DateTimeValue?.Date;
    }

    private void ApplyStateChange()
    {
        Threads.InvokeToUIThread(StateHasChanged);
    }

    private void PickerClosed()
    {
        // Built before the worker hop, so it holds the date picked at close even if DateValue
        // changes afterwards.
        var value = new DateValue()
        {
            DateTimeValue = DateValue
        };

        Threads.InvokeToWorkerThread(async () =>
        {
            await FieldView.SetValue(value);
        });
    }

    private void SetDateClicked()
    {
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
