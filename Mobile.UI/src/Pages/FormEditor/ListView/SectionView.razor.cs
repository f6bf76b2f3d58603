/*
 * Re-renders a section whenever its view model's visibility changes, marshalling StateHasChanged
 * to the UI thread. The handler attached in OnInitialized is detached in Dispose, so the view
 * model stops referencing a discarded component.
 */
using System;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Mobile.UI.Pages.FormEditor.ListView.Fields.Table;

namespace Mobile.UI.Pages.FormEditor.ListView;

public partial class SectionView : ComponentBase, IDisposable
{
	[Parameter]
	public Client.Core.BusinessLayer.FormLayer.ViewModels.SectionView Section { get; set; }

	protected override void OnInitialized()
	{
		Section.OnIsVisibleChanged += ApplyStateChange;
	}

	private void ApplyStateChange()
	{
		Threads.InvokeToUIThread(StateHasChanged);
	}

	public void Dispose()
	{
		Section.OnIsVisibleChanged -= ApplyStateChange;
	}
}
