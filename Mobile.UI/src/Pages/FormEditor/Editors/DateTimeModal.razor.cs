/*
 * Shows a modal for editing both the date and the time of a form field. The date goes through a
 * static MudDatePicker into DateValue. The time is kept as a 24-hour TimeSpan in TimeValue and
 * edited through hour, minute and, in 12-hour mode, AM/PM selects. The Hour and AMPM properties
 * convert between that TimeSpan and the 12-hour display, depending on is24Hours, which is read
 * from the field's date formatter in OnInitialized. Done joins the date and time and saves the
 * result only when it differs from the field's current value. Clear and Cancel work as in the
 * date-only modal, and every button closes the modal.
 */
using System;
using System.Collections.Generic;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Client.Core.ViewModels.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mobile.UI.Common;
using Mobile.UI.Components.Modal;
using MudBlazor;

namespace Mobile.UI.Pages.FormEditor.Editors;

public class DateTimeModal : ComponentBase
{
    private MudDatePicker _datePicker;

    /// <summary>
    /// Set once in OnInitialized; it decides the hour range offered, whether the AM/PM select is
    /// rendered, and whether Hour and AMPM convert at all.
    /// </summary>
    private bool is24Hours;

    [Parameter]
    public ModalInstance Instance { get; set; }

    [Parameter]
    public FieldView FieldView { get; set; }

    [Parameter]
    public Action OnClose { get; set; }

    private DateTime? DateValue { get; set; }

    /// <summary>
    /// Always stored on a 24-hour clock (hours 0 to 23); only the Hour and AMPM properties apply
    /// 12-hour conversion.
    /// </summary>
    private TimeSpan TimeValue { get; set; }

    private int Hour
    {
        get
        {
            // In 12-hour mode, 0 is shown as 12 and 13 to 23 become 1 to 11; for example 0 gives
            // 12, 15 gives 3, and 12 stays 12.
            if (!is24Hours)
            {
                if (TimeValue.Hours == 0)
                    return 12;
                else if (TimeValue.Hours > 12)
                    return TimeValue.Hours - 12;
            }
            
            return TimeValue.Hours;
        }

        set
        {
            var hour = value;
            if (!is24Hours)
            {
                // IsPM is read from the TimeValue before this change, so the current half of the
                // day is kept: picking 3 while PM stores 15, picking 12 while AM stores 0, and
                // picking 12 while PM stays 12.
                if (IsPM && value < 12)
                {
                    hour = value + 12;
                }
                else if (!IsPM && value == 12)
                {
                    hour = 0;
                }
            }
            
            // Rebuilding from hours, minutes and seconds drops any fraction of a second, such as
            // the one copied from DateTime.Now in OnInitialized.
            TimeValue = new TimeSpan(hour, TimeValue.Minutes, TimeValue.Seconds);
        }
    }

    private int Minute
    {
        get
        {
            return TimeValue.Minutes;
        }
        set
        {
            TimeValue = new TimeSpan(TimeValue.Hours, value, TimeValue.Seconds);
        }
    }

    private bool IsPM
    {
        get
        {
            return AMPM == "pm";
        }
    }

    private string AMPM
    {
        get
        {
            return TimeValue.Hours < 12 ? "am" : "pm";
        }
        set
        {
            // Shifts by 12 only when the half actually changes, which keeps the hour within 0 to
            // 23: switching 9 to pm gives 21, and switching 21 or 12 to am gives 9 or 0.
            if (!is24Hours && AMPM != value)
            {
                int hour = TimeValue.Hours;
                if (value == "pm")
                {
                    hour += 12;
                }
                else
                {
                    hour -= 12;
                }

                TimeValue = new TimeSpan(hour, TimeValue.Minutes, TimeValue.Seconds);
            }
        }
    }

    /// <summary>
    /// Sequence numbers must stay fixed constants; the renderer diffs on them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Mobile.UI.Components.Modal.Modal>(0);
        builder.AddComponentParameter(1, "Instance", Instance);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(modalBuilder =>
        {
            modalBuilder.OpenComponent<ModalContent>(3);
            modalBuilder.AddAttribute(4, "ChildContent", (RenderFragment)BuildContent);
            modalBuilder.CloseComponent();
            modalBuilder.AddMarkupContent(5, "\r\n    ");
            modalBuilder.OpenComponent<ModalFooter>(6);
            modalBuilder.AddAttribute(7, "ChildContent", (RenderFragment)BuildFooter);
            modalBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "datetime-modal");

        builder.OpenComponent<MudDatePicker>(2);
        builder.AddComponentParameter(3, "PickerVariant", PickerVariant.Static);
        builder.AddComponentParameter(4, "Date", DateValue);
        builder.AddComponentParameter(5, "DateChanged",
            EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => DateValue = value));
        builder.AddComponentReferenceCapture(6, reference => _datePicker = (MudDatePicker)reference);
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\r\n            ");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "time-wrapper");

