/*
 * Runs a modal that scans a barcode into a form field through a JavaScript module, and lets the
 * user edit the text before saving it. OnInitialized loads the starting field through SetField and
 * starts scanning only when that field has no text. The first render imports the script module and
 * passes it a .NET reference so the script can call OnDetected, which fills the input and pauses
 * scanning. Done sends the text to calculation on a worker thread and closes the modal. Next does
 * the same, then moves to the following barcode field and pauses or resumes the script to match
 * that field's value. A page size change restarts the scanner; disposal detaches that handler and
 * stops the scanner.
 */
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Mobile.UI.Common;
using Mobile.UI.Components;
using System.Collections.Generic;
using Microsoft.Maui.Controls;

namespace Mobile.UI.Components
{
    public class BrowserBarcode : ComponentBase, IAsyncDisposable
    {
        [Parameter]
        public ModalInstance Instance { get; set; }

        [Parameter]
        public FieldView InitialFieldView { get; set; }

        [Parameter]
        public Action OnClose { get; set; }

        [Inject]
        IJSRuntime JSRuntime { get; set; }

        [Inject]
        private ModalService modalService { get; set; }

        /// <summary>
        /// The field being edited and the barcode field that Next would move to, or null when there
        /// is none; both are assigned only through SetField.
        /// </summary>
        FieldView currentFieldView;
        FieldView nextFieldView;
        /// <summary>
        /// Mirrors whether the script scanner is running; it drives the viewport's paused class and
        /// which buttons appear.
        /// </summary>
        bool scanning;
        bool barcodeCaptured;
        CaptureDevice[] captureDevices;
        CaptureDevice selectedCaptureDevice;
        int cameraWidth;
        int cameraHeight;
        int barcodeWidth;
        int barcodeHeight;
        string inputValue;

        private IJSObjectReference _module;
        private IJSObjectReference _instance;
        private DotNetObjectReference<BrowserBarcode> dotNetBarcode;

