/*
 * Renders the getting-started tour page by hand with a RenderTreeBuilder: a title, two paragraphs,
 * a three-item ordered list, an image and a filled button, all texts taken from JargonManager.
 * AddTextElement emits each text block, and the button's handler resets the tour carousel before
 * navigating to the tour page.
 */
using Client.Core.BusinessLayer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Mobile.UI.Components.Carousel;
using MudBlazor;
using NavigationManager = Client.Core.BusinessLayer.NavigationManager;

namespace Mobile.UI.Pages.Tour
{
    [Route("/gettingstarted")]
    public class GettingStarted : ComponentBase
    {
        /// <summary>
        /// Added as a value-less attribute to every element, including the raw img markup, so
        /// styles keyed on it match the whole page.
        /// </summary>
        private const string ScopeAttribute = "b-vq71zhyo6m";

        [Inject]
        NavigationManager navigationManager { get; set; }

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can diff frames across renders; each
        /// AddTextElement call uses four consecutive numbers, so the next step starts four higher,
        /// e.g. 3 through 6, then markup at 7.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "getting-started");
            builder.AddAttribute(2, ScopeAttribute);

            AddTextElement(builder, 3, "div", "title", JargonManager.TOUR_GETTINGSTARTED_TITLE);
            builder.AddMarkupContent(7, "\r\n    ");
            AddTextElement(builder, 8, "div", "paragraph1", JargonManager.TOUR_GETTINGSTARTED_PARAGRAPH1);
            builder.AddMarkupContent(12, "\r\n    ");

            builder.OpenElement(13, "ol");
            builder.AddAttribute(14, ScopeAttribute);
            AddTextElement(builder, 15, "li", "bullet", JargonManager.TOUR_GETTINGSTARTED_BULLET1);
            builder.AddMarkupContent(19, "\r\n        ");
            AddTextElement(builder, 20, "li", "bullet", JargonManager.TOUR_GETTINGSTARTED_BULLET2);
            builder.AddMarkupContent(24, "\r\n        ");
            AddTextElement(builder, 25, "li", "bullet", JargonManager.TOUR_GETTINGSTARTED_BULLET3);
            builder.CloseElement();

            // The image is literal markup, so the scope attribute is concatenated into the string
            // instead of added with AddAttribute.
            builder.AddMarkupContent(29, "\r\n    <img src=\"images/getting-started.svg\" " + ScopeAttribute + ">\r\n    ");
            AddTextElement(builder, 30, "div", "paragraph2", JargonManager.TOUR_GETTINGSTARTED_PARAGRAPH2);
            builder.AddMarkupContent(34, "\r\n    ");

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "button-container");
            builder.AddAttribute(37, ScopeAttribute);
            builder.OpenComponent<MudButton>(38);
            builder.AddComponentParameter(39, "Class", "getting-started-button");
            builder.AddComponentParameter(40, "Variant", Variant.Filled);
            builder.AddComponentParameter(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GetStartedClicked));
            builder.AddAttribute(42, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(43, JargonManager.TOUR_GETTINGSTARTED_BUTTON);
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence through sequence + 3 for the tag, class, scope attribute and text.
        /// </summary>
        private static void AddTextElement(RenderTreeBuilder builder, int sequence, string tag, string cssClass, string text)
        {
            builder.OpenElement(sequence, tag);
            builder.AddAttribute(sequence + 1, "class", cssClass);
            builder.AddAttribute(sequence + 2, ScopeAttribute);
            builder.AddContent(sequence + 3, text);
            builder.CloseElement();
        }

        private void GetStartedClicked()
        {
            // Reset before navigating so the tour opens at its first slide, not where it was last
            // left.
            TourCarousel.CurrentIndex = 0;
            navigationManager.GoToPage(NavigationManager.Page.Tour, false);
        }
    }
}
