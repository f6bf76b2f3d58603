using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Mobile.UI.Pages;

[Route("/")]
public class Index : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div class=\"index-page\"></div>");
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs on first render only. The cast below assumes the app's main page is a MainPage and
        // throws otherwise.
        if (firstRender)
        {
            //added this delay as the me.htm page was not fully visible
            //and the preview of user view was displaying some blank space
            await Task.Delay(400);

            ((MainPage)global::Microsoft.Maui.Controls.Application.Current.MainPage).SetWebViewVisible();
        }
    }
}