        builder.OpenElement(10, "select");
        builder.AddAttribute(11, "value", BindConverter.FormatValue(Hour));
        // The binder parses the select's string value into an int before calling the Hour setter;
        // the setter then applies the current AM/PM half.
        builder.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => Hour = value, Hour));
        // Tells the renderer that this onchange handler updates the value attribute, which keeps
        // the shown selection in sync with Hour.
        builder.SetUpdatesAttributeName("value");
        // Offers 1 to 12 in 12-hour mode and 0 to 23 in 24-hour mode, matching what the Hour
        // getter can return.
        for (var hour = is24Hours ? 0 : 1; hour <= (is24Hours ? 23 : 12); hour++)
        {
            builder.OpenElement(13, "option");
            builder.AddAttribute(14, "value", hour);
            builder.AddContent(15, hour);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n                ");

        builder.OpenElement(17, "select");
        builder.AddAttribute(18, "value", BindConverter.FormatValue(Minute));
        builder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => Minute = value, Minute));
        builder.SetUpdatesAttributeName("value");
        for (var minute = 0; minute < 60; minute++)
        {
            builder.OpenElement(20, "option");
            builder.AddAttribute(21, "value", minute);
            // The label is zero-padded, for example "05", while the option value stays the plain
            // number 5 so the int binder can parse it.
            builder.AddContent(22, $"{minute:D2}");
            builder.CloseElement();
        }
        builder.CloseElement();

        // In 24-hour mode the AM/PM select is not rendered, and the AMPM setter ignores changes
        // anyway.
        if (!is24Hours)
        {
            builder.OpenElement(23, "select");
            builder.AddAttribute(24, "value", BindConverter.FormatValue(AMPM));
            builder.AddAttribute(25, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => AMPM = value, AMPM));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(26, "option");
            builder.AddAttribute(27, "value", "am");
            builder.AddContent(28, "AM");
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n                        ");
            builder.OpenElement(30, "option");
            builder.AddAttribute(31, "value", "pm");
            builder.AddContent(32, "PM");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildFooter(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearClicked));
        builder.AddComponentParameter(2, "Color", Color.Secondary);
        builder.AddComponentParameter(3, "Variant", Variant.Filled);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(0, JargonManager.BUTTON_CLEAR)));
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\r\n        ");
        builder.OpenComponent<MudSpacer>(6);
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\r\n        ");
        builder.OpenComponent<MudButton>(8);
        builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClicked));
        builder.AddComponentParameter(10, "Color", Color.Secondary);
        builder.AddComponentParameter(11, "Variant", Variant.Filled);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(0, JargonManager.BUTTON_CANCEL)));
        builder.CloseComponent();
        builder.AddMarkupContent(13, "\r\n        ");
        builder.OpenComponent<MudButton>(14);
        builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DoneClicked));
        builder.AddComponentParameter(16, "Color", Color.Primary);
        builder.AddComponentParameter(17, "Variant", Variant.Filled);
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(text => text.AddContent(0, JargonManager.BUTTON_DONE)));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Must run before the first render, because BuildContent reads is24Hours to pick the hour
        // range.
        is24Hours = FieldView.FieldValueViewModel.Field.GetDateFormatter().Is24Hrs();


        var dateTimeValue = FieldView.Value as DateValue;

        // Date and time are split so the date picker and the time selects each edit their own
        // part; with no current value, both default to now.
        DateValue = dateTimeValue?.DateTimeValue?.Date ?? DateTime.Now.Date;
        TimeValue = dateTimeValue?.DateTimeValue?.TimeOfDay ?? DateTime.Now.TimeOfDay;
    }

    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            // DateValue.Value is not null here because OnInitialized always assigns it.
            _datePicker.GoToDate(DateValue.Value, true);
        }
    }

    public static void Show(FieldView fieldView)
    {
        // Static, so it resolves the service itself rather than using the injected property.
        var modalService = Services.Get<ModalService>();
        modalService.Show(typeof(DateTimeModal),
            new Dictionary<string, object>()
            {
                {
                    "FieldView",
                    fieldView
                }
            });
    }

    private void ClearClicked()
    {
        Threads.InvokeToWorkerThread(async () =>
        {
            await this.FieldView.FieldValueViewModel.ClearDateValue();
        });
        modalService.Close(Instance);
    }

    private void CancelClicked()
    {
        modalService.Close(Instance);
    }

    private void DoneClicked()
    {
        DateTimeOffset? currentDateValue = FieldView.FieldValueViewModel.GetDateValue();
        // The implicit conversion takes its offset from the DateTime's Kind; adding TimeValue to
        // the midnight date gives the chosen moment, so a time of 14:30 yields 14:30 on that day.
        DateTimeOffset newDateValue = DateValue.Value;
        newDateValue = newDateValue.Add(TimeValue);

        // only save the value if it differs from the current one (we don't
        // want to overwrite someone's clear change)
        if (currentDateValue != newDateValue)
        {
            var dateValue = new DateValue()
            {
                DateTimeValue = newDateValue
            };
            // Runs on a worker thread and is not awaited, so the close below happens without
            // waiting for the save.
            Threads.InvokeToWorkerThread(async () =>
            {
                await FieldView.SetValue(dateValue);
            });
            
        }
        modalService.Close(Instance);
    }

    /// <summary>
    /// Used by the instance button handlers; the static Show cannot reach it.
    /// </summary>
    [Inject]
    private ModalService modalService { get; set; }
}
