/*
 * Renders a numbered tour carousel whose arrows reflect the current slide, and drives it through
 * the same carousel.js module as Carousel. Slides go in a track list, while the arrows and the
 * numbered bullets share one controls bar, with the bullets between the arrows. After the first
 * render the module's initialize function receives a .NET reference, the '.glide' selector,
 * AutoPlay, the current index and the rewind flag. The script reports slide changes through
 * OnRunAfter, which stores the index and re-renders so the arrow classes follow it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace Mobile.UI.Components.Carousel
{
    public class TourCarousel : ComponentBase
    {
        private const string PreviousIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M15.41 16.59L10.83 12l4.58-4.59L14 6l-6 6 6 6 1.41-1.41z\"/>";
        private const string NextIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M8.59 16.59L13.17 12 8.59 7.41 10 6l6 6-6 6-1.41-1.41z\"/>";

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Parameter]
        public int ItemCount { get; set; }

        [Parameter]
        public int? AutoPlay { get; set; }

        /// <summary>
        /// Static, so one value is shared by every TourCarousel instance: a new tour takes its
        /// arrow state, and the index sent to initialize, from wherever the last one stopped.
        /// </summary>
        public static int CurrentIndex = 0;
        /// <summary>
        /// Static like CurrentIndex, and used here only as the last argument to initialize.
        /// </summary>
        private static bool _rewind = false;
        private IJSObjectReference _module;
        DotNetObjectReference<TourCarousel> dotNetTourCarousel;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "carousel glide");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "glide__track");
            builder.AddAttribute(4, "data-glide-el", "track");
            builder.OpenElement(5, "ul");
            builder.AddAttribute(6, "class", "glide__slides");
            builder.OpenComponent<ErrorBoundary>(7);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(slides => slides.AddContent(9, ChildContent)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(10, " ");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "glide-controls");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "glide__arrows");
            builder.AddAttribute(15, "data-glide-el", "controls");

            // At index 0 the left arrow gets only the disabled class, which drops both
            // glide__arrow classes, though it still carries data-glide-dir '<'. The regions keep
            // the sequence numbers that RenderArrow reuses apart.
            builder.OpenRegion(16);
            RenderArrow(builder,
                CurrentIndex == 0 ? "glide__arrow--disabled--left" : "glide__arrow glide__arrow--left",
                "<",
                PreviousIcon);
            builder.CloseRegion();

            builder.AddMarkupContent(17, " ");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "glide__bullets");
            builder.AddAttribute(20, "data-glide-el", "controls[nav]");
            // One bullet per ItemCount, each labelled with a one-based number while it targets the
            // zero-based index: i = 0 shows 1 and gets data-glide-dir '=0'.
            for (int i = 0; i < ItemCount; i++)
            {
                builder.OpenElement(21, "button");
                builder.AddAttribute(22, "class", "glide__bullet");
                builder.AddAttribute(23, "data-glide-dir", "=" + i);
                builder.OpenElement(24, "span");
                builder.AddAttribute(25, "class", "slide-number");
                builder.AddContent(26, i + 1);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(27, " ");

            builder.OpenRegion(28);
            // The right arrow switches to the disabled class on the last slide, e.g. with
            // ItemCount 5 and CurrentIndex 4; with ItemCount 0 the test compares against -1.
            RenderArrow(builder,
                CurrentIndex == ItemCount - 1 ? "glide__arrow--disabled--right" : "glide__arrow glide__arrow--right",
                ">",
                NextIcon);
            builder.CloseRegion();

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Same arrow markup as in Carousel, but with the Secondary colour.
        /// </summary>
        private static void RenderArrow(RenderTreeBuilder builder, string cssClass, string direction, string icon)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddAttribute(2, "data-glide-dir", direction);
            builder.OpenComponent<MudIconButton>(3);
            builder.AddComponentParameter(4, "Icon", icon);
            builder.AddComponentParameter(5, "Color", MudBlazor.Color.Secondary);
            builder.CloseComponent();
            builder.CloseElement();
        }

        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            // Initialisation happens once; after that, index changes reach the markup only through
            // OnRunAfter and the re-render it triggers.
            if (firstRender)
            {
                _module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./carousel/carousel.js");

                dotNetTourCarousel = DotNetObjectReference.Create(this);

                await _module.InvokeVoidAsync("initialize", dotNetTourCarousel, ".glide", AutoPlay, CurrentIndex, _rewind);
            }
        }

        /// <summary>
        /// Called from the script with the new slide index. Because CurrentIndex is static, the
        /// stored value affects every instance, but only this instance is asked to re-render.
        /// </summary>
        [JSInvokable]
        public void OnRunAfter(int index)
        {
            // Update the current slide index
            CurrentIndex = index;

            // Force Blazor to re-render the component
            StateHasChanged();
        }
    }
}
