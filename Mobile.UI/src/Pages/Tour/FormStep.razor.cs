/*
 * Renders the last tour slide: a title, a body, a clickable image, a checkbox and one button whose
 * action depends on the checkbox. While the box is unchecked, the image and the button both open a
 * new form from the demo template that was looked up when the component initialized. Once the box
 * is checked, the button instead tracks the tour as skipped, marks it complete and goes to the
 * form list. The checkbox state lives only in _isChecked, and navigation and tracking calls are
 * moved to a worker thread.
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

[Route("/formslide")]
public class FormStep : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "formstep-title");
        builder.AddContent(2, Title);
        builder.CloseElement();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "formstep-body");
        builder.AddContent(5, Body);
        builder.CloseElement();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "formstep-image-wrapper");
        // Clicking the image does the same as the unchecked button and opens the practice form.
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PracticeFormClicked));
        builder.OpenElement(9, "img");
        builder.AddAttribute(10, "src", Image);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "formstep-checkbox-label-container");
        builder.OpenComponent<MudCheckBox<bool>>(13);
        builder.AddComponentParameter(14, "Class", "formstep-checkbox");
        builder.AddComponentParameter(15, "Color", MudBlazor.Color.Secondary);
        builder.AddComponentParameter(16, "Value", _isChecked);
        // The callback is bound to this component, so each change re-renders it and swaps which
        // button appears below.
        builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<bool>(this, CheckBoxCheckedChanged));
        builder.AddComponentParameter(18, "Disabled", false);
        builder.AddComponentParameter(19, "Size", MudBlazor.Size.Small);
        builder.AddComponentParameter(20, "Dense", true);
        builder.AddComponentParameter(21, "Label", JargonManager.TOUR_STEP4_CHECKBOX);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "formstep-button-container");
        // The two branches use separate sequence numbers (24–29 and 30–35), so a toggle replaces
        // the button instead of patching the other one in place.
        if (_isChecked)
        {
            builder.OpenComponent<MudButton>(24);
            builder.AddComponentParameter(25, "Class", "create-form-button");
            builder.AddComponentParameter(26, "Variant", Variant.Filled);
            builder.AddComponentParameter(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SkipMobileTourForm));
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(content => content.AddContent(29, JargonManager.TOUR_STEP4_CREATEBUTTON)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudButton>(30);
            builder.AddComponentParameter(31, "Class", "create-form-button");
            builder.AddComponentParameter(32, "Variant", Variant.Filled);
            builder.AddComponentParameter(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PracticeFormClicked));
            builder.AddAttribute(34, "ChildContent", (RenderFragment)(content => content.AddContent(35, JargonManager.TOUR_STEP4_FORMBUTTON)));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Without a demo template, _demoTemplateId stays null and that null is what
        // PracticeFormClicked passes on.
        if (onboardingManager.HasDemoTemplate())
        {
            _demoTemplateId = onboardingManager.GetDemoTemplateId();
        }
    }

    private void SkipMobileTourForm()
    {
        // Tracking, the completion flag and navigation run in this order inside one worker-thread
        // call, off the render thread.
        Threads.InvokeToWorkerThread(() =>
        {
            userTrackingManager.TrackEvent(UserTrackingEvent.MobileTourFormSkipped);
            credentialStore.TourComplete = true;
            navigationManager.GoToPage(NavigationManager.Page.FormList);
        });
    }

    private void PracticeFormClicked()
    {
        Threads.InvokeToWorkerThread(() =>
        {
            navigationManager.NavigateToNewForm(_demoTemplateId, null, true);
        });
    }

    [Parameter] public string Image { get; set; }

    [Parameter] public string Title { get; set; }

    [Parameter] public string Body { get; set; }

    [Inject] private CredentialStore credentialStore { get; set; }

    [Inject] private UserTrackingManager userTrackingManager { get; set; }

    [Inject] private NavigationManager navigationManager { get; set; }

    private string _demoTemplateId;

    [Inject] private OnboardingManager onboardingManager { get; set; }

    /// <summary>
    /// Starts false, so the first render shows the practice-form button.
    /// </summary>
    private bool _isChecked;

    private void CheckBoxCheckedChanged(bool isChecked)
    {
        // No explicit StateHasChanged is needed here, because the EventCallback that calls this
        // method triggers the re-render.
        _isChecked = isChecked;
    }
}
