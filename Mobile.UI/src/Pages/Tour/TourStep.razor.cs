/*
 * Renders one tour slide from its parameters: an image, a title, a body and, when
 * ShouldDisplayButton is true, a button labelled with Button. Tapping that button records a
 * tracking event, marks the tour complete and opens the form list, all on a worker thread. Tour
 * supplies the parameters for each slide. When the component is reached through its own route no
 * parameters are given, so the texts are null and the button stays hidden.
 */
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Onboarding;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using NavigationManager = Client.Core.BusinessLayer.NavigationManager;

namespace Mobile.UI.Pages.Tour;

/// <summary>
/// Tour step component
/// </summary>
[Route("/tourstep1")]
public class TourStep : ComponentBase
{
    #region Fields

    /// <summary>
    /// Added to each plain element here so the step's scoped stylesheet rules apply.
    /// </summary>
    private const string CssScope = "b-tw8f4o6igg";

    #endregion

    #region Parameters

    [Parameter]
    public string Image { get; set; }

    [Parameter]
    public string Title { get; set; }

    [Parameter]
    public string Body { get; set; }

    [Parameter]
    public string Button { get; set; }

    [Parameter]
    public bool ShouldDisplayButton { get; set; }

    #endregion

    #region Methods For Components

    /// <summary>
    /// Renders the step.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "img");
        builder.AddAttribute(1, "src", Image);
        builder.AddAttribute(2, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(3, "\r\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "title");
        builder.AddAttribute(6, CssScope);
        builder.AddContent(7, Title);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "body");
        builder.AddAttribute(11, CssScope);
        builder.AddContent(12, Body);
        builder.CloseElement();

        // Defaults to false, so a caller must ask for the button explicitly.
        if (ShouldDisplayButton)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tourstep-button-container");
            builder.AddAttribute(15, CssScope);
            builder.OpenComponent<MudButton>(16);
            builder.AddComponentParameter(17, "Class", "create-form-button");
            builder.AddComponentParameter(18, "Variant", Variant.Filled);
            builder.AddComponentParameter(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SkipMobileTourForm));
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.AddContent(21, Button);
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    #endregion

    #region Event Methods

    /// <summary>
    /// Skips the mobile tour form template.
    /// </summary>
    private void SkipMobileTourForm()
    {
        // The work moves off the calling thread as one block, so the event, the flag and the
        // navigation run in that order.
        Threads.InvokeToWorkerThread(() =>
        {
            // Tracked first; the flag is then stored before navigation, so the form list opens
            // with the tour already recorded as complete.
            userTrackingManager.TrackEvent(UserTrackingEvent.MobileTourFormSkipped);

            // Persist flags
            credentialStore.TourComplete = true;

            navigationManager.GoToPage(NavigationManager.Page.FormList);
        });
    }

    #endregion

    #region Injected Services

    [Inject]
    private CredentialStore credentialStore { get; set; }

    [Inject]
    private UserTrackingManager userTrackingManager { get; set; }

    [Inject]
    private NavigationManager navigationManager { get; set; }

    [Inject]
    private OnboardingManager onboardingManager { get; set; }

    #endregion
}
