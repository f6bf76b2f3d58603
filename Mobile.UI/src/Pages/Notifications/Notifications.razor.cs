/*
 * Renders the notifications page as a header titled with the notifications text, an empty main
 * element and the footer navigation; it holds no state, injected services or event handling.
 */
using Client.Core.BusinessLayer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Mobile.UI.Shared;

namespace Mobile.UI.Pages.Notifications
{
    [Route("/notifications")]
    public class Notifications : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Header>(0);
            builder.AddComponentParameter(1, "Title", JargonManager.NOTIFICATIONS);
            builder.CloseComponent();

            builder.AddMarkupContent(2, "<main></main>");

            builder.OpenComponent<FooterNav>(3);
            builder.CloseComponent();
        }
    }
}
