/*
 * Edits a time-of-day form field stored as a DateValue. When the field is unlocked and marked to
 * use the current value, only a tap-to-set button is rendered, and tapping it sets the value to
 * null. Otherwise a MudTimePicker dialog edits a local TimeSpan copy. The chosen time is written
 * back only when the picker closes, combined with today's date, and only if it differs from the
 * current value. Value and lock events re-render on the UI thread, and Dispose detaches them.
 */
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Client.Core.ViewModels.Helpers;
using System;
using BarcodeQRCodeSDK.CustomerScannerView;
using Microsoft.AspNetCore.Components.Web;

namespace Mobile.UI.Pages.FormEditor.ListView.Fields;

public class TimeField : ComponentBase, IDisposable
{
    [Parameter]
    public FieldOnSectionView FieldView { get; set; }

    private MudTimePicker _picker;
    private TimeSpan? TimeValue { get; set; }
    /// <summary>
    /// This is read once from the field's date formatter at initialization, and the picker shows
    /// AM/PM only when it is false.
    /// </summary>
    private bool is24Hours;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!FieldView.IsLocked && FieldView.ShouldUseCurrent)
        {
            builder.OpenElement(0, "div");
            builder.OpenComponent<MudButton>(1);
            builder.AddComponentParameter(2, "Variant", Variant.Text);
            builder.AddComponentParameter(3, "Color", MudBlazor.Color.Primary);
            builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SetDateClicked));
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(6, JargonManager.DATE_TAPTOSET)));
            builder.CloseComponent();
            builder.CloseElement();
            // Returning here keeps the picker out of the tree while the button is shown.
            return;
        }

        builder.OpenComponent<MudTimePicker>(7);
        builder.AddComponentParameter(8, "PickerVariant", PickerVariant.Dialog);
        builder.AddComponentParameter(9, "AmPm", !is24Hours);
        builder.AddComponentParameter(10, "Disabled", FieldView.IsLocked);
        builder.AddComponentParameter(11, "PickerClosed", EventCallback.Factory.Create(this, PickerClosed));
        builder.AddComponentParameter(12, "Time", TimeValue);
        // Picking a time only updates the local copy, and nothing reaches the field until
        // PickerClosed.
        builder.AddComponentParameter(13, "TimeChanged", EventCallback.Factory.Create<TimeSpan?>(this, value => TimeValue = value));
        builder.AddComponentReferenceCapture(14, reference => _picker = (MudTimePicker)reference);
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        FieldView.OnValueChanged += OnValueChanged;
        FieldView.OnIsLockedChanged += ApplyStateChange;

        is24Hours = FieldView.FieldValueViewModel.Field.GetDateFormatter().Is24Hrs();

        ApplyValue();
    }

    private void OnValueChanged() => Threads.InvokeToUIThread(() =>
    {
        ApplyValue();
        StateHasChanged();
    });

    private void ApplyValue()
    {
        DateValue dateValue = FieldView.Value as DateValue;
        // Only the time of day is kept. A null or non-DateValue value gives a null time and an
        // empty picker.
        TimeValue = dateValue?.DateTimeValue?.TimeOfDay;
    }

    private void ApplyStateChange() => Threads.InvokeToUIThread(StateHasChanged);

    private void PickerClosed()
    {
        var currentValue = FieldView.FieldValueViewModel.GetDateValue();

        // The date part is always today, not the stored date. For example, a stored value from an
        // earlier day at 14:30, picked again as 14:30, becomes today at 14:30, so it differs and
        // is written. Clearing the picker yields null.
        DateTimeOffset? newValue = TimeValue != null ? new DateTimeOffset(DateTime.Today).Add(TimeValue.Value) : null;

        if (currentValue != newValue)
        {
            DateValue dateValue = new DateValue { DateTimeValue = newValue };
            // SetValue runs on a worker thread, off the UI thread that raised PickerClosed.
            Threads.InvokeToWorkerThread(async () =>
            {
                await FieldView.SetValue(dateValue);
            });
        }
    }

    private void SetDateClicked() => Threads.InvokeToWorkerThread(async () => await FieldView.SetValue(null));
    public void Dispose()
    {
        FieldView.OnValueChanged -= OnValueChanged;
        FieldView.OnIsLockedChanged -= ApplyStateChange;
    }
}
