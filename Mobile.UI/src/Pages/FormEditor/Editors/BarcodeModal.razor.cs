/*
 * Shows a modal where the user types or scans a barcode for a form field. On initialization it
 * fills the text box from the field's current string value, subscribes to main page size changes
 * and computes a square viewport size. After the first render it imports a JavaScript module and
 * starts scanning with a reference back to this component, which the script uses to call OnStart
 * and OnDetected. Done sends the text to calculation on a worker thread and closes the modal.
 * Disposal unsubscribes from resizing and stops the scanner.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BarcodeQRCodeSDK;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.BusinessLayer.FormLayer;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Mobile.UI.Common;
using Mobile.UI.Components.Modal;
using Microsoft.Maui.Controls;

namespace Mobile.UI.Pages.FormEditor.Editors;

public class BarcodeModal : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Added as a bare attribute to every element built here, so that styles keyed to this
    /// attribute also match the hand-written render tree.
    /// </summary>
    private const string CssScope = "b-s235kovlr3";

    /// <summary>
    /// Starts true so the overlay covers the viewport until the script calls OnStart, and is set
    /// back to true on each resize while the scanner restarts.
    /// </summary>
    private bool  loading = true;

    public class CaptureDevice
    {
        public string id   { get; set; }
        public string label { get; set; }
    }

    private CaptureDevice[] captureDevices;
    private CaptureDevice selectedCaptureDevice;

	[Inject] private IJSRuntime JSRuntime { get; set; }

	[Inject] private ModalService modalService { get; set; }

	[Parameter] public ModalInstance         Instance  { get; set; }

	[Parameter] public FieldView FieldView          { get; set; }
	
	[Parameter] public Action                OnClose   { get; set; }

    private int cameraWidth;
    private int cameraHeight;
    /// <summary>
    /// Set by SetModalSize and used as the pixel width and height of the viewport div.
    /// </summary>
    private int barcodeWidth;
    private int barcodeHeight;

	/// <summary>
	/// Each call site keeps a fixed sequence number so Blazor's diff can match frames between
	/// renders. The text field is bound both ways to inputValue through Value and ValueChanged, so
	/// typed and scanned text share one field.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<Modal>(0);
		builder.AddComponentParameter(1, "Instance", Instance);
		builder.AddAttribute(2, "ChildContent", (RenderFragment)(modalBuilder =>
		{
			modalBuilder.OpenComponent<ModalHeader>(3);
			modalBuilder.AddComponentParameter(4, "Instance", Instance);
			modalBuilder.AddComponentParameter(5, "Title", FieldView.Name);
			modalBuilder.CloseComponent();

			modalBuilder.OpenComponent<ModalContent>(6);
			modalBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(contentBuilder =>
			{
				contentBuilder.OpenElement(8, "div");
				contentBuilder.AddAttribute(9, "class", "barcode-modal");
				contentBuilder.AddAttribute(10, CssScope);

				contentBuilder.OpenElement(11, "div");
				contentBuilder.AddAttribute(12, "class", "input-wrapper");
				contentBuilder.AddAttribute(13, CssScope);
				contentBuilder.OpenComponent<MudTextField<string>>(14);
				contentBuilder.AddComponentParameter(15, "Immediate", true);
				contentBuilder.AddComponentParameter(16, "Clearable", true);
				contentBuilder.AddComponentParameter(17, "Variant", Variant.Outlined);
				contentBuilder.AddComponentParameter(18, "Margin", Margin.Dense);
				contentBuilder.AddComponentParameter(19, "Placeholder", JargonManager.BARCODE_TEXTBOX_PLACEHOLDER);
				contentBuilder.AddComponentParameter(20, "Value", inputValue);
				contentBuilder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { inputValue = value; }));
				contentBuilder.CloseComponent();
				contentBuilder.CloseElement();

				contentBuilder.OpenElement(22, "div");
				contentBuilder.AddAttribute(23, "class", "camera-wrapper");
				contentBuilder.AddAttribute(24, CssScope);

				contentBuilder.OpenElement(25, "div");
				contentBuilder.AddAttribute(26, "id", "interactive");
				contentBuilder.AddAttribute(27, "class", "viewport");
				// Rebuilt on every render, so a new size from SetModalSize takes effect after the
				// StateHasChanged in SizeChanged.
				contentBuilder.AddAttribute(28, "style", "width:" + barcodeWidth + "px;height:" + barcodeHeight + "px;");
				contentBuilder.AddAttribute(29, CssScope);
				contentBuilder.CloseElement();

				contentBuilder.OpenComponent<MudOverlay>(30);
				contentBuilder.AddComponentParameter(31, "LightBackground", true);
				contentBuilder.AddComponentParameter(32, "Absolute", true);
				contentBuilder.AddComponentParameter(33, "Visible", loading);
				contentBuilder.AddComponentParameter(34, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { loading = value; }));
				contentBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(overlayBuilder =>
				{
					overlayBuilder.OpenComponent<MudProgressCircular>(36);
					overlayBuilder.AddComponentParameter(37, "Color", Color.Secondary);
					overlayBuilder.AddComponentParameter(38, "Indeterminate", true);
					overlayBuilder.CloseComponent();
				}));
				contentBuilder.CloseComponent();

				contentBuilder.CloseElement();
				contentBuilder.CloseElement();
			}));
			modalBuilder.CloseComponent();

			modalBuilder.OpenComponent<ModalFooter>(39);
			modalBuilder.AddAttribute(40, "ChildContent", (RenderFragment)(footerBuilder =>
			{
				footerBuilder.OpenComponent<MudButton>(41);
				footerBuilder.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelClicked));
				footerBuilder.AddComponentParameter(43, "Color", Color.Secondary);
				footerBuilder.AddComponentParameter(44, "Variant", Variant.Filled);
				footerBuilder.AddAttribute(45, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(46, JargonManager.BUTTON_CANCEL)));
				footerBuilder.CloseComponent();

				footerBuilder.OpenComponent<MudButton>(47);
				footerBuilder.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DoneClicked));
				footerBuilder.AddComponentParameter(49, "Color", Color.Primary);
				footerBuilder.AddComponentParameter(50, "Variant", Variant.Filled);
				footerBuilder.AddAttribute(51, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(52, JargonManager.BUTTON_DONE)));
				footerBuilder.CloseComponent();
			}));
			modalBuilder.CloseComponent();
		}));
		builder.CloseComponent();
	}

	protected override void OnInitialized()
	{
		// A value that is not a StringValue, or one whose DisplayText is null, leaves the box
		// empty rather than null.
		inputValue = (FieldView.Value as StringValue)?.DisplayText ?? "";
		
		// The handler keeps a reference to this component, so DisposeAsync must remove it or
		// resizes would keep reaching a closed modal.
		Application.Current.MainPage.SizeChanged += SizeChanged;

		SetModalSize();
	}

    private string inputValue;

	private IJSObjectReference _module;
	private IJSObjectReference? _instance;
	private DotNetObjectReference<BarcodeModal> dotNetBarcode;
    
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
		// Runs only once, because the viewport element exists only after the first render and the
		// scanner must be started just once.
		if(firstRender)
		{
			_module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./barcode/barcode2.js");
			// Gives the script a handle for calling the JSInvokable methods OnStart and
			// OnDetected.
			dotNetBarcode = DotNetObjectReference.Create(this);
			_instance = await _module.InvokeAsync<IJSObjectReference>("initializeBarcode", dotNetBarcode);
		}
    }

	private void SetModalSize()
	{
		var safeArea = WindowHelper.SafeAreaPageSize;

		// Example: a 400 by 800 safe area passes 368 (400 − 32, capped at 800) and 620 (800 − 180)
		// with aspect ratio 1.
		var areaWidth  = Math.Min((float)safeArea.Width - 32, 800);
		var areaHeigth = (float)safeArea.Height - 180;
		var aspectRatio = 1;

		var size = Drawing.CalculateMaxSizeWithAspectRatio(areaWidth, areaHeigth, aspectRatio);

		barcodeWidth  = (int)size.X;
		barcodeHeight = (int)size.Y;
    }
	
	/// <summary>
	/// Declared async void because it is an event handler. Before the first render _instance is
	/// null, so only the size and overlay state change.
	/// </summary>
	private async void SizeChanged(object? sender, EventArgs e)
	{
		SetModalSize();
		loading = true;
		StateHasChanged();
		if (_instance is not null)
		{
			// The overlay stays up until the script calls OnStart again.
			await _instance.InvokeVoidAsync("restartBarcode");
		}
	}

    [JSInvokable]
    public void OnStart()
    {
        // Called by the script once scanning is running, to hide the loading overlay.
        loading = false;
        StateHasChanged();
    }

	[JSInvokable]
	public async Task OnDetected(string code)
	{
        // Each detected code replaces whatever is in the text box. Nothing is saved until the user
        // presses Done.
        inputValue = code;
        StateHasChanged();
    }

	/// <summary>
	/// Static entry point that resolves ModalService itself and passes the field as the FieldView
	/// parameter.
	/// </summary>
	public static void Show(FieldView fieldView)
    {
		var modalService = Services.Get<ModalService>();
		modalService.Show(typeof(BarcodeModal), new Dictionary<string, object?>()
		                                        {
		                                            { "FieldView", fieldView },
		                                        });
	}

    private void CancelClicked()
    {
		// Closes without sending anything, so the text in inputValue is discarded.
		modalService.Close(Instance);
    }

	private void DoneClicked()
	{
		// The send is queued and not awaited, so the modal closes at once. The lambda reads
		// inputValue when the worker runs, and that value no longer changes once the modal is
		// closed.
		Threads.InvokeToWorkerThread(async () =>
		{
		    await FieldView.FieldValueViewModel.SendToCalc(new CalculationFieldValue(inputValue));
		});

		modalService.Close(Instance);
    }

    async ValueTask IAsyncDisposable.DisposeAsync()
    {
		// Unsubscribed first so that a resize during teardown cannot restart the scanner.
		Application.Current.MainPage.SizeChanged -= SizeChanged;		

        // The scanner is stopped only if the script finished initializing.
        if (_instance is not null)
        {
            await _instance.InvokeVoidAsync("stopBarcode");
        }
    }
}
