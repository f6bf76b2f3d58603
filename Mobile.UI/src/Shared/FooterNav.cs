using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Client.Core.BusinessLayer;
using Page = Client.Core.BusinessLayer.NavigationManager.Page;

namespace Mobile.UI.Shared;

/// <summary>
/// Bottom navigation bar of the main pages. The current page's item is marked selected; the others
/// go to their page through the shared navigation manager.
/// </summary>
public class FooterNav : ComponentBase
{
    [Inject]
    private Client.Core.BusinessLayer.NavigationManager navigationManager { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "footer");
        __builder.AddAttribute(1, "class", "footer-nav");
        RenderItem(__builder, 2, Page.Recents, Icons.Material.Filled.History, JargonManager.TITLE_RECENT);
        RenderItem(__builder, 3, Page.TemplateList, Icons.Material.Filled.Description, JargonManager.TITLE_TEMPLATES);
        RenderItem(__builder, 4, Page.Search, Icons.Material.Filled.Search, JargonManager.LABEL_SEARCH);
        RenderItem(__builder, 5, Page.Notifications, Icons.Material.Filled.Notifications, JargonManager.NOTIFICATIONS);
        RenderItem(__builder, 6, Page.Settings, Icons.Material.Filled.Settings, JargonManager.SETTINGS);
        __builder.CloseElement();
    }

    private void RenderItem(RenderTreeBuilder __builder, int sequence, Page page, string icon, string text)
    {
        // Read during render, so the highlight changes only when this component renders again.
        // Nothing here listens for page changes.
        bool selected = navigationManager.CurrentPage == page;
        // The region restarts the inner sequence numbers, so all five items can share 0 to 6.
        __builder.OpenRegion(sequence);
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "class", selected ? "footer-nav-item selected" : "footer-nav-item");
        // page is a parameter of RenderItem, so each item's lambda keeps its own page.
        __builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoTo(page)));
        __builder.OpenComponent<MudIcon>(3);
        __builder.AddAttribute(4, "Icon", icon);
        __builder.CloseComponent();
        __builder.OpenElement(5, "span");
        __builder.AddContent(6, text);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseRegion();
    }

    private void GoTo(Page page)
    {
        // The current page is also a target. Pressing its item calls GoToPage for it again.
        navigationManager.GoToPage(page);
    }
}
