/*
 * Wraps child content in a pan and zoom container whose behavior lives in JavaScript. After the
 * first render it calls initializePanZoomView with a .NET reference and the two container
 * elements, and keeps the returned JS object for later calls. MAUI page size changes and keyboard
 * show and hide events are forwarded to that object. JS reports which child Guids should render
 * through ChildrenThatShouldRenderChanged, which passes the list to the parent's callback. Dispose
 * unsubscribes these handlers and releases the .NET reference.
 */
using Client.Core.BusinessLayer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Mobile.UI.Common;
using static Client.Core.Helpers.Services;
using Microsoft.Maui.Controls;

namespace Mobile.UI.Components;

public class PanZoomView : ComponentBase, IDisposable
{
	#region Fields

	private ElementReference panZoomView;
	private ElementReference panZoomViewInner;
	/// <summary>
	/// An empty div placed after the child content and passed to JS on keyboard events.
	/// </summary>
	private ElementReference keyboardArea;

	/// <summary>
	/// Null until the first render has finished initializing JS. The public methods dereference it
	/// without a check, so they need IsRendered to be true first; the event handlers check it for
	/// null themselves.
	/// </summary>
	private IJSObjectReference jsPanZoomView;
	/// <summary>
	/// Lets JS call the JSInvokable methods on this instance.
	/// </summary>
	private DotNetObjectReference<PanZoomView> dotNetPanZoomView;

    #endregion

    #region Parameters

    [Inject] private KeyboardService keyboardService { get; set; }
    [Inject] private IJSRuntime JS { get; set; }

    [Parameter] public RenderFragment ChildContent { get; set; }
	[Parameter] public Action<List<Guid>> OnChildrenThatShouldRenderChanged { get; set; }

	#endregion

	#region Properties

	/// <summary>
	/// Becomes true only after the JS object exists, so callers can check it before zooming or
	/// scrolling.
	/// </summary>
	public bool IsRendered { get; set; }

	#endregion

	#region Rendering

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "panzoom-view");
		builder.AddAttribute(2, "id", "panzoom-view");
		// Element references are filled during rendering and are valid only afterwards, which is
		// why JS initialization waits for OnAfterRenderAsync.
		builder.AddElementReferenceCapture(3, value => panZoomView = value);

		builder.OpenElement(4, "div");
		builder.AddAttribute(5, "class", "panzoom-view-inner");
		builder.AddElementReferenceCapture(6, value => panZoomViewInner = value);
		builder.AddContent(7, ChildContent);

		builder.OpenElement(8, "div");
		builder.AddAttribute(9, "class", "keyboardArea");
		builder.AddElementReferenceCapture(10, value => keyboardArea = value);
		builder.CloseElement();

		builder.CloseElement();
		builder.CloseElement();
	}

	#endregion

	#region Lifecycle Methods

	protected override void OnInitialized()
	{
		// Subscribe to MAUI's SizeChanged event
		Application.Current.MainPage.SizeChanged += SizeChanged;
		// These handlers, together with the SizeChanged handler above, are removed in Dispose.
		keyboardService.KeyboardIsShown += KeyboardIsShown;
		keyboardService.KeyboardIsHidden += KeyboardIsHidden;
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		if (firstRender)
        {
			dotNetPanZoomView = DotNetObjectReference.Create(this);
			// The returned object is this instance's handle for every later JS call.
			jsPanZoomView = await JS.InvokeAsync<IJSObjectReference>("initializePanZoomView", dotNetPanZoomView, panZoomView, panZoomViewInner);
			IsRendered = true;
		}
	}

	[JSInvokable]
	public void ChildrenThatShouldRenderChanged(List<Guid> childrenThatShouldRender)
	{
		// Does nothing if the parent supplied no callback.
		OnChildrenThatShouldRenderChanged?.Invoke(childrenThatShouldRender);
	}

	public async Task UpdateDimensions()
	{
		// Passes true, while the size-change path calls updateDimensions with no argument.
		await jsPanZoomView.InvokeVoidAsync("updateDimensions", true);
	}

	public async Task ZoomIn()
	{
		await jsPanZoomView.InvokeVoidAsync("panZoomViewZoomIn");
	}

	public async Task ZoomOut()
	{
		await jsPanZoomView.InvokeVoidAsync("panZoomViewZoomOut");
	}

	public async Task ScrollToElement(
		string containerId,
		int containerOffsetY,
		int elementX,
		int elementY,
		int elementW,
		int elementH
	)
	{
		// The JS function name string must match the JS side exactly as written. The coordinates
		// are forwarded unchanged.
		await jsPanZoomView.InvokeVoidAsync(
			"panZoonViewScrollToElement",
			containerId,
			containerOffsetY,
			elementX,
			elementY,
			elementW,
			elementH
		);
	}

	/// <summary>
	/// Declared async void because it is an event handler, so nothing awaits it. The null check
	/// covers events that fire before the first render completes.
	/// </summary>
	private async void SizeChanged(object sender, EventArgs e)
	{
		if (jsPanZoomView == null) return;
		await jsPanZoomView.InvokeVoidAsync("updateDimensions");
	}

	private async void KeyboardIsShown(object sender, EventArgs e)
	{
		if (jsPanZoomView == null) return;
		// Sends the keyboard height as the service reports it at the moment the event fires.
		await jsPanZoomView.InvokeVoidAsync("panZoomViewKeyboardIsShown", keyboardArea, keyboardService.KeyboardFrame.Height);
	}

	private async void KeyboardIsHidden(object sender, EventArgs e)
	{
		if (jsPanZoomView == null) return;
		await jsPanZoomView.InvokeVoidAsync("panZoomViewKeyboardIsHidden", keyboardArea);
	}

	public void Dispose()
	{
		// Unsubscribe from MAUI's SizeChanged event
		Application.Current.MainPage.SizeChanged -= SizeChanged;
		keyboardService.KeyboardIsShown -= KeyboardIsShown;
		keyboardService.KeyboardIsHidden -= KeyboardIsHidden;
		// Null-conditional, because the reference exists only if a first render happened.
		dotNetPanZoomView?.Dispose();
	}

	#endregion
}
