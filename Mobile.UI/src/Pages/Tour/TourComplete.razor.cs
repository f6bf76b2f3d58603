/*
 * Renders the final tour screen: a title, a check image, an introductory paragraph with a numbered
 * list of three points, and a button. Tapping the button moves work to a worker thread, marks the
 * tour complete in the credential store and then opens the form list. The page keeps no state of
 * its own; everything it shows comes from jargon constants and a fixed image.
 */
using Client.Core.BusinessLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using JargonManagerContent = Client.Core.BusinessLayer.JargonManager;
using NavigationManager = Client.Core.BusinessLayer.NavigationManager;

namespace Mobile.UI.Pages.Tour;

/// <summary>
/// Tour Complete page
/// </summary>
[Route("/tourcomplete")]
public class TourComplete : ComponentBase
{
    #region Fields

    /// <summary>
    /// Added as a valueless attribute to each element built through the builder so the page's
    /// scoped stylesheet rules match them.
    /// </summary>
    private const string CssScope = "b-u2bq8umbzr";

    #endregion

    #region Methods For Components

    /// <summary>
    /// Renders the page.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tour-complete");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "h1");
        builder.AddAttribute(4, "class", "title");
        builder.AddAttribute(5, CssScope);
        builder.AddContent(6, JargonManagerContent.TOUR_COMPLETE_TITLE);
        builder.CloseElement();
        builder.AddMarkupContent(7, "\r\n    ");
        // Written as raw markup, so the scope attribute is spelled out literally; it must be kept
        // equal to CssScope or the image wrapper loses its scoped styles.
        builder.AddMarkupContent(8, "<div class=\"image-wrapper\" b-u2bq8umbzr><img src=\"images/tour_complete_check.svg\" b-u2bq8umbzr></div>\r\n    ");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "paragraph");
        builder.AddAttribute(11, CssScope);
        builder.AddContent(12, JargonManagerContent.TOUR_COMPLETE_PARAGRAPH1);
        // The line break and the numbered list below sit inside the paragraph div, which stays
        // open until the list is closed.
        builder.AddMarkupContent(13, "\r\n        <br b-u2bq8umbzr>\r\n        ");

        builder.OpenElement(14, "ol");
        builder.AddAttribute(15, "class", "bullets");
        builder.AddAttribute(16, CssScope);

        builder.OpenElement(17, "li");
        builder.AddAttribute(18, "class", "bullet");
        builder.AddAttribute(19, CssScope);
        builder.AddContent(20, JargonManagerContent.TOUR_COMPLETE_BULLET1);
        builder.CloseElement();
        builder.AddMarkupContent(21, "\r\n            ");

        builder.OpenElement(22, "li");
        builder.AddAttribute(23, "class", "bullet");
        builder.AddAttribute(24, CssScope);
        builder.AddContent(25, JargonManagerContent.TOUR_COMPLETE_BULLET2);
        builder.CloseElement();
        builder.AddMarkupContent(26, "\r\n            ");

        builder.OpenElement(27, "li");
        builder.AddAttribute(28, "class", "bullet");
        builder.AddAttribute(29, CssScope);
        builder.AddContent(30, JargonManagerContent.TOUR_COMPLETE_BULLET3);
        builder.CloseElement();

        // The first close ends the list, the second ends the paragraph div opened above it.
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(31, "\r\n\r\n    ");

        builder.OpenComponent<MudButton>(32);
        builder.AddComponentParameter(33, "Class", "ready-button");
        builder.AddComponentParameter(34, "Variant", Variant.Filled);
        builder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ReadyToCreateClicked));
        builder.AddAttribute(36, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.AddContent(37, JargonManagerContent.TOUR_COMPLETE_BUTTON);
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    #endregion

    #region Event Methods

    /// <summary>
    /// The user is ready to create their form.
    /// </summary>
    private void ReadyToCreateClicked()
    {
        // Both steps run together on a worker thread. The flag is stored before navigating so that
        // screens reached afterwards already see the tour as done, such as NewSignup, which checks
        // TourComplete to offer Dismiss.
        Threads.InvokeToWorkerThread(() =>
        {
            Services.Get<CredentialStore>().TourComplete = true;
            navigationManager.NavigateToFormList();
        });
    }

    #endregion

    #region Injected Services

    [Inject]
    private NavigationManager navigationManager { get; set; }

    #endregion
}
