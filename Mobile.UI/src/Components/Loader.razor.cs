/*
 * Renders an indeterminate, primary-colored MudBlazor circular progress indicator inside a div
 * with class "loader"; it takes no parameters and keeps no state.
 */
using MudBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Client.Core;
using Mobile.UI.Common;
using Client.Core.Helpers;

namespace Mobile.UI.Components;

public class Loader : ComponentBase
{
	#region Methods

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "loader");
		builder.OpenComponent<MudProgressCircular>(2);
		builder.AddComponentParameter(3, "Color", MudBlazor.Color.Primary);
		// Indeterminate makes the indicator animate continuously without a progress value.
		builder.AddComponentParameter(4, "Indeterminate", true);
		builder.CloseComponent();
		builder.CloseElement();
	}

	#endregion
}
