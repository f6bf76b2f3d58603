/*
 * Modal time editor that keeps the chosen time in TimeValue and shows it as hour, minute and
 * am/pm. When the field uses a 12-hour clock, these values are converted to and from the 24-hour
 * value. Done writes a changed time to the field on a worker thread, and Clear empties it.
 */
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Client.Core.ViewModels.Helpers;
using Microsoft.AspNetCore.Components;
using Mobile.UI.Common;
using MudBlazor;
using System.Dynamic;
using static Client.Core.BusinessLayer.JargonManager;

namespace Mobile.UI.Pages.FormEditor.Editors;

public partial class TimeModal
{
    MudTimePicker? _picker;

    private TimeSpan TimeValue { get; set; }
    private int Hour
    {
        // Converts for 12-hour display. Hour 0 shows as 12 and hour 15 shows as 3; hours 1 to 12
        // show unchanged.
        get
        {
            if (!is24Hours)
            {
                if (TimeValue.Hours == 0) return 12;
                else if (TimeValue.Hours > 12) return TimeValue.Hours - 12;
            }
            return TimeValue.Hours;
        }
        set
        {
            // Keeps the current half of the day. For example, 3 while PM becomes 15, and 12 while
            // AM becomes 0.
            var newHour = value;
            if (!is24Hours)
            {
                if (IsPM && value < 12) newHour += 12;
                else if (!IsPM && value == 12) newHour = 0;
            }
            TimeValue = new TimeSpan(newHour, TimeValue.Minutes, TimeValue.Seconds);
        }
    }

    private int Minute
    {
        get => TimeValue.Minutes;
        set => TimeValue = new TimeSpan(TimeValue.Hours, value, TimeValue.Seconds);
    }

    private bool IsPM => AMPM == "pm";
    private string AMPM
    {
        get
        {
            return TimeValue.Hours < 12 ? "am" : "pm";
        }
        set
        {
            // Switching half moves the hour by 12, so 9 set to "pm" becomes 21. Setting the half
            // it already has does nothing.
            if (!is24Hours && AMPM != value)
            {
                var newHour = TimeValue.Hours;
                if (value == "pm") newHour += 12;
                else newHour -= 12;
                TimeValue = new TimeSpan(newHour, TimeValue.Minutes, TimeValue.Seconds);
            }
        }
    }

    bool is24Hours;

    [Parameter]
    public ModalInstance? Instance { get; set; }

    [Parameter]
    public FieldView? FieldView { get; set; }

    [Parameter]
    public Action? OnClose { get; set; }

    [Inject]
    ModalService modalService { get; set; }

    protected override void OnInitialized()
    {
        // Must run before the other properties are read, because the conversions depend on
        // is24Hours.
        is24Hours = FieldView!.FieldValueViewModel.Field.GetDateFormatter()!.Is24Hrs();

        var dateValue = FieldView.Value as DateValue;
        // With no stored date, the picker starts at the current time of day.
        TimeValue = dateValue?.DateTimeValue?.TimeOfDay ?? DateTime.Now.TimeOfDay;
    }

	public static void Show(FieldView fieldView)
	{
		Services.Get<ModalService>().Show(typeof(TimeModal), new Dictionary<string, object>()
		{
			{ nameof(TimeModal.FieldView), fieldView }
		});
	}

	private void ClearClicked()
	{
        Threads.InvokeToWorkerThread(async () => await DateTimeValueExtension.ClearDateValue(FieldView!.FieldValueViewModel));
        modalService.Close(Instance);
    }

	private void CancelClicked()
	{
		modalService.Close(Instance);
	}

	private void DoneClicked()
	{
		var oldDateValue = FieldView!.FieldValueViewModel.GetDateValue();
        // Combines today's date with the picked time, so a previous date part is not kept.
        var newTime = new DateTimeOffset(DateTime.Today).Add(TimeValue);

		// Writes only when the value changed, which avoids an unneeded field update.
		if (oldDateValue != newTime)
		{
			var dateValue = new DateValue
			{
				DateTimeValue = newTime
			};
            Threads.InvokeToWorkerThread(async () => await FieldView.SetValue(dateValue));
        }
		modalService.Close(Instance);
	}
}
