/*
 * Hosts every open modal. It subscribes to ModalService's OnShow and OnClose events on
 * initialization and keeps the shown fragments keyed by instance Id. Each fragment renders inside
 * its own ErrorBoundary, and Dispose removes both handlers.
 */
using Microsoft.AspNetCore.Components;
using Mobile.UI.Common;

namespace Mobile.UI.Components.Modal;

public class ModalProvider : ComponentBase, IDisposable{
	[Inject]
	private ModalService? modalService{ get; set; }

	protected Dictionary<Guid, RenderFragment> Modals = new();

	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
	foreach (var modal in Modals){
	__builder.OpenComponent<Microsoft.AspNetCore.Components.Web.ErrorBoundary>(0);
	__builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
		__builder2.AddContent(2, modal.Value);
	}
	));
	__builder.CloseComponent();
	}
	}

	protected override void OnInitialized(){
	modalService!.OnShow += ShowModal;
	modalService.OnClose += CloseModal;
	}

	public void ShowModal(ModalInstance instance, RenderFragment content){
	// Dictionary.Add throws ArgumentException if an instance with the same Id is already shown.
	Modals.Add(instance.Id, content);
	StateHasChanged();
	}

	public void CloseModal(ModalInstance? instance){
	// A null instance is ignored and causes no re-render.
	if (instance != null){
	Modals.Remove(instance.Id);
	StateHasChanged();
	}
	}

	public void Dispose(){
	modalService!.OnShow -= ShowModal;
	modalService.OnClose -= CloseModal;
	}
}
