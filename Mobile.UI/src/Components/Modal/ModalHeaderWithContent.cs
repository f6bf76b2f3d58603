using Microsoft.AspNetCore.Components;

namespace Mobile.UI.Components.Modal;

/// <summary>
/// Modal header with a title and caller-supplied content, such as action buttons, beside it.
/// </summary>
public class ModalHeaderWithContent : ComponentBase{
	[Parameter]
	public string? Title{ get; set; }

	[Parameter]
	public RenderFragment? ChildContent{ get; set; }

	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
	__builder.OpenElement(0, "div");
	__builder.AddAttribute(1, "class", "header");
	__builder.OpenElement(2, "div");
	__builder.AddAttribute(3, "class", "title");
	__builder.OpenElement(4, "span");
	__builder.AddAttribute(5, "class", "title-text");
	__builder.AddContent(6, Title);
	__builder.CloseElement();
	__builder.CloseElement();
	__builder.OpenElement(7, "div");
	__builder.AddAttribute(8, "class", "header-content");
	// A null ChildContent adds nothing, but the header-content div is still emitted, so the header
	// always has both divs.
	__builder.AddContent(9, ChildContent);
	__builder.CloseElement();
	__builder.CloseElement();
	}
}
