/*
 * Static waiting page that shows the logo, an indeterminate progress spinner and the sign-on sync
 * text. It holds no state and handles no events.
 */
using Client.Core.BusinessLayer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Mobile.UI.Pages.Login;
    
[Route("/loginsync")]
public class LoginSync : ComponentBase
{
    private const string CssScope = "b-83o71smt1t";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "loginsync-page");
        builder.AddAttribute(2, CssScope);
        builder.AddMarkupContent(3, $"<img src=\"images/logo.svg\" class=\"logo\" {CssScope}>");
        builder.OpenComponent<MudProgressCircular>(4);
        // Indeterminate, so the spinner animates without showing any progress value.
        builder.AddComponentParameter(5, "Indeterminate", true);
        builder.CloseComponent();
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "sync-text");
        builder.AddAttribute(8, CssScope);
        builder.AddContent(9, JargonManager.LOGIN_SSOSYNCTEXT);
        builder.CloseElement();
        builder.CloseElement();
    }
}
