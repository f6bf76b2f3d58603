/*
 * Shows a modal for picking the date of a form field and writes the choice back to that field. The
 * static Show opens it through the modal service, passing the field as the FieldView parameter.
 * OnInitialized copies the field's current date into DateValue, or today's date if there is none.
 * The static MudDatePicker reads DateValue and writes the user's picks back to it. Done wraps
 * DateValue in a new DateValue and sets it on the field, Clear clears the field's date, and Cancel
 * leaves the field alone; all three close the modal.
 */
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.ViewModels.Helpers;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Mobile.UI.Pages.FormEditor.Editors;

using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.Helpers;
using Mobile.UI.Common;
using Mobile.UI.Components.Modal;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using Client.Core.BusinessLayer;


public class DateModal : ComponentBase
{
    /// <summary>
    /// Filled by the reference capture in BuildContent, so it stays null until the first render has
    /// run; OnAfterRender is the earliest place it may be used.
    /// </summary>
    private MudDatePicker _picker;

    [Parameter]
    public ModalInstance Instance { get; set; }

    [Parameter]
    public FieldView FieldView { get; set; }

    [Parameter]
    public Action OnClose { get; set; }

    [Inject]
    private ModalService modalService { get; set; }

    /// <summary>
    /// Holds the date being edited: set in OnInitialized, updated by the picker's DateChanged
    /// callback, and read by DoneClicked.
    /// </summary>
    private DateTime? DateValue { get; set; }

    /// <summary>
    /// Builds the tree by hand; the sequence numbers are what the renderer diffs on, so each must
    /// stay a fixed constant within its builder.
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
        builder.AddAttribute(1, "class", "date-modal");
        builder.OpenComponent<MudDatePicker>(2);
        builder.AddComponentParameter(3, "PickerVariant", PickerVariant.Static);
        builder.AddComponentParameter(4, "Date", DateValue);
        // Passing Date one way and handling DateChanged here is the manual form of two-way
        // binding; without this callback, picks would never reach DateValue and Done would save
        // the initial date.
        builder.AddComponentParameter(5, "DateChanged",
            EventCallback.Factory.Create<DateTime?>(this, (DateTime? value) => DateValue = value));
        builder.AddComponentReferenceCapture(6, reference => _picker = (MudDatePicker)reference);
        builder.CloseComponent();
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
        // `as` gives null when the field has no value or holds some other value type, and the
        // null-conditional chain then falls back to today.
        var dateTimeValue = FieldView.Value as DateValue;

        DateValue = dateTimeValue?.DateTimeValue?.Date ?? DateTime.Now.Date;
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // Navigating only on the first render keeps later re-renders from pulling the calendar
        // back while the user browses other months.
        if(firstRender)
        {
            if(DateValue.HasValue)
                _picker.GoToDate(DateValue.Value, true);
        }
    }


    public static void Show(FieldView fieldView)
    {
        // Being static, this cannot use the injected modalService property, so it resolves the
        // service itself.
        var modalService= Services.Get<ModalService>();
        modalService.Show(typeof(DateModal),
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
        // The clear runs on a worker thread and is not awaited, so the modal closes without
        // waiting for it to finish.
        Threads.InvokeToWorkerThread(async () =>
        {
            await FieldView.FieldValueViewModel.ClearDateValue();
        });
        modalService.Close(Instance);
    }

    private void CancelClicked()
    {
        modalService.Close(Instance);
    }

    private void DoneClicked()
    {
        // Builds a fresh DateValue rather than changing the field's existing value object.
        var dateValue = new DateValue()
        {
            DateTimeValue = DateValue
        };

        Threads.InvokeToWorkerThread(async () =>
        {
            await FieldView.SetValue(dateValue);
        });
        modalService.Close(Instance);
    }
}
