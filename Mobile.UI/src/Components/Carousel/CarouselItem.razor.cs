/*
 * Wraps one slide's content in an li with the glide__slide and carousel-item classes, so it can
 * sit inside the list that Carousel or TourCarousel renders around its ChildContent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Mobile.UI.Components.Carousel
{
    public class CarouselItem : ComponentBase
    {
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "glide__slide carousel-item");
            builder.AddContent(2, ChildContent);
            builder.CloseElement();
        }
    }
}
