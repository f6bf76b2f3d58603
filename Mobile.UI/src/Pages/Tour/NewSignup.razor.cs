/*
 * Shows a signup introduction page with a title, an embedded video, two paragraphs and a
 * confirmation checkbox, and offers a way onward only after the box is ticked. OnInitialized runs
 * first. It either takes the video address from the onboarding manager or sends the user to the
 * tour page when there is none. Ticking the checkbox stores the state in _isChecked and re-renders
 * the page. The render then adds one button, chosen from navigation history and the stored tour
 * flag: Dismiss returns to the previous screen, and the get-started button moves on to the tour.
 */
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Onboarding;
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
/// New Signup Tour page
/// </summary>
[Route("/newsignup")]
public class NewSignup : ComponentBase
{
    #region Fields

    /// <summary>
    /// Added as a valueless attribute to each plain element rendered here so that the page's scoped
    /// stylesheet rules apply to them; the MudBlazor components are not given it.
    /// </summary>
    private const string CssScope = "b-yn1i8u6952";

    /// <summary>
    /// Starts false, so no button is rendered until the checkbox reports a change.
    /// </summary>
    private bool _isChecked;
    /// <summary>
    /// Set only in OnInitialized and only when the onboarding manager has a video; otherwise it
    /// stays null while the page navigates away.
    /// </summary>
    private string _videoUrl;

    #endregion

    #region Methods For Components

    /// <summary>
    /// Renders the page.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The integer passed with each builder call is a sequence number the renderer uses to diff
        // one render against the next, so each call keeps its own fixed number, even inside
        // branches that are skipped.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "new-signup");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "h1");
        builder.AddAttribute(4, "class", "title");
        builder.AddAttribute(5, CssScope);
        builder.AddContent(6, JargonManagerContent.TOUR_NEWSIGNUP_TITLE);
        builder.CloseElement();
        builder.AddMarkupContent(7, "\r\n    ");

        // The embed's source comes from _videoUrl; the allow list lets the video autoplay and go
        // fullscreen or picture-in-picture.
        builder.OpenElement(8, "iframe");
        builder.AddAttribute(9, "src", _videoUrl);
        builder.AddAttribute(10, "frameborder", "0");
        builder.AddAttribute(11, "allow", "autoplay; fullscreen; picture-in-picture");
        builder.AddAttribute(12, "allowfullscreen");
        builder.AddAttribute(13, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n    ");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "paragraph1");
        builder.AddAttribute(17, CssScope);
        builder.AddContent(18, JargonManagerContent.TOUR_NEWSIGNUP_PARAGRAPH1);
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n    ");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "paragraph2");
        builder.AddAttribute(22, CssScope);
        builder.AddContent(23, JargonManagerContent.TOUR_NEWSIGNUP_PARAGRAPH2);
        builder.CloseElement();
        builder.AddMarkupContent(24, "\r\n    ");

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "checkbox-label-container");
        builder.AddAttribute(27, CssScope);
        builder.OpenComponent<MudCheckBox<bool>>(28);
        builder.AddComponentParameter(29, "Class", "newsignup-checkbox");
        builder.AddComponentParameter(30, "Color", Color.Secondary);
        // The checked state is passed in one way and updated through ValueChanged. Because the
        // callback is created with this component as receiver, the page re-renders after the
        // handler runs, which is what makes the buttons appear.
        builder.AddComponentParameter(31, "Value", _isChecked);
        builder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<bool>(this, CheckBoxCheckedChanged));
        builder.AddComponentParameter(33, "Disabled", false);
        builder.AddComponentParameter(34, "Dense", true);
        builder.AddComponentParameter(35, "Label", JargonManagerContent.TOUR_NEWSIGNUP_CHECKBOXLABEL);
        builder.CloseComponent();
        builder.CloseElement();

        // Both buttons depend on the checkbox, so ticking and then unticking removes them again on
        // the next render.
        if (_isChecked)
        {
            // For example, a user who finished the tour earlier and came here from another screen
            // gets Dismiss; a user without the stored flag, or with no history to go back to, gets
            // the get-started button.
            if (navigationManager.CanGoBack && Services.Get<CredentialStore>().TourComplete)
            {
                builder.OpenComponent<MudButton>(36);
                builder.AddComponentParameter(37, "Variant", Variant.Text);
                builder.AddComponentParameter(38, "Class", "dismiss-button");
                builder.AddComponentParameter(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissClicked));
                // The label is passed as the button's child content, a render fragment that writes
                // text from the jargon constants.
                builder.AddAttribute(40, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    childBuilder.AddContent(41, JargonManagerContent.BUTTON_DISMISS);
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "button-container");
                builder.AddAttribute(44, CssScope);
                builder.OpenComponent<MudButton>(45);
                builder.AddComponentParameter(46, "Class", "new-signup-button");
                builder.AddComponentParameter(47, "Variant", Variant.Filled);
                builder.AddComponentParameter(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GetStartedClicked));
                builder.AddAttribute(49, "ChildContent", (RenderFragment)(childBuilder =>
                {
                    childBuilder.AddContent(50, JargonManagerContent.TOUR_NEWSIGNUP_BUTTON);
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Initializes a component.
    /// </summary>
    protected override void OnInitialized()
    {
        // Runs before the first render; when no video URL exists the page redirects to the tour,
        // the same destination the get-started button uses.
        if (onboardingManager.HasVideoUrl())
        {
            _videoUrl = onboardingManager.GetVideoUrl();
        }
        else
        {
            navigationManager.GoToPage(NavigationManager.Page.Tour);
        }
    }

    #endregion

    #region Screen Events

    /// <summary>
    /// Event called for getting started.
    /// </summary>
    private void GetStartedClicked()
    {
        navigationManager.GoToPage(NavigationManager.Page.Tour);
    }

    /// <summary>
    /// When the Checked state of the checkbox changes.
    /// </summary>
    /// <param name="isChecked">True if checked, false if not.</param>
    private void CheckBoxCheckedChanged(bool isChecked)
    {
        // Only stores the value; the re-render that shows or hides the buttons follows from how
        // the callback was created in BuildRenderTree.
        _isChecked = isChecked;
    }

    /// <summary>
    /// When the Dismiss button is tapped.
    /// </summary>
    private void DismissClicked()
    {
        // Goes back in the navigation history, a path only offered when CanGoBack was true at
        // render time.
        navigationManager.GoToPreviousScreen(false);
    }

    #endregion

    #region Injected Services

    [Inject]
    private OnboardingManager onboardingManager { get; set; }

    [Inject]
    private NavigationManager navigationManager { get; set; }

    #endregion
}