        /// <summary>
        /// Falls back to "" when the field's value is not a StringValue or has no display text, so
        /// such a field counts as empty.
        /// </summary>
        private string originalValue => (currentFieldView.Value as StringValue)?.DisplayText ?? "";
        private bool hasChanged => inputValue != originalValue;
        private bool hasNext => nextFieldView != null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "barcode-modal");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "id", "interactive");
            // For example, while paused the class becomes "viewport paused".
            builder.AddAttribute(4, "class", "viewport" + (scanning ? "" : " paused"));
            builder.CloseElement();

            // The captured overlay stays up from OnDetected until Rescan is pressed or Next moves
            // to another field.
            if (barcodeCaptured)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "barcode-captured");
                builder.OpenComponent<MudBlazor.MudIcon>(7);
                builder.AddComponentParameter(8, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>");
                builder.CloseComponent();
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "text");
                builder.AddContent(11, JargonManager.BARCODE_CAPTURED);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "input-wrapper");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "field-name");
            builder.AddContent(16, currentFieldView.Name);
            builder.CloseElement();
            builder.OpenElement(17, "input");
            builder.AddAttribute(18, "placeholder", JargonManager.BARCODE_TEXTBOX_PLACEHOLDER);
            builder.AddAttribute(19, "value", BindConverter.FormatValue(inputValue));
            // Binds the input both ways: every keystroke writes inputValue, and
            // SetUpdatesAttributeName tells the renderer that this event updates the value
            // attribute.
            builder.AddAttribute(20, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => inputValue = value, inputValue));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "button-wrapper");
            // Done and Next appear once there is any text, or once the text differs from the
            // stored value. For example, clearing a field that held "abc" still shows Done, so the
            // empty value can be saved; otherwise only Cancel is offered.
            if (hasChanged || !string.IsNullOrEmpty(inputValue))
            {
                // Rescan is shown only while the scanner is paused.
                if (!scanning)
                {
                    builder.OpenElement(23, "button");
                    builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RescanClicked));
                    builder.AddAttribute(25, "class", "tertiary");
                    builder.AddContent(26, JargonManager.BARCODE_RESCAN);
                    builder.CloseElement();
                }

                builder.OpenElement(27, "button");
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DoneClicked));
                builder.AddAttribute(29, "class", "primary");
                builder.AddContent(30, JargonManager.BUTTON_DONE);
                builder.CloseElement();

                if (hasNext)
                {
                    builder.OpenElement(31, "button");
                    builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextClicked));
                    builder.AddAttribute(33, "class", "secondary");
                    builder.AddContent(34, JargonManager.BUTTON_NEXT);
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(35, "button");
                builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClicked));
                builder.AddAttribute(37, "class", "tertiary");
                builder.AddContent(38, JargonManager.BUTTON_CANCEL);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            SetField(InitialFieldView);
            // A field that already has text opens paused and shows that text instead of scanning.
            scanning = string.IsNullOrEmpty(inputValue);
            Application.Current.MainPage.SizeChanged += SizeChanged;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The script module is imported once, on the first render. The second argument
                // tells the script whether the field already has text, the same condition that
                // left scanning false.
                _module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./barcode/barcode2.js");

                dotNetBarcode = DotNetObjectReference.Create(this);
                _instance = await _module.InvokeAsync<IJSObjectReference>("initializeBarcode", dotNetBarcode, !string.IsNullOrEmpty(inputValue));
            }
        }

        private void SetField(FieldView fieldView)
        {
            // currentFieldView must be assigned before originalValue is read, because that
            // property reads the current field.
            currentFieldView = fieldView;
            nextFieldView = GetNextBarcodeField(fieldView);
            inputValue = originalValue;
        }

        /// <summary>
        /// async void because this is an event handler; it does nothing until the script instance
        /// exists.
        /// </summary>
        private async void SizeChanged(object sender, EventArgs e)
        {
            if (_instance is not null)
            {
                await _instance.InvokeVoidAsync("restart");
            }
        }

        /// <summary>
        /// Called from script, outside Blazor's event handling, so StateHasChanged is needed to
        /// re-render.
        /// </summary>
        [JSInvokable]
        public void OnDetected(string code)
        {
            inputValue = code;
            barcodeCaptured = true;
            scanning = false;
            StateHasChanged();
        }

        public static void Show(FieldView fieldView)
        {
            // The dictionary key must match the InitialFieldView parameter name.
            Services.Get<ModalService>().Show(typeof(BrowserBarcode), new Dictionary<string, object>() { { "InitialFieldView", fieldView } });
        }

        private void CancelClicked()
        {
            modalService.Close(Instance);
        }

        private async Task RescanClicked()
        {
            await _instance.InvokeVoidAsync("resume");
            barcodeCaptured = false;
            scanning = true;
        }

        private void DoneClicked()
        {
            // The value and view model are copied into locals so the worker-thread lambda keeps
            // the values from the moment of the click, even after SetField replaces the fields.
            var newValue = inputValue;
            var fieldValueVM = currentFieldView.FieldValueViewModel;
            // Fire-and-forget: the modal closes without waiting for calculation.
            Threads.InvokeToWorkerThread(async () => await fieldValueVM.SendToCalc(new CalculationFieldValue(newValue)));

            modalService.Close(Instance);
        }

        private async Task NextClicked()
        {
            var newValue = inputValue;
            var fieldValueVM = currentFieldView.FieldValueViewModel;
            Threads.InvokeToWorkerThread(async () => await fieldValueVM.SendToCalc(new CalculationFieldValue(newValue)));

            // After saving, the scanner is matched to the new field. For example, if the next
            // field holds "123" while scanning, the scanner pauses; if it is empty while paused,
            // the scanner resumes; otherwise the state stays as it is.
            if (nextFieldView != null)
            {
                SetField(nextFieldView);
                barcodeCaptured = false;

                if (!string.IsNullOrEmpty(inputValue) && scanning)
                {
                    await _instance.InvokeVoidAsync("pause");
                    scanning = false;
                }
                else if (string.IsNullOrEmpty(inputValue) && !scanning)
                {
                    await _instance.InvokeVoidAsync("resume");
                    scanning = true;
                }
            }
        }

        /// <summary>
        /// Prefers the Tab neighbour, then the Return neighbour, and accepts either only if it is a
        /// barcode field. A null result hides the Next button.
        /// </summary>
        FieldView GetNextBarcodeField(FieldView fieldView)
        {
            var nextValue = fieldView.GetNextFieldView(NextFieldType.Tab);
            if (nextValue?.FieldType == FieldType.Barcode)
            {
                return nextValue;
            }

            nextValue = fieldView.GetNextFieldView(NextFieldType.Return);
            if (nextValue?.FieldType == FieldType.Barcode)
            {
                return nextValue;
            }

            return null;
        }

        async ValueTask IAsyncDisposable.DisposeAsync()
        {
            // The handler is unhooked first so that a resize cannot call restart on a stopped
            // scanner.
            Application.Current.MainPage.SizeChanged -= SizeChanged;
            if (_instance is not null)
            {
                await _instance.InvokeVoidAsync("stop");
            }
        }

        public class CaptureDevice
        {
            public string id { get; set; }
            public string label { get; set; }
        }
    }
}
