/*
 * Shows a document's visible pages inside a pan/zoom container, with a field highlighter over them
 * and, on Windows only, a pair of zoom buttons. Each page's visibility event triggers a re-render
 * and a refresh of the container's dimensions. The container reports which pages should render,
 * and each Page receives that as its IsRendered flag. The static Current lets other code call
 * ScrollToFieldView on the live instance. Disposal undoes the event subscriptions and releases
 * cached page background images.
 */
using Client.Core;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Microsoft.Maui.Devices;

using Mobile.UI.Components;

namespace Mobile.UI.Pages.FormEditor.FormView;

public class FormView : ComponentBase, IAsyncDisposable {
	#region Dependency Injections
	[Inject] private FormManager formManager { get; set; }
	[Inject] private IJSRuntime JS { get; set; }
	#endregion

	#region Properties
	[Parameter] public DocumentView DocumentView { get; set; }

	/// <summary>
	/// Set in OnInitialized and cleared on disposal only if it still points at this instance, so
	/// disposing an older view leaves a newer one reachable.
	/// </summary>
	public static FormView? Current = null;

	/// <summary>
	/// Filled in by the reference capture during rendering and null before the first render; the
	/// methods that dereference it assume rendering has happened.
	/// </summary>
	private Mobile.UI.Components.PanZoomView? panZoomView;

	public bool IsPanZoomViewReady => panZoomView is { IsRendered: true };

	/// <summary>
	/// Replaced wholesale by each callback from the pan/zoom container, never merged with the
	/// previous list.
	/// </summary>
	private List<Guid> renderedPages = new();

	/// <summary>
	/// Static, so entries are shared by every instance, and disposing any instance releases and
	/// clears all of them.
	/// </summary>
	public static Dictionary<string, string> CachedPageBackgroundUrls = new();
	#endregion

	#region Lifecycle
	protected override void OnInitialized() {
		Current = this;
		
		// Each handler added here must be removed in DisposeAsync with the same method, or the
		// page views keep this component alive.
		foreach (var pageView in DocumentView.Pages) {
			pageView.OnIsVisibleChanged += OnPageIsVisibleChanged;
		}
	}
	
	private void OnPageIsVisibleChanged() {
		// The visibility event may fire off the UI thread, so the re-render and the dimension
		// update are marshalled onto it.
		Threads.InvokeToUIThread(async () => {
			StateHasChanged();

			await panZoomView!.UpdateDimensions();
		});
	}

	public void ChildrenThatShouldRenderChanged(List<Guid> childrenThatShouldRender)
	{
		// Stores the caller's list reference as-is.
		renderedPages = childrenThatShouldRender;
		StateHasChanged();
	}
	
