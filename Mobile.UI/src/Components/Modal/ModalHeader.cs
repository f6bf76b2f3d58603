using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Mobile.UI.Common;

namespace Mobile.UI.Components.Modal;

/// <summary>
/// Modal header with a title and a close button that closes the given modal instance.
/// </summary>
public class ModalHeader : ComponentBase{
	[Parameter]
	public string? Title{ get; set; }

	[Parameter]
	public ModalInstance? Instance{ get; set; }

	[Inject]
	private ModalService? modalService{ get; set; }

	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
	// Sequence numbers are fixed literals so the diff can match each frame between renders. Keep
	// them unique and increasing when frames are added.
	__builder.OpenElement(0, "div");
	__builder.AddAttribute(1, "class", "header");
	__builder.OpenElement(2, "div");
	__builder.AddAttribute(3, "class", "title");
	__builder.OpenElement(4, "span");
	__builder.AddAttribute(5, "class", "title-text");
	__builder.AddContent(6, Title);
	__builder.CloseElement();
	__builder.CloseElement();
	__builder.OpenComponent<MudIconButton>(7);
	__builder.AddAttribute(8, "Icon", Icons.Material.Filled.Close);
	__builder.AddAttribute(9, "Class", "close");
	// Closes the modal given by Instance through the injected service. Instance is passed as it
	// is, even when the parameter was not set.
	__builder.AddAttribute(10, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => modalService!.Close(Instance)));
	__builder.CloseComponent();
	__builder.CloseElement();
	}
}
