/*
 * Wraps the child content in a div with class content and an ErrorBoundary, so a rendering
 * exception in the child is caught there instead of propagating upward.
 */
using Microsoft.AspNetCore.Components;

namespace Mobile.UI.Components.Modal;

public class ModalContent : ComponentBase{
	[Parameter]
	public RenderFragment? ChildContent{ get; set; }
	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
	__builder.OpenElement(0, "div");
	__builder.AddAttribute(1, "class", "content");
	__builder.AddAttribute(2, "b-naux5zerlg");
	__builder.OpenComponent<Microsoft.AspNetCore.Components.Web.ErrorBoundary>(3);
	__builder.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
		__builder2.AddContent(5, ChildContent);
	}
	));
	__builder.CloseComponent();
	__builder.CloseElement();
	}
}
