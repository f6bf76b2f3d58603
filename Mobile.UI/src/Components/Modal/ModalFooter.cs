using Microsoft.AspNetCore.Components;

namespace Mobile.UI.Components.Modal;

/// <summary>
/// Footer row of a modal that holds the caller's buttons.
/// </summary>
public class ModalFooter : ComponentBase{
	[Parameter]
	public RenderFragment? ChildContent{ get; set; }

	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
	__builder.OpenElement(0, "div");
	__builder.AddAttribute(1, "class", "footer");
	__builder.AddContent(2, ChildContent);
	__builder.CloseElement();
	}
}
