/*
 * Shows the onboarding tour as a carousel of three fixed slides, plus a fourth form slide when the
 * onboarding manager reports a demo template. OnInitialized reads that flag and the FormComplete
 * setting once and derives the carousel's item count from them. BuildRenderTree then uses the same
 * fields to decide whether the fourth slide is added and whether the third slide shows a next
 * button. Neither value is read again later, so a setting changed while the page is open takes
 * effect only when the page is initialized again.
 */
using Client.Core.BusinessLayer.Onboarding;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Mobile.Core.Data.Repositories;
using Mobile.UI.Components.Carousel;
using JargonManagerContent = Client.Core.BusinessLayer.JargonManager;

namespace Mobile.UI.Pages.Tour;

/// <summary>
/// Tour page
/// </summary>
[Route("/tour")]
public class Tour : ComponentBase
{
    #region Fields

    /// <summary>
    /// Added as a valueless attribute on the outer div so that scoped stylesheet rules for this
    /// page match it.
    /// </summary>
    private const string CssScope = "b-nqxc2nqkyk";

    /// <summary>
    /// Decides whether the FormStep slide is rendered and, together with formComplete, whether the
    /// third slide carries a button.
    /// </summary>
    private bool hasDemoTemplate = false;
    private int carouselItemCount;
    /// <summary>
    /// Nullable because the setting may be missing. Only false leaves the fourth slide out of the
    /// item count, as only false shows the button on the third slide.
    /// </summary>
    private bool? formComplete;

    #endregion

    #region Methods For Components

    /// <summary>
    /// Renders the page.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tour");
        builder.AddAttribute(2, CssScope);

        builder.OpenComponent<TourCarousel>(3);
        // Takes the value computed in OnInitialized rather than a count of the child items below.
        builder.AddComponentParameter(4, "ItemCount", carouselItemCount);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(carouselBuilder =>
        {
            carouselBuilder.OpenComponent<CarouselItem>(6);
            carouselBuilder.AddAttribute(7, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<TourStep>(8);
                itemBuilder.AddComponentParameter(9, "Image", "images/tour_slide1.svg");
                itemBuilder.AddComponentParameter(10, "Title", JargonManagerContent.TOUR_STEP1_TITLE);
                itemBuilder.AddComponentParameter(11, "Body", JargonManagerContent.TOUR_STEP1_BODY);
                itemBuilder.CloseComponent();
            }));
            carouselBuilder.CloseComponent();
            carouselBuilder.AddMarkupContent(12, "\r\n        ");

            carouselBuilder.OpenComponent<CarouselItem>(13);
            carouselBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<TourStep>(15);
                itemBuilder.AddComponentParameter(16, "Image", "images/tour_slide2.svg");
                itemBuilder.AddComponentParameter(17, "Title", JargonManagerContent.TOUR_STEP2_TITLE);
                itemBuilder.AddComponentParameter(18, "Body", JargonManagerContent.TOUR_STEP2_BODY);
                itemBuilder.CloseComponent();
            }));
            carouselBuilder.CloseComponent();
            carouselBuilder.AddMarkupContent(19, "\r\n        ");

            carouselBuilder.OpenComponent<CarouselItem>(20);
            carouselBuilder.AddAttribute(21, "ChildContent", (RenderFragment)(itemBuilder =>
            {
                itemBuilder.OpenComponent<TourStep>(22);
                itemBuilder.AddComponentParameter(23, "Image", "images/tour_slide3.svg");
                itemBuilder.AddComponentParameter(24, "Title", JargonManagerContent.TOUR_STEP3_TITLE);
                itemBuilder.AddComponentParameter(25, "Body", JargonManagerContent.TOUR_STEP3_BODY);
                itemBuilder.AddComponentParameter(26, "Button", JargonManagerContent.BUTTON_NEXT);
                // For example, no demo template gives true; a demo template with FormComplete
                // false gives true; a demo template with FormComplete true or missing gives false,
                // leaving the fourth slide as the way forward.
                itemBuilder.AddComponentParameter(27, "ShouldDisplayButton", !hasDemoTemplate || formComplete == false);
                itemBuilder.CloseComponent();
            }));
            carouselBuilder.CloseComponent();

            // The fourth slide uses FormStep rather than TourStep and gets no button parameters.
            if (hasDemoTemplate)
            {
                carouselBuilder.OpenComponent<CarouselItem>(28);
                carouselBuilder.AddAttribute(29, "ChildContent", (RenderFragment)(itemBuilder =>
                {
                    itemBuilder.OpenComponent<FormStep>(30);
                    itemBuilder.AddComponentParameter(31, "Image", "images/tour_slide4.svg");
                    itemBuilder.AddComponentParameter(32, "Title", JargonManagerContent.TOUR_FORMSTEP_TITLE);
                    itemBuilder.AddComponentParameter(33, "Body", JargonManagerContent.TOUR_FORMSTEP_BODY);
                    itemBuilder.CloseComponent();
                }));
                carouselBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Initializes a component.
    /// </summary>
    protected override void OnInitialized()
    {
        // Both values must be set here, before the first render, because BuildRenderTree reads
        // them directly.
        hasDemoTemplate = onboardingManager.HasDemoTemplate();

        formComplete = settingsRepository.GetBoolSetting("FormComplete");
        // For example, demo template with FormComplete true or null gives 4. Demo template with
        // FormComplete false gives 3, and no demo template gives 3.
        carouselItemCount = hasDemoTemplate && formComplete != false ? 4 : 3;
    }

    #endregion

    #region Injected Services

    [Inject]
    private ISettingsRepository settingsRepository { get; set; }

    [Inject]
    private OnboardingManager onboardingManager { get; set; }

    #endregion
}
