/*
 * Renders a modal as a clickable overlay plus a wrapper that holds the child content inside an
 * ErrorBoundary, which contains exceptions from the content. Clicking the overlay passes Instance
 * to ModalService.Close.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Mobile.UI.Common;

namespace Mobile.UI.Components.Modal;

public class Modal : ComponentBase{
	[Parameter]
	public RenderFragment? ChildContent{ get; set; }

	[Parameter]
	public ModalInstance? Instance{ get; set; }

	[Inject]
	private ModalService? modalService{ get; set; }

	public void CloseModal()
	{
		// The null-forgiving operator relies on injection having set modalService before any
		// click.
		modalService!.Close(Instance);
	}

	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
	__builder.OpenElement(0, "div");
	__builder.AddAttribute(1, "class", "modal-overlay");
	__builder.AddAttribute(2, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseModal));
	__builder.AddAttribute(3, "b-o5p2g2ty5z");
	// The overlay is closed empty, so the wrapper is its sibling and clicks inside the modal never
	// reach the overlay's handler.
	__builder.CloseElement();
	__builder.AddMarkupContent(4, "\r\n");
	__builder.OpenElement(5, "div");
	__builder.AddAttribute(6, "class", "modal-wrapper");
	__builder.AddAttribute(7, "b-o5p2g2ty5z");
	__builder.OpenElement(8, "div");
	__builder.AddAttribute(9, "class", "modal");
	__builder.AddAttribute(10, "b-o5p2g2ty5z");
	__builder.OpenComponent<Microsoft.AspNetCore.Components.Web.ErrorBoundary>(11);
	__builder.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
		__builder2.AddContent(13, ChildContent);
	}
	));
	__builder.CloseComponent();
	__builder.CloseElement();
	__builder.CloseElement();
	}
}
