/*
 * Renders a modal header with a title and one button per entry in Tabs, and marks the button whose
 * position equals SelectedTabIndex as selected. A click reports that position through
 * OnSelectedTab. The parent must pass it back as SelectedTabIndex for the highlight to move.
 */
using Microsoft.AspNetCore.Components;
using Mobile.UI.Common;

namespace Mobile.UI.Components.Modal;

public class ModalHeaderWithTabs : ComponentBase{
	[Parameter]
	public string? Title{ get; set; }

	[Parameter]
	public List<string>? Tabs{ get; set; }

	[Parameter]
	public int SelectedTabIndex{ get; set; }
	
	[Parameter]
	public Action<int>? OnSelectedTab{ get; set; }

	[Inject]
	private ModalService? modalService{ get; set; }
	protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
	{
	__builder.OpenElement(0, "div");
	__builder.AddAttribute(1, "class", "header");
	__builder.AddAttribute(2, "b-at81aq1bk4");
	__builder.OpenElement(3, "div");
	__builder.AddAttribute(4, "class", "title");
	__builder.AddAttribute(5, "b-at81aq1bk4");
	__builder.OpenElement(6, "span");
	__builder.AddAttribute(7, "class", "title-text");
	__builder.AddAttribute(8, "b-at81aq1bk4");
	__builder.AddContent(9, Title);
	__builder.CloseElement();
	__builder.CloseElement();
	__builder.AddMarkupContent(10, "\r\n\t");
	__builder.OpenElement(11, "div");
	__builder.AddAttribute(12, "class", "tab-wrapper");
	__builder.AddAttribute(13, "b-at81aq1bk4");
	// With null Tabs, the tab wrapper renders empty.
	if (Tabs != null)
	{
		foreach (var tab in Tabs)
		{
	__builder.OpenElement(14, "button");
	// IndexOf returns the first match, so duplicate tab titles all map to the first one's index.
	__builder.AddAttribute(15, "class", Tabs.IndexOf(tab) == SelectedTabIndex ? "tab selected" : "tab");
	// The lambda captures tab and computes its index again at click time.
	__builder.AddAttribute(16, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnSelectedTab?.Invoke(Tabs.IndexOf(tab))));
	__builder.AddAttribute(17, "b-at81aq1bk4");
	__builder.AddContent(18, tab);
	__builder.CloseElement();
		}
	}
	__builder.CloseElement();
	__builder.CloseElement();
	}
}
