/*
 * Wraps child content in a scrolling div followed by an empty keyboard-area div. When the keyboard
 * is shown or hidden, it calls global JS functions with the scroll container and the keyboard
 * area, plus the keyboard height when shown. The handlers are subscribed in OnInitialized and
 * removed in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Mobile.UI.Common;

namespace Mobile.UI.Components;

public class ScrollView : ComponentBase, IDisposable
{
	#region Fields

	private ElementReference scrollView;
	private ElementReference keyboardArea;

	private IJSObjectReference jsScrollView;
	private DotNetObjectReference<ScrollView> dotNetScrollView;

	#endregion

	#region Parameters

	[Inject] private KeyboardService keyboardService { get; set; }
	[Inject] private IJSRuntime JS { get; set; }
	[Parameter] public RenderFragment ChildContent { get; set; }

	#endregion

	#region Rendering

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "scroll-view");
		builder.AddElementReferenceCapture(2, value => scrollView = value);
		builder.AddContent(3, ChildContent);

		builder.OpenElement(4, "div");
		// An empty div after the child content, passed to both keyboard JS functions.
		builder.AddElementReferenceCapture(5, value => keyboardArea = value);
		builder.CloseElement();

		builder.CloseElement();
	}

	#endregion

	#region Lifecycle Methods

	protected override void OnInitialized()
	{
		keyboardService.KeyboardIsShown += KeyboardIsShown;
		keyboardService.KeyboardIsHidden += KeyboardIsHidden;
	}

	/// <summary>
	/// Calls global functions through IJSRuntime instead of a per-instance JS object, so there is
	/// no initialization step to wait for. Being async void, any failure is not observed by the
	/// event raiser.
	/// </summary>
	private async void KeyboardIsShown(object sender, EventArgs e)
	{
		await JS.InvokeVoidAsync(
			"scrollViewKeyboardIsShown",
			dotNetScrollView,
			scrollView,
			keyboardArea,
			keyboardService.KeyboardFrame.Height
		);
	}

	private async void KeyboardIsHidden(object sender, EventArgs e)
	{
		await JS.InvokeVoidAsync("scrollViewKeyboardIsHidden", dotNetScrollView, scrollView, keyboardArea);
	}

	public void Dispose()
	{
		keyboardService.KeyboardIsShown -= KeyboardIsShown;
		keyboardService.KeyboardIsHidden -= KeyboardIsHidden;
		// Null-conditional, so Dispose is a no-op for the reference when it was never set.
		dotNetScrollView?.Dispose();
	}

	#endregion
}
