/*
 * Renders the settings page at /settings by building its render tree by hand. The page has a
 * header, a main area and the footer navigation. The header's title comes from JargonManager, and
 * its child content is a logout button. The main area holds three tabs that host the Sync, Profile
 * and Device components. The tabs sit inside an ErrorBoundary, so only that region is replaced
 * when one of them throws. The logout click goes through LogoutClicked to the injected
 * LoginManager, and the page holds no other state.
 */
using Client.Core.BusinessLayer;
using Client.Core.ServiceAccessLayer;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Mobile.UI.Shared;

using MudBlazor;

namespace Mobile.UI.Pages.Settings {
    [Route("/settings")]
    public class Settings : ComponentBase {
        /// <summary>
        /// Added as a valueless attribute to the main element so that scoped stylesheet rules for
        /// this component match it. Components such as Header and FooterNav are not tagged with it
        /// here.
        /// </summary>
        private const string ScopeId = "b-c1h6ixbqh7";

        [Inject] private LoginManager loginManager { get; set; }

        /// <summary>
        /// Each literal sequence number marks a fixed source position, and the renderer uses these
        /// numbers to diff one render against the next. They must stay the same for each call site
        /// and rise in source order. Computed or duplicated numbers would make the diff match the
        /// wrong frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenComponent<Header>(0);
            builder.AddComponentParameter(1, "Title", JargonManager.SETTINGS);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(headerBuilder => {
                headerBuilder.OpenComponent<MudButton>(3);
                // Creating the callback with this as its receiver makes the page re-render after
                // the click handler runs.
                headerBuilder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LogoutClicked));
                headerBuilder.AddComponentParameter(5, "Color", MudBlazor.Color.Inherit);
                headerBuilder.AddAttribute(6, "ChildContent", (RenderFragment)(buttonBuilder => {
                    buttonBuilder.AddContent(7, JargonManager.BUTTON_LOGOUT);
                }));
                headerBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(8, "\r\n\r\n");

            builder.OpenElement(9, "main");
            builder.AddAttribute(10, ScopeId);
            // Exceptions thrown while rendering the tabs or their panels are caught here, so the
            // header and footer outside the boundary stay on screen.
            builder.OpenComponent<ErrorBoundary>(11);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(boundaryBuilder => {
                boundaryBuilder.OpenComponent<MudTabs>(13);
                boundaryBuilder.AddComponentParameter(14, "Elevation", 1);
                boundaryBuilder.AddComponentParameter(15, "MinimumTabWidth", "0");
                boundaryBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(tabsBuilder => {
                    tabsBuilder.OpenComponent<MudTabPanel>(17);
                    tabsBuilder.AddComponentParameter(18, "Text", JargonManager.BUTTON_SYNC);
                    tabsBuilder.AddAttribute(19, "ChildContent", (RenderFragment)(panelBuilder => {
                        panelBuilder.OpenComponent<Sync>(20);
                        panelBuilder.CloseComponent();
                    }));
                    tabsBuilder.CloseComponent();
                    tabsBuilder.AddMarkupContent(21, "\r\n                ");

                    tabsBuilder.OpenComponent<MudTabPanel>(22);
                    tabsBuilder.AddComponentParameter(23, "Text", JargonManager.SETTINGS_HEADER_PROFILE);
                    tabsBuilder.AddAttribute(24, "ChildContent", (RenderFragment)(panelBuilder => {
                        panelBuilder.OpenComponent<Profile>(25);
                        panelBuilder.CloseComponent();
                    }));
                    tabsBuilder.CloseComponent();
                    tabsBuilder.AddMarkupContent(26, "\r\n                ");

                    tabsBuilder.OpenComponent<MudTabPanel>(27);
                    tabsBuilder.AddComponentParameter(28, "Text", JargonManager.SETTINGS_HEADER_DEVICEANDAPP);
                    tabsBuilder.AddAttribute(29, "ChildContent", (RenderFragment)(panelBuilder => {
                        panelBuilder.OpenComponent<Device>(30);
                        panelBuilder.CloseComponent();
                    }));
                    tabsBuilder.CloseComponent();
                }));
                boundaryBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(31, "\r\n\r\n");

            builder.OpenComponent<FooterNav>(32);
            builder.CloseComponent();
        }

        /// <summary>
        /// Hands the whole logout to LoginManager.LogoutFromSettingsButton, since the page has
        /// nothing of its own to reset.
        /// </summary>
        private void LogoutClicked() {
            loginManager.LogoutFromSettingsButton();
        }
    }
}