	protected override void BuildRenderTree(RenderTreeBuilder __builder)
    			{
    				__builder.OpenElement(0, "div");
    				__builder.AddAttribute(1, "class", "form-view");
    				__builder.AddAttribute(2, "b-rjhkxkevsc");
    				__builder.OpenComponent<Mobile.UI.Components.PanZoomView>(3);
    				__builder.AddComponentParameter(4, "OnChildrenThatShouldRenderChanged", (object)new Action<System.Collections.Generic.List<System.Guid>>(ChildrenThatShouldRenderChanged));
    				// Only visible pages are emitted, and each is keyed by page id so its
    				// component instance survives when other pages appear or disappear.
    				__builder.AddAttribute(5, "ChildContent", (RenderFragment)((__builder2) => {
       foreach (var pageView in DocumentView.Pages)
       {
        if (pageView.IsVisible)
        {
          __builder2.OpenComponent<Page>(6);
          __builder2.AddComponentParameter(7, "PageViewId", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Guid>(pageView.Page.Id));
          // A membership test: if the list holds the ids of pages 2 and 3, page 1's component gets
          // false.
          __builder2.AddComponentParameter(8, nameof(global::Mobile.UI.Pages.FormEditor.FormView.Page.IsRendered), global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(renderedPages.Contains(pageView.Page.Id)));
          __builder2.SetKey(pageView.Page.Id);
          __builder2.CloseComponent();
        }
       }
    				}));
    				__builder.AddComponentReferenceCapture(9, (__value) => {
    					panZoomView = (Mobile.UI.Components.PanZoomView)__value;
    				});
    				__builder.CloseComponent();
    				__builder.AddMarkupContent(10, "\r\n\t");
    				__builder.OpenComponent<Mobile.UI.Pages.FormEditor.FormView.FieldViewHighlighter>(11);
    				__builder.AddComponentParameter(12, nameof(global::Mobile.UI.Pages.FormEditor.FormView.FieldViewHighlighter.Form), global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Client.Core.BusinessLayer.FormLayer.ViewModels.FormView>(formManager.CurrentForm));
    				__builder.CloseComponent();
    				// The zoom buttons exist only on WinUI; elsewhere zoom is left entirely to the
    				// container.
    				if (DeviceInfo.Platform == DevicePlatform.WinUI)
    				{
    				__builder.OpenElement(13, "div");
    				__builder.AddAttribute(14, "class", "zoom-wrapper");
    				__builder.AddAttribute(15, "b-rjhkxkevsc");
    				__builder.OpenComponent<MudBlazor.MudButtonGroup>(16);
    				__builder.AddComponentParameter(17, "Color", (object)(MudBlazor.Color.Secondary));
    				__builder.AddComponentParameter(18, "Variant", (object)(MudBlazor.Variant.Filled));
    				__builder.AddComponentParameter(19, "Vertical", (object)(true));
    				__builder.AddAttribute(20, "ChildContent", (RenderFragment)((__builder2) => {
          __builder2.OpenComponent<MudBlazor.MudButton>(21);
          __builder2.AddComponentParameter(22, "OnClick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ZoomIn));
          __builder2.AddAttribute(23, "ChildContent", (RenderFragment)((__builder3) => {
           __builder3.AddContent(24, "+");
          }));
          __builder2.CloseComponent();
          __builder2.AddMarkupContent(25, "\r\n\t\t\t\t");
          __builder2.OpenComponent<MudBlazor.MudButton>(26);
          __builder2.AddComponentParameter(27, "OnClick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ZoomOut));
          __builder2.AddAttribute(28, "ChildContent", (RenderFragment)((__builder3) => {
           __builder3.AddContent(29, "-");
          }));
          __builder2.CloseComponent();
    				}));
    				__builder.CloseComponent();
    				__builder.CloseElement();
    				}
    				__builder.CloseElement();
    			}
    #endregion

	#region Public Methods
	/// <summary>
	/// Field position values are truncated to whole numbers before being passed along with the
	/// page's offset within the stack.
	/// </summary>
	public async Task ScrollToFieldView(PageView pageView, FieldOnPageView fieldView) {
		await panZoomView!.ScrollToElement(
			pageView.Page.Id.ToString(),
			getPageOffsetY(pageView),
			(int)fieldView.Position.X,
			(int)fieldView.Position.Y,
			(int)fieldView.Position.W,
			(int)fieldView.Position.H
		);
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// Stacks visible pages by Number with a 20 unit gap: for visible pages of height 800 and 600,
	/// the third page's offset is 0, then 820, then 1440. A page that is hidden or not found also
	/// yields 0, the same as the first page.
	/// </summary>
	private int getPageOffsetY(PageView pageView) {
		int pageGap = 20;
		int offsetY = 0;

		foreach (var page in DocumentView.Pages.Where(x => x.IsVisible).OrderBy(x => x.Number)) {
			if (page == pageView) {
				return offsetY;
			}

			// The height is truncated to an integer before the gap is added.
			offsetY += (int)page.Dimensions.Y + pageGap;
		}

		return 0;
	}

	private async Task ZoomIn() {
		await panZoomView!.ZoomIn();
	}

	private async Task ZoomOut() {
		await panZoomView!.ZoomOut();
	}

	public async ValueTask DisposeAsync() {
		if (Current == this) {
			Current = null;
		}
		
		foreach (var pageView in DocumentView.Pages) {
			pageView.OnIsVisibleChanged -= OnPageIsVisibleChanged;
		}
		
		// Each cached URL is released through JS interop, and the dictionary is cleared only after
		// the loop because changing it during enumeration would throw.
		foreach (var pageBackgroundUrl in CachedPageBackgroundUrls) {
			await StreamedImageHelper.CleanupImageFromMemory(
				pageBackgroundUrl.Value,
				JS
			);
		}
		CachedPageBackgroundUrls.Clear();
	}
	#endregion
}
