/*
 * Root Blazor component: it sets up a Router that shows each matched page inside MainLayout and
 * moves focus to its first h1, and shows an alert message inside the same layout when no route
 * matches. On initialization it puts the snackbar and the framework navigation manager into static
 * fields, hooks navigation and sets the keyboard behavior. It then starts the app's services on a
 * worker thread, once per process.
 */
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;
using MudBlazor;
using Mobile.UI.Common;
using Mobile.UI.Common.Managers;
using Mobile.UI.Shared;
using Mobile.Core;

namespace Mobile.UI;

public class Main : ComponentBase
{
    public static ISnackbar Snackbar;

    [Inject]
    Client.Core.BusinessLayer.NavigationManager navigationManager { get; set; }

    [Inject]
    ISnackbar snackbar { get; set; }

    [Inject]
    KeyboardService keyboardService { get; set; }

    [Inject]
    Client.Core.ServiceAccessLayer.UserTrackingManager userTrackingManager { get; set; }

    [Inject]
    Client.Core.ServiceAccessLayer.ServiceManager serviceManager { get; set; }

    [Inject]
    private Microsoft.AspNetCore.Components.NavigationManager UriHelper { get; set; }

    [Inject]
    IJSRuntime JS { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per source position so Blazor's diff can match frames across
        // renders; they must increase but need not be contiguous.
        builder.OpenComponent<Router>(0);
        builder.AddAttribute(1, nameof(Router.AppAssembly), typeof(Main).Assembly);
        // The outer lambda receives each matched route's data and returns the fragment that
        // renders that page.
        builder.AddAttribute(2, nameof(Router.Found), (RenderFragment<RouteData>)(routeData => found =>
        {
            found.OpenComponent<RouteView>(3);
            found.AddAttribute(4, nameof(RouteView.RouteData), routeData);
            found.AddAttribute(5, nameof(RouteView.DefaultLayout), typeof(MainLayout));
            found.CloseComponent();

            found.OpenComponent<FocusOnNavigate>(7);
            found.AddAttribute(8, nameof(FocusOnNavigate.RouteData), routeData);
            found.AddAttribute(9, nameof(FocusOnNavigate.Selector), "h1");
            found.CloseComponent();
        }));
        builder.AddAttribute(10, nameof(Router.NotFound), (RenderFragment)(notFound =>
        {
            notFound.OpenComponent<LayoutView>(11);
            notFound.AddAttribute(12, nameof(LayoutView.Layout), typeof(MainLayout));
            notFound.AddAttribute(13, nameof(LayoutView.ChildContent), (RenderFragment)(content =>
            {
                content.AddMarkupContent(14, "<p role=\"alert\">Sorry, there's nothing at this address.</p>");
            }));
            notFound.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // The static copy lets code without injection show messages; it holds the instance from
        // the latest initialization of Main.
        Snackbar = snackbar;

        UINavigationManager.UriHelper = this.UriHelper;
        // Text fields save on focus loss, and the back key navigates without moving the focus, so
        // every navigation first takes the focus off the field being typed in.
        UriHelper.RegisterLocationChangingHandler(_ => JS.InvokeVoidAsync("blurActiveElement"));

        keyboardService.SetKeyboardBehavior(KeyboardService.KeyboardBehaviorOptions.AdjustNothing);

        // Each await finishes before the next step starts, so the service manager is initialized,
        // then the app services, then started, before tracking and the first screen are set up.
        Threads.InvokeToWorkerThread(async () =>
        {
            if (!_initialized)
            {
                await serviceManager.Initialize();
                await AppStartup.InitializeServices();
                await serviceManager.Start();
                userTrackingManager.Initialize();
                navigationManager.InitializeApplication();
                // The flag is set only after every step returns; if one throws, it stays false and
                // a later initialization runs the whole sequence again from the start.
                _initialized = true;
            }
        });
    }

    /// <summary>
    /// Static, so it outlives re-creation of this component within the process.
    /// </summary>
    private static bool _initialized = false;
}
