/*
 * Supplies the root layout that wraps every page in MudBlazor's theme, popover, dialog and
 * snackbar providers plus the app's modal provider. It also emits a CSS variable for the on-screen
 * keyboard height and renders the routed body inside an error boundary, followed by a loader
 * overlay. On initialization it registers the injected dialog service with Services if none is set
 * yet, then subscribes to the keyboard service's shown and hidden events. Both handlers simply
 * re-render so the height is read again. Dispose removes both handlers.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

using System;
using Microsoft.Maui.ApplicationModel;
using MudBlazor.Utilities;
using Mobile.UI.Common;
using Client.Core.Helpers;

namespace Mobile.UI.Shared;

public class MainLayout : LayoutComponentBase, IDisposable
{
    [Inject]
    KeyboardService keyboardService { get; set; }

    [Inject]
    private IDialogService dialogService { get; set; }

    #region theme

    /// <summary>
    /// The light palette uses the same blue for Primary and the app bar, with a pale secondary that
    /// uses that blue as its contrast text. The dark palette overrides only Primary and the app bar
    /// background.
    /// </summary>
    MudTheme DrabeRiaTheme = new MudTheme
    {
        // https://mudblazor.com/customization/palette
        PaletteLight = new PaletteLight
        {
            Primary = new MudColor("#0b99c2"),
            Secondary = new MudColor("#d9edf3"),
            SecondaryContrastText = new MudColor("#0b99c2"),
            AppbarBackground = new MudColor("#0b99c2")
        },

        PaletteDark = new PaletteDark
        {
            Primary = MudBlazor.Colors.Blue.Lighten1,
            AppbarBackground = new MudColor("#087a9b")
        },

        LayoutProperties = new LayoutProperties
        {
            DrawerWidthLeft = "260px",
            DrawerWidthRight = "300px"
        }
    };

    /// <summary>
    /// This single value drives both the wrapper class and IsDarkMode, so the CSS class and the
    /// MudBlazor palette always agree. Nothing in this class changes it from Light.
    /// </summary>
    AppTheme appTheme = AppTheme.Light;

    #endregion

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", appTheme == AppTheme.Dark ? "dark-theme" : "light-theme");
        __builder.AddAttribute(2, "b-7o5js6jl7w");
        __builder.OpenComponent<MudThemeProvider>(3);
        __builder.AddAttribute(4, "Theme", DrabeRiaTheme);
        __builder.AddAttribute(5, "IsDarkMode", appTheme == AppTheme.Dark);
        __builder.CloseComponent();
        // MudBlazor 7 renders popovers (pickers, autocomplete, menus) only through this provider.
        __builder.OpenComponent<MudPopoverProvider>(6);
        __builder.CloseComponent();
        __builder.OpenComponent<MudDialogProvider>(7);
        __builder.CloseComponent();
        __builder.AddMarkupContent(8, "\r\n    ");
        __builder.OpenComponent<MudSnackbarProvider>(9);
        __builder.CloseComponent();
        __builder.AddMarkupContent(10, "\r\n    ");
        __builder.OpenComponent<Mobile.UI.Components.Modal.ModalProvider>(11);
        __builder.CloseComponent();
        __builder.AddMarkupContent(12, "\r\n\r\n    ");
        __builder.OpenElement(13, "style");
        __builder.AddAttribute(14, "type", "text/css");
        __builder.AddAttribute(15, "b-7o5js6jl7w");
        // The style block defines --keyboard-height from KeyboardFrame.Height on each render. For
        // example, a frame height of 300 produces "--keyboard-height: 300px;".
        __builder.AddMarkupContent(16, "\r\n        :root {\r\n            --keyboard-height: ");
        __builder.AddContent(17, keyboardService.KeyboardFrame.Height);
        __builder.AddMarkupContent(18, "px;\r\n        }\r\n    ");
        __builder.CloseElement();
        __builder.AddMarkupContent(19, "\r\n\r\n    ");
        __builder.OpenElement(20, "div");
        __builder.AddAttribute(21, "class", "page");
        __builder.AddAttribute(22, "b-7o5js6jl7w");
        __builder.AddMarkupContent(23, "<div class=\"safe-area-top\" b-7o5js6jl7w></div>\r\n        ");
        // A page that throws is contained here, so the providers and the loader overlay around it
        // stay rendered.
        __builder.OpenComponent<ErrorBoundary>(24);
        __builder.AddAttribute(25, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(26, Body);
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(27, "\r\n        ");
        __builder.OpenComponent<LoaderOverlay>(28);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Registration happens only if nothing is set, so an earlier registration is kept and is
        // not replaced by this instance.
        if (!Services.IsSet<IDialogService>())
        {
            Services.Set<IDialogService>(dialogService, false);
        }

        keyboardService.KeyboardIsShown += KeyboardIsShown;
        keyboardService.KeyboardIsHidden += KeyboardIsHidden;
    }

    private void KeyboardIsShown(object sender, EventArgs e)
    {
        // Sender and arguments are ignored. The re-render reads KeyboardFrame.Height again, which
        // refreshes the --keyboard-height value.
        StateHasChanged();
    }

    private void KeyboardIsHidden(object sender, EventArgs e)
    {
        StateHasChanged();
    }

    public void Dispose()
    {
        // The keyboard service is injected and its events hold references to these handlers.
        // Removing them here keeps a disposed layout from being asked to re-render.
        keyboardService.KeyboardIsShown -= KeyboardIsShown;
        keyboardService.KeyboardIsHidden -= KeyboardIsHidden;
    }
}
