/*
 * Renders a dense app bar with three regions: a back-button slot, the title text, and the caller's
 * content inside an error boundary. While rendering, it keeps references to the three wrapper
 * divs. It passes them to the JavaScript function setHeaderElementSizes after every render and
 * each time the MAUI main page changes size. OnInitialized subscribes to the page's SizeChanged
 * event and Dispose removes that handler. On WinUI, every render also copies Title into the
 * desktop window title.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.JSInterop;
using MudBlazor;
using Client.Core.BusinessLayer;

namespace Mobile.UI.Shared;

public class Header : ComponentBase, IDisposable
{
    /// <summary>
    /// These are filled by the reference captures during rendering, so they point to real elements
    /// only after a render has completed. That is why sizing is done in OnAfterRenderAsync and not
    /// earlier.
    /// </summary>
    private ElementReference backButttonWrapper, titleElement, buttonWrapper;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudAppBar>(0);
        __builder.AddAttribute(1, "Fixed", false);
        __builder.AddAttribute(2, "Dense", true);
        __builder.AddAttribute(3, "Elevation", 0);
        __builder.AddAttribute(4, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenElement(5, "div");
            __builder2.AddAttribute(6, "class", "back-button");
            __builder2.AddAttribute(7, "b-iyo0yqgxxu");
            __builder2.AddElementReferenceCapture(8, __value => backButttonWrapper = __value);
            
            // CanGoBack is checked on each render. When it is false, the back-button div is still
            // emitted empty, so the sizing script always receives three element references.
            if (navigationManager.CanGoBack)
            {
                __builder2.OpenComponent<MudIconButton>(9);
                __builder2.AddAttribute(10, "Icon", @"<path d=""M0 0h24v24H0z"" fill=""none""/><path d=""M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z""/>");
                __builder2.AddAttribute(11, "Color", MudBlazor.Color.Inherit);
                __builder2.AddAttribute(12, "Edge", Edge.Start);
                __builder2.AddAttribute(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, BackClicked));
                __builder2.CloseComponent();
            }
            __builder2.CloseElement();

            __builder2.AddMarkupContent(14, "\r\n    ");

            __builder2.OpenElement(15, "div");
            __builder2.AddAttribute(16, "class", "title");
            __builder2.AddAttribute(17, "b-iyo0yqgxxu");
            __builder2.AddElementReferenceCapture(18, __value => titleElement = __value);
            __builder2.AddContent(19, Title);
            __builder2.CloseElement();

            __builder2.AddMarkupContent(20, "\r\n    ");

            __builder2.OpenElement(21, "div");
            __builder2.AddAttribute(22, "class", "button-wrapper");
            __builder2.AddAttribute(23, "b-iyo0yqgxxu");
            __builder2.AddElementReferenceCapture(24, __value => buttonWrapper = __value);
            // If the caller's content throws, the boundary contains the failure to that region.
            // The back button and title keep rendering.
            __builder2.OpenComponent<ErrorBoundary>(25);
            __builder2.AddAttribute(26, "ChildContent", (RenderFragment) ((__builder3) =>
            {
                __builder3.AddContent(27, ChildContent);
            }));
            __builder2.CloseComponent();
            __builder2.CloseElement();

        }));
        __builder.CloseComponent();
    }

    [Parameter]
    public string Title { get; set; }

    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Inject]
    private IJSRuntime JS { get; set; }

    [Inject]
    private Client.Core.BusinessLayer.NavigationManager navigationManager { get; set; }

    protected override void OnInitialized()
    {
    	// The main page outlives this component, so the handler added here stays attached until
    	// Dispose removes it.
    	Application.Current.MainPage.SizeChanged += SizeChanged;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // For example, a Title of "Orders" gives "Orders - DrabeRia", while a null or empty Title
        // gives just "DrabeRia".
        if (DeviceInfo.Platform == DevicePlatform.WinUI)
        {
            // Set desktop window title
            Application.Current.MainPage.Window.Title = !String.IsNullOrEmpty(Title) ? Title + " - DrabeRia" : "DrabeRia";
        }

        // This runs after every render, not only the first, so the element sizes are recalculated
        // whenever Title, the back button or the child content changes.
        await JS.InvokeVoidAsync("setHeaderElementSizes", backButttonWrapper, titleElement, buttonWrapper);
    }

    /// <summary>
    /// The signature matches EventHandler, which is why the method is async void. Nothing awaits
    /// the JavaScript call made here.
    /// </summary>
    private async void SizeChanged(object sender, EventArgs e)
    {
    	await JS.InvokeVoidAsync("setHeaderElementSizes", backButttonWrapper, titleElement, buttonWrapper);
    }

    /// <summary>
    /// Used to handle when the user clicks the toolbar back button.
    /// </summary>
    private void BackClicked()
    {
        navigationManager.GoToPreviousScreen(false);
    }

    public void Dispose()
    {
        // unsubscribe events
        Application.Current.MainPage.SizeChanged -= SizeChanged;
    }
}
